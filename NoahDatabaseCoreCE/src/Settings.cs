/*
 * Holds three settings for the database code, each with a built-in default. The static constructor
 * reads the appSettings entries of a config file from the machine-wide application data folder
 * once, before any member is first used. Each entry that is present and parses replaces its
 * default, and a missing file leaves every default in place.
 */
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
using System.Xml;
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
        /// Only the file name is kept and the assembly's folder is dropped. Field initializers run
        /// in textual order before the static constructor, so this is set before ConfigFilePath
        /// uses it.
        /// </summary>
        private static String ConfigFile = Path.GetFileName(Assembly.GetExecutingAssembly().Location + ".config");
        /// <summary>
        /// The config file is looked up under the machine-wide CommonApplicationData folder in a
        /// fixed subfolder, not beside the assembly. Example:
        /// ProgramData\Jalterex\NoahDatabaseCoreCE.dll.config.
        /// </summary>
        private static string ConfigFilePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), string.Format("Jalterex{0}{1}", Path.DirectorySeparatorChar, ConfigFile));

        internal static int CompressBlobAt
        {
            get
            {                
                return m_CompressBlobAt;
            }
        }
        internal static string DatabaseName
        {
            get
            {
                return m_DatabaseName;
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
        /// Runs LoadOptionalConfiguration once per application domain.
        /// </summary>
        static Settings()
        {
            LoadOptionalConfiguration();
        }

        /// <summary>
        /// The appSettings section of the config file, when there is one, overrides the defaults.
        /// </summary>
        private static void LoadOptionalConfiguration()
        {
            NameValueCollection section = GetNameValueCollectionSection("appSettings", ConfigFilePath);
            if (section != null)
            {
                m_CompressBlobAt = getValue(section, "CompressBlobAt", m_CompressBlobAt);
                m_DatabaseName = getValue(section, "DatabaseName", m_DatabaseName);
                m_SimpleSearchInString = getValue(section, "SimpleSearchInString", m_SimpleSearchInString);
            }
            // Set whether or not a config file was found.
            bInitialized = true;
        }

        private static string getValue(NameValueCollection section, string key, string defaultvalue)
        {
            // A missing key gives null from the collection, so the default is kept.
            return section[key] ?? defaultvalue;
        }

        private static int getValue(NameValueCollection section, string key, int defaultvalue)
        {
            int value;
            // TryParse fails on null or on text such as "abc", and either case keeps the default;
            // "2000" gives 2000.
            return int.TryParse(section[key], out value) ? value : defaultvalue;
        }

        private static bool getValue(NameValueCollection section, string key, bool defaultvalue)
        {
            bool value;
            // bool.TryParse takes "true" or "False" in any letter case but rejects "1" or "yes",
            // which keep the default.
            return bool.TryParse(section[key], out value) ? value : defaultvalue;
        }

        /// <summary>
        /// The &lt;add key="..." value="..."/&gt; entries of one section of a config file, or null
        /// when the file is missing.
        /// </summary>
        private static NameValueCollection GetNameValueCollectionSection(String sSection, string sfilePath)
        {
            if (!File.Exists(sfilePath))
                return null;
            XmlDocument document = new XmlDocument();
            document.Load(sfilePath);
            NameValueCollection section = new NameValueCollection();
            // Only add elements directly under the named section are read. A repeated key is
            // overwritten, so the last one wins.
            foreach (XmlElement add in document.SelectNodes("/configuration/" + sSection + "/add"))
                section[add.GetAttribute("key")] = add.GetAttribute("value");
            return section;
        }
    }

}
