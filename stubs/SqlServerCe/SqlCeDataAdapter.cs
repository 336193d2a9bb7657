// Stand-in for SQL Server Compact, written for this project: fills DataSets through SQLite's data
// adapter (Mono.Data.Sqlite).
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// Unlike the library's adapter, this stub cannot write changes back: it only fills.
    /// </summary>
    public sealed class SqlCeDataAdapter : IDisposable
    {
        public SqlCeDataAdapter(string selectCommandText, SqlCeConnection selectConnection)
        {
            SelectCommand = new SqlCeCommand(selectCommandText, selectConnection);
        }

        public SqlCeCommand SelectCommand { get; set; }

        public int Fill(DataSet dataSet)
        {
            return Fill(dataSet, "Table");
        }

        public int Fill(DataSet dataSet, string srcTable)
        {
            using (SqliteDataAdapter adapter = new SqliteDataAdapter(SelectCommand.ForSqlite()))
                return adapter.Fill(dataSet, srcTable);
        }

        public void Dispose()
        {
            SelectCommand.Dispose();
        }
    }
}
