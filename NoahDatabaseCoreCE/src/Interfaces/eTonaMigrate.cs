/*
 * Plain record classes, each only auto-properties, carry one row apiece of the eTona tables into
 * the matching Put methods of IeTONA4Writer. They cover transactions and their items, status
 * updates, notifications, accounts, transmit failures, addresses, order item details, actions,
 * action references and user preferences. Records point at each other only by integer IDs:
 * TransactionID in an item or failure, ItemID and ActionID in a status update, and
 * OrderItemDetailsID in a transaction or item. Nothing here checks that a referenced record
 * exists.
 */
using System;

// The eTONA records a migration program hands to eTonaNoah4SqlServerCompactWriter. A null string
// or byte[] and DateTime.MinValue are stored as NULL.
namespace CommonUtil.SharedCode.Structures
{
    /// <summary>
    /// Keeps manufacturer and client names as text next to ClientID, so the names are stored with
    /// the transaction itself; RecipientAdr and UpdatesAdr are raw bytes, like
    /// eTonaAddressMigrate.AddressBlob.
    /// </summary>
    public class eTonaTransMigrate
    {
        public int ID { get; set; }
        public int ActionID { get; set; }
        public int State { get; set; }
        public int Status { get; set; }
        public string ManufacturerName { get; set; }
        public int ClientID { get; set; }
        public bool Orphan { get; set; }
        public string ClientFirstName { get; set; }
        public string ClientLastName { get; set; }
        public int UserType { get; set; }
        public string NoahUserName { get; set; }
        public int OrderType { get; set; }
        public string DataFile { get; set; }
        public byte[] RecipientAdr { get; set; }
        public byte[] UpdatesAdr { get; set; }
        public DateTime ClosedDate { get; set; }
        public int CreatedByModuleID { get; set; }
        public DateTime LastReceivedUpdate { get; set; }
        public int OrderItemDetailsID { get; set; }
    }

    public class eTonaTransItemMigrate
    {
        public int ID { get; set; }
        public int ActionID { get; set; }
        public int TransactionID { get; set; }
        public int CurrentStatus { get; set; }
        public int ItemType { get; set; }
        public string FileName { get; set; }
        public string FilePath { get; set; }
        public string DataFile { get; set; }
        public DateTime LastReceivedUpdate { get; set; }
        public int OrderItemDetailsID { get; set; }
    }

    public class eTonaStatusUpdateMigrate
    {
        public int ID { get; set; }
        public int ActionID { get; set; }
        public int ItemID { get; set; }
        public int Status { get; set; }
        public bool HighImportance { get; set; }
        public bool WaitingTransmit { get; set; }
        public string Message { get; set; }
        public int AcknowledgeID { get; set; }
        public bool Acknowledged { get; set; }
    }

    /// <summary>
    /// DBGuid is a Guid, as in eTonaActionMigrate and eTonaUserPreferenceMigrate, while UserID and
    /// ActionID stay integers.
    /// </summary>
    public class eTonaNotificationMigrate
    {
        public int ID { get; set; }
        public Guid DBGuid { get; set; }
        public int UserID { get; set; }
        public int ActionID { get; set; }
        public int NotifType { get; set; }
    }

    public class eTonaAccountMigrate
    {
        public int ID { get; set; }
        public Guid WEBID { get; set; }
        public int ManufacturerID { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>
    /// One record sums up a run of failures through FailureCounts, FirstFailure and LastFailure;
    /// like eTonaTransMigrate, it copies manufacturer and client names as text.
    /// </summary>
    public class eTonaTransmitFailureMigrate
    {
        public int ID { get; set; }
        public int TransactionID { get; set; }
        public int RecordID { get; set; }
        public int FailureType { get; set; }
        public int FailureCode { get; set; }
        public int FailureCounts { get; set; }
        public DateTime FirstFailure { get; set; }
        public DateTime LastFailure { get; set; }
        public bool Closed { get; set; }
        public string ManufacturerName { get; set; }
        public string ClientFirstName { get; set; }
        public string ClientLastName { get; set; }
        public DateTime ReattempUntil { get; set; }
        public string Details { get; set; }
        public bool Notify { get; set; }
    }

    public class eTonaAddressMigrate
    {
        public int ID { get; set; }
        public byte[] AddressBlob { get; set; }
    }

    public class eTonaOrderItemDetailMigrate
    {
        public int ID { get; set; }
        public string ShippingService { get; set; }
        public string TrackingNumber { get; set; }
        public string URL { get; set; }
    }

    /// <summary>
    /// Carries the action fields of ActionMigrate plus DevTypeCode, DBGuid, ClientID with an Orphan
    /// flag, Updated, Removed and Hidden flags, and LastModifiedDate. Its ActionGroup is a
    /// DateTime, not an ID.
    /// </summary>
    public class eTonaActionMigrate
    {
        public int ID { get; set; }
        public Guid DBGuid { get; set; }
        public int ClientID { get; set; }
        public bool Orphan { get; set; }
        public bool Updated { get; set; }
        public int ActionID { get; set; }
        public int SessionID { get; set; }
        public DateTime CreateDate { get; set; }
        public DateTime LastModifiedDate { get; set; }
        public int UserID { get; set; }
        public int ModuleID { get; set; }
        public short DevTypeCode { get; set; }
        public short DataTypeCode { get; set; }
        public short DataFmtCodeStd { get; set; }
        public short DataFmtCodePriv { get; set; }
        public string Description { get; set; }
        public byte[] PublicData { get; set; }
        public byte[] PrivateData { get; set; }
        public bool Removed { get; set; }
        public bool Hidden { get; set; }
        public DateTime ActionGroup { get; set; }
    }

    /// <summary>
    /// Same shape as ActionReferenceMigrate: one Reference per record.
    /// </summary>
    public class eTonaActionReferenceMigrate
    {
        public int ActionID { get; set; }
        public int Reference { get; set; }
    }

    /// <summary>
    /// The same UserID, KeyExt and Data as eTonaPreferencesMigrate, plus its own ID and a DBGuid.
    /// </summary>
    public class eTonaUserPreferenceMigrate
    {
        public int ID { get; set; }
        public Guid DBGuid { get; set; }
        public int UserID { get; set; }
        public int KeyExt { get; set; }
        public byte[] Data { get; set; }
    }
}
