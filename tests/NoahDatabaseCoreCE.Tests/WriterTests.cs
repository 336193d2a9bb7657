/*
 * Runs the two database writers against real files and reads the results back with SQLite. Each
 * test gets a new class instance, whose constructor makes a unique temporary folder and changes
 * into it. The writers then create their database files in the "PRIVEVEX Shared" subfolder there,
 * and Dispose restores the old directory and deletes the folder. Every writer is used in the order
 * PrepareWriter, then Put calls, then FinishWriter.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CommonUtil.SharedCode.Structures;
using Mono.Data.Sqlite;
using NoahDataInterfaces;
using NoahDataInterfaces.Noah4.JSONDataInterface;
using NoahDatabaseCoreCE;
using Xunit;

// The writers work in the working directory on Linux, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The current directory is process-wide, which is why the assembly attribute above stops tests
/// from running in parallel.
/// </summary>
public class WriterTests : IDisposable
{
    readonly string oldDirectory = Environment.CurrentDirectory;
    /// <summary>
    /// The "N" format gives 32 hex digits without hyphens, so every instance gets its own folder.
    /// </summary>
    readonly string folder = Path.Combine(Path.GetTempPath(), "NoahDatabaseCoreCE.Tests." + Guid.NewGuid().ToString("N"));

    public WriterTests()
    {
        Directory.CreateDirectory(folder);
        Environment.CurrentDirectory = folder;
    }

    public void Dispose()
    {
        Environment.CurrentDirectory = oldDirectory;
        // The recursive delete needs write access to the shared subfolder, which the read-only
        // test restores in its finally block.
        Directory.Delete(folder, true);
    }

    /// <summary>The rows of a query on a database file the writers made, read with SQLite itself.</summary>
    static object[][] Query(string file, string sql)
    {
        // The Data Source is relative, so it resolves against the current directory that the
        // constructor set.
        using (SqliteConnection connection = new SqliteConnection("Data Source=PRIVEVEX Shared/" + file))
        using (SqliteCommand command = new SqliteCommand(sql, connection))
        {
            connection.Open();
            // TakeWhile advances the reader one row at a time, and each Select copies that row's
            // values out. The outer ToArray runs before the reader is disposed. Integer columns
            // come back as long, which is why the expected IDs are written as 7L.
            using (SqliteDataReader reader = command.ExecuteReader())
                return Enumerable.Range(0, int.MaxValue).TakeWhile(_ => reader.Read())
                    .Select(_ => Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray()).ToArray();
        }
    }

    [Fact]
    public void eTonaWriterStoresEveryKindWithItsIdAndNullForMissingValues()
    {
        eTonaNoah4SqlServerCompactWriter writer = new eTonaNoah4SqlServerCompactWriter();
        writer.PrepareWriter();
        writer.PutTransaction(new eTonaTransMigrate { ID = 7, ManufacturerName = "Acme", ClosedDate = new DateTime(2020, 1, 2) });
        writer.PutTransItem(new eTonaTransItemMigrate { ID = 1 });
        writer.PutStatusUpdate(new eTonaStatusUpdateMigrate { ID = 1 });
        writer.PutNotification(new eTonaNotificationMigrate { ID = 1 });
        writer.PutAccount(new eTonaAccountMigrate { ID = 1 });
        writer.PutTransmitFailure(new eTonaTransmitFailureMigrate { ID = 1 });
        writer.PutAddresse(new eTonaAddressMigrate { ID = 1, AddressBlob = new byte[] { 9 } });
        writer.PutOrderItemDetails(new eTonaOrderItemDetailMigrate { ID = 1 });
        writer.PutAction(new eTonaActionMigrate { ID = 1, DataTypeCode = 3 });
        writer.PutActionReference(new eTonaActionReferenceMigrate { ActionID = 1, Reference = 2 });
        writer.PutUserPreferences(new eTonaUserPreferenceMigrate { ID = 1 });
        writer.FinishWriter();

        // Properties the test never set, such as ClientFirstName and LastReceivedUpdate, are
        // stored as NULL and read back as DBNull.Value.
        Assert.Equal(new object[] { 7L, "Acme", DBNull.Value, new DateTime(2020, 1, 2), DBNull.Value },
            Query("eTONA.sdf", "SELECT ID, ManufacturerName, ClientFirstName, ClosedDate, LastReceivedUpdate FROM Trans").Single());
        Assert.Equal(new byte[] { 9 }, Query("eTONA.sdf", "SELECT AddressBlob FROM Addresses").Single()[0]);
        // Every other kind of record yields exactly one row in its table.
        foreach (string table in new[] { "TransItem", "StatusUpdate", "Notification", "Account", "TransmitFailure",
            "OrderItemDetails", "Action", "ActionReferences", "UserPreferences" })
            Assert.Single(Query("eTONA.sdf", "SELECT * FROM " + table));
    }

    [Fact]
    public void eTonaWriterSwitchesIdentityInsertOffWhenAnInsertFails()
    {
        eTonaNoah4SqlServerCompactWriter writer = new eTonaNoah4SqlServerCompactWriter();
        writer.PrepareWriter();
        writer.PutNotification(new eTonaNotificationMigrate { ID = 1 });
        // A second insert with the same ID throws.
        Assert.ThrowsAny<Exception>(() => writer.PutNotification(new eTonaNotificationMigrate { ID = 1 }));
        // Only one table may have IDENTITY_INSERT on, so this fails if Notification's was left on.
        writer.PutAccount(new eTonaAccountMigrate { ID = 2 });
        writer.FinishWriter();
        // The Account row with ID 2 is the only one, which shows the insert after the failure went
        // through.
        Assert.Single(Query("eTONA.sdf", "SELECT * FROM Account"));
    }

    /// <summary>Runs a program and waits for it; what it writes to stderr is dropped.</summary>
    static void Run(string program, string arguments)
    {
        using (Process process = Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardError = true }))
            process.WaitForExit();
    }

    [Fact]
    public void eTonaWriterThrowsWhenTheOldDatabaseCannotBeDeleted()
    {
        eTonaNoah4SqlServerCompactWriter writer = new eTonaNoah4SqlServerCompactWriter();
        writer.PrepareWriter();
        writer.PutTransaction(new eTonaTransMigrate { ID = 1 });
        writer.FinishWriter();
        // A read-only folder keeps a user from deleting the file, an immutable file (chattr needs
        // root) keeps root from it.
        Run("chmod", "555 \"PRIVEVEX Shared\"");
        Run("chattr", "+i \"PRIVEVEX Shared/eTONA.sdf\"");
        try
        {
            // A new writer's PrepareWriter on the existing file must throw
            // UnauthorizedAccessException, because the file cannot be deleted.
            Assert.Throws<UnauthorizedAccessException>(() => new eTonaNoah4SqlServerCompactWriter().PrepareWriter());
        }
        finally
        {
            // Restores the file and the folder, so that Dispose can delete them even when the
            // assert failed.
            Run("chattr", "-i \"PRIVEVEX Shared/eTONA.sdf\"");
            Run("chmod", "755 \"PRIVEVEX Shared\"");
        }
    }

    [Fact]
    public void eTonaWriterDeleteAndCompactDeletesTheRows()
    {
        eTonaNoah4SqlServerCompactWriter writer = new eTonaNoah4SqlServerCompactWriter();
        writer.PrepareWriter();
        writer.PutTransaction(new eTonaTransMigrate { ID = 1 });
        writer.PutActionReference(new eTonaActionReferenceMigrate { ActionID = 1, Reference = 2 });
        // DeleteAndCompact removes the rows already written by the same writer before
        // FinishWriter.
        writer.DeleteAndCompact();
        writer.FinishWriter();
        Assert.Empty(Query("eTONA.sdf", "SELECT * FROM Trans"));
        Assert.Empty(Query("eTONA.sdf", "SELECT * FROM ActionReferences"));
    }

    [Fact]
    public void Noah4WriterStoresEveryKindAndKeepsItUntilDeleteAndCompact()
    {
        Noah4SqlServerCompactWriter writer = new Noah4SqlServerCompactWriter();
        writer.PrepareWriter();
        // A freshly prepared database reports no existing data.
        Assert.False(writer.HasDatabaseAlreadyData);
        // With IdentityInsertOn, the given IDs (3, 5, 6, 8) are stored as they are, unlike the
        // last test, where the database assigns them.
        writer.IdentityInsertOn = true;
        writer.PutUser(new UserMigrate { UserID = 3, Initials = "AB" });
        writer.PutUserSetup(new UserSetupMigrate { UserID = 3, ModuleID = 9 });
        writer.PutClient(new Noah4Patient { PatientID = 5, LastName = "Berg" });
        writer.PutClientSetup(new ClientSetupMigrate { PatientID = 5, ModuleID = 9 });
        writer.PutSession(new SessionMigrate { SessionID = 6, PatientID = 5 });
        writer.PutAction(new ActionMigrate { ActionID = 8, SessionID = 6, PublicData = new byte[] { 1, 2 } });
        writer.PutActionReference(new ActionReferenceMigrate { ActionID = 8, Reference = 8 });
        writer.PutUnBoundAction(new UnboundActionMigrate { UnboundActionID = 4 });
        writer.PutUnBoundActionReference(new UnBoundActionReferenceMigrate { UnboundActionID = 4, Reference = 8 });
        writer.PuteTonaPreferences(new eTonaPreferencesMigrate { UserID = 3, KeyExt = 1 });
        writer.FinishWriter();

        Assert.Equal(new object[] { 5L, DBNull.Value, "Berg", DBNull.Value },
            Query("NoahSP.sdf", "SELECT PatientID, FirstName, LastName, DateOfBirth FROM Patients").Single());
        // ActionID comes back as long but SessionID as int. Object arrays are compared with
        // Equals, so the expected types must match exactly.
        Assert.Equal(new object[] { 8L, 6, new byte[] { 1, 2 }, DBNull.Value },
            Query("NoahSP.sdf", "SELECT ActionID, SessionID, PublicData, PrivateData FROM Actions").Single());
        foreach (string table in new[] { "Users", "UserSetups", "ClientSetups", "Sessions", "ActionReferences",
            "UnboundActions", "UnboundActionReferences", "eTonaPreferences" })
            Assert.Single(Query("NoahSP.sdf", "SELECT * FROM " + table));

        writer = new Noah4SqlServerCompactWriter();
        writer.PrepareWriter();
        // A second writer on the same file sees the rows left by the first.
        Assert.True(writer.HasDatabaseAlreadyData);
        writer.DeleteAndCompact();
        Assert.False(writer.HasDatabaseAlreadyData);
        writer.FinishWriter();
    }

    /// <summary>
    /// The only case: with automatic numbering on and a patient number of "120", the next generated
    /// PatientID must be 121. That is above both the largest stored ID (5) and the largest numeric
    /// patient number.
    /// </summary>
    [Theory]
    [InlineData(true, 121)]
    public void Noah4WriterReseedsPatientsAboveIdsAndAutomaticNumbers(bool autoNumbering, long nextId)
    {
        Noah4SqlServerCompactWriter writer = new Noah4SqlServerCompactWriter();
        writer.PrepareWriter();
        writer.IdentityInsertOn = true;
        writer.PutPatientNumbering(autoNumbering);
        writer.PutClient(new Noah4Patient { PatientID = 5, PatientNo = "120" });
        writer.FinishWriter();

        // Query is used here only to run the INSERT; the empty row array it returns is ignored.
        Query("NoahSP.sdf", "INSERT INTO Patients (PatientNo) VALUES ('new')");
        Assert.Equal(nextId, Query("NoahSP.sdf", "SELECT PatientID FROM Patients WHERE PatientNo = 'new'").Single()[0]);
    }

    [Fact]
    public void Noah4WriterLetsTheDatabaseMakeIdsWhenIdentityInsertIsOff()
    {
        Noah4SqlServerCompactWriter writer = new Noah4SqlServerCompactWriter();
        writer.PrepareWriter();
        // IdentityInsertOn keeps its default here, so the given UserID of 50 is ignored. The
        // repeated value causes no conflict, and the database numbers the rows 1 and 2.
        writer.PutUser(new UserMigrate { UserID = 50 });
        writer.PutUser(new UserMigrate { UserID = 50 });
        writer.FinishWriter();
        Assert.Equal(new[] { 1L, 2L }, Query("NoahSP.sdf", "SELECT UserID FROM Users").Select(r => (long)r[0]));
    }
}
