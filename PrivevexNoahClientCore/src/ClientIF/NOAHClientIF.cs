/*
 * Interfaces through which client applications call the client core. INoahClient carries the
 * operations on users, patients, sessions, actions, modules, converters, preferences, logging and
 * connections, while IAction, IPatient, ISession, IUser and the other object interfaces describe
 * what those calls return. Initialize or Initialize2 hands back an InstanceID through an out
 * parameter, and nearly every member of every interface takes that number as its first argument;
 * Uninitialize takes it back. Object fields are read through methods taking InstanceID rather than
 * through properties.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;

// The interfaces the client core implements and hands to client applications. Each holds the
// public methods of the class that implements it.
namespace Privevex.Noah.ClientIF
{
    /// <summary>
    /// Calls that report more than one result use out parameters next to a returned bool or
    /// NCRCode, as SetCurrentPatient, LockPatient and ConnectModule do.
    /// </summary>
    public interface INoahClient
    {
        List<IModule> GetModules(int InstanceID);
        List<IManufacture> GetManufatures(int InstanceID);
        List<IActionCategory> GetActionCategories(int InstanceID);
        List<IModuleCategory> GetModuleCategories(int InstanceID);
        List<IActionConverter> GetActionConverters(int InstanceID);
        List<IDataType> GetDataTypes(int InstanceID);
        List<IProtocol> GetProtocols(int InstanceID);
        List<IModuleAlias> GetModuleAliases(int InstanceID);
        IPatient CurrentPatient(int InstanceID);
        /// <summary>
        /// SetCurrentPatient, LockPatient and LockPatientForDelete all report a bool plus
        /// LockedByUserID; UnlockPatient returns only a bool.
        /// </summary>
        bool SetCurrentPatient(int InstanceID, int PatientID, out int LockedByUserID);
        bool StartNoahGUI(int InstanceID);
        void ModulesCanSetPatient(int InstanceID, bool Enable);
        /// <summary>
        /// Takes an array of patient IDs and returns a single PatientID through out, while
        /// GetPatientIDsByInfo goes from an untyped PatientInfo object to an array of IDs.
        /// </summary>
        bool SetPatientIDByInfo(int InstanceID, int[] PatientIDs, out int PatientID);
        /// <summary>
        /// Both validators return a bool and write text into resultString, which is passed by ref
        /// so the caller's string can be replaced.
        /// </summary>
        bool ValidateXMLFormatAction(int InstanceID, byte[] data, Int16 dataType, Int16 dataFmt, ref String resultString);
        bool ValidateXMLAudiogramFormat(int InstanceID, byte[] data, ref String resultString);
        int GetNumberOfConnectedNoahClients(int InstanceID);
        bool GetPatientIDsByInfo(int InstanceID, Object PatientInfo, out int[] PatientIDs);
        bool LockPatient(int InstanceID, int PatientID, out int LockedByUserID);
        bool LockPatientForDelete(int InstanceID, int PatientID, out int LockedByUserID);
        bool UnlockPatient(int InstanceID, int PatientID);
        void DumpPatientLocks(int InstanceID);
        /// <summary>
        /// Timing comes back as two raw tick counts, ElapsedTicks and FrequencyTicks;
        /// SetNetPerfThreshold takes an int of milliseconds, while Threshold here is a double.
        /// </summary>
        void NetPerf(int InstanceID, int PacketSize, double Threshold, out long ElapsedTicks, out long FrequencyTicks);
        void SetNetPerfThreshold(int InstanceID, int ThresholdMilliSecs);
        int GetNetPerfThreshold(int InstanceID);
        IUser CurrentUser(int InstanceID);
        IUser GetSetCurrentUser(int InstanceID);
        bool SetCurrentUser(int InstanceID, int userID);
        bool LogoffCurrentUser(int InstanceID);
        /// <summary>
        /// Both Handle methods take the object by ref as Object, so the call can replace the
        /// caller's reference.
        /// </summary>
        void HandleNoahDataObjectWrapper(int InstanceID, ref Object noahDataObjectWrapper);
        void HandleNoahEngineDataObject(int InstanceID, ref Object noahEngineDataObject);
        Object NoahCallContext(int InstanceID);
        void SetNoahCallContext(int InstanceID, Object o);
        void SendNotification(int InstanceID, Object Notification);
        bool IsNoahAlive(int InstanceID);
        /// <summary>
        /// Put and Delete take PatientID, manufactureID and the identification string together,
        /// while the lookup goes by string and manufacturer and returns all matching PatientIDs as
        /// an array.
        /// </summary>
        void PutPatientIdentification(int InstanceID, int PatientID, int manufactureID, String identification);
        void GetPatientFromIdentification(int InstanceID, String identification, int manufactureID, out int[] PatientIDs);
        /// <summary>
        /// GetPatientSetupForCompanyModules takes only a moduleId, GetPatientsSetup takes a
        /// patientId as well; both return PatientSetup arrays.
        /// </summary>
        PatientSetup[] GetPatientSetupForCompanyModules(int InstanceID, int moduleId);
        PatientSetup[] GetPatientsSetup(int InstanceID, int patientId, int moduleId);
        void DeletePatientIdentification(int InstanceID, int PatientID, int manufactureID, String identification);
        string ServerLocation(int InstanceID);
        bool ConnectedToLocalHost(int InstanceID);
        NOAHConnectionState ConnectionState(int InstanceID);
        /// <summary>
        /// Preferences are raw bytes keyed by preferenceID; SetPreference takes allowUpdate as a
        /// separate flag beside the data.
        /// </summary>
        void GetPreference(int InstanceID, int preferenceID, out byte[] preference);
        void SetPreference(int InstanceID, int preferenceID, byte[] preference, bool allowUpdate);
        /// <summary>
        /// Initialize2 and Initialize take the same parameters and return the new InstanceID
        /// through the last, out parameter; ServerTCPPort is nullable, so null may be passed.
        /// EventFct is an NCEventDelegate, the same type NCEventAdd registers;
        /// NCEventRemoveInstance hands back a Thread through out.
        /// </summary>
        void Initialize2(NCEventDelegate EventFct, string ServerName, int? ServerTCPPort, NoahAppType ConnectType, Object CallbackFct, UInt32 WinSesID, String WinUserName, String FullAppPath, out int InstanceID);
        void Initialize(NCEventDelegate EventFct, string ServerName, int? ServerTCPPort, NoahAppType ConnectType, Object CallbackFct, UInt32 WinSesID, String WinUserName, String FullAppPath, out int InstanceID);
        void Uninitialize(int InstanceID);
        List<IAction> GetActionCollection(int InstanceID, int moduleID);
        String GetLanguageFilesDir(int InstanceID);
        int GetLanguageID(int InstanceID);
        void ChangeLanguageID(int InstanceID, int languageID);
        int GetRegionID(int InstanceID);
        void ChangeRegionID(int InstanceID, int regionID);
        ISession GetCurrentSession(int InstanceID);
        ISession GetLatestSession(int InstanceID);
        /// <summary>
        /// Takes every patient field as its own parameter, with gender as a short; the new
        /// patient's ID is not returned.
        /// </summary>
        void PutPatient(int InstanceID, String PatientNo, String createdBy, String firstName, String lastName, String middleName, String address1, String address2, String city, String province, String postalCode, String homeTelephone, String workTelephone, String physician, String referral, String insurance1, String insurance2, short gender, DateTime birthDate);
        List<IPatient> QueryPatient(int InstanceID, String firstName, String middleName, String lastName, DateTime birthDate);
        NoahVersion GetServerVersion(int InstanceID);
        DatabaseBlobs GetDatabaseBlobs(int InstanceID);
        string GetDbAssemblyName(int InstanceID);
        void GetLicenseInfo(int InstanceID, out Object licenseInfo);
        void PutNewStorage(int InstanceID, String stgName);
        void GetNoahUser(int InstanceID, int userID, out IUser userEx);
        void GetNoahUserIDList(int InstanceID, out int[] userIDList);
        /// <summary>
        /// Returns a bool plus the new actionID and a sessionID through out; refActionIDs lists the
        /// actions the new one references.
        /// </summary>
        bool AddAction(int InstanceID, String description, Int16 deviceType, Int16 dataFmtStd, Int16 dataFmtExt, int moduleID, Int16 dataTypeCode, byte[] publicData, byte[] privateData, int[] refActionIDs, bool hidden, DateTime actionGroup, out int actionID, out int sessionID);
        /// <summary>
        /// Takes one array per AddAction parameter, read together by position, and refActionIDss is
        /// an array of arrays so each action has its own references. The new IDs come back in
        /// actionIDs, but a single sessionID is returned for the whole batch.
        /// </summary>
        bool AddActions(int InstanceID, String[] descriptions, Int16[] deviceTypes, Int16[] dataFmtStds, Int16[] dataFmtExts, int[] moduleIDs, Int16[] dataTypeCodes, byte[][] publicDatas, byte[][] privateDatas, int[][] refActionIDss, bool[] Hiddens, DateTime[] actionGroups, out int[] actionIDs, out int sessionID);
        /// <summary>
        /// Adds createDate at the front and places hidden and actionGroup after the out parameters,
        /// unlike AddAction's order.
        /// </summary>
        bool AddNonCurrentAction(int InstanceID, DateTime createDate, String description, Int16 deviceType, Int16 dataFmtStd, Int16 dataFmtExt, int moduleID, Int16 dataTypeCode, byte[] publicData, byte[] privateData, int[] refActionIds, out int actionId, out int sessionId, bool hidden, DateTime actionGroup);
        /// <summary>
        /// Counts through one method with the bool selectUnBoundActionArchive, while the lists come
        /// from two methods, GetArchivedActions and GetArchivedUnBoundActions.
        /// </summary>
        int GetArchivedActionsCount(int InstanceID, int actionId, bool selectUnBoundActionArchive);
        List<IAction> GetArchivedActions(int InstanceID, int actionId);
        /// <summary>
        /// Takes no IDs beyond InstanceID and returns archived actions grouped in a dictionary
        /// keyed by int.
        /// </summary>
        Dictionary<int, List<IAction>> GetArchivedActionsForPatient(int InstanceID);
        List<IUnBoundAction> GetArchivedUnBoundActions(int InstanceID, int actionId);
        /// <summary>
        /// Mirrors AddAction but returns no bool and no session ID, matching IUnBoundAction, which
        /// has no SessionID.
        /// </summary>
        void AddUnBoundAction(int InstanceID, String description, Int16 deviceType, Int16 dataFmtStd, Int16 dataFmtExt, int moduleID, Int16 dataTypeCode, byte[] publicData, byte[] privateData, int[] refActionIDs, bool hidden, DateTime actionGroup, out int actionID);
        IUnBoundAction GetUnBoundAction(int InstanceID, int actionID);
        void PurgeUnBoundAction(int InstanceID, int actionID, Int16 DataTypeCode);
        List<IUnBoundAction> GetUnBoundActions(int InstanceID);
        void CheckPendingNotifications(int InstanceID);
        bool LockRquest(int InstanceID, int PatientID, int actionID);
        NCRCode IMCRequest(int InstanceID, int IMCServerID, int IMCPatientID, object IMCPatient);
        void RevokeIMCRequest(int InstanceID, int moduleID);
        /// <summary>
        /// Returns an NCRCode plus a TableHandle through out; DisconnectModule takes that handle
        /// back, and IRunningModuleDescr reports the same TableHandle beside each ModuleID.
        /// </summary>
        NCRCode ConnectModule(int InstanceID, int ModuleID, bool PrintHandler, out Object IMCClient, out int TableHandle);
        NCRCode DisconnectModule(int InstanceID, int TableHandle);
        /// <summary>
        /// RegisterModule2 and RegisterModule3 take identical parameters; RegisterModule4 adds
        /// Version and ExePath in place of CLSID and drops SubSelect. UnregisterModule names a
        /// module by the same ManufactureID and ManufactureModuleID pair.
        /// </summary>
        bool RegisterModule2(int InstanceID, int ManufactureID, int ManufactorModuleID, string ModuleName, int ModuleCategory, string CLSID, string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, List<IProtocol> Protocols, List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias, string IMCServer, string UninstallCmd);
        bool RegisterModule3(int InstanceID, int ManufactureID, int ManufactorModuleID, string ModuleName, int ModuleCategory, string CLSID, string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, List<IProtocol> Protocols, List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias, string IMCServer, string UninstallCmd);
        bool RegisterModule4(int InstanceID, int ManufactureID, int ManufactorModuleID, string ModuleName, string Version, int ModuleCategory, string ExePath, string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, List<IProtocol> Protocols, List<IManufacModulIds> ModuleAlias, string IMCServer, string UninstallCmd);
        bool UnregisterModule(int InstanceID, int ManufactureID, int ManufactureModuleID);
        List<IRunningModuleDescr> GetRunningModules(int InstanceID);
        /// <summary>
        /// UnregisterActionConverter takes the same DataType, FromDataFmt, ToDataFmt and
        /// ValidateFlag, without VersionType and CLSIDorPath.
        /// </summary>
        bool RegisterActionConverter(int InstanceID, NoahVersionType VersionType, string CLSIDorPath, Int16 DataType, Int16 FromDataFmt, Int16 ToDataFmt, bool ValidateFlag);
        bool UnregisterActionConverter(int InstanceID, Int16 DataType, Int16 FromDataFmt, Int16 ToDataFmt, bool ValidateFlag);
        bool RegisterNoahApp(int InstanceID, string CompanyName, string AppName, NoahAppType AppType, string ExePath, string ExeStartIn, string CmdLineArgs);
        /// <summary>
        /// RegisterNoahApp, SetPreferredNoahApp and UnregisterNoahApp all identify an app by
        /// CompanyName and AppName.
        /// </summary>
        bool SetPreferredNoahApp(int InstanceID, string CompanyName, string AppName, NoahAppType PreferredAppType, string ExePath, bool OnlyIfNotSet);
        bool UnregisterNoahApp(int InstanceID, string CompanyName, string AppName);
        /// <summary>
        /// ModulesExported comes back as a List&lt;string&gt; through out; ExcludeModulesIDs is an
        /// input list of module IDs.
        /// </summary>
        void ClientRegistryEntriesToRepository(int InstanceID, string SettingsPath, string ServerName, int[] ExcludeModulesIDs, out List<string> ModulesExported);
        string SettingsCollectingDump(int InstanceID, Utility.SettingsCollection sc, bool DumpToLogFile);
        string NoahRepositoryDump(int InstanceID, bool DumpToLogFile);
        /// <summary>
        /// All three close calls carry RunningModuleHandle; CloseModuleAccept answers for that
        /// handle with the bool Accept.
        /// </summary>
        void CloseModule(int InstanceID, int RunningModuleID, int RunningModuleHandle);
        void CloseModuleRequest(int InstanceID, int ModuleID, int RunningModuleHandle);
        bool CloseModuleAccept(int InstanceID, bool Accept, int RunningModuleHandle);
        NCRCode LegalToStartModule(int InstanceID, int ModuleID);
        string GetManufactureName(int InstanceID, int ManufactureID);
        /// <summary>
        /// Takes the dataTypeCode with a from and a to format and returns converted bytes;
        /// IAction.ConvertData does the same for one action given only the target format.
        /// </summary>
        byte[] ConvertPublicData(int InstanceID, Int16 dataTypeCode, Int16 fromFormat, Int16 toFormat, byte[] publicData);
        List<IConnection> GetConnections(int InstanceID);
        List<INoahApp> GetNoahApps(int InstanceID);
        DateTime NoahServerTime(int InstanceID);
        void HIPAALogEnable(int InstanceID, bool Enable);
        bool HIPAALogEnabled(int InstanceID);
        /// <summary>
        /// Patient names and ID go in as separate fields beside an untyped ProprietaryData object,
        /// which IHIPAALogRec returns as object.
        /// </summary>
        void HIPAALogAddRec(int InstanceID, HIPAAActivityType ActivityType, HIPAAActivityInf ActivityInf, Int16 ActionDataTypeCode, String PatientFirstName, String PatientLastName, int PatientID, String Notes, Object ProprietaryData);
        /// <summary>
        /// ObjNextRec is passed by ref, so the call reads what the caller holds and can replace it
        /// before returning; StartDT and StopDT are passed with it.
        /// </summary>
        List<IHIPAALogRec> HIPAALogRetrieveRecs(int InstanceID, ref object ObjNextRec, DateTime StartDT, DateTime StopDT);
        /// <summary>
        /// Returns each field as its own out array; DateTimeC is the only array of DateTime values,
        /// while the parameter named DateTime is a String array.
        /// </summary>
        void HIPAALogRetrieveAsStrings(int InstanceID, ref object ObjNextRec, DateTime StartDT, DateTime StopDT, out DateTime[] DateTimeC, out String[] DateTime, out String[] NoahUser, out String[] ComputerName, out String[] Patient, out String[] ActivityType, out String[] ActivityInf, out String[] NoahVersion, out String[] Notes, out Object[] ProprietaryData);
        bool GetUserIDFromUserManager(int InstanceID, out int UserID);
        /// <summary>
        /// Request takes a Timeout and RequestIfRunning does not; Retrieve returns the same four
        /// values plus More through out parameters.
        /// </summary>
        void NoahConsoleActionRequest(int InstanceID, NoahConsoleAction Action, NoahConsoleActionIcon Icon, string Text, int Timeout);
        void NoahConsoleActionRequestIfRunning(int InstanceID, NoahConsoleAction Action, NoahConsoleActionIcon Icon, string Text);
        void NoahConsoleActionRetrieve(int InstanceID, out NoahConsoleAction Action, out NoahConsoleActionIcon Icon, out string Text, out int Timeout, out bool More);
        void RequestNoahClientsToDisconnect(int InstanceID);
        void MsgToAllNoahClients(int InstanceID, bool ExcludeRequester, String Msg);
        string GetPathToNetworkTool(int InstanceID);
        void NCEventAdd(int InstanceID, NCEventDelegate EventFct);
        void NCEventRemoveInstance(int InstanceID, out Thread EventThread);
        List<IConnectedClientInfo> GetConnectedClientInfo(int InstanceID);
        void RegisterDatabaseInterface(int InstanceID, string file);
        /// <summary>
        /// Factory methods for the descriptor interfaces: IDataDescrCreate and
        /// IManufacModulIdsCreate take Int16 codes, and IProtocolCreate takes a Code and a list of
        /// IDataDescr.
        /// </summary>
        IDataDescr IDataDescrCreate(int InstanceID, Int16 DataType, Int16 DataFmtStd);
        IManufacModulIds IManufacModulIdsCreate(int InstanceID, Int16 ManufactiorId, Int16 ModuleId);
        IProtocol IProtocolCreate(int InstanceID, Int16 Code, List<IDataDescr> DataTypes);
        long TestFct(int InstanceID, TestType tt, int Aux);
        void EventTest(int InstanceID, Boolean EventToAll, NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, String Description);
    }

    /// <summary>
    /// Both methods take no InstanceID, unlike INoahClient. GetNoahClientDataNoConnectCall returns
    /// everything through out parameters and takes only SetTimeAllDisconnected in.
    /// CheckServerAvailabilityNoConnectCall uses a timeout of 2500 when none is passed.
    /// </summary>
    public interface IClientCore
    {
        void GetNoahClientDataNoConnectCall(out int CurrentUserID, out string CurentUserName, out int CurrentPatientID, out string CurrentPatientName, out string ServerName, bool SetTimeAllDisconnected, out bool ModulesCanSetPatient);
        bool CheckServerAvailabilityNoConnectCall(string server, int PortNo, int timeout = 2500);
    }

    /// <summary>
    /// Settings are keyed by a String Key and hold untyped Objects, so a caller has to cast what
    /// GetGlobalClientSettings returns.
    /// </summary>
    public interface ISettings
    {
        void SetGlobalClientSettings(int InstanceID, String Key, Object o);
        Object GetGlobalClientSettings(int InstanceID, String Key);
        void RemoveGlobalClientSettings(int InstanceID, String Key);
    }

    /// <summary>
    /// Base of the data-object interfaces; SetID lets a caller change an object's ID.
    /// </summary>
    public interface IBaseObject
    {
        int ID(int InstanceID);
        void SetID(int InstanceID, int ID);
    }

    /// <summary>
    /// ReferencedActionIDs is overloaded: one form takes only InstanceID and returns the IDs, the
    /// other takes an array and returns nothing. Retrieve returns every scalar field in one call
    /// through out parameters, leaving out the data blobs and references, which have their own
    /// methods.
    /// </summary>
    public interface IAction : IBaseObject
    {
        DateTime CreateDate(Int32 InstanceID);
        DateTime LastModifiedDate(Int32 InstanceID);
        Int32 SessionID(Int32 InstanceID);
        Int32 UserID(Int32 InstanceID);
        string UserInitials(Int32 InstanceID);
        Int32 ModuleID(Int32 InstanceID);
        string Description(Int32 InstanceID);
        Int16 DeviceType(Int32 InstanceID);
        Int16 DataTypeCode(Int32 InstanceID);
        Int16 DataFmtStd(Int32 InstanceID);
        Int16 DataFmtExt(Int32 InstanceID);
        byte[] PrivateData(Int32 InstanceID);
        void PutPrivateData(Int32 InstanceID, Byte[] Data);
        byte[] PublicData(Int32 InstanceID);
        void PutPublicData(Int32 InstanceID, Byte[] Data);
        bool IsRemoved(int InstanceID);
        void Remove(Int32 InstanceID);
        void Restore(Int32 InstanceID);
        bool Hidden(Int32 InstanceID);
        DateTime ActionGroup(Int32 InstanceID);
        Int32[] ReferencedActionIDs(Int32 InstanceID);
        void ReferencedActionIDs(Int32 InstanceID, Int32[] Data);
        void SetReferencedActionIDsNoEvent(Int32 InstanceID, Int32[] RefIds, bool SaveOnServer);
        /// <summary>
        /// Every parameter after description, the two byte arrays and refactionids is Nullable, so
        /// null may be passed for those fields; IUnBoundAction declares the same call with short?,
        /// int?, bool? and DateTime?.
        /// </summary>
        void Update(Int32 InstanceID, String description, Nullable<Int16> devicetype, Nullable<Int32> moduleid, Byte[] publicdata, Byte[] privatedata, Int32[] refactionids, Nullable<Int16> DataTypeCode, Nullable<Int16> DataFmtStd, Nullable<Int16> DataFmtExt, Nullable<Boolean> Hidden, Nullable<DateTime> actionGroup);
        void Purge(Int32 InstanceID);
        /// <summary>
        /// Returns concrete NoahDataObjects.Action objects in a ReadOnlyCollection, not IAction,
        /// while INoahClient.GetArchivedActions returns List&lt;IAction&gt;.
        /// </summary>
        ReadOnlyCollection<NoahDataObjects.Action> GetArchivedActions(Int32 InstanceID);
        void Retrieve(Int32 InstanceID,out Int32 Id,out DateTime CreateDate,out DateTime LastModifiedDate,out Int32 SessionID,out Int32 UserID,out string UserInitials,out int ModuleID,out string Description,out Int16 DeviceType, out Int16 DataTypeCode, out Int16 DataFmtStd, out Int16 DataFmtExt, out Boolean Removed, out Boolean Hidden, out DateTime ActionGroup);
        Byte[] ConvertData(Int32 InstanceID, Int16 toFormat);
    }

    /// <summary>
    /// ActionsIF returns the session's actions as IAction, GetAction picks one by actionID, and
    /// RemoveAction reports the outcome as a bool.
    /// </summary>
    public interface ISession : IBaseObject
    {
        void Log(int InstanceID, string Blancs);
        System.DateTime CreateDate(int InstanceID);
        int ActionCount(int InstanceID);
        List<IAction> ActionsIF(int InstanceID);
        IAction GetAction(int InstanceID, int actionID);
        void Purge(int InstanceID);
        bool RemoveAction(int InstanceID, int ActionID);
    }

    /// <summary>
    /// Reaches its sessions through SessionsIF and GetSession, and an action directly through
    /// GetAction. Refresh has two overloads, one with a patientId and one without.
    /// CheckPatientSetupChanged is the only member without an InstanceID.
    /// </summary>
    public interface IPatient : IBaseObject
    {
        void Log(int InstanceID, string Blancs);
        short ActivePatient(int InstanceID);
        string Address1(int InstanceID);
        string Address2(int InstanceID);
        string Address3(int InstanceID);
        DateTime BirthDate(int InstanceID);
        string City(int InstanceID);
        string PatientNo(int InstanceID);
        string Country(int InstanceID);
        string CreatedBy(int InstanceID);
        DateTime CreateDate(int InstanceID);
        string EMail(int InstanceID);
        string FirstName(int InstanceID);
        short Gender(int InstanceID);
        string HomeTelephone(int InstanceID);
        string Insurance1(int InstanceID);
        string Insurance2(int InstanceID);
        string LastName(int InstanceID);
        string MiddleName(int InstanceID);
        string MobilePhone(int InstanceID);
        Guid PatientGUID(int InstanceID);
        string PostalCode(int InstanceID);
        string Province(int InstanceID);
        string Physician(int InstanceID);
        string Referral(int InstanceID);
        string Salutation(int InstanceID);
        int SessionCount(int InstanceID);
        string SSNumber(int InstanceID);
        string Title(int InstanceID);
        string WorkTelephone(int InstanceID);
        string Other1(int InstanceID);
        string Other2(int InstanceID);
        void Refresh(int InstanceID, int patientId);
        /// <summary>
        /// Patient setup is raw bytes per moduleID; SetPatientSetup takes the same moduleID.
        /// </summary>
        byte[] GetPatientSetup(int InstanceID, int moduleID);
        void CheckPatientSetupChanged(bool FireEvent);
        void SetPatientSetup(int InstanceID, int moduleID, byte[] clientSetup);
        void Refresh(int InstanceID);
        List<ISession> SessionsIF(int InstanceID);
        ISession GetSession(int InstanceID,int SessionId);
        bool RemoveSession(int InstanceID, int SessionID);
        IAction GetAction(int InstanceID, int ActionID);
    }

    /// <summary>
    /// Has the same fields as IAction except SessionID, and adds UpdateObject and
    /// UpdateReferencedIDsFromServer, both taking an NCEventType.
    /// </summary>
    public interface IUnBoundAction : IBaseObject
    {
        System.DateTime CreateDate(int InstanceID);
        System.DateTime LastModifiedDate(int InstanceID);
        int UserID(int InstanceID);
        string UserInitials(int InstanceID);
        int ModuleID(int InstanceID);
        string Description(int InstanceID);
        short DeviceType(int InstanceID);
        short DataTypeCode(int InstanceID);
        short DataFmtStd(int InstanceID);
        short DataFmtExt(int InstanceID);
        byte[] PrivateData(int InstanceID);
        void PutPrivateData(int InstanceID, byte[] Data);
        byte[] PublicData(int InstanceID);
        void PutPublicData(int InstanceID, byte[] Data);
        bool IsRemoved(int InstanceID);
        void Remove(int InstanceID);
        void Restore(int InstanceID);
        bool Hidden(int InstanceID);
        DateTime ActionGroup(int InstanceID);
        int[] ReferencedActionIDs(int InstanceID);
        void ReferencedActionIDs(int InstanceID, int[] ReferencedActionIDs);
        void SetReferencedActionIDsNoEvent(int InstanceID, int[] RefIDs, bool SaveOnServer);
        void UpdateObject(int InstanceID, NCEventType EventType);
        void UpdateReferencedIDsFromServer(int InstanceID, NCEventType EventType);
        ReadOnlyCollection<NoahDataObjects.UnBoundAction> GetArchivedUnBoundActions(int InstanceID);
        byte[] ConvertData(int InstanceID, short toFormat);
        void Update(int InstanceID, string description, short? devicetype, int? moduleid, byte[] publicdata, byte[] privatedata, int[] refactionids, short? DataTypeCode, short? DataFmtStd, short? DataFmtExt, bool? Hidden, DateTime? actionGroup);
        void Retrieve(int InstanceID, out int Id, out DateTime CreateDate, out DateTime LastModifiedDate, out int UserID, out string UserInitials, out int ModuleID, out string Description, out short DeviceType, out short DataTypeCode, out short DataFmtStd, out short DataFmtExt, out bool Removed, out bool Hidden, out DateTime ActionGroup);
    }

    /// <summary>
    /// User setup is raw bytes per ModuleID with get, put and delete. UserSetupDeleted and
    /// UserSetupUpdated take the same ModuleID, and CheckUseretupChanged is the only member without
    /// an InstanceID.
    /// </summary>
    public interface IUser : IBaseObject
    {
        string UserInitials(int InstanceID);
        string UserName(int InstanceID);
        DateTime CreateDate(int InstanceID);
        void CheckUseretupChanged(bool FireEvent);
        byte[] GetUserSetup(int InstanceID, int ModuleID);
        void DeleteUserSetup(int InstanceID, int ModuleId);
        void PutUserSetup(int InstanceID, int ModuleID, byte[] newVal);
        void UserUpdated(int InstanceID);
        void UserSetupDeleted(int InstanceID, int ModuleID);
        void UserSetupUpdated(int InstanceID, int ModuleID);
    }

    /// <summary>
    /// Several getters return values the RegisterModule calls take as parameters, such as
    /// ButtonDLLPath, HelpPath, ActionMake, ActionShow and ModuleAlias; ExeType, RegistrationDate
    /// and Cardinality have no counterpart there.
    /// </summary>
    public interface IModule
    {
        NoahVersionType ExeType(Int32 InstanceID);
        string ModuleName(Int32 InstanceID);
        Int32 ModuleID(Int32 InstanceID);
        Int32 ModuleCategory(Int32 InstanceID);
        string Version(Int32 InstanceID);
        string ClassPath(Int32 InstanceID);
        string ButtonDLLPath(Int32 InstanceID);
        List<IProtocol> Protocols(Int32 InstanceID);
        bool Show(Int32 InstanceID);
        List<IDataDescr> ActionMake(Int32 InstanceID);
        List<IDataDescr> ActionShow(Int32 InstanceID);
        List<IManufacModulIds> SubSelect(Int32 InstanceID);
        string HelpPath(Int32 InstanceID);
        Int32 ManufactureModuleID(Int32 InstanceID);
        Int32 ManufacturerID(Int32 InstanceID);
        DateTime RegistrationDate(Int32 InstanceID);
        string IMCServer(Int32 InstanceID);
        string UnregistrationCmd(Int32 InstanceID);
        string PrintHandler(Int32 InstanceID);
        List<IManufacModulIds> ModuleAlias(Int32 InstanceID);
        Int32 Cardinality(Int32 InstanceID);
    }

    public interface IManufacture
    {
        int Code(int InstanceID);
        string Name(int InstanceID);
    }

    /// <summary>
    /// DateTime is a long here, and the version comes back as four separate int parts.
    /// </summary>
    public interface IHIPAALogRec
    {
        long DateTime(int InstanceID);
        string UserInitials(int InstanceID);
        string ComputerName(int InstanceID);
        string PatientFirstName(int InstanceID);
        string PatientLastName(int InstanceID);
        int PatientNo(int InstanceID);
        HIPAAActivityType ActivityType(int InstanceID);
        HIPAAActivityInf ActivityInf(int InstanceID);
        short ActionDataTypeCode(int InstanceID);
        int NoahVersionMajorPart(int InstanceID);
        int NoahVersionMinorPart(int InstanceID);
        int NoahVersionBuildPart(int InstanceID);
        int NoahVersionPrivatePart(int InstanceID);
        string Notes(int InstanceID);
        object ProprietaryData(int InstanceID);
    }

    public interface IDataType
    {
        short DataTypeCode(int InstanceID);
        short[] DataFormatTypeStd(int InstanceID);
    }

    public interface IDataDescr
    {
        short DataType(int InstanceID);
        short DataFmtStd(int InstanceID);
    }

    /// <summary>
    /// IDs are short here, though INoahClient's module calls take int for ManufactureID and
    /// ManufactureModuleID.
    /// </summary>
    public interface IManufacModulIds
    {
        short ManufactureID(int InstanceID);
        short ManufactureModuleID(int InstanceID);
    }

    public interface IRunningModuleDescr
    {
        int ModuleID(int InstanceID);
        int TableHandle(int InstanceID);
    }

    public interface IModuleCategory
    {
        System.String Name(int InstanceID);
        Int32 Code(int InstanceID);
        Int32 Cardinality(int InstanceID);
    }

    public interface IActionCategory
    {
        int Code(int InstanceID);
        string Description(int InstanceID);
        int Ear(int InstanceID);
        string IconPath(int InstanceID);
        string Name(int InstanceID);
    }

    public interface IProtocol
    {
        List<IDataDescr> DataTypes(Int32 InstanceID);
        Int16 Code(Int32 InstanceID);
    }

    /// <summary>
    /// One IManufacModulIds pair plus the list of pairs named by CanReplaceManModIds.
    /// </summary>
    public interface IModuleAlias
    {
        IManufacModulIds ManModIds(Int32 InstanceID);
        List<IManufacModulIds> CanReplaceManModIds(Int32 InstanceID);
    }

    /// <summary>
    /// Mirrors RegisterNoahApp's parameters, plus PreferredAppType and RegistrationDate.
    /// </summary>
    public interface INoahApp
    {
        string CompanyName(int InstanceID);
        string AppName(int InstanceID);
        NoahAppType AppType(int InstanceID);
        NoahAppType PreferredAppType(int InstanceID);
        DateTime RegistrationDate(int InstanceID);
        string ExePath(int InstanceID);
        string ExeStartIn(int InstanceID);
        string CmdLineArgs(int InstanceID);
    }

    public interface IConnectedClientInfo
    {
        string ComputerName(int InstanceID);
        string IPAddress(int InstanceID);
        int ProcessID(int InstanceID);
        int PatientID(int InstanceID);
    }

    /// <summary>
    /// The method named InstanceID takes the caller's InstanceID like every other member and
    /// returns an int of its own.
    /// </summary>
    public interface IConnection
    {
        int InstanceID(int InstanceID);
        NoahAppType ConnectType(int InstanceID);
        object ICallBackType(int InstanceID);
        DateTime ConnectTime(int InstanceID);
        uint WinSesID(int InstanceID);
        string WinUserName(int InstanceID);
        string FullPath(int InstanceID);
    }

    /// <summary>
    /// A registered action converter; it puts itself in front of the next converter of the chain.
    /// </summary>
    public interface IActionConverter
    {
        NoahDataInterfaces.IConvert NextConverterInChain(NoahDataInterfaces.IConvert next);
    }
}
