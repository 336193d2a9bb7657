// Does the migration program's part with the two writers of NoahDatabaseCoreCE: creates each
// writer, prepares it, puts a few records of each kind, finishes, then prints what each database
// holds. Usage: MigrationExample.exe [folder]. The writers put their files in "PRIVEVEX Shared"
// under the common program files folder; that folder is "" on Linux, so there the files go to
// <folder>/PRIVEVEX Shared (folder: the argument, else the working directory).
using System;
using System.Data;
using System.Data.SqlServerCe;
using System.IO;
using System.Linq;
using CommonUtil.SharedCode.Structures;
using NoahDataInterfaces;
using NoahDataInterfaces.Noah4.JSONDataInterface;
using NoahDatabaseCoreCE;
using NoahSystemCS_SharedLib;

/// <summary>
/// Each of the two writers goes through the same steps: construct, PrepareWriter, a series of Put
/// calls, then FinishWriter. After each writer finishes, Print opens the database file it wrote and
/// lists every row of the named tables. The eTONA writer runs first, then the Noah writer. The
/// records refer to one another by ID, so the printed rows show the links: for example, Noah action
/// 100 belongs to session 7 of patient 5, created by user 1 in module 300.
/// </summary>
class Program
{
    /// <summary>
    /// Gives PutMigrationData its one shown value, the source database name.
    /// </summary>
    class UserSettings : IUserSettings
    {
        public string SourceDatabase { get { return "Noah 3 example data"; } }
    }

    static void Main(string[] args)
    {
        // Directory.CreateDirectory does nothing when the folder already exists, so a rerun into
        // the same folder works.
        if (args.Length > 0)
        {
            Directory.CreateDirectory(args[0]);
            Environment.CurrentDirectory = args[0];
        }
        // The timestamp is fixed rather than taken from DateTime.Now, so every run writes the same
        // dates and prints the same output.
        DateTime now = new DateTime(2024, 5, 6, 10, 30, 0);
        // This three-byte array fills every binary column below, and Show prints it as byte[3].
        byte[] blob = { 1, 2, 3 };

        eTonaNoah4SqlServerCompactWriter etona = new eTonaNoah4SqlServerCompactWriter();
        etona.PrepareWriter();
        // OrderItemDetails 1 is shared by transaction 3 and item 4. Action 10 is referenced by the
        // transaction, the item, the status update and the notification, and status update 5
        // points at item 4.
        etona.PutOrderItemDetails(new eTonaOrderItemDetailMigrate { ID = 1, ShippingService = "Post", TrackingNumber = "TN-1" });
        etona.PutAddresse(new eTonaAddressMigrate { ID = 1, AddressBlob = blob });
        etona.PutAction(new eTonaActionMigrate { ID = 10, DBGuid = Guid.NewGuid(), ClientID = 5, ActionID = 100, SessionID = 7, CreateDate = now, DataTypeCode = 1, Description = "Audiogram", PublicData = blob });
        etona.PutActionReference(new eTonaActionReferenceMigrate { ActionID = 10, Reference = 11 });
        etona.PutTransaction(new eTonaTransMigrate { ID = 3, ActionID = 10, ClientID = 5, ClientFirstName = "Ada", ClientLastName = "Lovelace", OrderItemDetailsID = 1, ClosedDate = now });
        etona.PutTransItem(new eTonaTransItemMigrate { ID = 4, ActionID = 10, TransactionID = 3, FileName = "order.xml", OrderItemDetailsID = 1 });
        etona.PutStatusUpdate(new eTonaStatusUpdateMigrate { ID = 5, ActionID = 10, ItemID = 4, Status = 2, Message = "Shipped" });
        etona.PutNotification(new eTonaNotificationMigrate { ID = 6, DBGuid = Guid.NewGuid(), UserID = 1, ActionID = 10, NotifType = 1 });
        etona.PutAccount(new eTonaAccountMigrate { ID = 7, WEBID = Guid.NewGuid(), ManufacturerID = 42, Data = blob });
        etona.PutTransmitFailure(new eTonaTransmitFailureMigrate { ID = 8, TransactionID = 3, FailureCounts = 1, FirstFailure = now, Details = "Timeout" });
        etona.PutUserPreferences(new eTonaUserPreferenceMigrate { ID = 9, DBGuid = Guid.NewGuid(), UserID = 1, KeyExt = 2, Data = blob });
        etona.FinishWriter();
        // DatabaseSizeFreeDiskSpace is read after FinishWriter and is printed as the free bytes on
        // the disk.
        Print("eTONA.sdf", etona.DatabaseSizeFreeDiskSpace, "OrderItemDetails", "Addresses", "Action",
            "ActionReferences", "Trans", "TransItem", "StatusUpdate", "Notification", "Account", "TransmitFailure", "UserPreferences");

        Noah4SqlServerCompactWriter noah = new Noah4SqlServerCompactWriter();
        noah.PrepareWriter();
        // Data already in the Noah database is deleted and the file compacted before any Put, so a
        // rerun starts from an emptied database.
        if (noah.HasDatabaseAlreadyData)
            noah.DeleteAndCompact();
        // IdentityInsertOn is set before the first Put that carries its own ID.
        noah.IdentityInsertOn = true;
        noah.PutPatientNumbering(true);
        noah.PutUser(new UserMigrate { UserID = 1, Initials = "AB", Name = "Anna Berg" });
        noah.PutUserSetup(new UserSetupMigrate { UserID = 1, ModuleID = 300, Data = blob });
        noah.PutClient(new Noah4Patient { PatientID = 5, PatientNo = "1001", FirstName = "Ada", LastName = "Lovelace", DateOfBirth = new DateTime(1980, 12, 10) });
        noah.PutClientSetup(new ClientSetupMigrate { PatientID = 5, ModuleID = 300, Data = blob });
        noah.PutSession(new SessionMigrate { SessionID = 7, PatientID = 5, SessionDate = now });
        noah.PutAction(new ActionMigrate { ActionID = 100, SessionID = 7, UserID = 1, ModuleID = 300, DataTypeCode = 1, CreateDate = now, Description = "Audiogram", PublicData = blob });
        // Action 101 is later made to reference action 100, and unbound action 20 also references
        // action 100.
        noah.PutAction(new ActionMigrate { ActionID = 101, SessionID = 7, UserID = 1, ModuleID = 300, DataTypeCode = 2, CreateDate = now, Description = "Fitting" });
        noah.PutActionReference(new ActionReferenceMigrate { ActionID = 101, Reference = 100 });
        noah.PutUnBoundAction(new UnboundActionMigrate { UnboundActionID = 20, UserID = 1, ModuleID = 300, DataTypeCode = 1, CreateDate = now, PublicData = blob });
        noah.PutUnBoundActionReference(new UnBoundActionReferenceMigrate { UnboundActionID = 20, Reference = 100 });
        noah.PuteTonaPreferences(new eTonaPreferencesMigrate { UserID = 1, KeyExt = 2, Data = blob });
        noah.PutMigrationData(new UserSettings());
        noah.FinishWriter();
        Print("NoahSP.sdf", noah.DatabaseSizeFreeDiskSpace, "Users", "UserSetups", "Patients",
            "ClientSetups", "Sessions", "Actions", "ActionReferences", "UnboundActions", "UnboundActionReferences",
            "eTonaPreferences", "PatientNumbering", "MigrationData");
    }

    /// <summary>
    /// Prints the file's length (the eTONA writer's MaxDatabaseSize asks sp_spaceused, which SQL Server
    /// Compact lacks), then reads every table back through SQL Server Compact (here its stand-in).
    /// </summary>
    static void Print(string file, double free, params string[] tables)
    {
        // GetFullPath resolves the combined path against the working directory set in Main when
        // the program files folder is empty.
        string path = Path.GetFullPath(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "PRIVEVEX Shared", file));
        Console.WriteLine("{0}: {1} bytes, {2} bytes free on its disk", path, new FileInfo(path).Length, free);
        // The data source is wrapped in single quotes because the path contains the space in
        // "PRIVEVEX Shared".
        using (SqlCeConnection connection = new SqlCeConnection("Data Source='" + path + "'"))
        {
            connection.Open();
            foreach (string table in tables)
                using (SqlCeDataAdapter adapter = new SqlCeDataAdapter("SELECT * FROM [" + table + "]", connection))
                using (DataSet data = new DataSet())
                {
                    // Fill puts the query result in data.Tables[0]. Each row is then printed on
                    // one line, leaving out every column that holds DBNull.
                    adapter.Fill(data);
                    foreach (DataRow row in data.Tables[0].Rows)
                        Console.WriteLine("  {0}: {1}", table, string.Join(", ", data.Tables[0].Columns.Cast<DataColumn>()
                            .Where(c => row[c] != DBNull.Value).Select(c => c.ColumnName + "=" + Show(row[c]))));
                }
        }
    }

    static string Show(object value)
    {
        // DBNull never reaches this method because Print filters it out first. Byte arrays print
        // only their length, dates print to the minute, and everything else uses ToString.
        byte[] bytes = value as byte[];
        return bytes != null ? "byte[" + bytes.Length + "]" : value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm") : value.ToString();
    }
}
