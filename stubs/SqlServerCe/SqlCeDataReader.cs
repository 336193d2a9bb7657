// Stand-in for SQL Server Compact, written for this project: readers and read-only result sets
// over SQLite readers (Mono.Data.Sqlite).
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeDataReader : IDisposable
    {
        internal SqliteDataReader Sqlite;

        internal SqlCeDataReader(SqliteDataReader reader)
        {
            Sqlite = reader;
        }

        public bool Read()
        {
            return Sqlite.Read();
        }

        public object this[int ordinal]
        {
            get { return Sqlite[ordinal]; }
        }

        public void Dispose()
        {
            Sqlite.Dispose();
        }
    }

    public class SqlCeResultSet : SqlCeDataReader
    {
        internal SqlCeResultSet(SqliteDataReader reader) : base(reader)
        {
        }
    }

    /// <summary>Only plain (read-only, forward-only) result sets are offered.</summary>
    public enum ResultSetOptions
    {
        None = 0,
    }
}
