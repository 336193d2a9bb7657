using System.Data.SqlServerCe;
using log4net;
using System;
using System.Data;

using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCE
{
    /// <summary>
    /// Wraps a SqlCeDataAdapter so that SQL logging and timing can be added around its calls.
    /// </summary>
    class SqlCeDataAdapterWrapper: IDisposable
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal SqlCeDataAdapterWrapper(string selectCommandText, SqlCeConnection selectConnection)
        {
        }
        
        public SqlCeCommand SelectCommand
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
        /// All adapter wrappers write to the one shared log4net logger named "SqlLog". Its output
        /// can be routed or silenced in the log4net configuration without touching this code.
        /// </summary>
        public static ILog SqlLog = LogManager.GetLogger("SqlLog");
        
        SqlCeDataAdapter _adapter = null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Fill(DataSet dataSet, string srcTable = null)
        {
            return 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteCommandToLog(String methodName, SqlCeDataAdapter adapter)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void WriteTimeConsumptionToLog(TimeSpan timeSpan)
        {
        }

        #region IDispose Interface Impl
        /// <summary>
        /// Tracks whether Dispose has already run, so that repeated Dispose calls can be told apart
        /// from the first.
        /// </summary>
        private bool disposedValue = false;

        /// <summary>
        /// Follows the standard dispose pattern: disposing is true when called from Dispose(), and
        /// false when called from a finalizer.
        /// </summary>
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
