using System.Data.SqlServerCe;
using log4net;
using System;
using System.Data;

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
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SqlCeCommandWrapper(string commandText, SqlCeConnection connection)
        {
        }

        public string CommandText
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public int CommandTimeout
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return 0;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }

        public CommandType CommandType
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return default(CommandType);
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
            }
        }


        public SqlCeConnection Connection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return null;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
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
                return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ExecuteNonQuery()
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlCeDataReader ExecuteReader()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return null;
        }

        /// <summary>
        /// This overload takes an existing SqlCeResultSet as an extra argument, next to the
        /// options-only overload above.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options, SqlCeResultSet resultSet)
        {
            return null;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public object ExecuteScalar()
        {
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteCommandToLog(String methodName, SqlCeCommand cmd)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTimeConsumptionToLog(TimeSpan timeSpan)
        {
        }

        #region IDispose Interface Impl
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
        }

      [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
        }

        #endregion IDispose Interface Impl

    }

}
