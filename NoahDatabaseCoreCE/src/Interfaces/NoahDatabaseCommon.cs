/*
 * Declares the two writer contracts a migration program drives. INoah4Writer takes the records
 * from NoahDataInterfaces and Noah4Patient one at a time through its Put methods, and
 * IeTONA4Writer takes the eTona records from CommonUtil.SharedCode.Structures the same way. Both
 * also expose CreateDatabase, DeleteAndCompact, PrepareWriter and FinishWriter, and report size
 * figures as doubles.
 */
using CommonUtil.SharedCode.Structures;
using NoahDataInterfaces;
using NoahDataInterfaces.Noah4.JSONDataInterface;
using NoahSystemCS_SharedLib;

namespace NoahDatabaseCommon
{
    /// <summary>What a migration program asks of a writer that fills a Noah 4 database.</summary>
    public interface INoah4Writer
    {
        void DeleteAndCompact();
        void CreateDatabase();
        /// <summary>
        /// The only read-write property; IeTONA4Writer has no such switch, nor ReseedTable,
        /// SpaceFactor or HasDatabaseAlreadyData.
        /// </summary>
        bool IdentityInsertOn { get; set; }
        void PrepareWriter();
        bool HasDatabaseAlreadyData { get; }
        void PutUser(UserMigrate user);
        void PutUserSetup(UserSetupMigrate usersetup);
        void PutClient(Noah4Patient client);
        void PutSession(SessionMigrate session);
        void PutAction(ActionMigrate action);
        void PutActionReference(ActionReferenceMigrate actionreference);
        void PutClientSetup(ClientSetupMigrate clientsetup);
        void PutUnBoundAction(UnboundActionMigrate unboundaction);
        void PutUnBoundActionReference(UnBoundActionReferenceMigrate unboundactionreference);
        void PuteTonaPreferences(eTonaPreferencesMigrate etonapreference);
        /// <summary>
        /// A single flag for the whole database, not one per patient.
        /// </summary>
        void PutPatientNumbering(bool IsAutoNumbering);
        /// <summary>
        /// Table and identity column are named by plain strings, so nothing at compile time checks
        /// them against the schema.
        /// </summary>
        void ReseedTable(string tablename, string IDname);
        void FinishWriter();
        void PutMigrationData(IUserSettings settings);
        double MaxDatabaseSize { get; }
        double DatabaseSizeFreeDiskSpace { get; }
        double SpaceFactor { get; }
    }

    /// <summary>What a migration program asks of a writer that fills an eTONA database.</summary>
    public interface IeTONA4Writer
    {
        void DeleteAndCompact();
        void CreateDatabase();
        void PrepareWriter();
        void PutTransaction(eTonaTransMigrate data);
        void PutTransItem(eTonaTransItemMigrate data);
        void PutStatusUpdate(eTonaStatusUpdateMigrate data);
        void PutNotification(eTonaNotificationMigrate data);
        void PutAccount(eTonaAccountMigrate data);
        void PutTransmitFailure(eTonaTransmitFailureMigrate data);
        void PutAddresse(eTonaAddressMigrate data);
        void PutOrderItemDetails(eTonaOrderItemDetailMigrate data);
        void PutAction(eTonaActionMigrate data);
        void PutActionReference(eTonaActionReferenceMigrate data);
        void PutUserPreferences(eTonaUserPreferenceMigrate data);
        void FinishWriter();
        double MaxDatabaseSize { get; }
        double DatabaseSizeFreeDiskSpace { get; }
    }
}
