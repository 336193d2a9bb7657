/*
 * Declares the calls a client core makes on the database server and the serializable module,
 * protocol and data-format descriptions it works with. Setup reads return a short status instead
 * of a value, and the data comes back through an out parameter. Unbound-action lookups hand back
 * their fields through a ref dictionary keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

// The interface of the database server the client core connects to. It is partial: each part
// holds the calls of one group of jobs.
namespace NoahServerProxy
{
    public partial interface INoahServer
    {
        /// <summary>
        /// Answers as long as the server runs; the keep-alive ping and IsNoahAlive use it.
        /// </summary>
        DateTime Ping();

        /// <summary>
        /// Registers a client core's event sink; returns the cookie the client passes back.
        /// </summary>
        int RegisterClient(string ComputerName, NoahServerLib.IServerEvents Events);

        void UnregisterClient(int Cookie);

        NoahDataObjects.Action[] GetActionCollection(int sessionId);

        /// <summary>
        /// Because dict is passed by ref, the implementation can replace the caller's dictionary,
        /// including with null, so read it again after the call.
        /// </summary>
        void ReestablishUnBoundAction(ref Dictionary<string, object> dict, byte[] PrivateData, byte[] PublicData);

        void GetUnBoundAction(ref Dictionary<string, object> dict, int Id, byte[] PrivateData, byte[] PublicData);

        void Remove(int Id);

        void Restore(int Id);

        ReadOnlyCollection<NoahDataObjects.UnBoundAction> GetArchivedUnBoundActions(int Id);

        void GetPatient(int InstanceID, int patientId, out NoahDataObjects.Patient patient);

        /// <summary>
        /// The short result is a status; the Constants class below names 0 as SUCCESS and 1 as
        /// NOT_FOUND.
        /// </summary>
        short GetPatientSetup(int InstanceID, Guid patientGuid, int moduleID, out byte[] setup);

        void UpdatePatientSetup(int InstanceID, Guid patientGuid, int moduleID, byte[] setup);

        short GetUserSetup(int InstanceID, string UserInitials, int ModuleID, out byte[] setup);

        void DeleteUserSetup(int InstanceID, string UserInitials, int ModuleID);

        void PutUserSetup(int InstanceID, string UserInitials, int ModuleID, byte[] setup);

        void GetUser(int InstanceID, string UserInitials, out NoahDataObjects.User user);

        NoahDataObjects.Manufacture[] GetManufactures();

        NoahDataObjects.ModuleCategory[] GetModuleCategories();

        NoahDataObjects.ActionCategory[] GetActionCategories();

        NoahDataObjects.DataType[] GetDataTypes();
    }

    /// <summary>
    /// The patient lock service of the server.
    /// </summary>
    public partial interface ILockPatient
    {
        void Lock(int InstanceID, int id);

        void Unlock(int InstanceID, int id);
    }

    /// <summary>
    /// This class shares its name with NoahDataObjects.Constants, so code that imports both
    /// namespaces must qualify which one it means.
    /// </summary>
    public static class Constants
    {
        public const short SUCCESS = 0;
        public const short NOT_FOUND = 1;
    }

    [Serializable]
    public class NoahManufacturerPerModule
    {
        /// <summary>
        /// The two numbers identify a module together; SubSelect, ModuleAlias and
        /// CanReplaceManModIds hold lists of such pairs.
        /// </summary>
        public int ManufacturerID;
        public int ManufactureModuleID;
    }

    [Serializable]
    public class NoahDataDescr
    {
        public short DataType;
        public short DataFmtStd;
    }

    [Serializable]
    public class NoahProtocol
    {
        public short Code;
        public NoahDataDescr[] DataTypes;
    }

    [Serializable]
    public class NoahModuleAlias
    {
        public NoahManufacturerPerModule ManModIds;
        /// <summary>
        /// This list, and the Protocols list and arrays of NoahModuleInstance, stay null until
        /// assigned, since nothing here initializes them.
        /// </summary>
        public List<NoahManufacturerPerModule> CanReplaceManModIds;
    }

    [Serializable]
    public class NoahModuleInstance
    {
        public int ModuleID;
        public string ModuleName;
        public int ModuleCategory;
        public int ManufactureModuleID;
        public int ManufacturerID;
        public string ClassPath;
        public string ButtonDLLPath;
        public string Version;
        public List<NoahProtocol> Protocols;
        public bool Show;
        public DateTime RegistrationDate;
        public NoahDataDescr[] ActionMake;
        public NoahDataDescr[] ActionShow;
        public NoahManufacturerPerModule[] SubSelect;
        public string HelpPath;
        public string PrintHandler;
        public string IMCServer;
        public string UnregistrationCmd;
        public NoahManufacturerPerModule[] ModuleAlias;
    }
}
