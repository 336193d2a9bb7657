// Stand-in for SQL Server Compact, written for this project: a connection to the SQLite file
// (Mono.Data.Sqlite) that the "Data Source" of a SQL Server Compact connection string names.
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeConnection : IDisposable
    {
        internal readonly SqliteConnection Sqlite;

        /// <summary>The table whose IDENTITY_INSERT is ON; SQL Server Compact allows one at a time.</summary>
        internal string IdentityInsertTable;

        public SqlCeConnection(string connectionString)
        {
            Sqlite = new SqliteConnection("Data Source=" + FilePath(connectionString));
        }

        /// <summary>The full path of the "Data Source" file; the other keys are SQL Server Compact's own.</summary>
        internal static string FilePath(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            return Path.GetFullPath((string)builder["Data Source"]);
        }

        public void Open()
        {
            Sqlite.Open();
        }

        public void Close()
        {
            Sqlite.Close();
            IdentityInsertTable = null;
        }

        public void Dispose()
        {
            Close();
            Sqlite.Dispose();
        }
    }
}
