// Stand-in for SQL Server Compact, written for this project: the engine calls NoahDatabaseCoreCE
// makes, done on a SQLite file (Mono.Data.Sqlite) at the path the connection string names.
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public class SqlCeEngine : IDisposable
    {
        readonly string path;

        public SqlCeEngine(string connectionString)
        {
            path = SqlCeConnection.FilePath(connectionString);
        }

        /// <summary>Creates the empty database file; like SQL Server Compact it never overwrites one.</summary>
        public void CreateDatabase()
        {
            if (File.Exists(path))
                throw new IOException("The database file already exists: " + path);
            SqliteConnection.CreateFile(path);
        }

        /// <summary>Gives unused pages back to the file system (SQLite's VACUUM).</summary>
        public void Shrink()
        {
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + path))
            using (SqliteCommand command = new SqliteCommand("VACUUM", connection))
            {
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        /// <summary>Nothing to free: each call above opens and closes what it uses.</summary>
        public void Dispose()
        {
        }
    }
}
