/*
 * Wraps a SqlCeCommand, passing its properties straight through, and sends each execute call
 * through Logged. At debug level, Logged writes the command text and then the elapsed time to the
 * "SqlLog" logger. The caller either hands in a command or gets a new one made here. The wrapper
 * owns that command: Dispose disposes it once, and later calls do nothing.
 */
using System.Data.SqlServerCe;
using log4net;
using System;
using System.Data;
using System.Diagnostics;

using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCE
{
    /// <summary>
    /// Wraps a SqlCeCommand and repeats its members, so that callers use this type in place of the
    /// engine command directly.
    /// </summary>
    class SqlCeCommandWrapper: IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SqlCeCommandWrapper(SqlCeCommand command = null)
        {
            // A null or missing argument gives an empty command with no text and no connection, so
            // CommandText and Connection must be set before any execute call.
            _cmd = command ?? new SqlCeCommand();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SqlCeCommandWrapper(string commandText, SqlCeConnection connection)
        {
            // A null commandText is accepted here, and CommandText can be set afterwards. Insert
            // in the writer builds its statement that way, after the parameter names are known.
            _cmd = new SqlCeCommand(commandText, connection);
        }

        public string CommandText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _cmd.CommandText;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Setting the text keeps any parameters already added through Parameters, because
                // both live on the same inner command.
                _cmd.CommandText = value;
            }
        }

        public int CommandTimeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _cmd.CommandTimeout;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _cmd.CommandTimeout = value;
            }
        }

        public CommandType CommandType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _cmd.CommandType;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _cmd.CommandType = value;
            }
        }


        public SqlCeConnection Connection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _cmd.Connection;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _cmd.Connection = value;
            }
        }

        /// <summary>
        /// Only a getter is offered, because the parameter collection belongs to the command and is
        /// not replaced.
        /// </summary>
        public SqlCeParameterCollection Parameters
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _cmd.Parameters;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ExecuteNonQuery()
        {
            // Returns whatever the engine reports for the statement, for example the number of
            // rows an INSERT added.
            return Logged("ExecuteNonQuery", () => _cmd.ExecuteNonQuery());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlCeDataReader ExecuteReader()
        {
            // The timing covers only the creation of the reader. Rows read later through the
            // returned reader are not timed.
            return Logged("ExecuteReader", () => _cmd.ExecuteReader());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            return Logged("ExecuteReader", () => _cmd.ExecuteReader(behavior));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return Logged("ExecuteResultSet", () => _cmd.ExecuteResultSet(options));
        }

        /// <summary>
        /// This overload takes an existing SqlCeResultSet as an extra argument, next to the
        /// options-only overload above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options, SqlCeResultSet resultSet)
        {
            return Logged("ExecuteResultSet", () => _cmd.ExecuteResultSet(options, resultSet));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ExecuteScalar()
        {
            return Logged("ExecuteScalar", () => _cmd.ExecuteScalar());
        }

        /// <summary>
        /// Runs one call of the command, writing the command and the time it took to the SQL log.
        /// </summary>
        private T Logged<T>(String methodName, Func<T> call)
        {
            // The command text is logged before the call, so a statement that throws still appears
            // in the log.
            WriteCommandToLog(methodName, _cmd);
            Stopwatch watch = Stopwatch.StartNew();
            // If the call throws, the exception propagates and the "took" line is not written.
            T result = call();
            WriteTimeConsumptionToLog(watch.Elapsed);
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteCommandToLog(String methodName, SqlCeCommand cmd)
        {
            // Checking IsDebugEnabled first skips building the message string when debug logging
            // is off.
            if (SqlLog.IsDebugEnabled)
                SqlLog.Debug(methodName + ": " + cmd.CommandText);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTimeConsumptionToLog(TimeSpan timeSpan)
        {
            // TotalMilliseconds is a double, so 12.5 ms of work is logged as "took 12.5 ms".
            if (SqlLog.IsDebugEnabled)
                SqlLog.Debug("took " + timeSpan.TotalMilliseconds + " ms");
        }

        #region IDispose Interface Impl
        /// <summary>
        /// Set after the first Dispose, so a second Dispose neither touches nor disposes the inner
        /// command again.
        /// </summary>
        private bool disposedValue = false;
        SqlCeCommand _cmd;
        /// <summary>
        /// Command wrappers share the same logger name "SqlLog" as the adapter wrapper, so both
        /// kinds of SQL activity land in one log.
        /// </summary>
        public static ILog SqlLog = LogManager.GetLogger("SqlLog");

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                // The inner command is released only when disposing is true. That is the value
                // Dispose() passes, and this class has no finalizer that would pass false.
                if (disposing)
                    _cmd.Dispose();
                disposedValue = true;
            }
        }

      [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            // Ending a using block calls this method, which is how the writer releases every
            // command it creates.
            Dispose(true);
        }

        #endregion IDispose Interface Impl

    }

}
