/*
 * Keeps a machine-wide XML settings file that serves as a registry of Noah client settings,
 * registered modules, action converters and Noah apps. Every access goes through one
 * SettingsCollection, created lazily and cached in a static field. Public operations change that
 * shared collection and then call ClientSettingsSave. Small values are written through a
 * SetSetting wrapper that also raises a dirty flag. Module lists are stored as packed byte arrays;
 * reading one decodes the arrays into word pairs and validates each entry through
 * MakeModuleDescriptor, then filters by sub-select dependencies and by existing files.
 * ReadConfiguration is the start-up entry point: it converts Noah app types and, when the stored
 * format version differs, runs the migration helpers that move version 3.0 keys to version 4.0,
 * turn ProgIDs into CLSIDs and rename action converter keys.
 */
using System;
using System.Text;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Privevex.Noah.ClientIF;
using Privevex.Utility;

namespace Privevex.Noah.ClientCore
{
    public partial class RegistryBrowser
    {
        #region Constants
        /// <summary>
        /// The settings file lives under the machine-wide application data folder, so every user on
        /// the computer shares one set of registrations. The environment variable
        /// NOAH_SETTINGS_PATH, when set, names another folder.
        /// </summary>
        private static readonly string SettingsPath = Environment.GetEnvironmentVariable("NOAH_SETTINGS_PATH") ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "PRIVEVEX");
        /// <summary>
        /// Every read, save, backup, existence check and merge in this class uses this single path,
        /// so all processes on the machine work on the same file.
        /// </summary>
        private static readonly string ClientSettingsFilePath = Path.Combine(SettingsPath, "NoahSettings.xml");

        /// <summary>
        /// Because this is true, SettingsFileBackup always takes the zip branch; the plain-copy
        /// branch runs only if this value is changed.
        /// </summary>
        private static readonly bool ZipBackup = true; 
        /// <summary>
        /// This path is relative, so SettingsFileBackup resolves it against the process's current
        /// directory and not against SettingsPath. Two processes started in different folders write
        /// their backups to different places.
        /// </summary>
        private static readonly string RelativeBackupPath = Path.Combine("Data", "Backups");

        /// <summary>
        /// The "Global\" prefix places a Windows named mutex in the namespace shared by all
        /// sessions, so any process on the machine that opens this name gets the same lock.
        /// </summary>
        private const string MutexName = @"Global\PRIVEVEX_NOAH_ClientApplicationStorage_GlobalLock";

        // Repository Version
        private const int RepositoryVersion = 1;

        // Main Keys
        private const string RepositoryKey3 = @"NOAH\Version 3.0";
        /// <summary>
        /// Version 3.0 paths use a space and version 4.0 paths a hyphen. FixModuleEntries moves
        /// module subkeys from the first form to the second, and everything else in this class
        /// reads and writes only the 4.0 form.
        /// </summary>
        private const string RepositoryKey4 = @"NOAH\Version-4.0";

        // Module Strings
        private const string ModulesRepositoryKey3 = @"NOAH\Version 3.0\Modules";
        /// <summary>
        /// Module reads, registrations and removals all use this path. The 3.0 form is read only by
        /// FixModuleEntries during migration.
        /// </summary>
        private const string ModulesRepositoryKey4 = @"NOAH\Version-4.0\Modules";
        private static string[] ModulesRepositoryKeys = { ModulesRepositoryKey3 };

        private const string ModulesKey = "Modules";

        private const string PRIVEVEXKey = "PRIVEVEX";
        private const string LegacyHostKey = "Legacy Host";
        private const string IDKey = "ID";               // not now

        private const string ModuleNamePrefix = "Module ";
        private const string CLSIDKey = "CLSID";
        private const string VersionKey = "Version";
        private const string ModuleIDKey = "ModuleID";
        private const string NoahVersionTypeKey = "NoahVersionType";
        private const string NameKey = "Name";
        private const string CLSIDorPathKey = "CLSIDorPath";
        private const string ButtonDLLPathKey = "ButtonDLLPath";
        private const string HelpPathKey = "HelpPath";
        private const string ProtocolKey = "Protocol";    // not now
        private const string ShowKey = "Show";
        private const string ActionMakeKey = "ActionMake";
        private const string ActionShowKey = "ActionShow";
        private const string ManufactureModuleIDKey = "ManufactureModuleID";
        private const string CategoryKey = "Category";
        private const string RegistrationDateKey = "RegistrationDate";

        private const string IMCServerKey = "IMCServer";      // not now

        private const string UnregistrationCmdKey = "UnregistrationCmd";
        private const string PrintHandlerKey = "PrintHandler";
        private const string ModuleAliasKey = "ModuleAlias";
        private const string SubSelectKey = "SubSelect";
        private const string InstalledDateKey = "InstalledDate";
        private const string UninstallCmdKey = "UninstallCmd";

        // Action Converter Strings
        private const string ActionConverterRepositoryKey3 = @"NOAH\Version 3.0\ActionConverters";
        private const string ActionConverterRepositoryKey4 = @"NOAH\Version-4.0\ActionConverters";

        private const string ActionConvertersKey = "ActionConverters";

        private const string DataTypeKey = "DataType";
        private const string ToDataFormatKey = "ToDataFormat";
        private const string FromDataFormatKey = "FromDataFormat";
        /// <summary>
        /// The stored name is used exactly as spelled here. Changing the string would stop matching
        /// the flag already written under existing converter keys.
        /// </summary>
        private const string ValidateFlagKey = "ValiadateFlag";

        // Noah Apps Section
        private const string NoahAppsKey = "NoahApps";
        /// <summary>
        /// Each app has one subkey below this path, named "{company}{app}" by MakeNoahAppCAKey.
        /// </summary>
        private const string NoahAppsRepositoryKey4 = @"NOAH\Version-4.0\NoahApps";

        private const string AppRegistrationDateKey = "AppRegistrationDate";
        private const string AppTypeKey = "AppType";
        private const string PreferredAppTypeKey = "PreferredAppType";
        private const string AppExePathKey = "AppExePath";
        private const string AppExeStartInKey = "AppExeStartIn";
        private const string AppCmdLineParamKey = "AppCmdLineParam";


        // Settings Section
        private const string SettingsKey = "Settings";
        private const string SettingsRepositorykey4 = @"NOAH\Version-4.0\Settings";

        /// <summary>
        /// UpgradeRepository writes the current RepositoryVersion under Settings with this name,
        /// and ReadConfiguration reads it back with a default of 0.
        /// </summary>
        private const string RepositoryVersionKey = "RepositoryVersion";
        private const string LanguageIDKey = "LanguageID";
        private const string RegionIDKey = "RegionID";
        private const string FirstTimeRunKey = "FirstTimeRun";
        private const string LockTimeoutKey = "LockTimeout";
        private const string TrackRemoteObjectsKey = "TrackRemoteObjects";
        private const string RODThreadSleepTimeKey = "RODThreadSleepTime";
        private const string RODMinTimeKey = "RODMinTime";
        private const string RODLevelKey = "RODLevel"; // normal, intense, critical
        private const string AppCheckAliveTimeKey = "AppCheckAliveTime";
        private const string NetPerfThresholdKey = "NetPerfThreshold";
        private const string CheckInstanceIDKey = "CheckInstanceID";
        private const string ModulesCanSetPatientKey = "ModulesCanSetPatient";

        // serverCommuncicationSection
        private const string ServerCommunicationKey = "ServerCommunication";
        /// <summary>
        /// The ServerCommunication properties and FixServerCommunicationEntries address this full
        /// path, not a path built from ServerCommunicationKey.
        /// </summary>
        private const string ServerCommunicationRepositoryKey = @"NOAH\Version-4.0\ServerCommunication";

        private const string ClientTCPPortKey = "ClientTCPPort";
        private const string ServerTCPPortKey = "ServerTCPPort";
        private const string ServerNameKey = "ServerName";
        private const string UseLocalSharedMemoryChannelKey = "UseLocalSharedMemoryChannel";
        #endregion

        /// <summary>
        /// Filled on the first call to ClientSettingsCollection and then returned for the life of
        /// the process, so a change made by any method is visible to all the others before it is
        /// saved.
        /// </summary>
        private static SettingsCollection _SettingsCollection;
        /// <summary>
        /// Set by the SetSetting wrapper. Methods that call sc.SetSetting directly leave it
        /// unchanged.
        /// </summary>
        private static bool _MustSaveSettings = false;

        /// <summary>
        /// Returns the last write time of the live settings file, not of the backup. If the file
        /// does not exist, File.GetLastWriteTime returns a fixed placeholder time instead of
        /// throwing.
        /// </summary>
        public static DateTime SettingsFileBackupLastDateTime()
        {
            return File.GetLastWriteTime(ClientSettingsFilePath);
        }

        /// <summary>
        /// Backs up the settings file into the Data\Backups folder under the current directory and
        /// creates that folder first if needed.
        /// </summary>
        public static void SettingsFileBackup()
        {
            if (!Directory.Exists(RelativeBackupPath))
                Directory.CreateDirectory(RelativeBackupPath);

            if (ZipBackup)
            {
                string BackupFile = Path.Combine(RelativeBackupPath, "Noahsettings.zip");
                // The archive is given the entry name NoahSettings.xml, so the file comes back
                // under its usual name when extracted.
                FileZip.CompressFile(ClientSettingsFilePath, BackupFile, "NoahSettings.xml", "Noah Client Settings File");
            }
            else
            {
                string BackupFile = Path.Combine(RelativeBackupPath, "Noahsettings.xml");
                // Overwrites an earlier copy. File.Copy throws FileNotFoundException if the
                // settings file does not exist yet.
                File.Copy(ClientSettingsFilePath, BackupFile, true);
            }

        }

        /// <summary>
        /// Holds two 16-bit values decoded from four stored bytes. Depending on the list, these are
        /// a (manufacturer, module) pair or a (data type, data format) pair.
        /// </summary>
        private class WordPair
        {
            public short m_w1;
            public short m_w2;

            public WordPair(short w1, short w2)
            {
                m_w1 = w1;
                m_w2 = w2;
            }
        }

        #region Settings Methods

        /// <summary>
        /// Rewrites the type of each installed Noah app whose stored AppType is ExportOrPreview or
        /// PredefinedTestReport, using the same key as the old and the new key, and then saves.
        /// </summary>
        private static void ConvertAppTypeInInstalledNoahApps()
        {
            SettingsCollection sc = ClientSettingsCollection();

            if (sc.HasAllSubKeyNames(NoahAppsRepositoryKey4))
            {
                //Key
                List<string> CANameList = new List<string>();
                CANameList.AddRange(sc.GetAllSubKeyNames(NoahAppsRepositoryKey4));

                foreach (string s in CANameList)
                {
                    string KeyName = NoahAppsRepositoryKey4 + "\\" + s;
                    // A missing AppType reads as "0". A stored value that is not a valid short
                    // makes short.Parse throw a FormatException and stops the whole loop.
                    short AppType = short.Parse(sc.GetSetting<string>(KeyName, AppTypeKey, "0"));

                    if (AppType == (short)NoahAppType.ExportOrPreview || AppType == (short)NoahAppType.PredefinedTestReport)
                    {
                        // OldKey and NewKey are the same, so nothing is removed. The type is
                        // written back as an int, a missing registration date is filled with the
                        // current time, and the preferred type is rewritten only if it already
                        // equals the app type.
                        SetNoahAppType(sc, KeyName, KeyName, (NoahAppType)AppType, false);
                    }
                }
            }
            // Saves even when no app matched.
            ClientSettingsSave();
        }

        /// <summary>
        /// Runs the migration steps on the shared collection, then saves once. Passing null for the
        /// server name makes FixServerCommunicationEntries add no server defaults.
        /// </summary>
        private static void UpgradeRepository()
        {
            SettingsCollection sc = ClientSettingsCollection();
            List<string> ExportedModules;

            // Version 3.0 module keys are moved first, so the action converter and server steps
            // run on the 4.0 layout.
            FixModuleEntries(sc, null, out ExportedModules);
            FixActionConverterEntries(sc);
            FixServerCommunicationEntries(sc, null);
            // The version is written last. A new RepositoryVersion stops later ReadConfiguration
            // calls from running this upgrade again.
            sc.SetSetting(SettingsKey, RepositoryVersionKey, RepositoryVersion);
            ClientSettingsSave();
        }

        /// <summary>
        /// Start-up hook. It does nothing when the settings file is absent, so a first run creates
        /// no file here.
        /// </summary>
        public static void ReadConfiguration()
        {
            if (File.Exists(ClientSettingsFilePath))
            {
                // The app-type conversion runs before the version check and saves on its own, so
                // it runs on every start and not only during upgrades.
                ConvertAppTypeInInstalledNoahApps();

                // A file without a RepositoryVersion entry reads as 0, which differs from 1 and
                // triggers the upgrade.
                int FormatVersion = ClientSettingsCollection().GetSetting<int>(SettingsKey, RepositoryVersionKey, 0);

                if (FormatVersion != RepositoryVersion)
                    UpgradeRepository();
            }
        }

        /// <summary>
        /// Returns the value untyped from the shared collection. Callers cast the result.
        /// </summary>
        private static object GetSetting(string BaseKey, string SubKey, object DefaultValue)
        {
            return ClientSettingsCollection().GetSetting(BaseKey, SubKey, DefaultValue);
        }

        /// <summary>
        /// Every property setter and registration step that should mark the collection dirty goes
        /// through this method. It does not save; the public operations call ClientSettingsSave for
        /// that.
        /// </summary>
        private static void SetSetting(SettingsCollection Settings, string BaseKey, string SubKey, object o)
        {
            Settings.SetSetting(BaseKey, SubKey, o);
            _MustSaveSettings = true;
        }
        #endregion

        #region ClientSettings Methods

        /// <summary>
        /// Windows OLE32 lookup of a ProgID in the system registry. It returns an HRESULT and
        /// writes the CLSID to pclsid on success.
        /// </summary>
        [DllImport("ole32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern Int32 CLSIDFromProgID([MarshalAs(UnmanagedType.LPWStr)] string lpszProgID, out Guid pclsid);

        #region Settings
        /// <summary>
        /// The setting properties below read from the cached collection with a default when the
        /// value is missing. Their setters mark the collection dirty but do not save, so a value
        /// set here reaches the file only with the next ClientSettingsSave.
        /// </summary>
        public static int LanguageID
        {
            get { return ClientSettingsCollection().GetSetting<int>(SettingsKey, LanguageIDKey, 0); }
            set 
            {
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, LanguageIDKey, value);
            }
        }
        public static int RegionID
        {
            get { return ClientSettingsCollection().GetSetting<int>(SettingsKey, RegionIDKey, 0); }
            set 
            { 
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, RegionIDKey, value); 
            }
        }

        /// <summary>
        /// Defaults to true, so a file without this entry is treated as a first run.
        /// </summary>
        public static bool NoahClientFirstTimeRun
        {
            get { return ClientSettingsCollection().GetSetting<bool>(SettingsKey, FirstTimeRunKey, true); }
            set 
            { 
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, FirstTimeRunKey, value); 
            }
        }
        /// <summary>
        /// Defaults to 200 when unset. Unlike most of the other integer settings here, the default
        /// is not 0.
        /// </summary>
        public static int LockTimeout
        {
            get { return ClientSettingsCollection().GetSetting<int>(SettingsKey, LockTimeoutKey, 200); }
            set 
            { 
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, LockTimeoutKey, value); 
            }
        }
        public static bool TrackRemoteObjects
        {
            get { return ClientSettingsCollection().GetSetting<bool>(SettingsKey, TrackRemoteObjectsKey, false); }
            set 
            { 
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, TrackRemoteObjectsKey, value); 
            }
        }
        public static int RODThreadSleepTime
        {
            get { return ClientSettingsCollection().GetSetting<int>(SettingsKey, RODThreadSleepTimeKey, 0); }
            set
            {
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, RODThreadSleepTimeKey, value);
            }
        }

        public static int RODMinTime
        {
            get { return ClientSettingsCollection().GetSetting<int>(SettingsKey, RODMinTimeKey, 0); }
            set
            {
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, RODMinTimeKey, value);
            }
        }

        public static int RODLevel
        {
            get { return ClientSettingsCollection().GetSetting<int>(SettingsKey, RODLevelKey, 0); }
            set
            {
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, RODLevelKey, value);
            }
        }

        public static int AppCheckAliveTime
        {
            get { return ClientSettingsCollection().GetSetting<int>(SettingsKey, AppCheckAliveTimeKey, 0); }
            set
            {
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, AppCheckAliveTimeKey, value);
            }
        }

        public static int NetPerfThreshold
        {
            get { return ClientSettingsCollection().GetSetting<int>(SettingsKey, NetPerfThresholdKey, 0); }
            set
            {
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, NetPerfThresholdKey, value);
            }
        }

        public static bool CheckInstanceID
        {
            // Defaults to true when the entry is missing, the same as ModulesCanSetPatient below.
            get { return ClientSettingsCollection().GetSetting<bool>(SettingsKey, CheckInstanceIDKey, true); }
            set 
            {
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, CheckInstanceIDKey, value); 
            }
        }

        public static bool ModulesCanSetPatient
        {
            get { return ClientSettingsCollection().GetSetting<bool>(SettingsKey, ModulesCanSetPatientKey, true); }
            set
            {
                RegistryBrowser.SetSetting(ClientSettingsCollection(), SettingsKey, ModulesCanSetPatientKey, value);
            }

        }
        #endregion

        #region ServerCommunication
        /// <summary>
        /// Reads 0 when unset. The 8001 value is written only by FixServerCommunicationEntries when
        /// it is given a server name.
        /// </summary>
        public static int ServerTCPPort
        {
            get { return ClientSettingsCollection().GetSetting<int>(ServerCommunicationRepositoryKey, ServerTCPPortKey, 0); }
            set { RegistryBrowser.SetSetting(ClientSettingsCollection(), ServerCommunicationRepositoryKey, ServerTCPPortKey, value); }
        }
        /// <summary>
        /// Reads and writes the ClientTCPPort key.
        /// </summary>
        public static int ClientTCPPort
        {
            get { return ClientSettingsCollection().GetSetting<int>(ServerCommunicationRepositoryKey, ClientTCPPortKey, 0); }
            set { RegistryBrowser.SetSetting(ClientSettingsCollection(), ServerCommunicationRepositoryKey, ClientTCPPortKey, value); }
        }
        public static string ServerName
        {
            // Returns an empty string, not null, when no server name is stored.
            get { return ClientSettingsCollection().GetSetting<string>(ServerCommunicationRepositoryKey, ServerNameKey, ""); }
            set { RegistryBrowser.SetSetting(ClientSettingsCollection(), ServerCommunicationRepositoryKey, ServerNameKey, value); }
        }
        #endregion
        #endregion

        #region Module Methods
        /// <summary>
        /// Creates the settings folder on first use, builds the collection over the file path and
        /// initializes it. Every later call skips all of this and returns the cached instance, so
        /// the first caller fixes the file for the whole process.
        /// </summary>
        internal static SettingsCollection ClientSettingsCollection()
        {
            // code optimazation
            if (_SettingsCollection != null)
                return _SettingsCollection;

            if (string.IsNullOrEmpty(ClientSettingsFilePath))
                return null;

            if (!Directory.Exists(SettingsPath))
                Directory.CreateDirectory(SettingsPath);

            // The collection is cached before Initialize runs. If Initialize throws, the next call
            // returns this same instance without trying to initialize it again.
            _SettingsCollection = new SettingsCollection(ClientSettingsFilePath);

            _SettingsCollection.Initialize();

            return _SettingsCollection;
        }

        /// <summary>
        /// Fills slots Index through Count-1 with empty Module objects. FixSubSelect calls it with
        /// Index 0, so every slot starts out non-null.
        /// </summary>
        private static void AllocModuleArray(ref Module[] m, int Count, int Index)
        {
            for (int i = Index; i < Count; i++)
                m[i] = new Module();
        }

        /// <summary>
        /// Copies one stored value into the matching Module field by key name and returns whether
        /// the key is known. Each value is cast directly to the type the field needs, so a value
        /// stored with another type throws InvalidCastException.
        /// </summary>
        private static bool AddValue(Module m, KeyValuePair<string, object> kvp)
        {
            switch (kvp.Key)
            {
                case NameKey:
                    m.m_ModuleName = (string)kvp.Value;
                    return true;
                case CategoryKey:
                    m.m_ModuleCategory = (int)kvp.Value;
                    return true;
                case ActionMakeKey:
                    // The raw bytes are decoded four at a time into word pairs and then into data
                    // descriptors, the same way GetInstalledModules reads ActionMake.
                    m.m_ActionMake = MakeDataDescrList(DecodeWordPairs((byte[])kvp.Value));
                    return true;
                case ActionShowKey:
                    m.m_ActionShow = MakeDataDescrList(DecodeWordPairs((byte[])kvp.Value));
                    return true;
                case ManufactureModuleIDKey:
                    m.m_ManufactureModuleID = (int)kvp.Value;
                    return true;
                // ModuleID, CLSID and RegistrationDate count as known keys but are not copied into
                // the module.
                case ModuleIDKey:
                    return true;
                case CLSIDKey:
                    return true;
                case IMCServerKey:
                    m.m_IMCServer = NormalizeString((string)kvp.Value);
                    return true;
                case UninstallCmdKey:
                    m.m_UnregistrationCmd = NormalizeString((string)kvp.Value);
                    return true;
                case VersionKey:
                    m.m_Version = NormalizeString((string)kvp.Value);
                    return true;
                case NoahVersionTypeKey:
                    m.m_ExeType = (NoahVersionType)kvp.Value;
                    return true;
                case CLSIDorPathKey:
                    m.m_ClassPath = (string)kvp.Value;
                    return true;
                case ButtonDLLPathKey:
                    m.m_ButtonDLLPath = (string)kvp.Value;
                    return true;
                case HelpPathKey:
                    m.m_HelpPath = (string)kvp.Value;
                    return true;
                case ShowKey:
                    // Only the stored integer 1 means shown; 0 or any other number leaves the
                    // module hidden.
                    m.m_Show = (int)kvp.Value == 1;
                    return true;
                case RegistrationDateKey:
                    return true;
                case ManufactureIDKey:
                    m.m_ManufacturerID = (int)kvp.Value;
                    return true;
            }

            // Unknown keys return false so the caller can tell them apart from the accepted ones.
            return false;
        }

        /// <summary>
        /// delegate function to filter modules that are subselect modules
        /// </summary>
        /// <param name="im"></param>
        /// <returns></returns>
        private static bool IsSubselectModule(Module m, Module[] OldM, int Count) 
        {
            // All the work is in ExistSubselectInInstalled; this name is used by the filter in
            // FixSubSelect.
            return ExistSubselectInInstalled(m, OldM, Count);
        }

        /// <summary>
        /// Returns the first module in OldM whose manufacturer ID and manufacturer module ID both
        /// match, or null. Count is not used in the search.
        /// </summary>
        private static Module GetModule(ManufacModulIds mmi, Module[] OldM, int Count)
        {
            foreach (Module m in OldM)
            {
                if (m.m_ManufacturerID == mmi.m_ManufactureID && m.m_ManufactureModuleID == mmi.m_ManufactureModuleID)
                    return m;
            }
            return null;
        }

        /// <summary>
        /// Stores the module at Index and advances Index, so consecutive calls fill the array from
        /// the front.
        /// </summary>
        private static void AddModuleToNewList(Module nm, Module[] NewM, ref int Index)
        {
            NewM[Index++] = nm;
        }

        /// <summary>
        /// Accepts a module that has no sub-select list. Otherwise every listed ID must be found
        /// among the installed modules. For example, a module whose list holds module IDs 3 and 5
        /// is dropped when only 3 is installed.
        /// </summary>
        private static bool ExistSubselectInInstalled(Module Mod, Module[] OldM, int Count)
        {
            if (Mod.m_SubSelect != null && Mod.m_SubSelect.Count > 0)
            {
                foreach (IManufacModulIds im in Mod.m_SubSelect)
                {
                    // The lookup compares only the manufacturer module ID, so a module with the
                    // same module ID from any manufacturer satisfies the dependency.
                    if (!ModuleIDInPRIVEVEXKeys(im.ManufactureModuleID(0), OldM, Count))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Copies the modules that pass the sub-select check to the front of a new array of length
        /// Count. Slots left over keep the empty Module objects from AllocModuleArray and are never
        /// null.
        /// </summary>
        private static Module[] FixSubSelect(Module[] OldM, int Count)
        {
            int Index = 0;
            Module[] NewM = new Module[Count];
            // Pre-filling matters because FixMissingModules reads m_ClassPath on every element
            // without a null check.
            AllocModuleArray(ref NewM, Count, Index);

            foreach (Module m in OldM)
            {
                // Null slots come from GetInstalledModules, where the array is sized to the number
                // of keys but fewer modules may be accepted.
                if (m != null && IsSubselectModule(m, OldM, Count))
                    AddModuleToNewList(m, NewM, ref Index);
            }
    
            return NewM;
        }

        /// <summary>
        /// A path whose first segment is ".." is resolved by replacing, inside the current
        /// directory string, the characters that follow its last backslash with the whole relative
        /// path. Any other path goes straight to File.Exists.
        /// </summary>
        private static bool FileExists(string p)
        {
            string[] Segments = p.Split('\\');
            if (Segments.Length > 0)
            {
                if (Segments[0] == "..")
                {
                    // Example: with current directory C:\App\Bin and p equal to ..\Mod\x.exe, the
                    // last backslash is at index 6, so the string checked is C:\App\..\Mod\x.exe.
                    return File.Exists(ReplaceAt(Directory.GetCurrentDirectory(), p, Directory.GetCurrentDirectory().LastIndexOf("\\") + 1));
                }
                else
                {
                    return File.Exists(p);
                }
            }
            else
            {
                return File.Exists(p);
            }
        }

        /// <summary>
        /// Removes from the settings each module whose path is not an existing file; a CLSID or
        /// ProgID (no folder separator) and the empty slots of FixSubSelect are not checked. If a
        /// ".dll" with the same base name exists, the module keeps its entry and is returned
        /// rebuilt with the DLL as its button DLL path.
        /// </summary>
        private static Module[] FixMissingModules(Module[] OldM)
        {
            // Rebuilt modules are collected in NewMods and removed modules in ModsToDel, so the
            // settings are changed only after the whole array has been scanned.
            List<Module> NewMods = new List<Module>();
            List<Module> ModsToDel = new List<Module>();

            if (OldM != null && OldM.Length > 0)
            {
                foreach (Module m in OldM)
                {
                    // Only values containing a slash or backslash count as file paths. Empty slots
                    // and modules registered by CLSID or ProgID are skipped.
                    if (m.m_ClassPath != null && m.m_ClassPath.IndexOfAny(new char[] { '\\', '/' }) >= 0 && !FileExists(m.m_ClassPath))
                    {
                        // checks if there exists associated dll
                        // Only the lowercase ".exe" is replaced, so a path ending in ".EXE"
                        // produces the same name and the DLL check repeats the failed test.
                        string DLLname = m.m_ClassPath.Replace(".exe", ".dll");
                        if (FileExists(DLLname))
                        {
                            // Every field is copied from the old module except the button DLL
                            // path, which becomes the DLL that was found.
                            NewMods.Add(new Module(new ManufacModulIds(m.m_ManufacturerID, m.m_ManufactureModuleID), m.m_ModuleName, m.m_Version, m.m_ModuleCategory, m.m_ClassPath, m.m_ExeType, DLLname, m.m_HelpPath, m.m_ActionMake, m.m_ActionShow, m.m_PrintHandler, m.m_Show, m.m_SubSelect, m.m_ModuleAlias, m.m_UnregistrationCmd, m.m_IMCServer));
                        }
                        else
                            ModsToDel.Add(m);
                    }
                }
            }

            // Each removal uses the key MakeModuleKey builds from the two IDs under the 4.0
            // modules path.
            foreach (Module m in ModsToDel)
            {
                SettingsCollection Settings = ClientSettingsCollection();
                string key = MakeModuleKey(ModulesRepositoryKey4, m.m_ManufacturerID, m.m_ManufactureModuleID);
                Settings.RemoveKey(key);
            }

            // Saves even when nothing was removed. This save also writes any keys that
            // GetInstalledModules removed earlier.
            ClientSettingsSave();

            // A rebuilt module's original entry is not in ModsToDel, so it stays in the first
            // array and MakeUnique receives both the original and the rebuilt copy.
            OldM = MakeUnique(OldM.Except(ModsToDel).ToArray(), NewMods.ToArray());
            return OldM;
        }

        /// <summary>
        /// Builds the installed module array from every subkey of the 4.0 modules path. Each entry
        /// is read into local values and validated through MakeModuleDescriptor; accepted entries
        /// become Module objects with their protocols attached.
        /// </summary>
        private static Module[] GetInstalledModules(int InstanceID, SettingsCollection sc, bool RemoveBadKeys)
        {
            Module[] mm = new Module[0];

            if (sc.HasAllSubKeyNames(ModulesRepositoryKey4))
            {
                List<string> ModuleNamesInRegistry4 = new List<string>();
                ModuleNamesInRegistry4.AddRange(sc.GetAllSubKeyNames(ModulesRepositoryKey4));

                // The array is sized to the number of subkeys, and accepted modules fill it from
                // index 0 through NoOfMods-1. Rejected entries leave null slots at the end.
                mm = new Module[ModuleNamesInRegistry4.Count];

                int NoOfMods = 0;

                foreach (string s in ModuleNamesInRegistry4)
                {
                    // Clone gives a view scoped to this module's key, so the two-argument
                    // GetSetting calls below read values of that module only.
                    SettingsCollection smod = sc.Clone(ModulesRepositoryKey4 + "\\" + s);
                    // A missing manufacturer ID or module ID reads as 0.
                    ManufacModulIds mmi = new ManufacModulIds(smod.GetSetting<int>(ManufactureIDKey, 0), smod.GetSetting<int>(ManufactureModuleIDKey, 0));

                    string Name = smod.GetSetting<string>(NameKey, "");
                    string Version = smod.GetSetting<string>(VersionKey, "");
                    int ModuleCategory = smod.GetSetting<int>(CategoryKey, 0);
                    // RegisterModule stores the path under CLSID, migrated entries under CLSIDorPath.
                    string PathOrCLSID = smod.GetSetting<string>(CLSIDorPathKey, smod.GetSetting<string>(CLSIDKey, ""));
                    // The stored integer is cast to NoahVersionType without checking the range.
                    NoahVersionType ExeType = (NoahVersionType)smod.GetSetting<int>(NoahVersionTypeKey, 0);
                    string ButtonDLLPath = smod.GetSetting<string>(ButtonDLLPathKey, "");
                    string HelpPath = smod.GetSetting<string>(HelpPathKey, "");
                    // A missing byte array decodes to an empty list, so the descriptor lists are
                    // never null.
                    List<WordPair> ActionMake = DecodeWordPairs(smod.GetSetting<byte[]>(ActionMakeKey, new byte[0]));
                    List<WordPair> ActionShow = DecodeWordPairs(smod.GetSetting<byte[]>(ActionShowKey, new byte[0]));
                    string PrintHandler = smod.GetSetting<string>(PrintHandlerKey, "");
                    // Only the stored integer 1 means shown.
                    bool Show = smod.GetSetting<int>(ShowKey, 0) == 1;
                    List<WordPair> SubSelectRaw = DecodeWordPairs(smod.GetSetting<byte[]>(SubSelectKey, new byte[0]));
                    List<WordPair> ModuleAliasRaw = DecodeWordPairs(smod.GetSetting<byte[]>(ModuleAliasKey, new byte[0]));
                    string Uninstall = smod.GetSetting<string>(UninstallCmdKey, "");
                    string IMCServer = smod.GetSetting<string>(IMCServerKey, "");

                    List<IManufacModulIds> SubSelect = MakeModuleDescrList(SubSelectRaw);
                    List<IManufacModulIds> ModuleAlias = MakeModuleDescrList(ModuleAliasRaw);
                    // Looks up the manufacturer in ClientRoot's list. When it is null,
                    // MakeModuleDescriptor is still called, and the result only decides whether
                    // the entry may be removed below.
                    IManufacture im = Manufactures(InstanceID).FirstOrDefault(imanu => imanu.Code(InstanceID) == mmi.m_ManufactureID);
                    bool FoundManufacture = im != null;

                    // MakeDataDescrList is called again for the Module below, so the descriptor
                    // and the module each get their own lists.
                    if (MakeModuleDescriptor(mmi, im, new ModuleCategory { m_Code = ModuleCategory }, InstanceID, mmi.m_ManufactureModuleID, Name, Version, PathOrCLSID, ExeType, ButtonDLLPath, HelpPath, MakeDataDescrList(ActionMake), MakeDataDescrList(ActionShow), PrintHandler, Show, SubSelect, ModuleAlias, Uninstall, IMCServer))
                    {
                        // ReadProtocols reads from the same scoped view that supplied the other
                        // values.
                        mm[NoOfMods++] = new Module(mmi, Name, Version, ModuleCategory, PathOrCLSID, ExeType, ButtonDLLPath, HelpPath, MakeDataDescrList(ActionMake), MakeDataDescrList(ActionShow), PrintHandler, Show, SubSelect, ModuleAlias, Uninstall, IMCServer) { m_Protocols = ReadProtocols(smod) };
                    }
                    else if (RemoveBadKeys && Manufactures(InstanceID).Count > 0)
                    {
                        // An entry rejected for another reason, or read while no manufacturer list
                        // is known (not connected), stays in the file and is just left out of the
                        // result.
                        if (!FoundManufacture)
                        {
                            // manufacturer not found, remove corresponding key
                            sc.RemoveKey(ModulesRepositoryKey4 + "\\" + s);
                        }
                    }
                }

                // FixSubSelect compacts the accepted modules and drops null slots before files are
                // checked.
                return FixMissingModules(FixSubSelect(mm, NoOfMods));
            }

            // When there is no 4.0 modules key at all, the empty array is returned without file
            // checks and without saving.
            return mm;
        }

        /// <summary>
        /// The public entry point always asks for entries with an unknown manufacturer to be
        /// removed from the settings.
        /// </summary>
        public static Module[] GetInstalledModules(int InstanceID)
        {
            return GetInstalledModules(InstanceID, RegistryBrowser.ClientSettingsCollection(), true);
        }
        #endregion

        #region Register Methods

        /// <summary>
        /// Reads four bytes per pair, each value little-endian (low byte first), because C#
        /// evaluates the operands left to right. Example: bytes 12 00 03 00 give the pair (0x12,
        /// 3). A length that is not a multiple of four reads past the end of the array and throws
        /// IndexOutOfRangeException.
        /// </summary>
        private static List<WordPair> DecodeWordPairs(byte[] bs)
        {
            List<WordPair> wpl = new List<WordPair>();
            int i = 0;
            if (bs != null)
                while (i < bs.Length)
                    wpl.Add(new WordPair((short)(bs[i++] + bs[i++] * 0x100), (short)(bs[i++] + bs[i++] * 0x100)));
            // Null input and an empty array both return an empty list.
            return wpl;
        }

        /// <summary>
        /// Swaps the two 16-bit halves of the four bytes that BitConverter produced. On a
        /// little-endian machine the int (a &lt;&lt; 16) + b is laid out as b-low, b-high, a-low,
        /// a-high, and after the swap a comes first. That is the order DecodeWordPairs expects.
        /// </summary>
        private static void AddTwoBytes(int Pos, byte[] ba, byte[] ba2)
        {
            unchecked
            {
                ba[Pos + 0] = ba2[2];
                ba[Pos + 1] = ba2[3];
                ba[Pos + 2] = ba2[0];
                ba[Pos + 3] = ba2[1];
            }
        }

        /// <summary>
        /// Make module descriptors
        /// </summary>
        /// <param name="wpl"></param>
        /// <returns></returns>
        private static List<IManufacModulIds> MakeModuleDescrList(List<WordPair> wpl)
        {
            List<IManufacModulIds> mdl = new List<IManufacModulIds>();

            if (wpl != null)
            {
                // Each pair becomes a (manufacturer ID, manufacturer module ID) entry. The values
                // are signed shorts, so a stored 0x8001 comes back as -32767.
                foreach (WordPair w in wpl)
                    mdl.Add(new ManufacModulIds(w.m_w1, w.m_w2));
            }
            return mdl;
        }

        /// <summary>
        /// Encodes each entry as four bytes, manufacturer first and then module, each masked to 16
        /// bits. Example: manufacturer 0x12 and module 3 form 0x00120003, which becomes 03 00 12 00
        /// and is stored as 12 00 03 00. DecodeWordPairs turns that back into (0x12, 3).
        /// </summary>
        private static byte[] IManufacModulIdsToByteArray(List<IManufacModulIds> imml)
        {
            byte[] ba = new byte[imml.Count * 2 * 2];

            int i = 0;
            foreach (IManufacModulIds imm in imml)
            {
                // The 0 passed to ManufactureID and ManufactureModuleID is the argument those
                // interface methods take. The masks keep each value within two bytes.
                AddTwoBytes(i, ba, BitConverter.GetBytes(((imm.ManufactureID(0) & 0xFFFF) << 16) + (imm.ManufactureModuleID(0) & 0xFFFF)));
                i += 4;
            }
            return ba;
        }

        /// <summary>
        /// Each pair becomes a descriptor of (data type, data format), in the order the values are
        /// stored.
        /// </summary>
        private static List<IDataDescr> MakeDataDescrList(List<WordPair> wpl)
        {
            List<IDataDescr> iddl = new List<IDataDescr>();

            if (wpl != null)
            {
                foreach (WordPair w in wpl)
                    iddl.Add(new DataDescr(w.m_w1, w.m_w2));
            }

            return iddl;
        }

        /// <summary>
        /// Uses the same four-byte layout as IManufacModulIdsToByteArray, with the data type in the
        /// first half and the data format in the second.
        /// </summary>
        private static byte[] IDataDescrListToByteArray(List<IDataDescr> iddl)
        {
            byte[] ba = new byte[iddl.Count * 2 * 2];

            int i = 0;
            foreach (IDataDescr imm in iddl)
            {
                AddTwoBytes(i, ba, BitConverter.GetBytes(((imm.DataType(0) & 0xFFFF) << 16) + (imm.DataFmtStd(0) & 0xFFFF)));
                i += 4;
            }
            return ba;
        }

        /// <summary>
        /// Adds a missing opening or closing brace without touching one that is already there:
        /// "abc" gives "{abc}", "{abc" gives "{abc}", and "{abc}" stays the same. A null Value
        /// throws.
        /// </summary>
        private static string AddCurlyBrackets(string Value)
        {
            string Key = Value;
            if (!Key.StartsWith("{"))
                Key = "{" + Key;
            if (!Key.EndsWith("}"))
                Key = Key + "}";

            return Key;
        }

        /// <summary>
        /// Searches only the protocol table slots from NMakeProt through NNoMakeProt. An unknown
        /// code yields "", so that protocol is saved directly under the module key.
        /// </summary>
        private static string MakeProtocolName(short Code)
        {
            for (int i = NMakeProt; i <= NNoMakeProt; i++)
            {
                if (ProtocolTable[i].Code == Code)
                    return ProtocolTable[i].Name;
            }
            return "";
        }

        /// <summary>
        /// Writes each given protocol under Key plus its table name. An empty list writes nothing.
        /// A null list writes one protocol with no data descriptors for every table slot from
        /// NMakeProt through NNoMakeProt.
        /// </summary>
        private static void InstallProtocols(SettingsCollection sc, string Key, List<IProtocol> Protocols)
        {
            if (Protocols != null)
            {
                foreach (IProtocol ip in Protocols)
                    SaveProtocol(sc, Key + "\\" + MakeProtocolName(ip.Code(0)), ip);
            }
            else
            {
                // legacy module, install default protocols
                for (int i = NMakeProt; i <= NNoMakeProt; i++)
                {
                    // The code comes from the table, so MakeProtocolName finds it again and each
                    // default protocol gets its own subkey.
                    IProtocol ip = new Protocol(ProtocolTable[i].Code, new List<IDataDescr>());
                    SaveProtocol(sc, Key + "\\" + MakeProtocolName(ip.Code(0)), ip);
                }
            }
        }

        /// <summary>
        /// Formats each ID as at least four uppercase hex digits, so manufacturer 0x12 and module 3
        /// give "{00120003}". The same pair always maps to the same key, so registering it again
        /// writes over the old entry.
        /// </summary>
        private static string MakeModuleKey(string ModuleRepositoryKey, int ManufactureID, int ManufactureModuleID)
        {
            return ModuleRepositoryKey + "\\" + "{" + string.Format("{0:X4}{1:X4}", ManufactureID, ManufactureModuleID) + "}";
        }


        /// <summary>
        /// Validates the manufacturer and category, adds the module to ClientRoot's module list,
        /// writes its settings and saves. A validation failure returns before anything is written.
        /// </summary>
        public static bool RegisterModule(int InstanceID, string ModuleRepositoryKey, int ManufactureID, int ManufactureModuleID, string ModuleName, string Version, int ModuleCategory, string CLSIDorPath,
            NoahVersionType ExeType, string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show,
            List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, List<IProtocol> Protocols, List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias, string IMCServer, string UninstallCmd)
        {
            // The manufacturer and category checks below use ClientRoot's lists for this
            // InstanceID, so registering before those lists are loaded fails with a Report.
            ManufacModulIds mmi = new ManufacModulIds(ManufactureID, ManufactureModuleID);

            IManufacture imanu = Manufactures(InstanceID).FirstOrDefault(im => im.Code(InstanceID) == ManufactureID);
            if (imanu == null)
                return Report(true, MethEnum.RegisterModule, 10, false, InstanceID, "", "", "", "Argument", "ManufactureID");

            IModuleCategory category = ModuleCategories(InstanceID).FirstOrDefault(delegate(IModuleCategory imc) { return imc.Code(InstanceID) == ModuleCategory; });
            if (category == null)
                return Report(true, MethEnum.RegisterModule, 10, false,
                InstanceID, "", "", "", "Argument", "ModuleCategory");

            if (!MakeModuleDescriptor(mmi, imanu, new ModuleCategory { m_Code = ModuleCategory }, InstanceID, ManufactureModuleID, ModuleName, Version, CLSIDorPath, ExeType,
                ButtonDLLPath, HelpPath, ActionMake, ActionShow, PrintHandler, Show, SubSelect, ModuleAlias, UninstallCmd, IMCServer))
                return false;

            Module m = new Module(mmi, ModuleName, Version, ModuleCategory, CLSIDorPath, ExeType, ButtonDLLPath, HelpPath, ActionMake, ActionShow, PrintHandler, Show, SubSelect, ModuleAlias, UninstallCmd, IMCServer);
            // The module is added to ClientRoot before the file is written, so a later failure in
            // the settings write leaves the list and the file out of step.
            Global.g_Root?.Modules.AddModule(m);

            SettingsCollection sc = ClientSettingsCollection();
            string Key = MakeModuleKey(ModuleRepositoryKey, ManufactureID, ManufactureModuleID);
            // The path or CLSID is stored under CLSID. GetInstalledModules falls back to that name
            // when CLSIDorPath is missing.
            SetSetting(sc, Key, CLSIDKey, CLSIDorPath);
            SetSetting(sc, Key, ManufactureIDKey, ManufactureID);
            SetSetting(sc, Key, ManufactureModuleIDKey, ManufactureModuleID);
            SetSetting(sc, Key, CategoryKey, ModuleCategory);
            // ModuleID is always written as 0; the module is identified by the two IDs in its key.
            SetSetting(sc, Key, ModuleIDKey, 0);
            SetSetting(sc, Key, IMCServerKey, IMCServer);
            SetSetting(sc, Key, UninstallCmdKey, UninstallCmd);
            SetSetting(sc, Key, NoahVersionTypeKey, ExeType);
            SetSetting(sc, Key, ButtonDLLPathKey, ButtonDLLPath);
            SetSetting(sc, Key, HelpPathKey, HelpPath);
            // RegistrationDate and InstalledDate both take the current local time as "yyyyMMdd
            // HH:mm:ss", so they are equal for a fresh registration.
            SetSetting(sc, Key, RegistrationDateKey, DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));
            SetSetting(sc, Key, VersionKey, Version);
            SetSetting(sc, Key, PrintHandlerKey, PrintHandler);
            SetSetting(sc, Key, NameKey, ModuleName);
            // A null list is stored as an empty byte array, so readers decode an empty list rather
            // than finding the value missing.
            SetSetting(sc, Key, ActionMakeKey, IDataDescrListToByteArray((ActionMake == null) ? new List<IDataDescr>() : ActionMake));
            SetSetting(sc, Key, ActionShowKey, IDataDescrListToByteArray((ActionShow == null) ? new List<IDataDescr>() : ActionShow));
            SetSetting(sc, Key, ShowKey, Show ? 1 : 0);
            SetSetting(sc, Key, SubSelectKey, IManufacModulIdsToByteArray((SubSelect == null) ? new List<IManufacModulIds>() : SubSelect));
            SetSetting(sc, Key, ModuleAliasKey, IManufacModulIdsToByteArray((ModuleAlias == null) ? new List<IManufacModulIds>() : ModuleAlias));
            SetSetting(sc, Key, InstalledDateKey, DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));

            // The protocols are written before they are read back, so the Module gets the stored
            // protocols, including the defaults written for a null list.
            InstallProtocols(sc, Key, Protocols);
            m.m_Protocols = ReadProtocols(sc.Clone(Key));

            // All values and protocols are saved together at the end.
            ClientSettingsSave();

            return true;
        }

        /// <summary>
        /// Registers a legacy module under the 4.0 path with an empty version string.
        /// </summary>
        public static bool RegisterModule2(int InstanceID, int ManufactureID, int ManufactureModuleID, string ModuleName, int ModuleCategory, string ClassPath,
            string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, List<IProtocol> Protocols,
            List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias, string IMCServer, string UninstallCmd)
        {
            return RegisterModule(InstanceID, ModulesRepositoryKey4, ManufactureID, ManufactureModuleID, ModuleName, "", ModuleCategory, ClassPath, NoahVersionType.Legacy,
                ButtonDLLPath, HelpPath, PrintHandler, Show, ActionMake, ActionShow, Protocols, SubSelect, ModuleAlias, IMCServer, UninstallCmd);
        }

        /// <summary>
        /// Same as RegisterModule2, but the module is stored with the Pure version type.
        /// </summary>
        public static bool RegisterModule3(int InstanceID, int ManufactureID, int ManufactureModuleID, string ModuleName, int ModuleCategory, string ClassPath,
            string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, List<IProtocol> Protocols,
            List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias, string IMCServer, string UninstallCmd)
        {
            return RegisterModule(InstanceID, ModulesRepositoryKey4, ManufactureID, ManufactureModuleID, ModuleName, "", ModuleCategory, ClassPath, NoahVersionType.Pure,
                ButtonDLLPath, HelpPath, PrintHandler, Show, ActionMake, ActionShow, Protocols, SubSelect, ModuleAlias, IMCServer, UninstallCmd);
        }

        /// <summary>
        /// Registers a Native module with a real version. It has no sub-select parameter, so an
        /// empty sub-select list is stored.
        /// </summary>
        public static bool RegisterModule4(int InstanceID, int ManufactureID, int ManufactureModuleID, string ModuleName, string Version, int ModuleCategory, string ExePath,
            string ButtonDLLPath, string HelpPath, string PrintHandler, bool Show, List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, List<IProtocol> Protocols,
            List<IManufacModulIds> ModuleAlias, string IMCServer, string UninstallCmd)
        {
            return RegisterModule(InstanceID, ModulesRepositoryKey4, ManufactureID, ManufactureModuleID, ModuleName, Version, ModuleCategory, ExePath, NoahVersionType.Native,
                ButtonDLLPath, HelpPath, PrintHandler, Show, ActionMake, ActionShow, Protocols, null, ModuleAlias, IMCServer, UninstallCmd);


        }

        /// <summary>
        /// Removes the module from ClientRoot's module list and deletes its settings, if it is
        /// either in that list or in the settings file. The caller is responsible for saving.
        /// </summary>
        public static bool UnregisterModule2(int InstanceID, int ManufactureID, int ManufactureModuleID, SettingsCollection sc)
        {
            bool ret = false;
            // The manufacturer check runs before the null check on sc, so an unknown manufacturer
            // is reported even when sc is null.
            IManufacture mfc = Manufactures(InstanceID).FirstOrDefault(delegate(IManufacture im) { return im.Code(InstanceID) == ManufactureID; });
            if (mfc == null)
                return Report(true, MethEnum.UnregisterModule, 10, false, InstanceID, "", "", "", "Argument", "ManufactureID");
            if (sc == null)
                return Report(true, MethEnum.UnregisterModule, 20, false, InstanceID, "", "", "", "Key", ClientSettingsFilePath);
            ManufacModulIds mmi = new ManufacModulIds(ManufactureID, ManufactureModuleID);
            // The combined ID is used only to find and remove the module in ClientRoot's list; the
            // settings key is built from the two separate IDs.
            int ModuleID = Util.MakeModuleID(ManufactureID, ManufactureModuleID);
            Module mTmp = Global.g_Root.Modules.GetModule(InstanceID, ModuleID);

            // the module is neither loaded nor registered in the settings file
            if (mTmp == null && !IsModuleRegistered3(mmi))
            {
                return Report(true, MethEnum.UnregisterModule, 10, false, InstanceID, "", "", "", "Argument", "ManufactureModuleID");
            }
            // A module only in the settings file is not in the list; it is still unregistered.
            ret = Global.g_Root.Modules.RemoveModule(ModuleID) || mTmp == null;

            // Example: a module that is registered in the file but not loaded has a null mTmp, so
            // ret is true and its key is removed even though the list had nothing to remove.
            if (ret)
            {
                string Key = MakeModuleKey(ModulesRepositoryKey4, ManufactureID, ManufactureModuleID);
                
                sc.RemoveKey(Key);

            }

            return ret;
        }

        /// <summary>
        /// Uses the shared collection and saves afterwards, whether or not the unregistration
        /// succeeded.
        /// </summary>
        public static bool UnregisterModule(int InstanceID, int ManufactureID, int ManufactureModuleID)
        {
            SettingsCollection sc = ClientSettingsCollection();
            bool ret = UnregisterModule2(InstanceID, ManufactureID, ManufactureModuleID, sc);
            ClientSettingsSave();
            return ret;
        }

        /// <summary>
        /// Joins three four-digit hex fields and a one-digit flag inside braces. Example: data type
        /// 2, from-format 1, to-format 3 and a true flag give "{0002000100031}". A format of -1 is
        /// written as "FFFF".
        /// </summary>
        private static string MakeActionConverterKey(int DataType, short FromDataFmt, short ToDataFmt, bool ValidateFlag)
        {
            return "{" + string.Format("{0:X4}{1:X4}{2:X4}", DataType, FromDataFmt, ToDataFmt) + (ValidateFlag ? "1" : "0") + "}";
        }

        /// <summary>
        /// Loads one converter per subkey of the 4.0 converter path. Entries that
        /// RegisteredActionConverter.Load rejects are left out, and nothing is changed or saved.
        /// </summary>
        public static List<IActionConverter> GetInstalledActionConverters()
        {
            List<IActionConverter> iacl = new List<IActionConverter>();

            SettingsCollection Settings = ClientSettingsCollection();

            if (Settings.HasAllSubKeyNames(ActionConverterRepositoryKey4))
            {
                List<string> ConverterKeys = new List<string>();
                ConverterKeys.AddRange(Settings.GetAllSubKeyNames(ActionConverterRepositoryKey4));

                foreach (string s in ConverterKeys)
                {
                    RegisteredActionConverter iac = new RegisteredActionConverter();
                    if (iac.Load(Settings, ActionConverterRepositoryKey4 + "\\" + s))
                        iacl.Add(iac);
                }

            }

            return iacl;
        }

        /// <summary>
        /// Linear search; an empty array never matches.
        /// </summary>
        private static bool DataFmtStdExists(short d, short[] ia)
        {
            foreach (short i in ia)
            {
                if (d == i)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Writes one converter entry without saving. The data type must be 1 through 7 before
        /// anything else is checked. With CheckInput set, each format other than InvalidDataFormat
        /// must be listed for that data type.
        /// </summary>
        private static bool RegisterActionConverter(int InstanceID, bool CheckInput, NoahVersionType VersionType, string CLSIDorPath, short DataType, short FromDataFmt, short ToDataFmt, bool ValidateFlag)
        {
            // check input of DataType to be between 1 & 7
            if (DataType < 1 || DataType > 7)
                return Report(true, MethEnum.RegisterActionConverter, 10, false, InstanceID, "", "", "", "Argument", "DataType");

            if (CheckInput)
            {
                // Indexing DataTypeToDataFmtStd with DataType relies on the range check above.
                if (FromDataFmt != InvalidDataFormat && !DataFmtStdExists(FromDataFmt, DataTypeToDataFmtStd[DataType]))
                    return Report(true, MethEnum.RegisterActionConverter, 20, false, InstanceID, "", "", "", "Argument", "FromDataFormat");

                if (ToDataFmt != InvalidDataFormat && !DataFmtStdExists(ToDataFmt, DataTypeToDataFmtStd[DataType]))
                    return Report(true, MethEnum.RegisterActionConverter, 30, false, InstanceID, "", "", "", "Argument", "DataFormat");
            }

            SettingsCollection Settings = ClientSettingsCollection();
            // The key holds all four identifying values, so the same combination registered again
            // overwrites the earlier converter, including its CLSID.
            string Key = ActionConverterRepositoryKey4 + "\\" + MakeActionConverterKey(DataType, FromDataFmt, ToDataFmt, ValidateFlag);

            // These calls go to the collection directly and do not raise the dirty flag; the
            // public callers save explicitly.
            Settings.SetSetting(Key, NoahVersionTypeKey, VersionType);
            Settings.SetSetting(Key, CLSIDKey, CLSIDorPath);
            Settings.SetSetting(Key, DataTypeKey, DataType);
            Settings.SetSetting(Key, ToDataFormatKey, ToDataFmt);
            Settings.SetSetting(Key, FromDataFormatKey, FromDataFmt);
            Settings.SetSetting(Key, ValidateFlagKey, ValidateFlag ? 1 : 0);

            return true;
        }

        /// <summary>
        /// Validates the formats, then saves on success. Any exception thrown while checking or
        /// saving is caught and reported with code 40.
        /// </summary>
        public static bool RegisterActionConverter(int InstanceID, NoahVersionType VersionType, string CLSIDorPath, short DataType, short FromDataFmt, short ToDataFmt, bool ValidateFlag)
        {
            try
            {
                if (RegisterActionConverter(InstanceID, true, VersionType, CLSIDorPath, DataType, FromDataFmt, ToDataFmt, ValidateFlag))
                {
                    ClientSettingsSave();
                    return true;
                }
                return false;

            }
            catch (Exception ex)
            {
                // The exception message is passed on inside the report text.
                return Report(false, MethEnum.RegisterActionConverter, 40, false, InstanceID, "", "", "", "Name", "Caught System Exception: " + ex.Message);
            }

        }

        /// <summary>
        /// No try/catch here, so an exception from the settings write or the save reaches the
        /// caller.
        /// </summary>
        public static bool RegisterActionConverterUnchecked(int InstanceID, NoahVersionType VersionType, string CLSIDorPath, short DataType, short FromDataFmt, short ToDataFmt, bool ValidateFlag)
        {
            // Skips the format checks.
            if (RegisterActionConverter(InstanceID, false, VersionType, CLSIDorPath, DataType, FromDataFmt, ToDataFmt, ValidateFlag))
            {
                ClientSettingsSave();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always returns true. The file is saved only when a key was actually removed.
        /// </summary>
        public static bool UnregisterActionConverter(short DataType, short FromDataFmt, short ToDataFmt, bool ValidateFlag)
        {
            SettingsCollection sc = ClientSettingsCollection();
            string Key = ActionConverterRepositoryKey4 + "\\" + MakeActionConverterKey(DataType, FromDataFmt, ToDataFmt, ValidateFlag);
            if (sc.RemoveKey(Key))
            {
                ClientSettingsSave();
            }
            return true;
        }
        #endregion

        #region NoahApp Handling

        /// <summary>
        /// Example: company "Acme" and app "Viewer" give NOAH\Version-4.0\NoahApps\{Acme}{Viewer}.
        /// Braces or backslashes inside the names are inserted as they are.
        /// </summary>
        private static string MakeNoahAppCAKey(string CompanyName, string AppName)
        {
            return NoahAppsRepositoryKey4 + "\\" + "{" + CompanyName + "}" + "{" + AppName + "}";
        }

        /// <summary>
        /// Writes AppType under NewKey when no type is stored under OldKey yet, or always when
        /// OnlyIfNotExist is false. The registration date is carried over, the old key is removed
        /// if it differs, and the preferred type is kept only if it equals the new type. Returns
        /// whether anything was written.
        /// </summary>
        private static bool SetNoahAppType(SettingsCollection sc, string OldKey, string NewKey, NoahAppType AppType, bool OnlyIfNotExist)
        {
            int ExistingType = sc.GetSetting<int>(OldKey, AppTypeKey, (int)NoahAppType.Unknown);

            if (ExistingType == (int)NoahAppType.Unknown || !OnlyIfNotExist)
            {
                // A missing registration date is replaced with the current time, so NewKey always
                // ends up with a date.
                string RegistrationDate = sc.GetSetting<string>(OldKey, AppRegistrationDateKey, DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));
                int ExistingPreferredType = sc.GetSetting<int>(OldKey, PreferredAppTypeKey, (int)NoahAppType.Unknown);

                // The old values are read into locals before the key is removed, which is why the
                // reads come first.
                if (OldKey != NewKey)
                    sc.RemoveKey(OldKey);

                sc.SetSetting(NewKey, AppRegistrationDateKey, RegistrationDate);
                sc.SetSetting(NewKey, AppTypeKey, (int)AppType);

                // A preferred type that differs from the new AppType is not written under NewKey,
                // so it is lost when the key changes.
                if (ExistingPreferredType == (int)AppType)
                {
                    sc.SetSetting(NewKey, PreferredAppTypeKey, (int)AppType);
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the preferred type when none is stored, or always when OnlyIfNotExist is false.
        /// This overload does not save.
        /// </summary>
        private static bool SetPreferredNoahApp(SettingsCollection sc, string NewKey, NoahAppType PreferredAppType, bool OnlyIfNotExist)
        {
            int ExistingPreferredType = sc.GetSetting<int>(NewKey, PreferredAppTypeKey, (int)NoahAppType.Unknown);

            if (ExistingPreferredType == (int)NoahAppType.Unknown || !OnlyIfNotExist)
            {
                sc.SetSetting(NewKey, PreferredAppTypeKey, (int)PreferredAppType);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns true when SpecificType is Unknown or equals AppType and the preferred type
        /// allows AppType. ExportOrPreview as the preferred type allows only ExportOrPreview,
        /// PredefinedTestReport allows both of those, and any other preferred type allows all.
        /// Example: an existing PredefinedTestReport app registered again as ExportOrPreview fails
        /// at the first test.
        /// </summary>
        private static bool CheckPreferredType(NoahAppType SpecificType, NoahAppType AppType, NoahAppType PreferredAppType)
        {
            bool Check = SpecificType == NoahAppType.Unknown || SpecificType == AppType;

            if (Check)
            {
                switch (PreferredAppType)
                {
                    case NoahAppType.ExportOrPreview:
                        Check = AppType == NoahAppType.ExportOrPreview;
                        break;
                    case NoahAppType.PredefinedTestReport:
                        Check = AppType == NoahAppType.PredefinedTestReport || AppType == NoahAppType.ExportOrPreview;
                        break;
                }
            }

            return Check;
        }

        /// <summary>
        /// Changes the preferred type of an existing app, but only when ExePath is empty or equals
        /// the stored path (a case-sensitive comparison). There is no ClientSettingsSave call here,
        /// so the change reaches the file only with a later save.
        /// </summary>
        public static bool SetPreferredNoahApp(string CompanyName, string AppName, NoahAppType PreferredAppType, string ExePath, bool OnlyIfNotExist)
        {
            SettingsCollection sc = ClientSettingsCollection();
            string Key = MakeNoahAppCAKey(CompanyName, AppName);

            if (sc.HasKey(Key) && (ExePath.Length == 0 || (sc.GetSetting<string>(Key, AppExePathKey, "") == ExePath)))
            {
                return RegistryBrowser.SetPreferredNoahApp(sc, Key, PreferredAppType, OnlyIfNotExist);
            }

            return false;
        }

        /// <summary>
        /// Adds or updates a Noah app entry and saves. It returns false only when a name is empty,
        /// the type is not PredefinedTestReport or ExportOrPreview, or the executable does not
        /// exist. Every other path returns true, even when the existing entry was left unchanged.
        /// </summary>
        public static bool RegisterNoahApp(string CompanyName, string AppName, NoahAppType AppType, string ExePath, string ExeStartIn, string CmdLineArgs)
        {
            if (CompanyName.Length == 0 || AppName.Length == 0 || ((AppType != NoahAppType.PredefinedTestReport)  && (AppType != NoahAppType.ExportOrPreview)))
                return false;

            // The literal "IMMEDIATE" is accepted in place of a file path and skips the file
            // check. A null ExePath fails File.Exists and returns false.
            if ((ExePath != "IMMEDIATE") && !File.Exists(ExePath))
                return false;

            // An empty start folder is replaced by the current directory at registration time.
            if (ExeStartIn.Length == 0)
                ExeStartIn = Directory.GetCurrentDirectory();

            SettingsCollection sc = ClientSettingsCollection();

            // Before the lookup, two fixed legacy app keys are renamed to their newer app names,
            // so a registration under the new name finds the entry that was stored under the old
            // one.
            RegistryBrowser.Rename(sc, MakeNoahAppCAKey("Lanvirio Dental", "Supplier Expert"), MakeNoahAppCAKey("Lanvirio Dental", "Digital Scanner"));
            RegistryBrowser.Rename(sc, MakeNoahAppCAKey("Solberix Exchange", "Cadent Supplier Expert"), MakeNoahAppCAKey("Solberix Exchange", "Cadent Digital Scanner"));

            string Key = MakeNoahAppCAKey(CompanyName, AppName);

            bool ExistingNoahApp = false;
            NoahAppType ExistingAppType = NoahAppType.Unknown;

            if (sc.HasKey(Key))
            {
                string ExistingExePath = sc.GetSetting<string>(Key, AppExePathKey, "");
                ExistingAppType = (NoahAppType)sc.GetSetting<int>(Key, AppTypeKey, (int)NoahAppType.Unknown);

                // The paths are compared case-insensitively here, unlike the case-sensitive
                // comparison in the public SetPreferredNoahApp.
                if (ExePath.ToLower() == ExistingExePath.ToLower())
                {
                    ExistingNoahApp = true;


                    // For the same executable, the preferred type becomes ExportOrPreview if
                    // CheckPreferredType allows it, otherwise PredefinedTestReport, otherwise it
                    // is left as it is. The paths and arguments are refreshed in every case.
                    if (CheckPreferredType(ExistingAppType, AppType, NoahAppType.ExportOrPreview))
                        SetPreferredNoahApp(sc, Key, NoahAppType.ExportOrPreview, false);
                    else if (CheckPreferredType(ExistingAppType, AppType, NoahAppType.PredefinedTestReport))
                        SetPreferredNoahApp(sc, Key, NoahAppType.PredefinedTestReport, false);

                    SetSetting(sc, Key, AppExePathKey, ExePath);
                    SetSetting(sc, Key, AppExeStartInKey, ExeStartIn);
                    SetSetting(sc, Key, AppCmdLineParamKey, CmdLineArgs);
                }
            }

            // A new entry is written when the key did not exist, or when it held a different
            // executable with an Unknown or Legacy type. A different executable registered under
            // any other type is left untouched.
            if (!ExistingNoahApp && (ExistingAppType == NoahAppType.Unknown || ExistingAppType == NoahAppType.Legacy))
            {
                SetSetting(sc, Key, AppRegistrationDateKey, DateTime.Now.ToString("yyyyMMdd HH:mm:ss"));
                SetSetting(sc, Key, AppTypeKey, (int)AppType);

                switch (AppType)
                {
                    case NoahAppType.ExportOrPreview:
                        SetSetting(sc, Key, PreferredAppTypeKey, (int)AppType);
                        break;
                    // A PredefinedTestReport app with no preferred type gets ExportOrPreview as
                    // its preferred type, not its own type.
                    case NoahAppType.PredefinedTestReport:
                        if (sc.GetSetting<int>(Key, PreferredAppTypeKey, (int)NoahAppType.Unknown) == (int)NoahAppType.Unknown)
                            SetSetting(sc, Key, PreferredAppTypeKey, (int)NoahAppType.ExportOrPreview);
                        break;
                }

                SetSetting(sc, Key, AppExePathKey, ExePath);
                SetSetting(sc, Key, AppExeStartInKey, ExeStartIn);
                SetSetting(sc, Key, AppCmdLineParamKey, CmdLineArgs);
            }

            // Saves even when nothing was written.
            ClientSettingsSave();
            return true;
        }

        /// <summary>
        /// Returns true for any non-empty pair of names, whether or not the app was registered. The
        /// file is saved only when a key was removed.
        /// </summary>
        public static bool UnregisterNoahApp(string CompanyName, string AppName)
        {
            if (CompanyName.Length == 0 || AppName.Length == 0)
                return false;

            SettingsCollection sc = ClientSettingsCollection();
            string Key = MakeNoahAppCAKey(CompanyName, AppName);

            if (sc.HasKey(Key))
            {
                sc.RemoveKey(Key);
                ClientSettingsSave();
            }

            return true;
        }


        #endregion

        #region Repetetive Keys
        /// <summary>
        /// Returns the text after the last backslash: "A\B\C" gives "C", a key without a backslash
        /// comes back unchanged, and a trailing backslash gives "".
        /// </summary>
        public static string GetLastKey(string Key)
        {
            int i = Key.LastIndexOf("\\");
            if (i != -1)
                return Key.Substring(++i);
            return Key;
        }

        #endregion

        #region ClientDataMigration

        /// <summary>
        /// Writes the built-in module under the fixed subkey "{1, 0}" with constant values.
        /// FixModuleEntries checks for that subkey and calls this method only when it is missing.
        /// </summary>
        private static void MakeNoah4ModuleEntries(SettingsCollection sc)
        {
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", CLSIDKey, "NOAH4.MDALITY");
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", ButtonDLLPathKey, "OK");
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", CategoryKey, 5);
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", HelpPathKey, null);
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", ManufactureIDKey, 1);
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", ManufactureModuleIDKey, 0);
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", ModuleIDKey, 0);
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", NameKey, "Mdality Driver");
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", NoahVersionTypeKey, 2);
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", PrintHandlerKey, null);
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", RegistrationDateKey, "nothing");
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", ShowKey, 1);
            sc.SetSetting(ModulesRepositoryKey4 + "\\{1, 0}", VersionKey, "NOT USED");
        }
        /// <summary>
        /// The result is passed on from the collection's Rename; the migration code uses it to
        /// decide whether anything changed.
        /// </summary>
        private static bool Rename(SettingsCollection sc, string OldKey, string NewKey)
        {
            return sc.Rename(OldKey, NewKey);
        }

        /// <summary>
        /// Replaces a ProgID value (Key is the value's path) by its CLSID. Keys that already contain
        /// a brace, and empty or "NOT USED" values, are left alone.
        /// </summary>
        private static bool FromProgIDToGuid(SettingsCollection sc, string Key)
        {
            // MakeActionConverterKey always produces braces, so converter paths built from it
            // return false here.
            if (Key.Contains("{"))
                return false;

            string sOldValue = sc.GetSetting<string>(Key, null);

            if (sOldValue == null || sOldValue.Length == 0 || sOldValue == "NOT USED")
                return false;

            // A value that already starts with "{" is treated as a CLSID. Anything else is looked
            // up as a ProgID.
            string sNewValue = sOldValue.StartsWith("{") ? sOldValue : NativeUtility.LookupCLSIDFromProgID(sOldValue);

            if (sNewValue != null && sNewValue.Length > 0 && sNewValue != sOldValue)
            {
                // The path is split at its last backslash into parent key and value name. Example:
                // "X\CLSIDorPath" writes the CLSID under key "X" as value "CLSIDorPath".
                sc.SetSetting(Key.Substring(0, Key.LastIndexOf('\\')), GetLastKey(Key), sNewValue);
                return true;
            }

            return false;
        }

        /// <summary>
        /// True only when the collection reports that at least one entry was removed.
        /// </summary>
        private static bool Remove(SettingsCollection sc, string Key)
        {
            return sc.RemoveKey1(Key) > 0;
        }

        /// <summary>
        /// Replaces the characters of Source from Position onward with Replacement.
        /// </summary>
        private static string ReplaceAt(string Source, string Replacement, int Position)
        {
            // Example: Source "abc\def", Replacement "x" and Position 4 give "abc\x". A Position
            // beyond the end of Source throws ArgumentOutOfRangeException.
            return Source.Remove(Position).Insert(Position, Replacement);
        }

        /// <summary>
        /// Works only on module subkeys whose last segment is wrapped in braces. Names without
        /// braces return at once, and renamed keys are written with a note that records the old and
        /// new names.
        /// </summary>
        private static void RenameToManufactureID(SettingsCollection sc, string ModuleKey)
        {
            //check the "Name"

            if (NameKey.Contains("{"))
                return;
            // Only the last path segment is examined.
            string CurValue = GetLastKey(ModuleKey);

            //change the "OldKey"
            if (!(CurValue.Contains("{") && CurValue.Contains("}")))
                return;

            // Reads the first four hex digits after "{". For example, "{00120003}" gives 0x12. Other
            // names, such as the built-in "{1, 0}", are left alone.
            int ManufactureID;
            if (CurValue.Length < 6 || !int.TryParse(CurValue.Substring(1, 4), System.Globalization.NumberStyles.AllowHexSpecifier, null, out ManufactureID))
                return;
            if (ManufactureID > ushort.MaxValue)
            {
                int ManufactureModuleID = int.Parse(CurValue.Substring(5, 4), System.Globalization.NumberStyles.AllowHexSpecifier);

                string NewKey = ModulesRepositoryKey4 + "\\" + "{" + string.Format("{0:X4}{1:X4}", ((ManufactureID >> 16) & 0xFFFF), ManufactureModuleID) + "}";
                sc.Rename(ModuleKey, NewKey, "NOAH3.0 module key " + ModuleKey + " renamed to " + NewKey);
                ModuleKey = NewKey;
            }
        }

        /// <summary>
        /// Fills an empty IMCServer. A "privevex.z.legacy." path is copied whole; any other path
        /// with at least two dots is cut before its second dot, so "abc.def.ghi" gives "abc.def".
        /// Existing values are kept.
        /// </summary>
        private static void FixIMC(SettingsCollection sc, string ModuleKey)
        {
            // Only the CLSIDorPath value is examined, so modules that store their path under CLSID
            // get no IMCServer from this method.
            string PathOrCLSID = sc.GetSetting<string>(ModuleKey, CLSIDorPathKey, "");

            if (PathOrCLSID == null || PathOrCLSID.Length == 0)
                return;

            if (PathOrCLSID.StartsWith("privevex.z.legacy.", StringComparison.InvariantCultureIgnoreCase))
            {
                string IMCServer = sc.GetSetting<string>(ModuleKey, IMCServerKey, "");
                if (IMCServer == null || IMCServer.Length == 0)
                    SetSetting(sc, ModuleKey, IMCServerKey, PathOrCLSID);
            }
            else
            {
                int idx = PathOrCLSID.IndexOf('.');
                if (idx > 0)
                {
                    int idx2 = PathOrCLSID.IndexOf('.', idx + 1);
                    if (idx2 > 0)
                    {
                        string IMCServer = sc.GetSetting<string>(ModuleKey, IMCServerKey, "");
                        if (IMCServer == null || IMCServer.Length == 0)
                            SetSetting(sc, ModuleKey, IMCServerKey, PathOrCLSID.Substring(0, idx2));
                    }
                }
            }
        }

        /// <summary>
        /// Linear search in the given array; an empty array never matches.
        /// </summary>
        private static bool ModuleIDInExcludeArray(int ModuleID, int[] ExcludeModuleIDs)
        {
            for (int i = 0; i < ExcludeModuleIDs.Length; i++)
            {
                if (ModuleID == ExcludeModuleIDs[i])
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Null slots are skipped. The comparison uses only the manufacturer module ID, so the
        /// manufacturer ID plays no part.
        /// </summary>
        private static bool ModuleIDInPRIVEVEXKeys(int ModuleID, Module[] OldM, int Count)
        {
            foreach (Module m in OldM)
            {
                if (m != null && ModuleID == m.m_ManufactureModuleID)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// Moves version 3.0 module keys to the 4.0 path, removes a "Mdality" entry, adds the
        /// built-in "{1, 0}" module if missing, and then renames, fills IMCServer and converts
        /// ProgIDs for every 4.0 module. Returns whether anything was done.
        /// </summary>
        private static bool FixModuleEntries(SettingsCollection sc, int[] ExcludeModuleIDs, out List<string> ExportedModules)
        {
            ExportedModules = new List<string>();
            bool Fixed = false;

            //Rename PRIVEVEX to Noah4
            string OldModulesBaseKey = ModulesRepositoryKey3;
            string NewModulesBaseKey = ModulesRepositoryKey4;

            // Fixed is set to true as soon as a 3.0 modules key exists, even if no rename succeeds
            // afterwards.
            if (sc.HasAllSubKeyNames(OldModulesBaseKey))
            {
                Fixed = true;

                List<string> ModuleNamesInLocalStorage3 = new List<string>();
                List<string> ModuleNamesInLocalStorage = new List<string>();
                
                ModuleNamesInLocalStorage3.AddRange(sc.GetAllSubKeyNames(OldModulesBaseKey));

                foreach (string s in ModuleNamesInLocalStorage3)
                {
                    // ignore any entry w/ 3 curly brackets OR truncated entries
                    // but preserve those entry for now in another list
                    if (s.EndsWith("}}"))
                    {
                        // ignore 3 curly bracket entries                        
                        ExportedModules.Add(s);
                    }
                    else if ((s.StartsWith("{") && s.EndsWith("}")))
                    {
                        // ignore truncated entries eg: '{4367}|{0183}', preserve for further evaluation
                        ExportedModules.Add(s);           
                    }
                    else
                    {
                        // Only names with no braces at the ends are moved to the 4.0 path; braced
                        // names go to ExportedModules and stay under the 3.0 path.
                        ModuleNamesInLocalStorage.Add(s);
                    }
                }

                foreach (string s in ModuleNamesInLocalStorage)
                {
                    if (Rename(sc, OldModulesBaseKey + "\\" + s, NewModulesBaseKey + "\\" + s))
                        Fixed = true;
                }
            }

            // Any count above zero means entries were removed, and that counts as a change.
            if (sc.RemoveKey1(NewModulesBaseKey + "\\" + "Mdality") > 0)
                Fixed = true;

            // The built-in module is created when its key is missing, so it is present after every
            // upgrade.
            if (!sc.HasKey(NewModulesBaseKey + "\\{1, 0}"))
            {
                MakeNoah4ModuleEntries(sc);
                Fixed = true;
            }

            // now fix old Progids to Guids
            // also convet caption to ManufactureID-ModuleID format
            if (sc.HasAllSubKeyNames(NewModulesBaseKey))
            {
                // get modules from registry
                List<string> ModuleNamesInLocalStorage = new List<string>();
                // The names are read after the moves above, so modules just brought over from 3.0
                // are processed in the same pass.
                ModuleNamesInLocalStorage.AddRange(sc.GetAllSubKeyNames(NewModulesBaseKey));

                foreach (string s in ModuleNamesInLocalStorage)
                {
                    string ModuleKey = NewModulesBaseKey + "\\" + s;

                    // Fix Instance ID
                    RenameToManufactureID(sc, ModuleKey);
                    // Fix IMC Server
                    FixIMC(sc, ModuleKey);

                    // A CLSIDorPath value goes through the ProgID conversion. If the key exists
                    // but has a null value, the separate CLSID value is removed instead.
                    if (sc.HasKey(ModuleKey + "\\" + CLSIDorPathKey))
                    {
                        string ModuleCLSIDorURL = sc.GetSetting<string>(ModuleKey, CLSIDorPathKey, null);
                        if (ModuleCLSIDorURL != null)
                        {
                            FromProgIDToGuid(sc, ModuleKey + "\\" + CLSIDorPathKey);
                            Fixed = true;
                        }
                        else
                        {
                            Remove(sc, ModuleKey + "\\" + CLSIDKey);
                            Fixed = true;
                        }
                    }
                }
            }
            return Fixed;
        }
        /// <summary>
        /// Parses keys in the older layout, where the data type sits in its own braces:
        /// "{0002}000100031" has '}' at index 5, and its length of 15 reaches index 5 plus 10, so
        /// from-format 1, to-format 3 and flag 1 are read. A key in the new layout such as
        /// "{0002000100031}" is too short after its brace and returns false with -1, -1 and false.
        /// </summary>
        private static bool GetDataFormat(string Key, out short FromFormat, out short ToFormat, out bool ValidateFlag)
        {
            int l = Key.IndexOf('}');
            // The length test guarantees that the three Substring calls stay inside the string.
            // Non-hex characters in those places still make the Parse calls throw FormatException.
            if (l > 0 && Key.Length >= l + 10)
            {
                string strFromFormat = Key.Substring(l + 1, 4); // +1 for } & -3 for 4 bytes
                string strToFormat = Key.Substring(l + 5, 4); // +5 for } & -3 for 4 bytes
                string strValidateFlag = Key.Substring(l + 9, 1); // +9 for } & -3 for 4 bytes

                FromFormat = short.Parse(strFromFormat, System.Globalization.NumberStyles.AllowHexSpecifier);
                ToFormat = short.Parse(strToFormat, System.Globalization.NumberStyles.AllowHexSpecifier);
                ValidateFlag = byte.Parse(strValidateFlag, System.Globalization.NumberStyles.AllowHexSpecifier) != 0;
                return true;
            }

            ValidateFlag = false;
            ToFormat = -1;
            FromFormat = -1;
            return false;

            // new structure
            // {000001000000000}
            //  1    2   3  4
            // 1 is Datatype
            // 2 is FromDataFormat
            // 3 is ToDataFormat
            // 3-1 =1 is ValidateFlag
        }

        /// <summary>
        /// Reads the four hex digits after a leading "{", so both "{0002}..." and "{0002...}" give
        /// 2. Keys that are shorter or do not start with a brace give 0 and false.
        /// </summary>
        private static bool GetDataTypefromKey(string Key, out short DataType)
        {
            int k = 1; // '{' + 1

            if (Key.Length >= k + 4 && Key[0] == '{')
            {
                DataType = short.Parse(Key.Substring(k, 4), System.Globalization.NumberStyles.AllowHexSpecifier);
                return true;
            }

            DataType = 0;
            return false;
        }

        private static bool FixActionConverterEntries(SettingsCollection sc)
        {
            // A missing converter key counts as success with nothing to do.
            if (!sc.HasAllSubKeyNames(ActionConverterRepositoryKey4))
                return true;

            List<string> CANameList = new List<string>();
            CANameList.AddRange(sc.GetAllSubKeyNames(ActionConverterRepositoryKey4));

            bool Fixed = false;

            foreach (string s in CANameList)
            {
                short FromFormat, ToFormat, DataType;
                bool ValidateFlag;

                // This first call fills DataType for the rename below.
                GetDataTypefromKey(s, out DataType);

                // Only keys in the older layout pass GetDataFormat, so only they are renamed into
                // the layout produced by MakeActionConverterKey.
                if (GetDataFormat(s, out FromFormat, out ToFormat, out ValidateFlag))
                {
                    string NewKey = ActionConverterRepositoryKey4 + "\\" + MakeActionConverterKey(DataType, FromFormat, ToFormat, ValidateFlag);
                    if (Rename(sc, ActionConverterRepositoryKey4 + "\\" + s, NewKey))
                        Fixed = true;
                }

                if (GetDataTypefromKey(s, out DataType))
                {
                    string NewKey = ActionConverterRepositoryKey4 + "\\" + MakeActionConverterKey(DataType, FromFormat, ToFormat, ValidateFlag);
                    Fixed |= FromProgIDToGuid(sc, NewKey + "\\" + CLSIDKey);
                }
            }

            return Fixed;
        }

        /// <summary>
        /// Writes Value when the stored integer is missing or not positive. A ClientTCPPort already
        /// stored as 9000 is kept, and a missing one becomes 8000.
        /// </summary>
        private static void AddServerCommunicationKey2(SettingsCollection sc, string Key, object Value)
        {
            if (sc.GetSetting<int>(ServerCommunicationRepositoryKey, Key, 0) <= 0)
                sc.SetSetting(ServerCommunicationRepositoryKey, Key, Value);
        }
        private static void AddServerCommunicationKey(SettingsCollection sc, string OldKey, string NewKey)
        {
            if (!sc.HasKey(ServerCommunicationRepositoryKey + "\\" + OldKey) && !sc.HasKey(ServerCommunicationRepositoryKey + "\\" + NewKey))
            {
                int p = sc.GetSetting<int>(ServerCommunicationRepositoryKey, OldKey, 0);

                if (p != 0)
                    sc.SetSetting(ServerCommunicationRepositoryKey, NewKey, p);
            }
        }

        /// <summary>
        /// Does nothing when ServerName is null, which is what UpgradeRepository passes. Otherwise
        /// the name is always overwritten and the port and channel defaults fill only missing or
        /// non-positive values.
        /// </summary>
        private static void FixServerCommunicationEntries(SettingsCollection sc, string ServerName)
        {
            if (ServerName != null)
            {
                sc.SetSetting(ServerCommunicationRepositoryKey, ServerNameKey, ServerName);
                AddServerCommunicationKey2(sc, ClientTCPPortKey, 8000);
                AddServerCommunicationKey2(sc, ServerTCPPortKey, 8001);
                AddServerCommunicationKey2(sc, UseLocalSharedMemoryChannelKey, 0);
            }
        }

        public static bool ClientSettingsFileExists()
        {
            return File.Exists(ClientSettingsFilePath);
        }


        /// <summary>
        /// Replaces the settings file with scTmp. Existing content is merged in first when its
        /// RepositoryVersion equals the current one, and is dropped otherwise. When no file exists,
        /// nothing is written. The SettingsPath parameter hides the static field of the same name
        /// inside this method.
        /// </summary>
        private static void MergeWithExistingSettings(SettingsCollection scTmp, string SettingsPath)
        {
            if (File.Exists(ClientSettingsFilePath))
            {
                // A separate collection is built over the file here; the cached one from
                // ClientSettingsCollection is not used.
                SettingsCollection scUtil = new SettingsCollection(ClientSettingsFilePath);

                scUtil.Initialize();

                int ExistingRepositoryVersion = scUtil.GetSetting<int>(SettingsKey, RepositoryVersionKey, 0);

                if (ExistingRepositoryVersion == RepositoryVersion)
                {
                    // The merge runs only on an exact version match, so a file from another format
                    // version contributes nothing.
                    scTmp.Merge(scUtil);
                }

                if (!Directory.Exists(SettingsPath))
                    Directory.CreateDirectory(SettingsPath);

                // The old file is deleted before the save, so a failure in Save leaves no settings
                // file on disk.
                File.Delete(ClientSettingsFilePath);

                // Production mode is switched on just before the save, so it takes effect for the
                // file written here.
                scTmp.ProductionMode = true;

                scTmp.Save(ClientSettingsFilePath);
            }
        }
        #endregion
    }
}
