// Stand-in for the NOAH database server (see Program.cs): preferences, server information and
// the net-perf echo. It has no licence to report.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Privevex.Noah.ClientIF;

namespace NoahServerStandIn
{
    public partial class NoahServer
    {
        private Dictionary<int, byte[]> m_Preferences = new Dictionary<int, byte[]>();
        private HashSet<string> m_Storages = new HashSet<string>();
        private string m_DbAssemblyName;

        public byte[] GetPreference(int preferenceID)
        {
            lock (m_Lock)
            {
                byte[] preference;
                return m_Preferences.TryGetValue(preferenceID, out preference) ? preference : null;
            }
        }

        public bool SetPreference(int preferenceID, byte[] preference, bool allowUpdate)
        {
            lock (m_Lock)
            {
                if (!allowUpdate && m_Preferences.ContainsKey(preferenceID))
                    return false;
                m_Preferences[preferenceID] = preference;
                return true;
            }
        }

        public DateTime GetServerTime()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// The version of this program.
        /// </summary>
        public NoahVersion GetServerVersion()
        {
            Version v = typeof(NoahServer).Assembly.GetName().Version;
            return new NoahVersion { Major = v.Major, Minor = v.Minor, Build = v.Build, Private = v.Revision };
        }

        /// <summary>
        /// Every data block held: actions' and unbound actions' data, user and patient setups,
        /// preferences.
        /// </summary>
        public DatabaseBlobs GetDatabaseBlobs()
        {
            lock (m_Lock)
            {
                byte[][] blobs = m_Preferences.Values.Concat(m_UserSetups.Values).Concat(m_PatientSetups.Values)
                    .Concat(m_Actions.Values.SelectMany(a => new[] { a.ActionData.ClientData, a.ActionData.IncData }))
                    .Concat(m_UnBoundActions.Values.SelectMany(u => new[] { u.PublicData, u.PrivateData })).Where(p => p != null).ToArray();
                return new DatabaseBlobs { Count = blobs.Length, Size = blobs.Sum(p => (long)p.Length) };
            }
        }

        /// <summary>
        /// The registered database interface, else this program, which holds the data itself.
        /// </summary>
        public string GetDbAssemblyName()
        {
            lock (m_Lock)
                return m_DbAssemblyName ?? typeof(NoahServer).Assembly.GetName().Name;
        }

        public object GetLicenseInfo()
        {
            return null;
        }

        public void PutNewStorage(string stgName)
        {
            lock (m_Lock)
                m_Storages.Add(stgName);
        }

        /// <summary>
        /// Reads the assembly name from file; throws when it is not an assembly.
        /// </summary>
        public void RegisterDatabaseInterface(string file)
        {
            string name = AssemblyName.GetAssemblyName(file).Name;
            lock (m_Lock)
                m_DbAssemblyName = name;
        }

        public byte[] NetPerfEcho(byte[] packet)
        {
            return packet;
        }
    }
}
