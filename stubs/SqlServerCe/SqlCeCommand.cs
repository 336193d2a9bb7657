// Stand-in for SQL Server Compact, written for this project: commands run on SQLite
// (Mono.Data.Sqlite). SET IDENTITY_INSERT and the identity reseed (ALTER COLUMN ... IDENTITY) are
// done here, IDENTITY key columns become SQLite AUTOINCREMENT keys, and any other statement goes
// to SQLite as it is, so what SQLite cannot run fails.
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : IDisposable
    {
        static readonly Regex IdentityInsert = new Regex(
            @"^\s*SET\s+IDENTITY_INSERT\s+\[?(\w+)\]?\s+(ON|OFF)\s*;?\s*$", RegexOptions.IgnoreCase);
        static readonly Regex Reseed = new Regex(
            @"^\s*ALTER\s+TABLE\s+\[?(\w+)\]?\s+ALTER\s+COLUMN\s+\[?\w+\]?\s+IDENTITY\s*\(\s*(\d+)\s*,\s*1\s*\)\s*;?\s*$", RegexOptions.IgnoreCase);
        static readonly Regex IdentityKey = new Regex(
            @"\bint\s+IDENTITY\s*(\(\s*1\s*,\s*1\s*\))?\s+PRIMARY\s+KEY", RegexOptions.IgnoreCase);

        readonly SqliteCommand sqlite = new SqliteCommand();
        SqlCeConnection connection;

        public SqlCeCommand()
        {
            Parameters = new SqlCeParameterCollection(sqlite.Parameters);
        }

        public SqlCeCommand(string commandText, SqlCeConnection connection) : this()
        {
            CommandText = commandText;
            Connection = connection;
        }

        public string CommandText { get; set; }

        public int CommandTimeout
        {
            get { return sqlite.CommandTimeout; }
            set { sqlite.CommandTimeout = value; }
        }

        public CommandType CommandType
        {
            get { return sqlite.CommandType; }
            set { sqlite.CommandType = value; }
        }

        public SqlCeConnection Connection
        {
            get { return connection; }
            set
            {
                connection = value;
                sqlite.Connection = value == null ? null : value.Sqlite;
            }
        }

        public SqlCeParameterCollection Parameters { get; private set; }

        public int ExecuteNonQuery()
        {
            return ForSqlite() == null ? -1 : sqlite.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return ForSqlite().ExecuteScalar();
        }

        public SqlCeDataReader ExecuteReader()
        {
            return new SqlCeDataReader(ForSqlite().ExecuteReader());
        }

        public SqlCeDataReader ExecuteReader(CommandBehavior behavior)
        {
            return new SqlCeDataReader(ForSqlite().ExecuteReader(behavior));
        }

        /// <summary>The result sets are read-only and forward-only.</summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return new SqlCeResultSet(ForSqlite().ExecuteReader());
        }

        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options, SqlCeResultSet resultSet)
        {
            resultSet.Sqlite = ForSqlite().ExecuteReader();
            return resultSet;
        }

        public void Dispose()
        {
            sqlite.Dispose();
        }

        /// <summary>
        /// The SQLite command for CommandText, or null when the statement was done here.
        /// </summary>
        internal SqliteCommand ForSqlite()
        {
            foreach (SqliteParameter p in sqlite.Parameters)
                if (p.Value == null)
                    throw new InvalidOperationException("The parameter " + p.ParameterName + " was not supplied (null Value).");
            Match m = IdentityInsert.Match(CommandText);
            if (m.Success)
            {
                // SQLite takes explicit ids anyway; only the table must exist and be the one at a time.
                string table = m.Groups[1].Value, current = connection.IdentityInsertTable;
                using (SqliteCommand exists = new SqliteCommand("SELECT * FROM [" + table + "] LIMIT 0", connection.Sqlite))
                    exists.ExecuteNonQuery();
                if (m.Groups[2].Value.ToUpperInvariant() == "OFF")
                    connection.IdentityInsertTable = table == current ? null : current;
                else if (current != null && current != table)
                    throw new InvalidOperationException("IDENTITY_INSERT is already ON for table '" + current + "'.");
                else
                    connection.IdentityInsertTable = table;
                return null;
            }
            m = Reseed.Match(CommandText);
            if (m.Success)
            {
                // SQLite's next AUTOINCREMENT id is the stored sequence value plus one.
                string table = m.Groups[1].Value;
                long seed = long.Parse(m.Groups[2].Value);
                sqlite.CommandText = "DELETE FROM sqlite_sequence WHERE name = '" + table + "'; "
                    + "INSERT INTO sqlite_sequence (name, seq) VALUES ('" + table + "', " + (seed - 1) + ")";
                return sqlite;
            }
            sqlite.CommandText = IdentityKey.Replace(CommandText, "INTEGER PRIMARY KEY AUTOINCREMENT");
            return sqlite;
        }
    }

    public sealed class SqlCeParameterCollection
    {
        readonly SqliteParameterCollection sqlite;

        internal SqlCeParameterCollection(SqliteParameterCollection parameters)
        {
            sqlite = parameters;
        }

        /// <summary>SQLite stores each value by its own type, so the SqlDbType is not needed.</summary>
        public SqlCeParameter Add(string parameterName, SqlDbType type)
        {
            SqliteParameter p = new SqliteParameter(parameterName);
            sqlite.Add(p);
            return new SqlCeParameter(p);
        }
    }

    public sealed class SqlCeParameter
    {
        readonly SqliteParameter sqlite;

        internal SqlCeParameter(SqliteParameter parameter)
        {
            sqlite = parameter;
        }

        public object Value
        {
            get { return sqlite.Value; }
            set { sqlite.Value = value; }
        }
    }
}
