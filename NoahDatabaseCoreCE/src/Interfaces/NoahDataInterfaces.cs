/*
 * Plain record classes, each only auto-properties with no logic, carry one row apiece from a
 * migration program into the Put methods of INoah4Writer. They cover users and their per-module
 * setups, sessions, actions with their references, per-patient setups, unbound actions, preference
 * blobs and patients. IUserSettings supplies the source database setting. Records relate only
 * through the integer IDs they carry, such as UserID, PatientID, SessionID and ModuleID, and
 * nothing here checks that those IDs match across records.
 */
using System;

// The Noah 4 records a migration program hands to Noah4SqlServerCompactWriter. A null string or
// byte[] and DateTime.MinValue are stored as NULL.
namespace NoahDataInterfaces
{
    public class UserMigrate
    {
        public int UserID { get; set; }
        public string Initials { get; set; }
        public string Name { get; set; }
    }

    /// <summary>A module's setup for one user.</summary>
    public class UserSetupMigrate
    {
        public int UserID { get; set; }
        public int ModuleID { get; set; }
        public byte[] Data { get; set; }
    }

    public class SessionMigrate
    {
        public int SessionID { get; set; }
        public int PatientID { get; set; }
        public DateTime SessionDate { get; set; }
    }

    /// <summary>
    /// Ties an action to a session, user and module by ID only; UnboundActionMigrate carries the
    /// same fields without SessionID and uses UnboundActionID as its key.
    /// </summary>
    public class ActionMigrate
    {
        public int ActionID { get; set; }
        public int SessionID { get; set; }
        public int UserID { get; set; }
        public int ModuleID { get; set; }
        public short DataTypeCode { get; set; }
        public short DataFmtCodeStd { get; set; }
        public short DataFmtCodePriv { get; set; }
        public DateTime CreateDate { get; set; }
        public string Description { get; set; }
        public byte[] PublicData { get; set; }
        public byte[] PrivateData { get; set; }
    }

    /// <summary>
    /// Holds a single Reference, so an action that references several others is handed over as
    /// several of these records sharing one ActionID.
    /// </summary>
    public class ActionReferenceMigrate
    {
        public int ActionID { get; set; }
        public int Reference { get; set; }
    }

    /// <summary>A module's setup for one patient.</summary>
    public class ClientSetupMigrate
    {
        public int PatientID { get; set; }
        public int ModuleID { get; set; }
        public byte[] Data { get; set; }
    }

    /// <summary>An action that belongs to no patient yet.</summary>
    public class UnboundActionMigrate
    {
        public int UnboundActionID { get; set; }
        public int UserID { get; set; }
        public int ModuleID { get; set; }
        public short DataTypeCode { get; set; }
        public short DataFmtCodeStd { get; set; }
        public short DataFmtCodePriv { get; set; }
        public DateTime CreateDate { get; set; }
        public string Description { get; set; }
        public byte[] PublicData { get; set; }
        public byte[] PrivateData { get; set; }
    }

    public class UnBoundActionReferenceMigrate
    {
        public int UnboundActionID { get; set; }
        public int Reference { get; set; }
    }

    /// <summary>
    /// Keyed by UserID together with KeyExt; Data is passed on as bytes with no structure declared
    /// here.
    /// </summary>
    public class eTonaPreferencesMigrate
    {
        public int UserID { get; set; }
        public int KeyExt { get; set; }
        public byte[] Data { get; set; }
    }
}

namespace NoahDataInterfaces.Noah4.JSONDataInterface
{
    /// <summary>
    /// Patient record in its own namespace, taken by INoah4Writer.PutClient; DateOfBirth is a
    /// non-nullable DateTime.
    /// </summary>
    public class Noah4Patient
    {
        public int PatientID { get; set; }
        public string PatientNo { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public DateTime DateOfBirth { get; set; }
    }
}

namespace NoahSystemCS_SharedLib
{
    /// <summary>The migration program's settings that the Noah 4 writer records.</summary>
    public interface IUserSettings
    {
        string SourceDatabase { get; }
    }
}
