using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using NoahDatabaseCommon;
using NoahDataInterfaces;
using NoahSystemCS_SharedLib;
using System.Data.SqlServerCe;
using NoahDataInterfaces.Noah4.JSONDataInterface;

using System.Runtime.CompilerServices;

namespace NoahDatabaseCoreCE
{
    /// <summary>
    /// Writes migrated data into a SQL Server Compact database through the INoah4Writer interface.
    /// </summary>
    public class Noah4SqlServerCompactWriter : INoah4Writer
    {
        const string SchemaResource = "NoahDatabaseCoreCE.Noah4DatabaseSqlCompact.Sql";
        const int MaximumDatabaseSize = 4090;
        string ConnectionString;
        string DatabasePath;

        /// <summary>Every table the writer fills.</summary>
        static readonly string[] Tables = { "Users", "UserSetups", "Patients", "Sessions", "Actions",
            "ActionReferences", "ClientSetups", "UnboundActions", "UnboundActionReferences",
            "eTonaPreferences", "PatientNumbering", "MigrationData" };

        /// <summary>
        /// The file is Settings.DatabaseName (NoahSP) with .sdf, in the folder the eTONA writer uses:
        /// "PRIVEVEX Shared" under the common program files folder, which is "" on Linux, so
        /// there it is under the working directory.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Noah4SqlServerCompactWriter()
        {
            DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                "PRIVEVEX Shared", Settings.DatabaseName + ".sdf");
            ConnectionString = String.Format("Data Source='{0}'; Max Database Size = {1}", DatabasePath, MaximumDatabaseSize);
            IdentityInsertTableNames = new Stack<string>();
        }

        /// <summary>
        /// Deletes every row the writer puts and shrinks the file; it needs the open connection
        /// that PrepareWriter makes.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void DeleteAndCompact()
        {
            foreach (string table in Tables)
                Execute("DELETE FROM [" + table + "]");
            Connection.Close();
            new SqlCeEngine(ConnectionString).Shrink();
            Connection.Open();
        }

        /// <summary>
        /// Creates the file and runs the embedded schema script, one statement per command: the
        /// statements are separated by lines that read GO.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CreateDatabase()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DatabasePath)));
            using (SqlCeEngine engine = new SqlCeEngine(ConnectionString))
                engine.CreateDatabase();
            using (SqlCeConnection connection = new SqlCeConnection(ConnectionString))
            {
                connection.Open();
                foreach (string statement in Regex.Split(SQLUtility.GetFromResources(SchemaResource), @"^GO\r?$", RegexOptions.Multiline))
                    if (statement.Trim().Length > 0)
                        using (SqlCeCommandWrapper command = new SqlCeCommandWrapper(statement, connection))
                            command.ExecuteNonQuery();
            }
        }

        SqlCeConnection _connection;

        SqlCeConnection Connection
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _connection;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _connection = value;
            }
        }

        /// <summary>
        /// This field backs IdentityInsertOn and starts as false.
        /// When on, the Put methods keep the ids they are given; when off, the database makes them.
        /// </summary>
        bool _identityInsertOn = false;
        public bool IdentityInsertOn
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return _identityInsertOn;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                _identityInsertOn = value;
            }
        }

        /// <summary>
        /// A stack, so the table names pushed while identity insert is switched on come back off in
        /// reverse order.
        /// </summary>
        Stack<string> IdentityInsertTableNames;
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetIdentityInsertOn(String tablename)
        {
            Execute(String.Format("SET IDENTITY_INSERT [{0}] ON", tablename));
            IdentityInsertTableNames.Push(tablename);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetIdentityInsertOff()
        {
            Execute(String.Format("SET IDENTITY_INSERT [{0}] OFF", IdentityInsertTableNames.Pop()));
        }

        /// <summary>
        /// Creates the database when the file is missing and opens the connection; data already
        /// in the file is kept (see HasDatabaseAlreadyData and DeleteAndCompact).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PrepareWriter()
        {
            if (!File.Exists(DatabasePath))
                CreateDatabase();
            if (Connection == null)
                Connection = new SqlCeConnection(ConnectionString);
            Connection.Open();
        }

        /// <summary>
        /// Part of the INoah4Writer contract, reporting whether the target database already holds
        /// data.
        /// </summary>
        public bool HasDatabaseAlreadyData
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return Tables.Any(table => Convert.ToInt32(Scalar("SELECT COUNT(*) FROM [" + table + "]")) > 0);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUser(UserMigrate user)
        {
            Insert("Users", true,
                ("UserID", SqlDbType.Int, user.UserID),
                ("Initials", SqlDbType.NVarChar, SQLUtility.GetSQLData(user.Initials)),
                ("Name", SqlDbType.NVarChar, SQLUtility.GetSQLData(user.Name)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUserSetup(UserSetupMigrate usersetup)
        {
            Insert("UserSetups", false,
                ("UserID", SqlDbType.Int, usersetup.UserID),
                ("ModuleID", SqlDbType.Int, usersetup.ModuleID),
                ("Data", SqlDbType.Image, SQLUtility.GetSQLData(usersetup.Data)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutClient(Noah4Patient client)
        {
            Insert("Patients", true,
                ("PatientID", SqlDbType.Int, client.PatientID),
                ("PatientNo", SqlDbType.NVarChar, SQLUtility.GetSQLData(client.PatientNo)),
                ("FirstName", SqlDbType.NVarChar, SQLUtility.GetSQLData(client.FirstName)),
                ("LastName", SqlDbType.NVarChar, SQLUtility.GetSQLData(client.LastName)),
                ("DateOfBirth", SqlDbType.DateTime, SQLUtility.GetSQLData(client.DateOfBirth)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutSession(SessionMigrate session)
        {
            Insert("Sessions", true,
                ("SessionID", SqlDbType.Int, session.SessionID),
                ("PatientID", SqlDbType.Int, session.PatientID),
                ("SessionDate", SqlDbType.DateTime, SQLUtility.GetSQLData(session.SessionDate)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutAction(ActionMigrate action)
        {
            Insert("Actions", true,
                ("ActionID", SqlDbType.Int, action.ActionID),
                ("SessionID", SqlDbType.Int, action.SessionID),
                ("UserID", SqlDbType.Int, action.UserID),
                ("ModuleID", SqlDbType.Int, action.ModuleID),
                ("DataTypeCode", SqlDbType.SmallInt, action.DataTypeCode),
                ("DataFmtCodeStd", SqlDbType.SmallInt, action.DataFmtCodeStd),
                ("DataFmtCodePriv", SqlDbType.SmallInt, action.DataFmtCodePriv),
                ("CreateDate", SqlDbType.DateTime, SQLUtility.GetSQLData(action.CreateDate)),
                ("Description", SqlDbType.NText, SQLUtility.GetSQLData(action.Description)),
                ("PublicData", SqlDbType.Image, SQLUtility.GetSQLData(action.PublicData)),
                ("PrivateData", SqlDbType.Image, SQLUtility.GetSQLData(action.PrivateData)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutActionReference(ActionReferenceMigrate actionreference)
        {
            Insert("ActionReferences", false,
                ("ActionID", SqlDbType.Int, actionreference.ActionID),
                ("Reference", SqlDbType.Int, actionreference.Reference));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutClientSetup(ClientSetupMigrate clientsetup)
        {
            Insert("ClientSetups", false,
                ("PatientID", SqlDbType.Int, clientsetup.PatientID),
                ("ModuleID", SqlDbType.Int, clientsetup.ModuleID),
                ("Data", SqlDbType.Image, SQLUtility.GetSQLData(clientsetup.Data)));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUnBoundAction(UnboundActionMigrate unboundaction)
        {
            Insert("UnboundActions", true,
                ("UnboundActionID", SqlDbType.Int, unboundaction.UnboundActionID),
                ("UserID", SqlDbType.Int, unboundaction.UserID),
                ("ModuleID", SqlDbType.Int, unboundaction.ModuleID),
                ("DataTypeCode", SqlDbType.SmallInt, unboundaction.DataTypeCode),
                ("DataFmtCodeStd", SqlDbType.SmallInt, unboundaction.DataFmtCodeStd),
                ("DataFmtCodePriv", SqlDbType.SmallInt, unboundaction.DataFmtCodePriv),
                ("CreateDate", SqlDbType.DateTime, SQLUtility.GetSQLData(unboundaction.CreateDate)),
                ("Description", SqlDbType.NText, SQLUtility.GetSQLData(unboundaction.Description)),
                ("PublicData", SqlDbType.Image, SQLUtility.GetSQLData(unboundaction.PublicData)),
                ("PrivateData", SqlDbType.Image, SQLUtility.GetSQLData(unboundaction.PrivateData)));
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutUnBoundActionReference(UnBoundActionReferenceMigrate unboundactionreference)
        {
            Insert("UnboundActionReferences", false,
                ("UnboundActionID", SqlDbType.Int, unboundactionreference.UnboundActionID),
                ("Reference", SqlDbType.Int, unboundactionreference.Reference));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PuteTonaPreferences(eTonaPreferencesMigrate etonapreference)
        {
            Insert("eTonaPreferences", false,
                ("UserID", SqlDbType.Int, etonapreference.UserID),
                ("KeyExt", SqlDbType.Int, etonapreference.KeyExt),
                ("Data", SqlDbType.Image, SQLUtility.GetSQLData(etonapreference.Data)));
        }

        /// <summary>The setting is one row; a new call replaces it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutPatientNumbering(bool IsAutoNumbering)
        {
            Execute("DELETE FROM PatientNumbering");
            Insert("PatientNumbering", false, ("AutoNumbering", SqlDbType.Bit, IsAutoNumbering));
        }

        /// <summary>False until PutPatientNumbering has stored the setting.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsAutoPatientNumbering()
        {
            return SQLUtility.GetDataAsBoolean(Scalar("SELECT AutoNumbering FROM PatientNumbering"));
        }

        /// <summary>
        /// Takes the table and the identity column name separately from the seed value, so one
        /// routine can serve any table. The value is the next id the table gives.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReseedTable2Value(string tablename, string IDname, int value)
        {
            Execute(String.Format("ALTER TABLE [{0}] ALTER COLUMN [{1}] IDENTITY ({2}, 1)", tablename, IDname, value));
        }

        /// <summary>
        /// SQL Server Compact does not move the identity seed past ids written under
        /// IDENTITY_INSERT, so the next id is set to follow the highest one in the table.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReseedTable(string tablename, string IDname)
        {
            object max = Scalar(String.Format("SELECT MAX([{0}]) FROM [{1}]", IDname, tablename));
            ReseedTable2Value(tablename, IDname, max == DBNull.Value ? 1 : Convert.ToInt32(max) + 1);
        }

        /// <summary>
        /// With automatic patient numbering a new patient's number comes from its id, so the next
        /// id must also follow the highest numeric patient number migrated.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReseedPatientTable()
        {
            bool autoNumbering = IsAutoPatientNumbering();
            int next = 1;
            using (SqlCeDataAdapterWrapper adapter = new SqlCeDataAdapterWrapper("SELECT PatientID, PatientNo FROM Patients", Connection))
            using (DataSet patients = new DataSet())
            {
                adapter.Fill(patients);
                foreach (DataRow row in patients.Tables[0].Rows)
                {
                    int number;
                    next = Math.Max(next, Convert.ToInt32(row["PatientID"]) + 1);
                    if (autoNumbering && int.TryParse(SQLUtility.GetDataAsString(row["PatientNo"]), out number))
                        next = Math.Max(next, number + 1);
                }
            }
            ReseedTable2Value("Patients", "PatientID", next);
        }

        /// <summary>Reseeds the tables with identity columns, then closes the connection.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FinishWriter()
        {
            ReseedTable("Users", "UserID");
            ReseedTable("Sessions", "SessionID");
            ReseedTable("Actions", "ActionID");
            ReseedTable("UnboundActions", "UnboundActionID");
            ReseedPatientTable();
            Connection.Close();
        }

        /// <summary>
        /// Records where the data came from, the format of the file written and when.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void PutMigrationData(IUserSettings settings)
        {
            Insert("MigrationData", false,
                ("SourceDatabase", SqlDbType.NVarChar, SQLUtility.GetSQLData(settings.SourceDatabase)),
                ("DatabaseVersion", SqlDbType.NVarChar, SQLUtility.GetSQLData(SqlCeVersionProvider.GetDatabaseVersion(DatabasePath))),
                ("MigrationDate", SqlDbType.DateTime, SQLUtility.GetSQLDataNotNull(DateTime.Now)));
        }

        /// <summary>
        /// One parameterised INSERT. With hasIdentity the first column is the table's identity:
        /// while IdentityInsertOn it is written inside SET IDENTITY_INSERT ON/OFF, otherwise it is
        /// left out and the database makes the id.
        /// </summary>
        private void Insert(string table, bool hasIdentity, params (string Name, SqlDbType Type, object Value)[] columns)
        {
            bool keepId = hasIdentity && IdentityInsertOn;
            var written = hasIdentity && !keepId ? columns.Skip(1).ToArray() : columns;
            using (SqlCeCommandWrapper command = new SqlCeCommandWrapper(null, Connection))
            {
                command.CommandText = String.Format("INSERT INTO [{0}] ({1}) VALUES ({2})", table,
                    String.Join(", ", written.Select(c => "[" + c.Name + "]")),
                    String.Join(", ", written.Select(c => "@" + c.Name)));
                foreach (var column in written)
                    command.Parameters.Add("@" + column.Name, column.Type).Value = column.Value;
                if (keepId)
                    SetIdentityInsertOn(table);
                try
                {
                    command.ExecuteNonQuery();
                }
                finally
                {
                    if (keepId)
                        SetIdentityInsertOff();
                }
            }
        }

        private void Execute(string sql)
        {
            using (SqlCeCommandWrapper command = new SqlCeCommandWrapper(sql, Connection))
                command.ExecuteNonQuery();
        }

        private object Scalar(string sql)
        {
            using (SqlCeCommandWrapper command = new SqlCeCommandWrapper(sql, Connection))
                return command.ExecuteScalar();
        }

        /// <summary>
        /// The size figures are returned as double values.
        /// MaxDatabaseSize is the size the file has reached, in bytes.
        /// </summary>
        public double MaxDatabaseSize
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return new FileInfo(DatabasePath).Length;
            }
        }

        public double DatabaseSizeFreeDiskSpace
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return SQLUtility.GetFreeDiskSpace(DatabasePath);
            }
        }

        /// <summary>
        /// The share of the "Max Database Size" limit of the connection string that the file uses.
        /// </summary>
        public double SpaceFactor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return MaxDatabaseSize / (MaximumDatabaseSize * 1024.0 * 1024.0);
            }
        }

    }

}
