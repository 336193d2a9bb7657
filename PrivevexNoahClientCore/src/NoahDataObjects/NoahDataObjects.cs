/*
 * Declares the serializable data objects passed between the client core and the database server:
 * mostly public fields with no checks, plus enums, constants and process-wide settings. ActionData
 * holds an action's two data blocks, marks itself Modified whenever either is set, and clones
 * shallowly. Session keeps a static flag so that only the first caller in the process claims the
 * application cookie. Constants maps action data type codes to their names by array index.
 */
using System;
using System.Threading;

// The data objects exchanged with the database server. They cross the server link by value.
namespace NoahDataObjects
{
    /// <summary>
    /// SetClient and SetInc below move an ActionData to Modified; nothing in these classes sets
    /// Unchanged or Deleted.
    /// </summary>
    public enum DataObjectModelState
    {
        Unchanged,
        Modified,
        Deleted
    }

    /// <summary>
    /// Which data block of an action: the public (client) data or the private (INC) data.
    /// </summary>
    public enum DataFormat
    {
        Client,
        INC
    }

    public enum HIPAAActivityType
    {
        ActivityNotSpecified,
        ApplicationInitialized,
        InternalApplicationUsage,
        PatientCreated,
        PatientLoaded,
        AccessPHIWhenApplicationIdle,
        AccessPHIOnRequest,
        AccessPHIOnStart,
        CloseApplication,
        AccessTerminalIdle
    }

    /// <summary>
    /// Each name after the first joins an operation and the data it concerns with a double
    /// underscore, as in GetActionData__PrivateData.
    /// </summary>
    public enum HIPAAActivityInf
    {
        ActivityInfNotSpecified,
        AddActionData__ActionDataProvided,
        AddActionData__InputAAXML,
        GetActionData__PublicData,
        GetActionData__PrivateData,
        GetActionData__OutputAAString,
        GetActionData__OutputNAAString,
        GetActionImage__Image
    }

    /// <summary>
    /// The data blocks of an action and what the client holds of them.
    /// </summary>
    [Serializable]
    public class ActionData : ICloneable
    {
        public bool UpdateMetaInfoOnly;
        public DataObjectModelState ModelState;
        public bool Removed;
        public bool ClientAskForPublicData;
        public bool IncAskForPrivateData;
        /// <summary>
        /// Null means the block is absent, which HasClientData and Dump test; the same holds for
        /// IncData.
        /// </summary>
        public byte[] ClientData;
        public byte[] IncData;

        /// <summary>
        /// Any assignment marks the object Modified, even a null or the array already held, and
        /// nothing in this class resets it.
        /// </summary>
        public void SetClient(byte[] data)
        {
            ClientData = data;
            ModelState = DataObjectModelState.Modified;
        }

        public void SetInc(byte[] data)
        {
            IncData = data;
            ModelState = DataObjectModelState.Modified;
        }

        /// <summary>
        /// Only null counts as no data, so an empty array still returns true.
        /// </summary>
        public bool HasClientData()
        {
            return ClientData != null;
        }

        public bool HasIncData()
        {
            return IncData != null;
        }

        public void Dump(string Title)
        {
            // For example, Dump("Saved") on a modified object with a 12-byte client block and no
            // INC block writes "Saved: Modified removed=False client=12 inc=-1", where -1 marks an
            // absent block.
            System.Diagnostics.Trace.WriteLine(Title + ": " + ModelState + " removed=" + Removed
                + " client=" + (ClientData == null ? -1 : ClientData.Length)
                + " inc=" + (IncData == null ? -1 : IncData.Length));
        }

        public object Clone()
        {
            // The clone is shallow: it shares the ClientData and IncData arrays, so changing bytes
            // inside one array shows in both objects, while SetClient or SetInc on one object
            // replaces only that object's reference.
            return MemberwiseClone();
        }
    }

    /// <summary>
    /// The manufacturer whose module wrote the data of an action.
    /// </summary>
    [Serializable]
    public class DataManConf
    {
        public int ManufacturerID;
    }

    [Serializable]
    public class Action
    {
        public int ID;
        public DateTime CreateDate;
        public DateTime LastModifiedDate;
        public int SessionID;
        public int UserID;
        public string UserInitials;
        public int ModuleID;
        public string Description;
        public short DeviceType;
        public short DataTypeCode;
        public short DataFmtStd;
        public short DataFmtExt;
        public bool Removed;
        public bool Hidden;
        public DateTime ActionGroup;
        public int[] ReferencedActionIDs;
        public ActionData ActionData = new ActionData();
        public DataManConf DataManConf = new DataManConf();
    }

    [Serializable]
    public class UnBoundAction
    {
        public int Id;
        public DateTime CreateDate;
        public DateTime LastModifiedDate;
        public int UserID;
        public string UserInitials;
        public int ModuleID;
        public string Description;
        public short DeviceType;
        public short DataTypeCode;
        public short DataFmtStd;
        public short DataFmtExt;
        public byte[] PrivateData;
        public byte[] PublicData;
        public bool Removed;
        public bool Hidden;
        public DateTime ActionGroup;
        public int[] ReferencedActionIDs;

        public UnBoundAction()
        {
        }

        public UnBoundAction(int Id, DateTime CreateDate, DateTime LastModifiedDate, int UserID, string UserInitials, int ModuleID, string Description, short DeviceType, short DataTypeCode, short DataFmtStd, short DataFmtExt, byte[] PrivateData, byte[] PublicData, bool Removed, bool Hidden, DateTime ActionGroup)
        {
            this.Id = Id;
            this.CreateDate = CreateDate;
            this.LastModifiedDate = LastModifiedDate;
            this.UserID = UserID;
            this.UserInitials = UserInitials;
            this.ModuleID = ModuleID;
            this.Description = Description;
            this.DeviceType = DeviceType;
            this.DataTypeCode = DataTypeCode;
            this.DataFmtStd = DataFmtStd;
            this.DataFmtExt = DataFmtExt;
            this.PrivateData = PrivateData;
            this.PublicData = PublicData;
            this.Removed = Removed;
            this.Hidden = Hidden;
            this.ActionGroup = ActionGroup;
        }

        public void GetData(out int Id, out DateTime CreateDate, out DateTime LastModifiedDate, out int UserID, out string UserInitials, out int ModuleID, out string Description, out short DeviceType, out short DataTypeCode, out short DataFmtStd, out short DataFmtExt, out byte[] PrivateData, out byte[] PublicData, out bool Removed, out bool Hidden, out DateTime ActionGroup)
        {
            Id = this.Id;
            CreateDate = this.CreateDate;
            LastModifiedDate = this.LastModifiedDate;
            UserID = this.UserID;
            UserInitials = this.UserInitials;
            ModuleID = this.ModuleID;
            Description = this.Description;
            DeviceType = this.DeviceType;
            DataTypeCode = this.DataTypeCode;
            DataFmtStd = this.DataFmtStd;
            DataFmtExt = this.DataFmtExt;
            PrivateData = this.PrivateData;
            PublicData = this.PublicData;
            Removed = this.Removed;
            Hidden = this.Hidden;
            ActionGroup = this.ActionGroup;
        }
    }

    [Serializable]
    public class Session
    {
        public int ID;
        public int PatientID;
        public DateTime CreateDate;

        /// <summary>
        /// This is 0 until the first CreateApplicationCookie call sets it to 1. It is static, so it
        /// is shared across the AppDomain, and nothing here sets it back.
        /// </summary>
        private static int ApplicationCookie = 0;

        /// <summary>
        /// True for the first client application of this process, which then owns the cookie.
        /// </summary>
        public static bool CreateApplicationCookie()
        {
            // Interlocked.Exchange writes 1 and returns the old value in one atomic step. Among
            // concurrent callers exactly one sees 0 and gets true, and every later call gets
            // false.
            return Interlocked.Exchange(ref ApplicationCookie, 1) == 0;
        }
    }

    [Serializable]
    public class Patient
    {
        public int ID;
        public short ActivePatient;
        public string Address1;
        public string Address2;
        public string Address3;
        public DateTime BirthDate;
        public string City;
        public string PatientNo;
        public string Country;
        public string CreatedBy;
        public DateTime CreateDate;
        public string EMail;
        public string FirstName;
        public short Gender;
        public string HomeTelephone;
        public string Insurance1;
        public string Insurance2;
        public string LastName;
        public string MiddleName;
        public string MobilePhone;
        public Guid PatientGUID;
        public string Referral;
        public string Salutation;
        public int SessionCount;
        public string SSNumber;
        public string Title;
        public string PostalCode;
        public string Physician;
        public string Province;
        public string WorkTelephone;
        public string Other1;
        public string Other2;
    }

    [Serializable]
    public class User
    {
        public int ID;
        public string UserInitials;
        public string UserName;
        public DateTime CreateDate;
    }

    /// <summary>
    /// One record of the HIPAA log; DateTime is in ticks.
    /// </summary>
    [Serializable]
    public class HIPAALogRec
    {
        /// <summary>
        /// This field is a long named DateTime, so inside this class the bare name DateTime means
        /// the field, and System.DateTime must be written to reach the type.
        /// </summary>
        public long DateTime;
        public string UserInitials;
        public string ComputerName;
        public string PatientFirstName;
        public string PatientLastName;
        public int PatientNo;
        public HIPAAActivityType ActivityType;
        public HIPAAActivityInf ActivityInf;
        public short ActionDataTypeCode;
        public int NoahVersionMajorPart;
        public int NoahVersionMinorPart;
        public int NoahVersionBuildPart;
        public int NoahVersionPrivatePart;
        public string Notes;
        /// <summary>
        /// This is typed as object, so whatever is assigned must itself be serializable for the
        /// record to serialize.
        /// </summary>
        public object ProprietaryData;
    }

    [Serializable]
    public class Manufacture
    {
        public int Code;
        public string Name;
    }

    [Serializable]
    public class ModuleCategory
    {
        public int Code;
        public string Name;
        public int Cardinality;
    }

    [Serializable]
    public class ActionCategory
    {
        public int Code;
        public string Name;
        public string Description;
        public int Ear;
        public string IconPath;
    }

    [Serializable]
    public class DataType
    {
        public short DataTypeCode;
        public short[] DataFormatTypeStd;
    }

    /// <summary>
    /// A client core connected to the server: where it runs and its current patient (0: none).
    /// </summary>
    [Serializable]
    public class ConnectedClient
    {
        public string ComputerName;
        public string IPAddress;
        public int ProcessID;
        public int PatientID;
    }

    /// <summary>
    /// The name of an action data type code.
    /// </summary>
    [Serializable]
    public class AType
    {
        public string Name;

        public AType(string name)
        {
            Name = name;
        }
    }

    public static class Constants
    {
        /// <summary>
        /// The codes index ActionDataTypes: code 3 gives the entry named AAString, and code 0 gives
        /// null, so test for null before reading Name. A code above 6 or below 0 throws
        /// IndexOutOfRangeException.
        /// </summary>
        public const int ActionDataTypeCodeZero = 0;
        public const int ActionDataTypeCodeNoahPublicData = 1;
        public const int ActionDataTypeCodeNoahPrivateData = 2;
        public const int ActionDataTypeCodeAnnotationFormatAAString = 3;
        public const int ActionDataTypeCodeNAAString = 4;
        public const int ActionDataTypeCodeImageApp_BMP = 5;
        public const int ActionDataTypeCodeImageApp_TIF = 6;

        /// <summary>
        /// Names of the action data type codes, indexed by the code.
        /// </summary>
        public static readonly AType[] ActionDataTypes =
        {
            null, new AType("NoahPublicData"), new AType("NoahPrivateData"), new AType("AAString"),
            new AType("NAAString"), new AType("ImageApp_BMP"), new AType("ImageApp_TIF")
        };

        /// <summary>
        /// Module ID of the actions setup, the highest module ID a user setup is kept for.
        /// </summary>
        public const int ActionsModuleId = 2;

        /// <summary>
        /// These are mutable static settings shared by the whole process, and nothing here
        /// synchronizes access to them.
        /// </summary>
        public static bool CreateMissingSetup = false;
        public static bool GuestAccount = false;
        public static string MMFPath;
        public static string clientUserName;
    }
}
