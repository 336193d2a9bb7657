/*
 * Writes migrated records into a SQL Server Compact file that it rebuilds from a script stored as
 * a resource. PrepareWriter deletes and recreates the file, then opens the shared Connection. Each
 * Put method inserts one record over that connection; all but PutActionReference bracket the
 * insert with SetIdentityInsertOn and SetIdentityInsertOff so the record's own ID is stored.
 * FinishWriter closes the connection, and DeleteAndCompact can empty the tables and shrink the
 * file in between. Connection and the identity-insert stack are instance state shared by every Put
 * method, and nothing here locks them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using log4net;
using NoahDatabaseCommon;
using CommonUtil.SharedCode.Structures;


namespace NoahDatabaseCoreCE
{
    
    /// <summary>
    /// Implements IeTONA4Writer over one SqlCeConnection. Every Put method and DeleteAndCompact
    /// expect that connection to be open, which PrepareWriter does.
    /// </summary>
    public class eTonaNoah4SqlServerCompactWriter : IeTONA4Writer
    {
        /// <summary>
        /// One logger for all instances. CreateDatabase failures and an unbalanced identity-insert
        /// stack are reported here.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(eTonaNoah4SqlServerCompactWriter));

        /// <summary>
        /// File name of the database. The constructor joins it onto the shared folder path to make
        /// DatabasePath.
        /// </summary>
        const string DatabaseName = "eTONA.sdf";
        string ConnectionString;
        string DatabasePath;
        /// <summary>
        /// Written into the connection string as "Max Buffer Size". The string is built once in the
        /// constructor, so changing this field afterwards has no effect on that instance.
        /// </summary>
        int MaxBufferSize = 512;
        /// <summary>
        /// Written into the connection string as "Max Database Size". The engine that creates and
        /// shrinks the file and every connection use that same string, so they all share this
        /// limit.
        /// </summary>
        int MaximumDatabaseSize = 4090;
        
        
        /// <summary>
        /// Tables whose IDENTITY_INSERT is currently ON, most recent on top. Each Put pushes one
        /// name and pops it in its finally block, so outside a Put call the stack is normally
        /// empty.
        /// </summary>
        private Stack<string> IdentityInsertTableNames = new Stack<string>();

        /// <summary>
        /// The database lives in a fixed file under the common program files folder, so every user
        /// and process on the machine shares the same file. Where that folder is unknown (it is ""
        /// on Linux) the path is relative: "PRIVEVEX Shared" under the working directory.
        /// </summary>
        public eTonaNoah4SqlServerCompactWriter()
        {
            // Example: if the common folder is "C:\Program Files\Common Files", the path becomes
            // that folder plus the shared subfolder plus "eTONA.sdf".
            DatabasePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles),
                 "PRIVEVEX Shared", DatabaseName);
            // The path is wrapped in single quotes so a Data Source with spaces stays one value.
            // The settings are then appended, giving for example "Data Source='...\eTONA.sdf';Max
            // Buffer Size = 512; Max Database Size = 4090".
            ConnectionString = String.Format("Data Source='{0}'", DatabasePath);
            ConnectionString += String.Format(";Max Buffer Size = {0}; Max Database Size = {1}", MaxBufferSize, MaximumDatabaseSize);                        
        }
        /// <summary>
        /// Deletes every row the writer puts and shrinks the file; it needs the open connection
        /// that PrepareWriter makes.
        /// </summary>
        public void DeleteAndCompact()
        {
            // The table names are fixed here and pasted into the SQL in brackets. A failing DELETE
            // throws out of the loop before the close and shrink, leaving earlier tables already
            // emptied and the connection still open.
            foreach (string table in new[] { "Trans", "TransItem", "StatusUpdate", "Notification", "Account",
                "TransmitFailure", "Addresses", "OrderItemDetails", "Action", "ActionReferences", "UserPreferences" })
                using (SqlCeCommand command1 = new SqlCeCommand("DELETE FROM [" + table + "]", Connection))
                    command1.ExecuteNonQuery();
            // The connection is closed around Shrink and reopened afterwards, so later Put calls
            // still find it open.
            Connection.Close();
            // Shrink works on the file named by ConnectionString and reclaims the space freed by
            // the deletes.
            new SqlCeEngine(ConnectionString).Shrink();
            Connection.Open();
        }

        /// <summary>
        /// Replaces any existing database file with a new empty one and builds the schema from the
        /// embedded script. Errors are logged and thrown on, so a caller sees when creation fails.
        /// </summary>
        public void CreateDatabase()
        {
            // This outer catch logs and rethrows every failure. Errors already logged by the inner
            // catches are therefore logged once more here.
            try
            {
                log.Info("Create eTONA Database");
                // A failed delete is logged and thrown on, so an old file is never reused.
                try
                {
                    // If no file exists, nothing is deleted and creation goes ahead.
                    if (File.Exists(DatabasePath))
                        File.Delete(DatabasePath);
                }
                catch (Exception e)
                {
                    if (log.IsErrorEnabled) log.Error(e);
                    throw;
                }

                // Checked again after the delete: the schema is built only when no file is there.
                if (!File.Exists(DatabasePath))
                {
                    // GetFullPath turns a relative DatabasePath into an absolute one, so
                    // GetDirectoryName returns a real folder. CreateDirectory makes any missing
                    // parent folders and does nothing if the folder already exists.
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(DatabasePath)));
                    // Creates the empty .sdf at the Data Source path, using the size settings from
                    // the connection string.
                    using (SqlCeEngine en = new SqlCeEngine(ConnectionString))
                        en.CreateDatabase();

                    // A local connection used only to build the schema, kept apart from the
                    // Connection property, and closed in the finally block below.
                    SqlCeConnection conn = new SqlCeConnection(ConnectionString);
                    conn.Open();

                    try
                    {
                        using (SqlCeCommand cmd = new SqlCeCommand())
                        {
                            cmd.Connection = conn;
                            // If the resource is not found and this returns null, the file stays
                            // empty with no schema and no error is raised.
                            string sql = SQLUtility.GetFromResources("Noah4MigrationWizardPrototype.eTONADatabaseSqlCompact.Sql");
                            if (sql != null)
                            {
                                StringBuilder batchBuilder = new StringBuilder();
                                // Splitting on both '\r' and '\n' with RemoveEmptyEntries means
                                // "\r\n" line ends and blank lines leave no empty pieces, so blank
                                // lines never reach a batch.
                                String[] lines = sql.Split("\n\r".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                string trimmedline;
                                foreach (string line in lines)
                                {
                                    // Only trailing whitespace is trimmed and leading whitespace
                                    // is kept. So "GO  " counts as a separator, while "  GO" is
                                    // added to the batch as SQL.
                                    trimmedline = line.TrimEnd("\n\r\t ".ToCharArray());
                                    // GO is not sent to the engine. It only ends the current
                                    // block, and each block between GO lines is executed as its
                                    // own command.
                                    if (trimmedline == "GO")
                                    {
                                        cmd.CommandText = batchBuilder.ToString();
                                        batchBuilder = new StringBuilder();
                                        // Two GO lines in a row give an empty batch, which is
                                        // skipped instead of being executed.
                                        if (cmd.CommandText.Length > 0)
                                            try
                                            {
                                                cmd.ExecuteNonQuery();
                                            }
                                            catch (Exception e)
                                            {
                                                log.Error(e.Message);
                                                throw;
                                            }

                                    }
                                    else if (!trimmedline.StartsWith("//"))
                                    {
                                        // Lines whose first characters are "//" are dropped, but
                                        // an indented "//" line is kept because leading whitespace
                                        // survives. The newline goes between kept lines and never
                                        // before the first one.
                                        if (batchBuilder.Length > 0)
                                            batchBuilder.Append("\n");
                                        batchBuilder.Append(trimmedline);
                                    }
                                }
                                // A script that does not end with GO still runs its last block
                                // here.
                                if (batchBuilder.Length > 0)
                                {
                                    cmd.CommandText = batchBuilder.ToString();
                                    try
                                    {
                                        cmd.ExecuteNonQuery();
                                    }
                                    catch (Exception e)
                                    {
                                        log.Error(e.Message);
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        // Runs even when a batch fails. In that case the new file stays on disk
                        // with only the schema built up to the failing batch.
                        conn.Close();
                    }
                }
            }
            catch (Exception e)
            {
                if (log.IsErrorEnabled) log.Error(e);
                throw;
            }
        }


        /// <summary>
        /// Null until the first PrepareWriter call. Later PrepareWriter calls reuse the same
        /// object, and FinishWriter closes it without clearing it.
        /// </summary>
        SqlCeConnection Connection { get; set; }
        /// <summary>
        /// Lets the next INSERT on the table supply the identity ID column itself. The name is
        /// pushed only after the SET succeeds, so a failing SET leaves the stack unchanged, and the
        /// calling Put never enters its try, so no matching Off runs.
        /// </summary>
        void SetIdentityInsertOn(string tablename)
        {
            using (SqlCeCommand command1 = new SqlCeCommand())
            {
                command1.Connection = Connection;
                command1.CommandText = String.Format("SET IDENTITY_INSERT [{0}] ON;", tablename);
                command1.ExecuteNonQuery();
            }

            IdentityInsertTableNames.Push(tablename);
        }

        /// <summary>
        /// Turns IDENTITY_INSERT off for the table pushed most recently. On an empty stack it only
        /// logs an error, sends no SQL and raises no exception.
        /// </summary>
        void SetIdentityInsertOff()
        {
            if (IdentityInsertTableNames.Count > 0)
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = String.Format("SET IDENTITY_INSERT [{0}] OFF;", IdentityInsertTableNames.Pop());
                    command1.ExecuteNonQuery();
                }
            }
            else
            {
                log.Error("SetIdentityInsertOff missing table on stack");
            }
        }
        /// <summary>
        /// Each call recreates the database file, so anything written earlier is discarded. Only
        /// afterwards is the writer's connection opened on the new, empty file.
        /// </summary>
        public void PrepareWriter()
        {
            CreateDatabase();
            if (Connection == null)
                Connection = new SqlCeConnection(ConnectionString);
            Connection.Open();
        }



        /// <summary>
        /// Inserts one Trans row, keeping the source ID and storing the referenced IDs exactly as
        /// given. The finally block turns identity insert off even when the INSERT throws, so the
        /// stack stays balanced for the next Put.
        /// </summary>
        public void PutTransaction(eTonaTransMigrate data)
        {
            SetIdentityInsertOn("Trans");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO Trans (ID, ActionID, State, Status, ManufacturerName, ClientID, Orphan, ClientFirstName, ClientLastName, UserType, NoahUserName, OrderType, DataFile, RecipientAdr, UpdatesAdr, ClosedDate, CreatedByModuleID, LastReceivedUpdate, OrderItemDetailsID ) VALUES (@id, @actionid, @state, @status, @manufacturername, @clientid, @orphan, @clientfirstname, @clientlastname, @usertype, @noahusername, @ordertype, @datafile, @recipientadr, @updatesadr, @closeddate, @createdbymoduleid, @lastreceivedupdate, @orderitemdetailsid)";
					
					command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@actionid", System.Data.SqlDbType.Int).Value = data.ActionID;
                    command1.Parameters.Add("@state", System.Data.SqlDbType.Int).Value = data.State;
                    command1.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = data.Status;
                    // SQLUtility.GetSQLData converts each nullable field to the value stored in
                    // the parameter; the ID and flag fields are assigned directly.
                    command1.Parameters.Add("@manufacturername", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.ManufacturerName);
                    command1.Parameters.Add("@clientid", System.Data.SqlDbType.Int).Value = data.ClientID;
                    // The flag is bound as Bit, stored as 1 or 0.
                    command1.Parameters.Add("@orphan", System.Data.SqlDbType.Bit).Value = data.Orphan;
                    command1.Parameters.Add("@clientfirstname", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.ClientFirstName);
                    command1.Parameters.Add("@clientlastname", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.ClientLastName);
                    command1.Parameters.Add("@usertype", System.Data.SqlDbType.Int).Value = data.UserType;
                    command1.Parameters.Add("@noahusername", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.NoahUserName);
                    command1.Parameters.Add("@ordertype", System.Data.SqlDbType.Int).Value = data.OrderType;
					command1.Parameters.Add("@datafile", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.DataFile);                                       
                    // Both address fields are stored as binary, after conversion by
                    // SQLUtility.GetSQLData.
                    command1.Parameters.Add("@recipientadr", System.Data.SqlDbType.VarBinary).Value = SQLUtility.GetSQLData(data.RecipientAdr);
                    command1.Parameters.Add("@updatesadr", System.Data.SqlDbType.VarBinary).Value = SQLUtility.GetSQLData(data.UpdatesAdr);
                    command1.Parameters.Add("@closeddate", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.ClosedDate);
                    command1.Parameters.Add("@createdbymoduleid", System.Data.SqlDbType.Int).Value = data.CreatedByModuleID;
                    command1.Parameters.Add("@lastreceivedupdate", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.LastReceivedUpdate);
                    command1.Parameters.Add("@orderitemdetailsid", System.Data.SqlDbType.Int).Value = data.OrderItemDetailsID;
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }
        }



        /// <summary>
        /// Same pattern as PutTransaction for one TransItem row. TransactionID and the other
        /// reference IDs are stored without checking that the rows they name exist.
        /// </summary>
        public void PutTransItem(eTonaTransItemMigrate data)
        {
            SetIdentityInsertOn("TransItem");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO TransItem (ID, ActionID, TransactionID, CurrentStatus, ItemType, FileName, FilePath, DataFile, LastReceivedUpdate, OrderItemDetailsID ) VALUES (@id, @actionid, @transactionid, @currentstatus, @itemtype, @filename, @filepath, @datafile, @lastreceivedupdate, @orderitemdetailsid)";
                    
                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@actionid", System.Data.SqlDbType.Int).Value = data.ActionID;
                    command1.Parameters.Add("@transactionid", System.Data.SqlDbType.Int).Value = data.TransactionID;
                    command1.Parameters.Add("@currentstatus", System.Data.SqlDbType.Int).Value = data.CurrentStatus;
                    command1.Parameters.Add("@itemtype", System.Data.SqlDbType.Int).Value = data.ItemType;
                    command1.Parameters.Add("@filename", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.FileName);
                    command1.Parameters.Add("@filepath", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.FilePath);
                    command1.Parameters.Add("@datafile", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.DataFile);                    
                    command1.Parameters.Add("@lastreceivedupdate", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.LastReceivedUpdate);
                    command1.Parameters.Add("@orderitemdetailsid", System.Data.SqlDbType.Int).Value = data.OrderItemDetailsID;
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }
        }
        /// <summary>
        /// Inserts one StatusUpdate row under identity insert, with ID taken from the record and
        /// the three flags bound as Bit.
        /// </summary>
        public void PutStatusUpdate(eTonaStatusUpdateMigrate data)
        {
            SetIdentityInsertOn("StatusUpdate");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO StatusUpdate (ID, ActionID, ItemID, Status, HighImportance, WaitingTransmit, Message, Acknowledged ) VALUES (@id, @actionid, @itemid, @status, @highimportance, @waitingtransmit, @message, @acknowledged)";
                    
                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@actionid", System.Data.SqlDbType.Int).Value = data.ActionID;
                    command1.Parameters.Add("@itemid", System.Data.SqlDbType.Int).Value = data.ItemID;
                    command1.Parameters.Add("@status", System.Data.SqlDbType.Int).Value = data.Status;
                    command1.Parameters.Add("@highimportance", System.Data.SqlDbType.Bit).Value = data.HighImportance;
                    command1.Parameters.Add("@waitingtransmit", System.Data.SqlDbType.Bit).Value = data.WaitingTransmit;
                    command1.Parameters.Add("@message", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.Message);                    
                    command1.Parameters.Add("@acknowledgeid", System.Data.SqlDbType.Int).Value = data.AcknowledgeID;
                    command1.Parameters.Add("@acknowledged", System.Data.SqlDbType.Bit).Value = data.Acknowledged;
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }

        }
        /// <summary>
        /// Inserts one Notification row with its own ID. DBGuid is bound as UniqueIdentifier.
        /// </summary>
        public void PutNotification(eTonaNotificationMigrate data)
        {
            SetIdentityInsertOn("Notification");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO Notification (ID, DBGuid, UserID, ActionID,  NotifType ) VALUES (@id, @dbguid, @userid, @actionid, @notiftype)";
                    
                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@dbguid", System.Data.SqlDbType.UniqueIdentifier).Value = data.DBGuid;
                    command1.Parameters.Add("@userid", System.Data.SqlDbType.Int).Value = data.UserID;
                    command1.Parameters.Add("@actionid", System.Data.SqlDbType.Int).Value = data.ActionID;                    
                    command1.Parameters.Add("@notiftype", System.Data.SqlDbType.Int).Value = data.NotifType;
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }

        }


        /// <summary>
        /// Inserts one Account row with its own ID. WEBID is bound as UniqueIdentifier.
        /// </summary>
        public void PutAccount(eTonaAccountMigrate data)
        {
            SetIdentityInsertOn("Account");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO Account (ID, WEBID, ManufacturerID, Data ) VALUES (@id, @webid, @manufacturerid, @data )";
                    
                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@webid", System.Data.SqlDbType.UniqueIdentifier).Value = data.WEBID;                    
                    command1.Parameters.Add("@manufacturerid", System.Data.SqlDbType.Int).Value = data.ManufacturerID;
                    // A null Data is sent as DBNull.Value directly; only a non-null value goes
                    // through GetSQLData.
                    if (data.Data != null)
                        command1.Parameters.Add("@data", System.Data.SqlDbType.VarBinary).Value = SQLUtility.GetSQLData(data.Data);
                    else
                        command1.Parameters.Add("@data", System.Data.SqlDbType.VarBinary).Value = System.DBNull.Value;
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }
        }
        /// <summary>
        /// Inserts one TransmitFailure row with its own ID. The three date columns and the text
        /// columns go through GetSQLData, while the counts and codes are bound as Int.
        /// </summary>
        public void PutTransmitFailure(eTonaTransmitFailureMigrate data)
        {
            SetIdentityInsertOn("TransmitFailure");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO TransmitFailure (ID, TransactionID, RecordID, FailureType, FailureCode, FailureCounts, FirstFailure, LastFailure, Closed, ManufacturerName, ClientFirstName, ClientLastName, ReattempUntil, Details, Notify ) VALUES (@id, @transactionid, @recordid, @failuretype, @failurecode, @failurecounts, @firstfailure, @lastfailure, @closed, @manufacturername, @clientfirstname, @clientlastname, @reattempuntil, @details, @notify)";
                    
                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@transactionid", System.Data.SqlDbType.Int).Value = data.TransactionID;
                    command1.Parameters.Add("@recordid", System.Data.SqlDbType.Int).Value = data.RecordID;
                    command1.Parameters.Add("@failuretype", System.Data.SqlDbType.Int).Value = data.FailureType;
                    command1.Parameters.Add("@failurecode", System.Data.SqlDbType.Int).Value = data.FailureCode;
                    command1.Parameters.Add("@failurecounts", System.Data.SqlDbType.Int).Value = data.FailureCounts;
                    command1.Parameters.Add("@firstfailure", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.FirstFailure);
                    command1.Parameters.Add("@lastfailure", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.LastFailure);
                    command1.Parameters.Add("@closed", System.Data.SqlDbType.Bit).Value = data.Closed;
                    command1.Parameters.Add("@manufacturername", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.ManufacturerName);
                    command1.Parameters.Add("@clientfirstname", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.ClientFirstName);
                    command1.Parameters.Add("@clientlastname", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.ClientLastName);
                    command1.Parameters.Add("@reattempuntil", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.ReattempUntil);
                    command1.Parameters.Add("@details", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.Details);
                    command1.Parameters.Add("@notify", System.Data.SqlDbType.Bit).Value = data.Notify;
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }


        }

        /// <summary>
        /// Inserts one Addresses row: the ID and a single binary blob.
        /// </summary>
        public void PutAddresse(eTonaAddressMigrate data)
        {
            SetIdentityInsertOn("Addresses");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO Addresses (ID, AddressBlob ) VALUES (@id, @addressblob)";
                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@addressblob", System.Data.SqlDbType.VarBinary).Value = SQLUtility.GetSQLData(data.AddressBlob);
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }


        }
        /// <summary>
        /// Inserts one OrderItemDetails row with its own ID. Its three text columns go through
        /// GetSQLData.
        /// </summary>
        public void PutOrderItemDetails(eTonaOrderItemDetailMigrate data)
        {
            SetIdentityInsertOn("OrderItemDetails");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO OrderItemDetails (ID, ShippingService, TrackingNumber, URL ) VALUES (@id, @shippingservice, @trackingnumber, @url)";
                    
                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;

                    command1.Parameters.Add("@shippingservice", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.ShippingService);
                    command1.Parameters.Add("@trackingnumber", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.TrackingNumber);
                    command1.Parameters.Add("@url", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.URL);
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }

        }
        /// <summary>
        /// Inserts one Action row with its own ID. The four code fields are bound as SmallInt, and
        /// both data fields are bound as VarBinary.
        /// </summary>
        public void PutAction(eTonaActionMigrate data)
        {
            SetIdentityInsertOn("Action");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO Action (ID, DBGuid, ClientID, Orphan, Updated, ActionID, SessionID , CreateDate, LastModifiedDate, DevTypeCode, DataTypeCode, DataFmtCodeStd, DataFmtCodePriv, Description, PublicData, PrivateData, Removed, ActionGroup ) VALUES (@id, @dbguid, @clientid, @orphan, @updated, @actionid, @sessionid, @createdate, @lastmodifieddate, @devtypecode, @datatypecode, @datafmtcodestd, @datafmtcodepriv, @description, @publicdata, @privatedata, @removed, @actiongroup)";
                    
                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@dbguid", System.Data.SqlDbType.UniqueIdentifier).Value = data.DBGuid;
                    command1.Parameters.Add("@clientid", System.Data.SqlDbType.Int).Value = data.ClientID;
                    command1.Parameters.Add("@orphan", System.Data.SqlDbType.Bit).Value = data.Orphan;
                    command1.Parameters.Add("@updated", System.Data.SqlDbType.Bit).Value = data.Updated;
                    command1.Parameters.Add("@actionid", System.Data.SqlDbType.Int).Value = data.ActionID;
                    command1.Parameters.Add("@sessionid", System.Data.SqlDbType.Int).Value = data.SessionID;                    
                    command1.Parameters.Add("@createdate", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.CreateDate);
                    command1.Parameters.Add("@lastmodifieddate", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.LastModifiedDate);
                    command1.Parameters.Add("@userid", System.Data.SqlDbType.Int).Value = data.UserID;
                    command1.Parameters.Add("@moduleid", System.Data.SqlDbType.Int).Value = data.ModuleID;
                    command1.Parameters.Add("@devtypecode", System.Data.SqlDbType.SmallInt).Value = data.DevTypeCode;
                    command1.Parameters.Add("@datatypecode", System.Data.SqlDbType.SmallInt).Value = data.DataTypeCode;
                    command1.Parameters.Add("@datafmtcodestd", System.Data.SqlDbType.SmallInt).Value = data.DataFmtCodeStd;
                    command1.Parameters.Add("@datafmtcodepriv", System.Data.SqlDbType.SmallInt).Value = data.DataFmtCodePriv;
                    command1.Parameters.Add("@description", System.Data.SqlDbType.NVarChar).Value = SQLUtility.GetSQLData(data.Description);
                    command1.Parameters.Add("@publicdata", System.Data.SqlDbType.VarBinary).Value = SQLUtility.GetSQLData(data.PublicData);
                    command1.Parameters.Add("@privatedata", System.Data.SqlDbType.VarBinary).Value = SQLUtility.GetSQLData(data.PrivateData);
                    command1.Parameters.Add("@removed", System.Data.SqlDbType.Bit).Value = data.Removed;
                    command1.Parameters.Add("@hidden", System.Data.SqlDbType.Bit).Value = data.Hidden;
                    
                    command1.Parameters.Add("@actiongroup", System.Data.SqlDbType.DateTime).Value = SQLUtility.GetSQLData(data.ActionGroup);
                    command1.ExecuteNonQuery();
                }
            }
            finally
            {
                SetIdentityInsertOff();
            }

        }
        /// <summary>
        /// The only Put without SET IDENTITY_INSERT. No ID column is supplied, only the two Int
        /// values.
        /// </summary>
        public void PutActionReference(eTonaActionReferenceMigrate data)
        {
            using (SqlCeCommand command1 = new SqlCeCommand())
            {
                command1.Connection = Connection;
                command1.CommandText = "INSERT INTO ActionReferences (ActionID, Reference ) VALUES ( @actionid, @reference)";                
                command1.Parameters.Add("@actionid", System.Data.SqlDbType.Int).Value = data.ActionID;
                command1.Parameters.Add("@reference", System.Data.SqlDbType.Int).Value = data.Reference;
                command1.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts one UserPreferences row with its own ID. KeyExt is bound as Int and Data as
        /// VarBinary through GetSQLData.
        /// </summary>
        public void PutUserPreferences(eTonaUserPreferenceMigrate data)
        {
            SetIdentityInsertOn("UserPreferences");
            try
            {
                using (SqlCeCommand command1 = new SqlCeCommand())
                {
                    command1.Connection = Connection;
                    command1.CommandText = "INSERT INTO UserPreferences (ID, DBGuid, UserID, KeyExt, Data ) VALUES (@id, @dbguid, @userid,  @keyext, @data)";                    

                    command1.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = data.ID;
                    command1.Parameters.Add("@dbguid", System.Data.SqlDbType.UniqueIdentifier).Value = data.DBGuid;
                    command1.Parameters.Add("@userid", System.Data.SqlDbType.Int).Value = data.UserID;
                    command1.Parameters.Add("@keyext", System.Data.SqlDbType.Int).Value = data.KeyExt;
                    command1.Parameters.Add("@data", System.Data.SqlDbType.VarBinary).Value = SQLUtility.GetSQLData(data.Data);                    
                    command1.ExecuteNonQuery();
                }

            }
            finally
            {
                SetIdentityInsertOff();
            }
        }
 

        

        /// <summary>
        /// The null check lets this run before PrepareWriter. The connection is closed but kept, so
        /// a later PrepareWriter reopens the same object.
        /// </summary>
        public void FinishWriter()
        {
            if (Connection != null)
                Connection.Close();
        }



        /// <summary>
        /// Parses the database_size text from the first result set, expected in the form
        /// "&lt;number&gt; &lt;unit&gt;". The last two characters are the unit, and the last three
        /// are cut off to remove the unit and the space before it. For example, "2.5 MB" (or "2,5 MB")
        /// is read as 2.5 whatever the machine's culture and multiplied by 1,000,000. Decimal units
        /// are used, not 1024-based ones. A unit that is neither MB nor GB leaves the number unscaled.
        /// SQL Server Compact runs no USE and no stored procedures, so there (and on its stand-in)
        /// this throws.
        /// </summary>
        public double MaxDatabaseSize
        {
            get
            {
                String sqlCommand = "use eTONA.sdf\nexec sp_spaceused\nuse master";
 
                using (SqlCeDataAdapter adapter = new SqlCeDataAdapter(sqlCommand, Connection))
                {
                    using (DataSet ds = new DataSet())
                    {
                        adapter.Fill(ds);
                        // Only the first row of the first two result tables is read. An empty
                        // result makes Rows[0] throw.
                        DataRow drDatabaseSize = ds.Tables[0].Rows[0];
                        DataRow drLogSize = ds.Tables[1].Rows[0];
                        double result = 0;
                        String dbSize = SQLUtility.GetDataAsString( drDatabaseSize["database_size"]);
                        // Example: for "2.5 MB" the last two characters are "MB" and cutting three
                        // characters leaves "2.5". A text shorter than three characters makes
                        // Substring throw.
                        String lastTwo = dbSize.Substring(dbSize.Length - 2);
                        dbSize = dbSize.Substring(0, dbSize.Length - 3);
                        dbSize = dbSize.Replace(",", ".");
                        Convert.ToDouble("2,5");
                        result = Convert.ToDouble(dbSize, System.Globalization.CultureInfo.InvariantCulture);
                        // The unit comparison is exact, so only the four spellings listed for each
                        // unit match.
                        if (lastTwo == "MB" || lastTwo == "Mb" || lastTwo == "mB" || lastTwo == "mb")
                            result = result * 1000000;
                        if (lastTwo == "GB" || lastTwo == "Gb" || lastTwo == "gB" || lastTwo == "gb")
                            result = result * 1000000000;
                        return result;
                    }
                }
            }
        }

        /// <summary>
        /// Returns SQLUtility.GetFreeDiskSpace for DatabasePath. It needs no open connection, so it
        /// also works before PrepareWriter.
        /// </summary>
        public double DatabaseSizeFreeDiskSpace
        {
            get
            {
                return SQLUtility.GetFreeDiskSpace(DatabasePath);
            }
        }

    }
}
