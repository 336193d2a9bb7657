using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Linq;
using System.ServiceProcess;
using System.Runtime.Remoting.Metadata.W3cXsd2001;
using System.Runtime.Remoting.Messaging;


using Microsoft.Win32;

using NoahDataObjects;

using NoahServerLib;
using NoahServerProxy;


using Privevex.Noah.ClientIF;
using Privevex.Utility;
using HIPAAActivityType = Privevex.Noah.ClientIF.HIPAAActivityType;
using HIPAAActivityInf = Privevex.Noah.ClientIF.HIPAAActivityInf;

using PRIVEVEX.Noah.CommonUtil;
using PrivevexEQATECLog;

namespace Privevex.Noah.ClientCore
{
    //
    // class NoahClient
    //
    // Implements the NOAH Client objects NoahClient and NOAHUti.
    // See interfaces INoahClient, IPatient, IManufacture, IUser, IModuleCategory, IModule, INoahApp, IConnection,
    // IDataType, ISession, IAction in NOAHClientIF.cs.
    //
    public class NoahClient : MarshalByRefObject, INoahClient, IClientCore, ISettings
    {
        // Timeout for joining event thread.
        const int EventThreadJoinTimeout = 5000;

        private ClientRoot m_Root;
        private NoahClientSingleton m_Singleton;
        /// <summary>
        /// This is static, so the flag is shared by every NoahClient in the process, not kept per
        /// instance.
        /// </summary>
        private static bool NoahDataLogged = false;
        /// <summary>
        /// This count is shared by all instances in the AppDomain, whatever InstanceID they use.
        /// </summary>
        private static int m_InstanceCount = 0;
        /// <summary>
        /// Here volatile covers the reference only. Every read sees the most recently stored boxed
        /// bool, but storing true or false puts a new boxed object in the field rather than
        /// changing the old one.
        /// </summary>
        private static volatile object AccessingPatientManager = false;
        /// <summary>
        /// This holds a boxed bool and is shared by all instances. Unlike the field above it is not
        /// volatile, so reads from another thread have no freshness guarantee.
        /// </summary>
        private static object ModuleConnecting = false;
        /// <summary>
        /// These events are static, so every client instance in the process waits on the same
        /// manager stop signal.
        /// </summary>
        private static AutoResetEvent UserManStopEvent = null;
        private static AutoResetEvent PatientManStopEvent = null;
        /// <summary>
        /// Both lock objects are static. Locking on them serializes connection setup and user
        /// changes across all instances, not just within one.
        /// </summary>
        private static object GetConnectionLock = new object();
        private static object SetUserLock = new object();
        /// <summary>
        /// This is the Windows session id, held per instance. The fields above are shared by all
        /// instances.
        /// </summary>
        uint m_WinSesID;


        /// <summary>
        /// An explicit static constructor, even an empty one, makes the runtime run the static
        /// field initializers exactly once, at the first use of the type. Without it they could run
        /// earlier than that.
        /// </summary>
        static NoahClient()
        {
        }

        public NoahClient()
        {
            m_Singleton = NoahClientSingleton.Instance;
            m_Root = m_Singleton.GetClientRoot(this);
        }

        // The modules registered in the settings file
        public List<IModule> GetModules(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.Modules.GetModules().ConvertAll<IModule>(m => m);
        }

        // The manufacturers of the server's reference data
        public List<IManufacture> GetManufatures(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetManufactures(InstanceID);
        }

        // The action categories of the server's reference data
        public List<IActionCategory> GetActionCategories(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetActionCategories(InstanceID);
        }

        // The module categories of the server's reference data
        public List<IModuleCategory> GetModuleCategories(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetModuleCategories(InstanceID);
        }

        // The action converters registered in the settings file
        public List<IActionConverter> GetActionConverters(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return RegistryBrowser.GetInstalledActionConverters();
        }

        // The data types of the server's reference data
        public List<IDataType> GetDataTypes(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetDataTypes(InstanceID);
        }

        // The protocols of the server's reference data
        public List<IProtocol> GetProtocols(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetProtocols(InstanceID);
        }

        // The aliases of the registered modules
        public List<IModuleAlias> GetModuleAliases(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetModuleAliases(InstanceID);
        }

        //
        // NoahClient CurrentPatient()
        //
        // Description:
        // Returns an instance containing data about the current patient.
        //
        public IPatient CurrentPatient(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.m_CurrentPatient;
        }

        //
        // NoahClient SetCurrentPatient(Integer PatientID, out Integer LockedByUserID)
        //
        // Description:
        // Sets the selected patient as the current patient for the current user.
        //
        // Arguments:
        // - PatientID (in) - The patient ID.
        // - LockedByUserID (out) - If the patient already is locked by another user, the user id of this user can be found in
        // this variable.
        //
        public bool SetCurrentPatient(int InstanceID, int PatientID, out int LockedByUserID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            LockedByUserID = 0;
            Connection caller = m_Root.GetConnection(InstanceID);
            if (caller != null && caller.m_ConnectType == NoahAppType.Module && !RegistryBrowser.ModulesCanSetPatient)
                return false;

            // The root holds the lock of the current patient for as long as it is current.
            Patient old = m_Root.m_CurrentPatient;
            bool locked = old != null && old.ID(InstanceID) == PatientID;
            if (!locked && !m_Root.LockPatient(m_Root.InstanceID, PatientID, false, out LockedByUserID))
                return false;
            NoahDataObjects.Patient p;
            Global.g_NoahServer.GetPatient(InstanceID, PatientID, out p);
            if (p == null)
            {
                if (!locked)
                    m_Root.UnlockPatient(m_Root.InstanceID, PatientID);
                return false;
            }
            Patient patient = new Patient(InstanceID, p);
            m_Root.m_CurrentPatient = patient;
            if (old != null && !locked)
                m_Root.UnlockPatient(m_Root.InstanceID, old.ID(InstanceID));

            m_Root.FireEventToAll(0, NCEventType.ncPatientChanged, PatientID, 0, 0, 0, m_Root.CurrentUserID, 0, null);
            HIPAALogAddRec(InstanceID, HIPAAActivityType.PatientLoaded, HIPAAActivityInf.ActivityInfNotSpecified, 0, p.FirstName, p.LastName, PatientID, null, null);
            // A patient manager that sets the patient has answered SetPatientIDByInfo.
            if (caller != null && caller.m_ConnectType == NoahAppType.PatientManager && PatientManStopEvent != null)
                PatientManStopEvent.Set();
            return true;
        }

        //
        // NoahClient StartNoahGUI()
        //
        // Description:
        // Opens the NOAH GUI.
        //
        public bool StartNoahGUI(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return StartManager(InstanceID, NoahAppType.NoahGUI, null, null);
        }

        //
        // NoahClient ModulesCanSetPatient(Boolean Enable)
        //
        // Description:
        // Controls whether the user can change the current patient from the Noah GUI.
        //
        public void ModulesCanSetPatient(int InstanceID, bool Enable)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            RegistryBrowser.ModulesCanSetPatient = Enable;
            RegistryBrowser.ClientSettingsSave();
        }

        //
        // NoahClient SetPatientIDByInfo(Integer[] PatientIDs, out Integer PatientID)
        //
        // Description:
        // Selects a patient from the given patient IDs.
        //
        public bool SetPatientIDByInfo(int InstanceID, int[] PatientIDs, out int PatientID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            PatientID = 0;
            // One caller at a time has the patient manager choose.
            if (PatientIDs == null || PatientIDs.Length == 0 || (bool)AccessingPatientManager)
                return false;
            AccessingPatientManager = true;
            try
            {
                return SetPatientIDByInfo2(InstanceID, PatientIDs, out PatientID);
            }
            finally
            {
                AccessingPatientManager = false;
            }
        }

        // One ID is made current at once; of several, the patient manager makes the user's choice
        // current.
        private bool SetPatientIDByInfo2(int InstanceID, int[] PatientIDs, out int PatientID)
        {
            int LockedByUserID;
            PatientID = 0;
            if (PatientIDs.Length == 1)
            {
                if (!SetCurrentPatient(InstanceID, PatientIDs[0], out LockedByUserID))
                    return false;
            }
            else
            {
                m_Root.m_PatientIDsToChoose = PatientIDs;
                PatientManStopEvent = new AutoResetEvent(false);
                RequestApplicationToReadMsg(InstanceID, NoahAppType.PatientManager, null);
                if (!WaitResetEvent(ref PatientManStopEvent, NoahAppType.PatientManager))
                    return false;
            }
            PatientID = m_Root.CurrentPatientID;
            return PatientID != 0;
        }

        //
        // NoahClient ValidateXMLFormatAction(array<Byte> data, Int16 dataType, Int16 dataFmt, ref String resultString);
        //
        // Description: Validates the XML format for the different Categories of action, based on the data type.
        //
        // Arguments:
        // - data, (in) This is the data that is given by the user to the NOAH system.
        // - dataType, (in) This the type of data that is used in the NOAH System (Audiogram, Image, ABR, ...).
        // - dataFmt, (in) The dataFmt determines in which "NOAH XML" version the data is.
        // - resultString, (ref) The String that is returned to the caller.
        //
        public bool ValidateXMLFormatAction(int InstanceID, byte[] data, Int16 dataType, Int16 dataFmt, ref String resultString)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return ActionXmlSchemas.Validate(data, dataType, dataFmt, out resultString);
        }

        //
        // NoahClient ValidateXMLAudiogramFormat(Byte[] data, ref String resultString);
        //
        // Description: Validates the XML format for the Audiogram Action Category.
        //
        public bool ValidateXMLAudiogramFormat(int InstanceID, byte[] data, ref String resultString)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return ValidateXMLFormatAction(InstanceID, data, ActionXmlSchemas.AudiogramDataType, ActionXmlSchemas.AudiogramXmlFmt, ref resultString);
        }


        //
        // NoahClient GetNumberOfConnectedNoahClients()
        //
        // Description: Returns the number of currently connected NoahClients.
        //
        public int GetNumberOfConnectedNoahClients(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetConnectedClients().Length;
        }

        //
        // NoahClient GetPatientIDsByInfo(PatientInfo PatientInfo, out Integer[] PatientIDs)
        //
        // Description:
        // Returns the patient IDs of the patients, who satisfy the PatientInfo criteria.
        // PatientInfo is a NoahDataObjects.Patient with the fields to match set. False when none does.
        //
        public bool GetPatientIDsByInfo(int InstanceID, Object PatientInfo, out int[] PatientIDs)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            try
            {
                return GetPatientIDsByInfo2(InstanceID, PatientInfo, out PatientIDs);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("NoahClient.GetPatientIDsByInfo: " + e.Message);
                PatientIDs = new int[0];
                return false;
            }
        }

        private bool GetPatientIDsByInfo2(int InstanceID, Object PatientInfo, out int[] PatientIDs)
        {
            PatientIDs = Global.g_NoahServer.QueryPatients(InstanceID, (NoahDataObjects.Patient)PatientInfo).Select(p => p.ID).ToArray();
            return PatientIDs.Length > 0;
        }


        //
        // NoahClient LockPatient(Integer PatientID, out Integer LockedByUserID)
        //
        // Description
        // Locks the given patient for this client.
        //
        // Arguments:
        // - PatientID (in) - The patient ID of the patient to lock.
        // - LockedByUserID (out) - If the patient already is locked by another user, the user id of this user can be found in
        // this variable.
        //
        public bool LockPatient(int InstanceID, int PatientID, out int LockedByUserID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.LockPatient(InstanceID, PatientID, false, out LockedByUserID);
        }


        //
        // NoahClient LockPatientForDelete (Integer PatientID, out Integer LockedByUserID)
        //
        // Description:
        // Locks a patient for deleting the patient.
        //
        public bool LockPatientForDelete(int InstanceID, int PatientID, out int LockedByUserID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.LockPatient(InstanceID, PatientID, true, out LockedByUserID);
        }


        //
        // NoahClient UnlockPatient (Integer PatientID)
        //
        // Description:
        // Unlocks a locked patient.
        //
        public bool UnlockPatient(int InstanceID, int PatientID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.UnlockPatient(InstanceID, PatientID);
        }
        //
        // void NoahClient.DumpPatientLocks()
        //
        // Dumps the patient locks data structure for debugging purposes.
        //
        public void DumpPatientLocks(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            System.Diagnostics.Trace.WriteLine("Patient locks:" + Environment.NewLine + Global.g_LockPatient.DumpPatientLocks());
        }

        //
        // void NetPerf(Integer PacketSize, Double Threshold, out Int64 ElapsedTicks, out Int64 FrequencyTicks)
        //
        // Description
        // Test the performance of the client/server connection.
        //
        // Arguments:
        // PacketSize (in) - Size of dummy packet transfered in both directions
        // Threshold (in) - Threshold for the transfer time
        // ElapsedTicks (out) - Elapsed ticks
        // FrequencyTicks (out) - Tick frequency
        //
        public void NetPerf(int InstanceID, int PacketSize, double Threshold, out long ElapsedTicks, out long FrequencyTicks)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            byte[] packet = new byte[PacketSize];
            System.Diagnostics.Stopwatch sw = System.Diagnostics.Stopwatch.StartNew();
            Global.g_NoahServer.NetPerfEcho(packet);
            sw.Stop();
            ElapsedTicks = sw.ElapsedTicks;
            FrequencyTicks = System.Diagnostics.Stopwatch.Frequency;
            if (sw.Elapsed.TotalMilliseconds > Threshold)
                System.Diagnostics.Trace.WriteLine("NetPerf: " + PacketSize + " bytes each way took " + sw.Elapsed.TotalMilliseconds + " ms, threshold " + Threshold + " ms");
        }

        //
        // void SetNetPerfThreshold(Integer ThresholdMilliSecs)
        //
        // Description:
        // Sets the threshold for logging of long data transfer times.
        //
        public void SetNetPerfThreshold(int InstanceID, int ThresholdMilliSecs)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            RegistryBrowser.NetPerfThreshold = ThresholdMilliSecs;
            RegistryBrowser.ClientSettingsSave();
        }

        //
        // NoahClient GetNetPerfThreshold()
        //
        // Returns the current threshold value.
        //
        public int GetNetPerfThreshold(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return RegistryBrowser.NetPerfThreshold;
        }

        //
        // IUser NoahClient.CurrentUser()
        //
        // Return value:
        // The current user instance.
        //
        public IUser CurrentUser(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.m_CurrentUser;
        }

        //
        // IUser NoahClient.GetSetCurrentUser()
        //
        // Return value:
        // The user instance.
        //
        public IUser GetSetCurrentUser(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // With no current user the user manager is asked for one.
            if (m_Root.m_CurrentUser == null)
                SetUser(InstanceID);
            return m_Root.m_CurrentUser;
        }


        //
        // NoahClient SetCurrentUser(Integer userID)
        //
        // Description:
        // Sets the selected user as current user.
        //
        public bool SetCurrentUser(int InstanceID, int userID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahDataObjects.User u = Global.g_NoahServer.GetUserByID(InstanceID, userID);
            if (u == null)
                return false;
            m_Root.m_CurrentUser = new User(u);
            m_Root.FireEventToAll(0, NCEventType.ncUserChanged, userID, 0, 0, 0, userID, 0, u.UserName);
            // A user manager that sets the user has answered GetUserIDFromUserManager.
            Connection caller = m_Root.GetConnection(InstanceID);
            if (caller != null && caller.m_ConnectType == NoahAppType.UserManager && UserManStopEvent != null)
                UserManStopEvent.Set();
            return true;
        }

        //
        // NoahClient LogoffCurrentUser()
        //
        // Description:
        // Logs off the current user.
        //
        public bool LogoffCurrentUser(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // The current patient was the user's: it goes first.
            m_Root.ClearPatient();
            m_Root.m_CurrentUser = null;
            m_Root.FireEventToAll(0, NCEventType.ncUserChanged, 0, 0, 0, 0, 0, 0, null);
            return true;
        }


        //
        // void HandleNoahDataObjectWrapper(ref NoahDataObjectWrapper noahDataObjectWrapper)
        //
        // Arguments
        // - noahDataObjectWrapper (ref) NoahDataObjectWrapper received by NOAHEventProc
        //
        // A server data object in it (action, session, unbound action, patient) is replaced by its client object.
        //
        public void HandleNoahDataObjectWrapper(int InstanceID, ref Object noahDataObjectWrapper)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            noahDataObjectWrapper = m_Root.ToClientObject(InstanceID, noahDataObjectWrapper);
        }
        //
        // void HandleNoahEngineDataObject(ref NoahEngineDataObject noahEngineDataObject)
        //
        // Arguments
        // noahEngineDataObject (ref) The NoahEngineDataObject received by NOAHEventProc
        //
        // A server data object in it is replaced by its client object, as in HandleNoahDataObjectWrapper.
        //
        public void HandleNoahEngineDataObject(int InstanceID, ref Object noahEngineDataObject)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            noahEngineDataObject = m_Root.ToClientObject(InstanceID, noahEngineDataObject);
        }

        // Get the noah call context object of the instance.
        public Object NoahCallContext(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetCallContext(InstanceID);
        }

        // Set the noah call context object of the instance.
        public void SetNoahCallContext(int InstanceID, Object o)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.SetCallContext(InstanceID, o);
        }

        // Sends a Notification object (a server event, INotifyEventArgs) to the connected noah clients.
        public void SendNotification(int InstanceID, Object Notification)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Global.g_NoahServer.SendNotification((INotifyEventArgs)Notification);
        }

        #region GeneralManager
        public bool IsNoahAlive(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahServerProxyManager proxy = Global.g_NoahServerProxy;
            return proxy != null && proxy.Ping();
        }
        #endregion GeneralManager


        //
        // NoahClient PutPatientIdentification(Integer PatientID, Integer manufactureID, String identification)
        //
        // Adds an alternative identification to a patient.
        //
        // Arguments:
        // PatientID (in) - Primary patient identification
        // manufactureID (in) - Manufacture identification
        // identification (in) - Alternative patient identification
        //
        public void PutPatientIdentification(int InstanceID, int PatientID, int manufactureID, String identification)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Global.g_NoahServer.PutPatientIdentification(InstanceID, PatientID, manufactureID, identification);
        }

        //
        // NoahClient GetPatientFromIdentification(String identification, Integer manufactureID, out Integer[] PatientIDs)
        //
        // Retrieves patients having a specified alternative patient identification.
        //
        // Arguments:
        // identification (in) - Alternative patient identification
        // manufactureID (in) - Manufacture identification
        // PatientIDs (out) - Identifiers of patients having the specified alternative identification
        //
        public void GetPatientFromIdentification(int InstanceID, String identification, int manufactureID, out int[] PatientIDs)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            PatientIDs = Global.g_NoahServer.GetPatientFromIdentification(InstanceID, identification, manufactureID);
        }

        // The current patient's setups of every module of the module's manufacturer.
        public PatientSetup[] GetPatientSetupForCompanyModules(int InstanceID, int moduleId)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            int patientId = m_Root.CurrentPatientID;
            if (patientId == 0)
                return new PatientSetup[0];
            return Global.g_NoahServer.GetPatientSetups(InstanceID, patientId, moduleId, true);
        }

        // The setups of the patient (of every patient for 0) for the module.
        public PatientSetup[] GetPatientsSetup(int InstanceID, int patientId, int moduleId)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return Global.g_NoahServer.GetPatientSetups(InstanceID, patientId, moduleId, false);
        }

        // NoahClient DeletePatientIdentification( Integer PatientID,  Integer manufactureID,  String identification)
        //
        // Deletes an alternative identification for the specified patient and manufacture.
        //
        // Arguments:
        //
        // PatientID (in) - Patient identifier
        // manufactureID (in) - Identifier of manufacture owning the identification
        // identification  - External patient identification
        //
        public void DeletePatientIdentification(int InstanceID, int PatientID, int manufactureID, String identification)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Global.g_NoahServer.DeletePatientIdentification(InstanceID, PatientID, manufactureID, identification);
        }

        // NoahClient ServerLocation() Retrieves a string describing the server location
        public string ServerLocation(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahServerProxyManager proxy = Global.g_NoahServerProxy;
            return proxy == null ? null : proxy.ServerName + ":" + proxy.ServerTCPPort;
        }

        // NoahClient ConnectedToLocalHost()
        //
        // Returns True if database server is running locally.
        public bool ConnectedToLocalHost(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahServerProxyManager proxy = Global.g_NoahServerProxy;
            IPAddress addr = proxy == null ? null : ResolveIP(proxy.ServerName);
            return addr != null && (IPAddress.IsLoopback(addr) || Dns.GetHostAddresses(Dns.GetHostName()).Contains(addr));
        }

        public NOAHConnectionState ConnectionState(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahServerProxyManager proxy = Global.g_NoahServerProxy;
            return Global.g_NoahServer != null && proxy != null && proxy.Connected ? NOAHConnectionState.Connected : NOAHConnectionState.NotConnected;
        }



        //
        // NoahClient GetPreference(Integer preferenceID, out Byte[] preference)
        //
        // Gets the specified preference.
        //
        // Arguments:
        // preferenceID (in) - ID of requested preference
        // preference (out) - Preference
        //
        public void GetPreference(int InstanceID, int preferenceID, out byte[] preference)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // null when the preference was never set.
            preference = Global.g_NoahServer.GetPreference(preferenceID);
        }

        //
        // NoahClient SetPreference(Integer preferenceID, array<Byte> preference, Boolean allowUpdate)
        //
        // Sets the specified preference.
        //
        // Arguments:
        // preferenceID (in) - ID of the preference
        // preference (in) - Preference
        // allowUpdate (in) - Allow update of a preference already in database.
        //
        public void SetPreference(int InstanceID, int preferenceID, byte[] preference, bool allowUpdate)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (!Global.g_NoahServer.SetPreference(preferenceID, preference, allowUpdate))
                System.Diagnostics.Trace.WriteLine("SetPreference: preference " + preferenceID + " exists and allowUpdate is false; kept");
        }

        // Waits until the application started for AppType has connected as AppType; false when it
        // does not in time.
        private bool ReqManagerToConnect(int InstanceID, NoahAppType AppType)
        {
            AutoResetEvent resetEvent = null;
            return GetConnection(InstanceID, AppType, true, ref resetEvent) != null;
        }
        private CmdLineBusinessAPI.AppToConnectType ToAppToConnectType(int InstanceID, NoahAppType AppType)
        {
            switch (AppType)
            {
                case NoahAppType.NoahGUI:
                    return CmdLineBusinessAPI.AppToConnectType.NoahGUI;
                case NoahAppType.UserManager:
                    return CmdLineBusinessAPI.AppToConnectType.UserManager;
                case NoahAppType.PatientManager:
                    return CmdLineBusinessAPI.AppToConnectType.PatientManager;
                case NoahAppType.Console:
                    return CmdLineBusinessAPI.AppToConnectType.Console;
            }
            return CmdLineBusinessAPI.AppToConnectType.None;
        }




        // void StartManager(Int32 AppType)
        //
        // Start UserManager or PatientManager.
        // It is the program the settings name for AppType, started unless one is connected already,
        // with a command line telling it to connect as AppType. Returns when it has connected.
        //
        // Arguments:
        //     AppType (in) - UserManager or PatientManager
        //     ModuleID (in) - Id of module
        //     StartMinimized (in) - How should managers start
        //
        private bool StartManager(int InstanceID, NoahAppType AppType, int? ModuleID, bool? StartMinimized)
        {
            AutoResetEvent resetEvent = null;
            if (GetConnection(InstanceID, AppType, false, ref resetEvent) != null)
                return true;
            string path = RegistryBrowser.ManagerPath(AppType);
            if (String.IsNullOrEmpty(path))
            {
                System.Diagnostics.Trace.WriteLine("NoahClient.StartManager: no program is configured for " + AppType);
                return false;
            }
            string args = "/AppToConnect:" + ToAppToConnectType(InstanceID, AppType);
            if (ModuleID.HasValue)
                args += " /ModuleID:" + ModuleID.Value;
            if (StartMinimized == true)
                args += " /Minimized";
            try
            {
                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(path, args) { UseShellExecute = false });
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("NoahClient.StartManager: " + path + ": " + e.Message);
                return false;
            }
            return ReqManagerToConnect(InstanceID, AppType);
        }


        // Waits for the answer of the manager of AppType; false when none comes in time.
        private bool WaitResetEvent(ref AutoResetEvent resetEvent, NoahAppType AppType)
        {
            if (resetEvent == null)
                resetEvent = new AutoResetEvent(false);
            if (resetEvent.WaitOne(ClientRoot.ManagerTimeout))
                return true;
            System.Diagnostics.Trace.WriteLine("NoahClient: no answer from the " + AppType);
            return false;
        }

        //
        // NoahClient GetConnection(Integer AppType)
        //
        // Description:
        // Returns a connection to the NOAH DBs.
        //
        // Arguments:
        //
        // AppType (in) - Windows app, NOAH GUI, User Manager, Patient Manager or Module
        // ExpectManagerToRun (in) - the application was started: wait until it connects
        // resetEvent (ref) - the event the application's answer sets, made here when missing
        //
        private IConnection GetConnection(int InstanceID, NoahAppType AppType, bool ExpectManagerToRun, ref AutoResetEvent resetEvent)
        {
            if (resetEvent == null)
                resetEvent = new AutoResetEvent(false);
            lock (GetConnectionLock)
            {
                Connection c = m_Root.GetConnection(AppType);
                for (DateTime end = DateTime.Now.AddMilliseconds(ClientRoot.ManagerTimeout); c == null && ExpectManagerToRun && DateTime.Now < end; c = m_Root.GetConnection(AppType))
                    Thread.Sleep(100);
                return c;
            }
        }

        // void RequestApplicationToReadMsg(Int16 AppType, Boolean? StartMinimized)
        //
        // Arguments:
        // AppType (in) - NOAH GUI, User Manager or Patient Manager
        // StartMinimized - How should managers start
        //
        // The application, started if it does not run, is called back through the NCEventDelegate it
        // gave Initialize as CallbackFct: ncMessage from InstanceID, with the patient IDs to choose
        // from (comma-separated) as the description for the patient manager.
        //
        private void RequestApplicationToReadMsg(int InstanceID, NoahAppType AppType, bool? StartMinimized)
        {
            AutoResetEvent resetEvent = null;
            IConnection c = GetConnection(InstanceID, AppType, false, ref resetEvent);
            if (c == null && StartManager(InstanceID, AppType, null, StartMinimized))
                c = GetConnection(InstanceID, AppType, false, ref resetEvent);
            NCEventDelegate callback = c != null ? c.ICallBackType(InstanceID) as NCEventDelegate : null;
            if (callback == null)
            {
                System.Diagnostics.Trace.WriteLine("NoahClient.RequestApplicationToReadMsg: no " + AppType + " to call back");
                return;
            }
            string msg = AppType == NoahAppType.PatientManager ? String.Join(",", m_Root.m_PatientIDsToChoose) : null;
            callback(NCEventType.ncMessage, InstanceID, 0, 0, 0, m_Root.CurrentUserID, 0, msg);
        }

        // The user manager sets the current user; one caller at a time asks it.
        private void SetUser(int InstanceID)
        {
            int UserID;
            lock (SetUserLock)
            {
                if (m_Root.m_CurrentUser == null)
                    GetUserIDFromUserManager(InstanceID, out UserID);
            }
        }


        //
        // "Initialize2" initializes the NOAH client API.
        //
        public void Initialize2(NCEventDelegate EventFct, string ServerName, int? ServerTCPPort, NoahAppType ConnectType, Object CallbackFct, UInt32 WinSesID, String WinUserName, String FullAppPath, out int InstanceID)
        {
            m_Root.Connect(ServerName, ServerTCPPort);
            InstanceID = Interlocked.Increment(ref m_InstanceCount);
            m_Root.AddConnection(new Connection(InstanceID, ConnectType, CallbackFct, WinSesID, WinUserName, FullAppPath));
            m_Root.NCEventAdd(InstanceID, EventFct);
        }
        //
        // "Initialize" initializes the NOAH client API.
        //
        // Arguments:
        //    EventFct - event delegate
        //    ServerName - server name
        //    ServerTCPPort - server port
        //    ConnectType - connection type
        //    CallbackFct - callback
        //    WinSesID - Application winsession
        //    WinUserName - Windows user name
        //    FullAppPath - full path to application that initializes ClientCore
        //    InstanceID (out) - instance id
        //
        public void Initialize(NCEventDelegate EventFct, string ServerName, int? ServerTCPPort, NoahAppType ConnectType, Object CallbackFct, UInt32 WinSesID, String WinUserName, String FullAppPath, out int InstanceID)
        {
            try
            {
                Initialize2(EventFct, ServerName, ServerTCPPort, ConnectType, CallbackFct, WinSesID, WinUserName, FullAppPath, out InstanceID);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine("NoahClient.Initialize " + FullAppPath + ": " + e.Message);
                throw;
            }
            System.Diagnostics.Trace.WriteLine("NoahClient.Initialize: InstanceID " + InstanceID + " for " + ConnectType + " " + FullAppPath);
        }

        //
        // NoahClient.Uninitialize2(Int32 InstanceID, out Thread EventThread)
        //
        // Frees resources allocated by the Initialize method.
        //
        private void Uninitialize2(int InstanceID, out Thread EventThread)
        {
            // The modules the instance still runs leave the running table with it, and its patient
            // locks are released.
            int ModuleID, TableHandle;
            lock (m_Root.RM)
                while (m_Root.RM.GetModuleID(InstanceID) > 0)
                    m_Root.RM.DisconnectForce(InstanceID, out ModuleID, out TableHandle);
            m_Root.UnlockPatients(InstanceID);
            m_Root.RemoveConnection(InstanceID);
            EventThread = m_Root.NCEventRemoveInstance(InstanceID);
        }

        public void Uninitialize(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Thread EventThread;
            Uninitialize2(InstanceID, out EventThread);
            if (EventThread != null)
                EventThread.Join(EventThreadJoinTimeout);
        }

        //
        // NoahClient.GetActionCollection(Int32 InstanceID, Int32 moduleID)
        //
        // Return value:
        // - a list of the current patient's actions of the module
        //
        public List<IAction> GetActionCollection(int InstanceID, int moduleID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetActions(InstanceID).FindAll(a => a.ModuleID(InstanceID) == moduleID).ConvertAll<IAction>(a => a);
        }

        //
        // String NoahClient.GetLanguageFilesDir()
        //
        // Returns the path to the directory containing the language files.
        //
        public String GetLanguageFilesDir(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return System.IO.Path.Combine(Constants.NoahPath, "Languages");
        }

        //
        // NoahClient.GetLanguageID()
        //
        // Description:
        //  Returns the language ID.
        //
        public int GetLanguageID(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return RegistryBrowser.LanguageID;
        }

        //
        // void NoahClient.ChangeLanguageID(Int32 languageID)
        //
        // Arguments:
        //  languageID - The LANGID of the language to be used.
        //
        public void ChangeLanguageID(int InstanceID, int languageID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            RegistryBrowser.LanguageID = languageID;
            RegistryBrowser.ClientSettingsSave();
            m_Root.FireEventToAll(0, NCEventType.ncLanguageChanged, languageID, 0, 0, 0, 0, 0, "");
        }

        //
        // NoahClient.GetRegionID()
        //
        // Description:
        //  Returns the Region ID
        //
        public int GetRegionID(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return RegistryBrowser.RegionID;
        }

        //
        // void NoahClient.ChangeRegionID(Int32 regionID)
        //
        // Description:
        //  Use this method to indicate which country/region you are located in.
        //
        public void ChangeRegionID(int InstanceID, int regionID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            RegistryBrowser.RegionID = regionID;
            RegistryBrowser.ClientSettingsSave();
            m_Root.FireEventToAll(0, NCEventType.ncRegionChanged, regionID, 0, 0, 0, 0, 0, "");
        }

        // The current patient's session of today; null before the day's first action.
        public ISession GetCurrentSession(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetSession(InstanceID, DateTime.Now, false);
        }


        // The current patient's newest session; null when there is none.
        public ISession GetLatestSession(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Patient p = m_Root.m_CurrentPatient;
            ISession latest = null;
            if (p != null)
            {
                foreach (ISession s in p.SessionsIF(InstanceID))
                {
                    if (latest == null || s.CreateDate(InstanceID) > latest.CreateDate(InstanceID))
                        latest = s;
                }
            }
            return latest;
        }

        public void PutPatient(int InstanceID, String PatientNo, String createdBy, String firstName, String lastName, String middleName, String address1, String address2, String city, String province, String postalCode, String homeTelephone, String workTelephone, String physician, String referral, String insurance1, String insurance2, short gender, DateTime birthDate)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahDataObjects.Patient p = new NoahDataObjects.Patient
            {
                PatientNo = PatientNo, CreatedBy = createdBy, FirstName = firstName, LastName = lastName, MiddleName = middleName,
                Address1 = address1, Address2 = address2, City = city, Province = province, PostalCode = postalCode,
                HomeTelephone = homeTelephone, WorkTelephone = workTelephone, Physician = physician, Referral = referral,
                Insurance1 = insurance1, Insurance2 = insurance2, Gender = gender, BirthDate = birthDate
            };
            int PatientID = Global.g_NoahServer.PutPatient(InstanceID, p);
            HIPAALogAddRec(InstanceID, HIPAAActivityType.PatientCreated, HIPAAActivityInf.ActivityInfNotSpecified, 0, firstName, lastName, PatientID, null, null);
        }


        // The patients with the given names and birth date; a null name or a MinValue date matches any.
        public List<IPatient> QueryPatient(int InstanceID, String firstName, String middleName, String lastName, DateTime birthDate)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahDataObjects.Patient info = new NoahDataObjects.Patient { FirstName = firstName, MiddleName = middleName, LastName = lastName, BirthDate = birthDate };
            return Global.g_NoahServer.QueryPatients(InstanceID, info).Select(p => (IPatient)new Patient(InstanceID, p)).ToList();
        }

        public NoahVersion GetServerVersion(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return Global.g_NoahServer.GetServerVersion();
        }

        public DatabaseBlobs GetDatabaseBlobs(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return Global.g_NoahServer.GetDatabaseBlobs();
        }

        //
        // string NoahClient GetDbAssemblyName()
        //
        // Returns the provider name for the database server.
        //
        public string GetDbAssemblyName(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return Global.g_NoahServer.GetDbAssemblyName();
        }

        public void GetLicenseInfo(int InstanceID, out Object licenseInfo)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // null when the server has no licence.
            licenseInfo = Global.g_NoahServer.GetLicenseInfo();
        }

        public void PutNewStorage(int InstanceID, String stgName)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Global.g_NoahServer.PutNewStorage(stgName);
        }

        public void GetNoahUser(int InstanceID, int userID, out IUser userEx)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahDataObjects.User u = Global.g_NoahServer.GetUserByID(InstanceID, userID);
            userEx = u != null ? new User(u) : null;
        }

        public void GetNoahUserIDList(int InstanceID, out int[] userIDList)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            userIDList = Global.g_NoahServer.GetUserIDList(InstanceID);
        }

        // Adds an action to the current patient's session of today, which the day's first action
        // creates. False without a current patient and user.
        public bool AddAction(int InstanceID, String description, Int16 deviceType, Int16 dataFmtStd, Int16 dataFmtExt, int moduleID, Int16 dataTypeCode, byte[] publicData, byte[] privateData, int[] refActionIDs, bool hidden, DateTime actionGroup, out int actionID, out int sessionID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            int[] actionIDs;
            bool added = m_Root.AddActions(InstanceID, null, new[] { description }, new[] { deviceType }, new[] { dataFmtStd }, new[] { dataFmtExt }, new[] { moduleID }, new[] { dataTypeCode }, new[] { publicData }, new[] { privateData }, new[] { refActionIDs }, new[] { hidden }, new[] { actionGroup }, out actionIDs, out sessionID);
            actionID = added ? actionIDs[0] : 0;
            return added;
        }

        // As AddAction, one action per element of the arrays, which must be of one length.
        public bool AddActions(int InstanceID, String[] descriptions, Int16[] deviceTypes, Int16[] dataFmtStds, Int16[] dataFmtExts, int[] moduleIDs, Int16[] dataTypeCodes, byte[][] publicDatas, byte[][] privateDatas, int[][] refActionIDss, bool[] Hiddens, DateTime[] actionGroups, out int[] actionIDs, out int sessionID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            int n = descriptions.Length;
            if (new Array[] { deviceTypes, dataFmtStds, dataFmtExts, moduleIDs, dataTypeCodes, publicDatas, privateDatas, refActionIDss, Hiddens, actionGroups }.Any(a => a.Length != n))
            {
                actionIDs = new int[0];
                sessionID = 0;
                return false;
            }
            return m_Root.AddActions(InstanceID, null, descriptions, deviceTypes, dataFmtStds, dataFmtExts, moduleIDs, dataTypeCodes, publicDatas, privateDatas, refActionIDss, Hiddens, actionGroups, out actionIDs, out sessionID);
        }

        // As AddAction, created at createDate in the session of that day.
        public bool AddNonCurrentAction(int InstanceID, DateTime createDate, String description, Int16 deviceType, Int16 dataFmtStd, Int16 dataFmtExt, int moduleID, Int16 dataTypeCode, byte[] publicData, byte[] privateData, int[] refActionIds, out int actionId, out int sessionId, bool hidden, DateTime actionGroup)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            int[] actionIDs;
            bool added = m_Root.AddActions(InstanceID, createDate, new[] { description }, new[] { deviceType }, new[] { dataFmtStd }, new[] { dataFmtExt }, new[] { moduleID }, new[] { dataTypeCode }, new[] { publicData }, new[] { privateData }, new[] { refActionIds }, new[] { hidden }, new[] { actionGroup }, out actionIDs, out sessionId);
            actionId = added ? actionIDs[0] : 0;
            return added;
        }

        //
        // int NoahClient GetArchivedActionsCount()
        //
        // Arguments
        // actionId (in)               -   Action id
        // selectUnBoundActionArchive  -   Select the unbound action archive
        //
        // Return values
        // Number of archived actions
        //
        public int GetArchivedActionsCount(int InstanceID, int actionId, bool selectUnBoundActionArchive)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return selectUnBoundActionArchive ? Global.g_NoahServer.GetArchivedUnBoundActions(actionId).Count : m_Root.DAL.GetArchivedActions(actionId).Count;
        }

        // The previous states of the action, oldest first, each with its data.
        public List<IAction> GetArchivedActions(int InstanceID, int actionId)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            List<IAction> list = new List<IAction>();
            foreach (NoahDataObjects.Action a in m_Root.DAL.GetArchivedActions(actionId))
                list.Add(new Action(a) { m_PublicData = a.ActionData.ClientData, m_PrivateData = a.ActionData.IncData });
            return list;
        }

        // The archived states of the current patient's actions that have any, by action ID.
        public Dictionary<int, List<IAction>> GetArchivedActionsForPatient(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Dictionary<int, List<IAction>> archived = new Dictionary<int, List<IAction>>();
            foreach (Action a in m_Root.GetActions(InstanceID))
            {
                List<IAction> list = GetArchivedActions(InstanceID, a.ID(InstanceID));
                if (list.Count != 0)
                    archived[a.ID(InstanceID)] = list;
            }
            return archived;
        }

        public List<IUnBoundAction> GetArchivedUnBoundActions(int InstanceID, int actionId)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            List<IUnBoundAction> list = new List<IUnBoundAction>();
            foreach (NoahDataObjects.UnBoundAction a in Global.g_NoahServer.GetArchivedUnBoundActions(actionId))
                list.Add(new UnBoundAction(a) { m_PrivateData = a.PrivateData, m_PublicData = a.PublicData });
            return list;
        }

        // Stores an unbound action as the current user's.
        public void AddUnBoundAction(int InstanceID, String description, Int16 deviceType, Int16 dataFmtStd, Int16 dataFmtExt, int moduleID, Int16 dataTypeCode, byte[] publicData, byte[] privateData, int[] refActionIDs, bool hidden, DateTime actionGroup, out int actionID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            User user = m_Root.m_CurrentUser;
            actionID = Global.g_NoahServer.AddUnBoundAction(new NoahDataObjects.UnBoundAction(0, DateTime.MinValue, DateTime.MinValue,
                user != null ? user.ID(InstanceID) : 0, user != null ? user.m_UserInitials : null, moduleID, description, deviceType,
                dataTypeCode, dataFmtStd, dataFmtExt, privateData, publicData, false, hidden, actionGroup) { ReferencedActionIDs = refActionIDs });
        }

        public IUnBoundAction GetUnBoundAction(int InstanceID, int actionID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetUnBoundAction(InstanceID, actionID);
        }

        // Deletes the unbound action when DataTypeCode is its data type code.
        public void PurgeUnBoundAction(int InstanceID, int actionID, Int16 DataTypeCode)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (Global.g_NoahServer.PurgeUnBoundAction(actionID, DataTypeCode))
                m_Root.UnBoundActions.remove(actionID);
        }

        //
        // NoahClient.GetUnBoundActions(Int32 InstanceID)
        //
        // Description
        // Retrieves the unbound actions from the Noah DBs.
        //
        public List<IUnBoundAction> GetUnBoundActions(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetUnBoundActions(InstanceID);
        }

        // Waits until the events fired so far to the instance have been delivered.
        public void CheckPendingNotifications(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.WaitPendingEvents(InstanceID, EventThreadJoinTimeout);
        }

        // Whether the instance may change the action of the patient: the patient is locked for the
        // instance, as LockPatient does, unless another user holds it.
        public bool LockRquest(int InstanceID, int PatientID, int actionID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            int LockedByUserID;
            bool locked = m_Root.LockPatient(InstanceID, PatientID, false, out LockedByUserID);
            System.Diagnostics.Trace.WriteLine("NoahClient.LockRquest: action " + actionID + " of patient " + PatientID + (locked ? " locked" : " locked by user " + LockedByUserID));
            return locked;
        }
        public NCRCode IMCRequest(int InstanceID, int IMCServerID, int IMCPatientID, object IMCPatient)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            lock (m_Root.RM)
                return m_Root.RM.IMCRequest(InstanceID, IMCServerID, IMCPatientID, IMCPatient);
        }
        public void RevokeIMCRequest(int InstanceID, int moduleID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            lock (m_Root.RM)
                m_Root.RM.RevokeIMCRequest(InstanceID, moduleID);
        }

        // Marks ModuleID as connecting; ncModuleAlreadyRunning while another instance connects it.
        private NCRCode MarkModuleIdConnecting(int InstanceID, int ModuleID)
        {
            lock (ModuleConnecting)
                return m_Root.m_ConnectingModules.Add(ModuleID) ? NCRCode.ncSuccess : NCRCode.ncModuleAlreadyRunning;
        }

        public NCRCode ConnectModule(int InstanceID, int ModuleID, bool PrintHandler, out Object IMCClient, out int TableHandle)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            IMCClient = null;
            TableHandle = -1;
            NCRCode rc = MarkModuleIdConnecting(InstanceID, ModuleID);
            if (rc != NCRCode.ncSuccess)
                return rc;
            try
            {
                lock (m_Root.RM)
                    return m_Root.RM.Connect(ModuleID, InstanceID, PrintHandler, out IMCClient, out TableHandle);
            }
            finally
            {
                lock (ModuleConnecting)
                    m_Root.m_ConnectingModules.Remove(ModuleID);
            }
        }
        public NCRCode DisconnectModule(int InstanceID, int TableHandle)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            int ModuleID;
            try
            {
                lock (m_Root.RM)
                    m_Root.RM.Disconnect(InstanceID, TableHandle, out ModuleID);
            }
            catch (Exception e)
            {
                // The handle is not in the table or belongs to another instance.
                System.Diagnostics.Trace.WriteLine("DisconnectModule [InstanceID=" + InstanceID + "] " + TableHandle + ": " + e.Message);
                return NCRCode.ncModuleRefDoesNotExist;
            }
            return NCRCode.ncSuccess;
        }


        // Logs the registered modules.
        private void EQATECModulesLog(int InstanceID)
        {
            foreach (Module m in m_Root.Modules.GetModules())
                EQATECLog.Log.DoLog("Module " + m.m_ModuleID + " " + m.m_ModuleName + " " + m.m_Version + " category " + m.m_ModuleCategory + " (" + m.m_ExeType + ")");
        }

        // Reads the modules again from the settings file, as a restart would, and tells every
        // client application that the module was installed or uninstalled.
        private void GetModulesAndFireEvent(int InstanceID, bool Installed, int ModuleID)
        {
            m_Root.LoadModules(InstanceID, true);
            EQATECModulesLog(InstanceID);
            m_Root.FireEventToAll(0, Installed ? NCEventType.ncModuleInstalled : NCEventType.ncModuleUninstalled, 0, 0, 0, ModuleID, 0, 0, "");
        }

        public bool RegisterModule2(int InstanceID, int ManufactureID, int ManufactorModuleID, string ModuleName, int ModuleCategory,
            string CLSID, string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake,
            List<IDataDescr> ActionShow, List<IProtocol> Protocols, List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias,
            string IMCServer, string UninstallCmd)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (!RegistryBrowser.RegisterModule2(InstanceID, ManufactureID, ManufactorModuleID, ModuleName, ModuleCategory, CLSID, ButtonDLLPath, HelpPath, PrintHandler, Show,
                ActionMake, ActionShow, Protocols, SubSelect, ModuleAlias, IMCServer, UninstallCmd))
                return false;
            GetModulesAndFireEvent(InstanceID, true, Util.MakeModuleID(ManufactureID, ManufactorModuleID));
            return true;
        }


        public bool RegisterModule3(int InstanceID, int ManufactureID, int ManufactorModuleID, string ModuleName, int ModuleCategory,
            string CLSID, string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake,
            List<IDataDescr> ActionShow, List<IProtocol> Protocols, List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias,
            string IMCServer, string UninstallCmd)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (!RegistryBrowser.RegisterModule3(InstanceID, ManufactureID, ManufactorModuleID, ModuleName, ModuleCategory, CLSID, ButtonDLLPath, HelpPath, PrintHandler, Show,
                ActionMake, ActionShow, Protocols, SubSelect, ModuleAlias, IMCServer, UninstallCmd))
                return false;
            GetModulesAndFireEvent(InstanceID, true, Util.MakeModuleID(ManufactureID, ManufactorModuleID));
            return true;
        }


        public bool RegisterModule4(int InstanceID, int ManufactureID, int ManufactorModuleID, string ModuleName, string Version, int ModuleCategory,
            string ExePath, string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake,
            List<IDataDescr> ActionShow, List<IProtocol> Protocols, List<IManufacModulIds> ModuleAlias,
            string IMCServer, string UninstallCmd)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (!RegistryBrowser.RegisterModule4(InstanceID, ManufactureID, ManufactorModuleID, ModuleName, Version, ModuleCategory, ExePath, ButtonDLLPath, HelpPath, PrintHandler, Show,
                ActionMake, ActionShow, Protocols, ModuleAlias, IMCServer, UninstallCmd))
                return false;
            GetModulesAndFireEvent(InstanceID, true, Util.MakeModuleID(ManufactureID, ManufactorModuleID));
            return true;
        }


        public bool UnregisterModule(int InstanceID, int ManufactureID, int ManufactureModuleID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (!RegistryBrowser.UnregisterModule(InstanceID, ManufactureID, ManufactureModuleID))
                return false;
            GetModulesAndFireEvent(InstanceID, false, Util.MakeModuleID(ManufactureID, ManufactureModuleID));
            return true;
        }
        public List<IRunningModuleDescr> GetRunningModules(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            lock (m_Root.RM)
                return m_Root.RM.GetRunningModules();
        }
        public bool RegisterActionConverter(int InstanceID, NoahVersionType VersionType, string CLSIDorPath, Int16 DataType, Int16 FromDataFmt, Int16 ToDataFmt, bool ValidateFlag)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return RegistryBrowser.RegisterActionConverter(InstanceID, VersionType, CLSIDorPath, DataType, FromDataFmt, ToDataFmt, ValidateFlag);
        }
        public bool UnregisterActionConverter(int InstanceID, Int16 DataType, Int16 FromDataFmt, Int16 ToDataFmt, bool ValidateFlag)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return RegistryBrowser.UnregisterActionConverter(DataType, FromDataFmt, ToDataFmt, ValidateFlag);
        }

        public bool RegisterNoahApp(int InstanceID, string CompanyName, string AppName, NoahAppType AppType, string ExePath, string ExeStartIn, string CmdLineArgs)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (CompanyName == null || AppName == null || ExePath == null || ExeStartIn == null
                || !RegistryBrowser.RegisterNoahApp(CompanyName, AppName, AppType, ExePath, ExeStartIn, CmdLineArgs))
            {
                System.Diagnostics.Trace.WriteLine("RegisterNoahApp [InstanceID=" + InstanceID + "] " + CompanyName + "/" + AppName + " as " + Util.NoahAppTypeFormat(AppType) + " (" + ExePath + ") refused");
                return false;
            }
            return true;
        }
        public bool SetPreferredNoahApp(int InstanceID, string CompanyName, string AppName, NoahAppType PreferredAppType, string ExePath, bool OnlyIfNotSet)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (CompanyName == null || AppName == null || ExePath == null
                || !RegistryBrowser.SetPreferredNoahApp(CompanyName, AppName, PreferredAppType, ExePath, OnlyIfNotSet))
                return false;
            RegistryBrowser.ClientSettingsSave();
            return true;
        }
        public bool UnregisterNoahApp(int InstanceID, string CompanyName, string AppName)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return CompanyName != null && AppName != null && RegistryBrowser.UnregisterNoahApp(CompanyName, AppName);
        }

        // Imports the Noah entries of the Windows registry into the settings file and reads the
        // modules again from the result.
        public void ClientRegistryEntriesToRepository(int InstanceID, string SettingsPath, string ServerName, int[] ExcludeModulesIDs, out List<string> ModulesExported)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            RegistryBrowser.ClientRegistryEntriesToRepository(SettingsPath, ServerName, ExcludeModulesIDs, out ModulesExported);
            m_Root.LoadModules(InstanceID, true);
        }

        //
        // string NoahClient.SCDump(SettingsCollection sc, boolean DumpToLogFile)
        //
        // Every value of the collection as a line "key\name = value"; also logged when asked.
        //
        public static string SCDump(int InstanceID, Utility.SettingsCollection sc, bool DumpToLogFile)
        {
            string dump = String.Join(Environment.NewLine, sc.Dump());
            if (DumpToLogFile)
                System.Diagnostics.Trace.WriteLine("Settings dump [InstanceID=" + InstanceID + "]" + Environment.NewLine + dump);
            return dump;
        }


        public string SettingsCollectingDump(int InstanceID, Utility.SettingsCollection sc, bool DumpToLogFile)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return SCDump(InstanceID, sc, DumpToLogFile);
        }

        // The settings file as text.
        public string NoahRepositoryDump(int InstanceID, bool DumpToLogFile)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return SCDump(InstanceID, RegistryBrowser.ClientSettingsCollection(), DumpToLogFile);
        }
        //
        // void CloseModule(Int32 RunningModuleID, Int32 RunningModuleHandle)
        //
        // Description:
        // Closes the running module.
        //
        // Arguments
        // RunningModuleID (in)
        // RunningModuleHandle (in)
        //
        public void CloseModule(int InstanceID, int RunningModuleID, int RunningModuleHandle)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            int target;
            lock (m_Root.RM)
                target = m_Root.RM.GetInstanceID(RunningModuleHandle);
            m_Root.FireEvent(target, NCEventType.ncCloseModule, 0, 0, 0, RunningModuleID, 0, RunningModuleHandle, "");
        }

        // void CloseModuleRequest(Int32 ModuleID, Int32 RunningModuleHandle)
        //
        // Arguments
        // ModuleID (in)
        // RunningModuleHandle (in)
        //
        public void
        CloseModuleRequest(int InstanceID, int ModuleID, int RunningModuleHandle)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // The running module's application gets the request; its CloseModuleAccept answers
            // this instance.
            int target;
            lock (m_Root.RM)
            {
                target = m_Root.RM.GetInstanceID(RunningModuleHandle);
                m_Root.m_CloseRequests[RunningModuleHandle] = InstanceID;
            }
            m_Root.FireEvent(target, NCEventType.ncCloseModuleRequest, 0, 0, 0, ModuleID, 0, RunningModuleHandle, "");
        }

        //
        // boolean NoahClient.CloseModuleAccept(Boolean Accept, Int32 RunningModuleHandle)
        //
        // Arguments
        // Accept (in)
        // RunningModuleHandle (in)
        //
        public bool CloseModuleAccept(int InstanceID, bool Accept, int RunningModuleHandle)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // False when no close request of the handle is pending.
            int requester, ModuleID;
            lock (m_Root.RM)
            {
                if (!m_Root.m_CloseRequests.TryGetValue(RunningModuleHandle, out requester))
                    return false;
                m_Root.m_CloseRequests.Remove(RunningModuleHandle);
                ModuleID = m_Root.RM.GetModuleID(InstanceID);
            }
            m_Root.FireEvent(requester, Accept ? NCEventType.ncCloseModuleAccept : NCEventType.ncCloseModuleDeny, 0, 0, 0, ModuleID, 0, RunningModuleHandle, "");
            return true;
        }


        //
        // NoahClient.LegalToStartModule(Int32 ModuleID)
        //
        // Description
        // Returns information, whether a specific module can be started, or if not the reason hereof.
        //
        public NCRCode LegalToStartModule(int InstanceID, int ModuleID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Module m;
            lock (m_Root.RM)
                return m_Root.RM.LegalToStartModule(InstanceID, ModuleID, false, out m);
        }

        //
        // String NoahClient.GetManufactureName(Int32 ManufactureID)
        //
        // Return value:
        // Name of the manufacture.
        //
        public string GetManufactureName(int InstanceID, int ManufactureID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // null for a manufacturer the server does not know.
            IManufacture m = GetManufatures(InstanceID).FirstOrDefault(x => x.Code(InstanceID) == ManufactureID);
            return m == null ? null : m.Name(InstanceID);
        }

        //
        // NoahClient ConvertPublicData(Int16 dataTypeCode, Int16 fromFormat, Int16 toFormat, array<Byte> publicData)
        //
        // Description:
        //   Converts public data between formats.
        //
        public byte[] ConvertPublicData(int InstanceID, Int16 dataTypeCode, Int16 fromFormat, Int16 toFormat, byte[] publicData)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return new ConvertNoahAction().Convert(InstanceID, RegistryBrowser.GetInstalledActionConverters(), dataTypeCode, fromFormat, toFormat, publicData);
        }

        //
        // NoahClient.GetConnections(Int32 InstanceID)
        //
        // Return value:
        // - A list of IConnection
        //
        public List<IConnection> GetConnections(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetConnections().ConvertAll<IConnection>(c => c);
        }

        //
        // NoahClient.GetNoahApps(Int32 InstanceID)
        //
        // Return value:
        // - A list of INoahApp
        //
        public List<INoahApp> GetNoahApps(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return RegistryBrowser.GetNoahApps();
        }

        //
        // NoahClient.NoahServerTime(Int32 InstanceID)
        //
        //  Returns the current server time
        //
        public DateTime NoahServerTime(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return Global.g_NoahServer.GetServerTime();
        }


        //
        // void SetGlobalClientSettings(String Key, Object o)
        //
        // Arguments
        // Key (in) - Key to use when storing data.
        // o (in) - Object or datatype.
        //
        public void SetGlobalClientSettings(int InstanceID, String Key, Object o)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.SetGlobalClientSetting(Key, o);
        }

        //
        // Object GetGlobalClientSettings(String Key)
        //
        // Arguments
        // Key (in) - Key used when storing data.
        //
        public Object GetGlobalClientSettings(int InstanceID, String Key)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetGlobalClientSetting(Key);
        }

        //
        // void NoahClient.RemoveGlobalClientSettings(String Key)
        //
        // Arguments
        // Key (in) - Key used when storing data.
        //
        public void RemoveGlobalClientSettings(int InstanceID, String Key)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.RemoveGlobalClientSetting(Key);
        }

        //
        // NoahClient.HIPAALogEnable(Int32 InstanceID, Boolean Enable)
        //
        // Arguments
        // Enable (in)
        //
        public void HIPAALogEnable(int InstanceID, bool Enable)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Global.g_NoahServer.HIPAALogEnable(Enable);
        }
        public bool HIPAALogEnabled(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return Global.g_NoahServer.HIPAALogEnabled();
        }
        // Stored only while the log is enabled.
        public void HIPAALogAddRec(int InstanceID, HIPAAActivityType ActivityType, HIPAAActivityInf ActivityInf, Int16 ActionDataTypeCode, String PatientFirstName, String PatientLastName, int PatientID, String Notes, Object ProprietaryData)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.AddHIPAARec(InstanceID, ActivityType, ActivityInf, ActionDataTypeCode, PatientFirstName, PatientLastName, PatientID, Notes, ProprietaryData);
        }
        // One page of the records between StartDT and StopDT; see HIPAALogRetrieveAsStrings for ObjNextRec.
        public List<IHIPAALogRec> HIPAALogRetrieveRecs(int InstanceID, ref object ObjNextRec, DateTime StartDT, DateTime StopDT)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            List<IHIPAALogRec> recs = new List<IHIPAALogRec>();
            foreach (NoahDataObjects.HIPAALogRec r in Global.g_NoahServer.HIPAALogRetrieveRecs(ref ObjNextRec, StartDT, StopDT))
                recs.Add(new HIPAALogRec(r.DateTime, r.UserInitials, r.ComputerName, r.PatientFirstName, r.PatientLastName, r.PatientNo,
                    HIPAALogFmt.FromNDOActivityType(r.ActivityType), HIPAALogFmt.FromNDOActivityInf(r.ActivityInf), r.ActionDataTypeCode,
                    r.NoahVersionMajorPart, r.NoahVersionMinorPart, r.NoahVersionBuildPart, r.NoahVersionPrivatePart, r.Notes, r.ProprietaryData));
            return recs;
        }
        public void HIPAALogRetrieveAsStrings(
            int InstanceID,
            ref object ObjNextRec, // Pass in nothing to start, or the previous value ObjNextRec
            DateTime StartDT,      // Start of time period of interest
            DateTime StopDT,       // End of time period of interest
            out DateTime[] DateTimeC,
            out String[] DateTime,
            out String[] NoahUser,
            out String[] ComputerName,
            out String[] Patient,
            out String[] ActivityType,
            out String[] ActivityInf,
            out String[] NoahVersion,
            out String[] Notes,
            out Object[] ProprietaryData
            )
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // One element per record of the page, the arrays indexed together; ObjNextRec comes
            // back null after the last page.
            List<HIPAALogRec> recs = HIPAALogRetrieveRecs(InstanceID, ref ObjNextRec, StartDT, StopDT).ConvertAll(r => (HIPAALogRec)r);
            DateTimeC = recs.Select(r => new System.DateTime(r.m_DateTime)).ToArray();
            DateTime = recs.Select(r => HIPAALogFmt.FormatDate(r.m_DateTime)).ToArray();
            NoahUser = recs.Select(r => r.m_UserInitials).ToArray();
            ComputerName = recs.Select(r => r.m_ComputerName).ToArray();
            Patient = recs.Select(r => HIPAALogFmt.FormatPatient(r.m_PatientFirstName, r.m_PatientLastName, r.m_PatientNo)).ToArray();
            ActivityType = recs.Select(r => HIPAALogFmt.FormatActivityType(r.m_ActivityType)).ToArray();
            ActivityInf = recs.Select(r => HIPAALogFmt.FormatActivityInf(r.m_ActivityInf, r.m_ActionDataTypeCode)).ToArray();
            NoahVersion = recs.Select(r => HIPAALogFmt.FormatVersion(r.m_NoahVersionMajorPart, r.m_NoahVersionMinorPart, r.m_NoahVersionBuildPart, r.m_NoahVersionPrivatePart)).ToArray();
            Notes = recs.Select(r => r.m_Notes).ToArray();
            ProprietaryData = recs.Select(r => r.m_ProprietaryData).ToArray();
        }

        //
        // boolean NoahClient.GetUserIDFromUserManager(out int UserID)
        //
        // Arguments:
        // - UserID - The user ID.
        //
        public bool GetUserIDFromUserManager(int InstanceID, out int UserID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            // The user manager answers by setting the current user.
            UserID = 0;
            UserManStopEvent = new AutoResetEvent(false);
            RequestApplicationToReadMsg(InstanceID, NoahAppType.UserManager, null);
            if (!WaitResetEvent(ref UserManStopEvent, NoahAppType.UserManager))
                return false;
            UserID = m_Root.CurrentUserID;
            return UserID != 0;
        }

        //
        // NoahClient NoahConsoleActionRequest(NoahConsoleAction Action, NoahConsoleActionIcon Icon, string Text, Timeout)
        //
        // Arguments:
        // - Action
        // - Icon
        // - Text
        // - Timeout - timeout in seconds
        //
        public void NoahConsoleActionRequest(int InstanceID, NoahConsoleAction Action, NoahConsoleActionIcon Icon, string Text, int Timeout)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.AddConsoleRequest(new NoahConsoleReq(InstanceID, Action, Icon, Text, Timeout * 1000));
            RequestApplicationToReadMsg(InstanceID, NoahAppType.Console, null);
        }

        //
        // NoahClient NoahConsoleActionRequestIfRunning(NoahConsoleAction Action, NoahConsoleActionIcon Icon, string Text)
        //
        // Arguments:
        // - Action
        // - Icon
        // - Text
        //
        public void NoahConsoleActionRequestIfRunning(int InstanceID, NoahConsoleAction Action, NoahConsoleActionIcon Icon, string Text)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (!m_Root.GetConnections().Exists(c => c.m_ConnectType == NoahAppType.Console))
                return;
            m_Root.AddConsoleRequest(new NoahConsoleReq(InstanceID, Action, Icon, Text, 0));
            RequestApplicationToReadMsg(InstanceID, NoahAppType.Console, null);
        }

        //
        // NoahClient NoahConsoleActionRetrieve(out NoahConsoleAction Action, out NoahConsoleActionIcon Icon, out string Text, out Int32 Timeout, out Boolean More)
        //
        // Arguments:
        // - Action
        // - Icon
        // - Text
        // - Timeout - timeout in seconds
        // - More - True if some request is available
        //
        public void NoahConsoleActionRetrieve(int InstanceID, out NoahConsoleAction Action, out NoahConsoleActionIcon Icon, out string Text, out int Timeout, out bool More)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            NoahConsoleReq Req = m_Root.NextConsoleRequest();
            More = Req != null;
            // With no request left the out values are these defaults.
            if (!More)
                Req = new NoahConsoleReq(InstanceID, NoahConsoleAction.NoahConsolActionUserMan, NoahConsoleActionIcon.NoahConsolActionIconNone, null, 0);
            Action = Req.Action;
            Icon = Req.Icon;
            Text = Req.Text;
            Timeout = Req.Timeout / 1000;
        }

        //
        // void NoahClient.GetNoahClientDataNoConnectCall(out Int32 CurrentUserID, out String CurentUserName, out Int32 CurrentPatientID,
        //                     out String CurrentPatientName, out String ServerName, Boolean SetTimeAllDisconnected, out Boolean ModulesCanSetPatient)
        //
        // Retrieves client data without a server call.
        //
        public void GetNoahClientDataNoConnectCall(out int CurrentUserID, out string CurentUserName, out int CurrentPatientID, out string CurrentPatientName, out string ServerName, bool SetTimeAllDisconnected, out bool ModulesCanSetPatient)
        {
            // The current user and patient are the root's and the rest is in the settings, so no
            // server call is needed. SetTimeAllDisconnected has no effect on them.
            User u = m_Root.m_CurrentUser;
            Patient p = m_Root.m_CurrentPatient;
            CurrentUserID = u != null ? u.ID(m_Root.InstanceID) : 0;
            CurentUserName = u != null ? u.UserName(m_Root.InstanceID) : null;
            CurrentPatientID = p != null ? p.ID(m_Root.InstanceID) : 0;
            CurrentPatientName = p != null ? (p.FirstName(m_Root.InstanceID) + " " + p.LastName(m_Root.InstanceID)).Trim() : null;
            ServerName = RegistryBrowser.ServerName;
            ModulesCanSetPatient = RegistryBrowser.ModulesCanSetPatient;
        }

        //
        // Boolean NoahClient.CheckServerAvailabilityNoConnectCall(String server, Int32 PortNo, Int32 timeout = 2500)
        //
        public bool CheckServerAvailabilityNoConnectCall(
            string server,
            int PortNo,
            int timeout = 2500)
        {
            // The timeout (ms) defaults to 2500 when the caller omits it.
            IPAddress addr = ResolveIP(server);
            if (addr == null)
                return false;
            using (System.Net.Sockets.TcpClient client = new System.Net.Sockets.TcpClient(addr.AddressFamily))
            {
                try
                {
                    IAsyncResult ar = client.BeginConnect(addr, PortNo, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(timeout))
                        return false;
                    client.EndConnect(ar);
                    return true;
                }
                catch (System.Net.Sockets.SocketException)
                {
                    return false;
                }
            }
        }

        //
        // IPAddress NoahClient.ResolveIP (String addr)
        //
        // The address addr names, an IPv4 one first when a name resolves to several; null when it
        // names none.
        //
        private IPAddress ResolveIP(string addr)
        {
            IPAddress ip;
            if (IPAddress.TryParse(addr, out ip))
                return ip;
            try
            {
                IPAddress[] addrs = Dns.GetHostAddresses(addr);
                return addrs.FirstOrDefault(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) ?? addrs.FirstOrDefault();
            }
            catch (System.Net.Sockets.SocketException)
            {
                return null;
            }
        }
        //
        // void NoahClient.RequestNoahClientsToDisconnect()
        //
        public void RequestNoahClientsToDisconnect(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.NotifyAllClients(InstanceID, NCEventType.ncRequestDisconnect, true, null);
        }
        //
        // void NoahClient.MsgToAllNoahClients(Boolean ExcludeRequester, String Msg)
        //
        public void MsgToAllNoahClients(int InstanceID, bool ExcludeRequester, String Msg)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.NotifyAllClients(InstanceID, NCEventType.ncMessage, ExcludeRequester, Msg);
        }

        // The folder of the Noah installation, where the network tool is installed.
        public string GetPathToNetworkTool(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return Constants.NoahPath;
        }

        //
        // void NoahClient.NCEventAdd(NCEventDelegate EventFct)
        //
        public void NCEventAdd(int InstanceID, NCEventDelegate EventFct)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            m_Root.NCEventAdd(InstanceID, EventFct);
        }

        //
        // void NoahClient.NCEventRemoveInstance(out Thread EventThread)
        //
        public void NCEventRemoveInstance(int InstanceID, out Thread EventThread)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            EventThread = m_Root.NCEventRemoveInstance(InstanceID);
        }

        //
        // NoahClient.GetConnectedClientInfo()
        //
        public List<IConnectedClientInfo> GetConnectedClientInfo(int InstanceID)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return m_Root.GetConnectedClients().Select(c => (IConnectedClientInfo)new ConnectedClientInfo(c.ComputerName, c.IPAddress, c.ProcessID, c.PatientID)).ToList();
        }

        //
        // void NoahClient.RegisterDatabaseInterface(String file)
        //
        // Makes the assembly in file the database server's interface to its database.
        public void RegisterDatabaseInterface(int InstanceID, string file)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            Global.g_NoahServer.RegisterDatabaseInterface(file);
        }

        //
        // IDataDescr NoahClient.IDataDescrCreate(Int16 DataType, Int16 DataFmtStd)
        //
        public IDataDescr IDataDescrCreate(int InstanceID, Int16 DataType, Int16 DataFmtStd)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return new DataDescr(DataType, DataFmtStd);
        }

        //
        // IManufacModulIds NoahClient.IManufacModulIdsCreate(Int16 ManufactiorId, Int16 ModuleId)
        //
        public IManufacModulIds IManufacModulIdsCreate(int InstanceID, Int16 ManufactiorId, Int16 ModuleId)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return new ManufacModulIds(ManufactiorId, ModuleId);
        }
        public IProtocol IProtocolCreate(int InstanceID, Int16 Code, List<IDataDescr> DataTypes)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            return new Protocol(Code, DataTypes);
        }
        //
        // NoahClient.TestFct(TestType tt, Int32 Aux)
        //
        public long TestFct(int InstanceID, TestType tt, int Aux)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            switch (tt)
            {
                case TestType.RunningModules:
                    m_Root.RM.DumpTable();
                    return m_Root.RM.NoOfRunningModules();
                case TestType.Connections:
                    m_Root.m_InstanceIDCheck.Dump("TestFct");
                    return m_Root.GetConnections().Count;
                case TestType.Instances:
                    return m_Root.EventInstanceCount;
            }
            return 0;
        }

        //
        // void NoahClient.EventTest(Boolean EventToAll,  NCEventType  EventType,  Int32 UpdatedID,  Int32 ActionId,  Int32 SessionId,  Int32 ModuleId, Int32 UserId, Int32 RunningModuleHandle, String Description)
        //
        public void EventTest(int InstanceID, Boolean EventToAll, NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, String Description)
        {
            m_Root.m_InstanceIDCheck.Check(InstanceID);
            if (EventToAll)
                m_Root.FireEventToAll(0, EventType, UpdatedID, ActionId, SessionId, ModuleId, UserId, RunningModuleHandle, Description);
            else
                m_Root.FireEvent(InstanceID, EventType, UpdatedID, ActionId, SessionId, ModuleId, UserId, RunningModuleHandle, Description);
        }
    }
}
