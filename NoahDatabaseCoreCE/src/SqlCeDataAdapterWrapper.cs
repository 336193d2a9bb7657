/*
 * Runs a select query through a SqlCeDataAdapter. When the "SqlLog" logger has debug enabled, it
 * logs the command text before Fill and the elapsed milliseconds after it. Callers create it with
 * a query and an open connection, call Fill, and dispose it to release the adapter.
 */
using System.Data.SqlServerCe;
using log4net;
using System;
using System.Data;
using System.Diagnostics;

using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCE
{
    class SqlCeDataAdapterWrapper: IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SqlCeDataAdapterWrapper(string selectCommandText, SqlCeConnection selectConnection)
        {
            _adapter = new SqlCeDataAdapter(selectCommandText, selectConnection);
        }
        
        public SqlCeCommand SelectCommand
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _adapter.SelectCommand;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _adapter.SelectCommand = value;
            }
        }

        /// <summary>
        /// Shared by all instances. The IsDebugEnabled checks below keep the log strings from being
        /// built when debug is off.
        /// </summary>
        public static ILog SqlLog = LogManager.GetLogger("SqlLog");
        
        SqlCeDataAdapter _adapter = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Fill(DataSet dataSet, string srcTable = null)
        {
            WriteCommandToLog("Fill", _adapter);
            // The stopwatch starts after the command is logged, so the time covers only Fill.
            Stopwatch watch = Stopwatch.StartNew();
            // Without srcTable the rows land in the adapter's default table name. The return value
            // is the count of rows added.
            int rows = srcTable == null ? _adapter.Fill(dataSet) : _adapter.Fill(dataSet, srcTable);
            WriteTimeConsumptionToLog(watch.Elapsed);
            return rows;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteCommandToLog(String methodName, SqlCeDataAdapter adapter)
        {
            if (SqlLog.IsDebugEnabled)
                SqlLog.Debug(methodName + ": " + adapter.SelectCommand.CommandText);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTimeConsumptionToLog(TimeSpan timeSpan)
        {
            if (SqlLog.IsDebugEnabled)
                SqlLog.Debug("took " + timeSpan.TotalMilliseconds + " ms");
        }

        #region IDispose Interface Impl
        private bool disposedValue = false;

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void Dispose(bool disposing)
        {
            // The flag makes a second Dispose a no-op, so the adapter is disposed once.
            if (!disposedValue)
            {
                if (disposing)
                    _adapter.Dispose();
                disposedValue = true;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            Dispose(true);
        }

        #endregion IDispose Interface Impl
    }
}
