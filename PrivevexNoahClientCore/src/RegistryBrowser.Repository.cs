using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;
using Privevex.Noah.ClientIF;
using Privevex.Utility;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The second half of RegistryBrowser: the helpers the first half calls, the readers behind
    /// NoahClient's converter and Noah app lists, and the import of the registry entries.
    /// </summary>
    public partial class RegistryBrowser
    {
        private const string ManufactureIDKey = "ManufactureID";

        /// <summary>
        /// "No format" in a converter registration, as GetDataFormat reads a key it cannot parse.
        /// </summary>
        private const short InvalidDataFormat = -1;

        /// <summary>
        /// The protocols InstallProtocols writes for a module registered without any; NMakeProt
        /// through NNoMakeProt index the range.
        /// </summary>
        private const int NMakeProt = 0;
        private const int NNoMakeProt = 1;
        private static readonly (short Code, string Name)[] ProtocolTable = { (1, "NoahMake"), (2, "NoahNoMake") };

        private enum MethEnum { RegisterModule, UnregisterModule, RegisterActionConverter }

        /// <summary>
        /// The standard formats valid for a data type, from ClientRoot's data type list.
        /// </summary>
        private static readonly DataFmtStdTable DataTypeToDataFmtStd = new DataFmtStdTable();

        private class DataFmtStdTable
        {
            public short[] this[short DataType]
            {
                get
                {
                    IDataType dt = Global.g_Root == null ? null : Global.g_Root.GetDataTypes(0).FirstOrDefault(d => d.DataTypeCode(0) == DataType);
                    return (dt == null ? null : dt.DataFormatTypeStd(0)) ?? new short[0];
                }
            }
        }

        /// <summary>
        /// The server's manufacturers and module categories through ClientRoot; empty lists when
        /// nothing started ClientRoot.
        /// </summary>
        private static List<IManufacture> Manufactures(int InstanceID)
        {
            return (Global.g_Root == null ? null : Global.g_Root.GetManufactures(InstanceID)) ?? new List<IManufacture>();
        }

        private static List<IModuleCategory> ModuleCategories(int InstanceID)
        {
            return (Global.g_Root == null ? null : Global.g_Root.GetModuleCategories(InstanceID)) ?? new List<IModuleCategory>();
        }

        /// <summary>
        /// Logs a refused call and returns Result, which the callers return.
        /// </summary>
        private static bool Report(bool Error, MethEnum Method, int Code, bool Result, int InstanceID, string s1, string s2, string s3, string What, string Name)
        {
            Trace.WriteLine("RegistryBrowser." + Method + " [InstanceID=" + InstanceID + "] " + (Error ? "error " : "exception ") + Code + ": " + What + " " + Name);
            return Result;
        }

        /// <summary>
        /// Writes the shared collection to the settings file. A new file is stamped with the
        /// current RepositoryVersion, so ReadConfiguration does not upgrade it.
        /// </summary>
        internal static void ClientSettingsSave()
        {
            SettingsCollection sc = ClientSettingsCollection();
            if (!File.Exists(ClientSettingsFilePath))
                sc.SetSetting(SettingsKey, RepositoryVersionKey, RepositoryVersion);
            sc.Save();
            _MustSaveSettings = false;
        }

        private static string NormalizeString(string s)
        {
            return s == null ? "" : s.Trim();
        }

        /// <summary>
        /// Checks a module's registration: its manufacturer (im is null when unknown) and its
        /// category must be in the server's lists, and it must have a name.
        /// </summary>
        private static bool MakeModuleDescriptor(ManufacModulIds mmi, IManufacture im, IModuleCategory mc, int InstanceID, int ManufactureModuleID, string Name, string Version,
            string PathOrCLSID, NoahVersionType ExeType, string ButtonDLLPath, string HelpPath, List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, string PrintHandler,
            bool Show, List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias, string Uninstall, string IMCServer)
        {
            if (im == null)
                return Report(true, MethEnum.RegisterModule, 10, false, InstanceID, "", "", "", "Argument", "ManufactureID");
            if (!ModuleCategories(InstanceID).Any(c => c.Code(InstanceID) == mc.Code(InstanceID)))
                return Report(true, MethEnum.RegisterModule, 10, false, InstanceID, "", "", "", "Argument", "ModuleCategory");
            if (string.IsNullOrEmpty(Name))
                return Report(true, MethEnum.RegisterModule, 10, false, InstanceID, "", "", "", "Argument", "ModuleName");
            return true;
        }

        /// <summary>
        /// OldM with each module replaced by the NewM module of the same ids, without duplicates
        /// and without the empty slots FixSubSelect leaves.
        /// </summary>
        private static Module[] MakeUnique(Module[] OldM, Module[] NewM)
        {
            Dictionary<int, Module> d = new Dictionary<int, Module>();
            foreach (Module m in OldM.Concat(NewM))
            {
                if (m != null && m.m_ClassPath != null)
                    d[m.m_ModuleID] = m;
            }
            return d.Values.ToArray();
        }

        /// <summary>
        /// True when the settings file holds the module under the Noah 3 or the version-4 modules
        /// key; RegisterModule2 and 3 store Noah 3 modules under the latter.
        /// </summary>
        private static bool IsModuleRegistered3(ManufacModulIds mmi)
        {
            SettingsCollection sc = ClientSettingsCollection();
            int ManufactureID = (ushort)mmi.m_ManufactureID, ManufactureModuleID = (ushort)mmi.m_ManufactureModuleID;
            return sc.HasKey(MakeModuleKey(ModulesRepositoryKey3, ManufactureID, ManufactureModuleID)) || sc.HasKey(MakeModuleKey(ModulesRepositoryKey4, ManufactureID, ManufactureModuleID));
        }

        /// <summary>
        /// Stores a protocol's code and its data type/format pairs (encoded as ActionMake) under Key.
        /// </summary>
        private static void SaveProtocol(SettingsCollection sc, string Key, IProtocol ip)
        {
            sc.SetSetting(Key, ProtocolKey, ip.Code(0));
            sc.SetSetting(Key, DataTypeKey, IDataDescrListToByteArray(ip.DataTypes(0) ?? new List<IDataDescr>()));
        }

        /// <summary>
        /// The protocols SaveProtocol stored under a module's key, smod being that key's clone:
        /// the subkeys holding a protocol code, and the key itself when it holds one.
        /// </summary>
        private static List<IProtocol> ReadProtocols(SettingsCollection smod)
        {
            List<IProtocol> Protocols = new List<IProtocol>();
            foreach (string s in new[] { "" }.Concat(smod.GetAllSubKeyNames("")))
            {
                if (smod.HasKey(s + "\\" + ProtocolKey))
                    Protocols.Add(new Protocol(smod.GetSetting<short>(s, ProtocolKey, 0), MakeDataDescrList(DecodeWordPairs(smod.GetSetting<byte[]>(s, DataTypeKey, new byte[0])))));
            }
            return Protocols;
        }

        /// <summary>
        /// The registered Noah apps; a key is "{Company}{App}".
        /// </summary>
        public static List<INoahApp> GetNoahApps()
        {
            List<INoahApp> apps = new List<INoahApp>();
            SettingsCollection sc = ClientSettingsCollection();

            foreach (string s in sc.GetAllSubKeyNames(NoahAppsRepositoryKey4))
            {
                int i = s.IndexOf("}{");
                if (!s.StartsWith("{") || !s.EndsWith("}") || i < 0)
                    continue;

                string Key = NoahAppsRepositoryKey4 + "\\" + s;
                DateTime Registered;
                DateTime.TryParseExact(sc.GetSetting<string>(Key, AppRegistrationDateKey, ""), "yyyyMMdd HH:mm:ss", CultureInfo.InvariantCulture, DateTimeStyles.None, out Registered);
                apps.Add(new NoahApp(s.Substring(1, i - 1), s.Substring(i + 2, s.Length - i - 3),
                    (NoahAppType)sc.GetSetting<int>(Key, AppTypeKey, (int)NoahAppType.Unknown), (NoahAppType)sc.GetSetting<int>(Key, PreferredAppTypeKey, (int)NoahAppType.Unknown),
                    Registered, sc.GetSetting<string>(Key, AppExePathKey, ""), sc.GetSetting<string>(Key, AppExeStartInKey, ""), sc.GetSetting<string>(Key, AppCmdLineParamKey, "")));
            }
            return apps;
        }

        /// <summary>
        /// Imports the Noah entries of the Windows registry (HKLM\SOFTWARE\PRIVEVEX) into the
        /// settings file, see EntriesToRepository. Mono's registry normally has no such key; then
        /// only the fixes and the built-in entries are written.
        /// </summary>
        public static void ClientRegistryEntriesToRepository(string SettingsPath, string ServerName, int[] ExcludeModulesIDs, out List<string> ModulesExported)
        {
            SettingsCollection scTmp = new SettingsCollection(ClientSettingsFilePath);
            using (RegistryKey rk = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\" + PRIVEVEXKey))
            {
                if (rk != null)
                    CopyRegistryKey(rk, "", scTmp);
            }
            EntriesToRepository(scTmp, SettingsPath, ServerName, ExcludeModulesIDs, out ModulesExported);
        }

        private static void CopyRegistryKey(RegistryKey rk, string Key, SettingsCollection sc)
        {
            foreach (string v in rk.GetValueNames())
                sc.SetSetting(Key, v, rk.GetValue(v));
            foreach (string s in rk.GetSubKeyNames())
            {
                using (RegistryKey sk = rk.OpenSubKey(s))
                    CopyRegistryKey(sk, Key + "\\" + s, sc);
            }
        }

        /// <summary>
        /// Runs the migration fixes on scTmp (module, converter and server entries), drops the
        /// modules whose module id is in ExcludeModulesIDs and makes the result the settings file,
        /// merged with the current file if there is one. The cached collection is dropped, so the
        /// next call reads the new file.
        /// </summary>
        internal static void EntriesToRepository(SettingsCollection scTmp, string SettingsPath, string ServerName, int[] ExcludeModulesIDs, out List<string> ModulesExported)
        {
            FixModuleEntries(scTmp, ExcludeModulesIDs, out ModulesExported);
            FixActionConverterEntries(scTmp);
            FixServerCommunicationEntries(scTmp, ServerName);

            foreach (string s in scTmp.GetAllSubKeyNames(ModulesRepositoryKey4))
            {
                string Key = ModulesRepositoryKey4 + "\\" + s;
                if (ExcludeModulesIDs != null && ModuleIDInExcludeArray(Util.MakeModuleID(scTmp.GetSetting<int>(Key, ManufactureIDKey, 0), scTmp.GetSetting<int>(Key, ManufactureModuleIDKey, 0)), ExcludeModulesIDs))
                    scTmp.RemoveKey(Key);
            }
            scTmp.SetSetting(SettingsKey, RepositoryVersionKey, RepositoryVersion);

            if (File.Exists(ClientSettingsFilePath))
            {
                MergeWithExistingSettings(scTmp, SettingsPath);
            }
            else
            {
                Directory.CreateDirectory(RegistryBrowser.SettingsPath);
                scTmp.Save(ClientSettingsFilePath);
            }
            _SettingsCollection = null;
        }

        private static class FileZip
        {
            /// <summary>
            /// Writes the file as the one entry of a new zip archive. The .NET Framework zip classes
            /// have no archive comment, so Comment is not stored.
            /// </summary>
            public static void CompressFile(string FilePath, string ZipPath, string EntryName, string Comment)
            {
                using (ZipArchive z = new ZipArchive(new FileStream(ZipPath, FileMode.Create), ZipArchiveMode.Create))
                using (Stream s = z.CreateEntry(EntryName).Open())
                using (FileStream f = File.OpenRead(FilePath))
                    f.CopyTo(s);
            }
        }

        private static class NativeUtility
        {
            /// <summary>
            /// The CLSID of a COM ProgID as "{...}", or null; COM exists only on Windows.
            /// </summary>
            public static string LookupCLSIDFromProgID(string ProgID)
            {
                Guid g;
                if (Environment.OSVersion.Platform != PlatformID.Win32NT || CLSIDFromProgID(ProgID, out g) != 0)
                    return null;
                return g.ToString("B").ToUpperInvariant();
            }
        }

        /// <summary>
        /// One converter registration of the settings file. CLSIDorPath names a .NET class that
        /// implements NoahDataInterfaces.IConvert and has a parameterless constructor, as
        /// "Namespace.Class, Assembly" where Assembly is an assembly name or the path of its file.
        /// </summary>
        public class RegisteredActionConverter : RemoteByRef, IActionConverter
        {
            internal NoahVersionType m_VersionType;
            internal string m_CLSIDorPath;
            internal short m_DataType;
            internal short m_FromDataFormat;
            internal short m_ToDataFormat;
            internal bool m_ValidateFlag;

            /// <summary>
            /// Reads the registration under Key; false when it names no converter.
            /// </summary>
            public bool Load(SettingsCollection sc, string Key)
            {
                m_VersionType = (NoahVersionType)sc.GetSetting<int>(Key, NoahVersionTypeKey, 0);
                m_CLSIDorPath = sc.GetSetting<string>(Key, CLSIDKey, "");
                m_DataType = sc.GetSetting<short>(Key, DataTypeKey, 0);
                m_FromDataFormat = sc.GetSetting<short>(Key, FromDataFormatKey, InvalidDataFormat);
                m_ToDataFormat = sc.GetSetting<short>(Key, ToDataFormatKey, InvalidDataFormat);
                m_ValidateFlag = sc.GetSetting<int>(Key, ValidateFlagKey, 0) != 0;
                return m_CLSIDorPath.Length > 0;
            }

            /// <summary>
            /// Loads the registered converter and puts it in front of Next: it converts the data type
            /// and formats it was registered for (InvalidDataFormat matches any format), Next the rest.
            /// </summary>
            public NoahDataInterfaces.IConvert NextConverterInChain(NoahDataInterfaces.IConvert Next)
            {
                int i = m_CLSIDorPath.IndexOf(',');
                string AssemblyFile = i < 0 ? null : m_CLSIDorPath.Substring(i + 1).Trim();
                Type t = AssemblyFile != null && File.Exists(AssemblyFile) ? Assembly.LoadFrom(AssemblyFile).GetType(m_CLSIDorPath.Substring(0, i).Trim(), true) : Type.GetType(m_CLSIDorPath, true);
                return new ChainLink(this, (NoahDataInterfaces.IConvert)Activator.CreateInstance(t), Next);
            }

            private class ChainLink : NoahDataInterfaces.IConvert
            {
                private readonly RegisteredActionConverter m_Registration;
                private readonly NoahDataInterfaces.IConvert m_Converter;
                private readonly NoahDataInterfaces.IConvert m_Next;

                public ChainLink(RegisteredActionConverter Registration, NoahDataInterfaces.IConvert Converter, NoahDataInterfaces.IConvert Next)
                {
                    m_Registration = Registration;
                    m_Converter = Converter;
                    m_Next = Next;
                }

                public byte[] Convert(short dataTypeCode, short fromFormat, short toFormat, byte[] publicData)
                {
                    RegisteredActionConverter r = m_Registration;
                    if (dataTypeCode == r.m_DataType && (r.m_FromDataFormat == InvalidDataFormat || r.m_FromDataFormat == fromFormat)
                        && (r.m_ToDataFormat == InvalidDataFormat || r.m_ToDataFormat == toFormat))
                        return m_Converter.Convert(dataTypeCode, fromFormat, toFormat, publicData);
                    return m_Next.Convert(dataTypeCode, fromFormat, toFormat, publicData);
                }
            }
        }
    }
}
