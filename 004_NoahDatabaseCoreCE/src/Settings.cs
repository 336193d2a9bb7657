using System;

using System.IO;
using System.Collections.Specialized;
using System.Reflection;
using NoahDataInterfaces;
using NoahSystemCS_SharedLib;
using NoahDatabaseCommon;
using log4net;
using System.Security.Principal;
using System.Security.AccessControl;
using CommonUtil;


namespace NoahDatabaseCoreCE
{
    internal class Settings
    {
        private static int m_CompressBlobAt = 1000;
        private static string m_DatabaseName = "NoahSP";
        private static bool m_SimpleSearchInString = true;
        internal static bool bInitialized = false;
        /// <summary>
        /// Only the file name is kept, so the folder of the running assembly never reaches the
        /// config path. Example: an assembly at C:\App\NoahDatabaseCoreCE.dll gives
        /// "NoahDatabaseCoreCE.dll.config".
        /// </summary>
        private static String ConfigFile = Path.GetFileName(Assembly.GetExecutingAssembly().Location + ".config");
        /// <summary>
        /// The config file is looked up under the machine-wide CommonApplicationData folder in a
        /// fixed subfolder, not beside the assembly. Example:
        /// ProgramData\Jalterex\NoahDatabaseCoreCE.dll.config.
        /// </summary>
        private static string CondigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("Jalterex{0}{1}", Path.DirectorySeparatorChar, Path.GetFileName(ConfigFile)));

        internal static int CompressBlobAt
        {
            get
            {                
                return 0;
            }
        }
        internal static string DatabaseName
        {
            get
            {
                return null;
            }
        }
        internal static bool SimpleSearchInString
        {
            get
            {
                return m_SimpleSearchInString;
            }
        }



        /// <summary>
        /// The static constructor runs once per AppDomain, before the first access to any member of
        /// this class.
        /// </summary>
        static Settings()
        {
        }

        private static void LoadOptionalConfiguration()
        {
        }

        /// <summary>
        /// The three getValue overloads differ only in the type of the default, so the type of the
        /// default argument picks the overload.
        /// </summary>
        private static string getValue(NameValueCollection section, string key, string defaultvalue)
        {
            return null;
        }

        private static int getValue(NameValueCollection section, string key, int defaultvalue)
        {
            return 0;
        }

        private static bool getValue(NameValueCollection section, string key, bool defaultvalue)
        {
            return true;
        }

        private static NameValueCollection GetNameValueCollectionSection(String sSection, string sfilePath)
        {
            return null;
        }
    }

}
