/*
 * Holds fixed descriptions of a registered application, a connected client, a console request and
 * a live connection. Each object is filled once through its constructor and read back through
 * getter methods. NoahApp, ConnectedClientInfo and Connection derive from RemoteByRef and
 * implement ClientIF interfaces. NoahConsoleReq instead exposes public fields directly. Every
 * getter takes an InstanceID argument but returns its stored field whatever that value is, and
 * only NoahApp guards its reads with a lock.
 */
using System;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// Registration record of an application. The fields are internal, so other code in the same
    /// assembly can assign them after construction.
    /// </summary>
    public class NoahApp : RemoteByRef, ClientIF.INoahApp
    {
        internal string m_CompanyName;
        internal string m_AppName;
        internal ClientIF.NoahAppType m_AppType;
        internal ClientIF.NoahAppType m_PreferredAppType;
        internal DateTime m_RegistrationDate;
        internal string m_ExePath;
        internal string m_ExeStartIn;
        internal string m_CmdLineArgs;

        /// <summary>
        /// The installedDate argument becomes the registration date. No argument is checked, so a
        /// null string is stored as is and later returned by its getter.
        /// </summary>
        public NoahApp(string companyName, string appName, ClientIF.NoahAppType appType, ClientIF.NoahAppType preferredAppType, DateTime installedDate, string exePath, string exeStartIn,string cmdLineArgs)
        {
            m_CompanyName = companyName;
            m_AppName = appName;
            m_AppType = appType;
            m_PreferredAppType = preferredAppType;
            m_RegistrationDate = installedDate;
            m_ExePath = exePath;
            m_ExeStartIn = exeStartIn;
            m_CmdLineArgs = cmdLineArgs;
        }

        public string CompanyName(int InstanceID)
        {
            string ret_val;

            // Locking on the instance makes this read wait while any other code holds the same
            // lock, for example while assigning several fields together. Every NoahApp getter
            // repeats this pattern for its own field.
            lock (this)
            {
                ret_val = m_CompanyName;
            }
            return ret_val;
        }
        public string AppName(int InstanceID)
        {
            string ret_val;

            lock (this)
            {
                ret_val = m_AppName;
            }
            return ret_val;
        }
        public ClientIF.NoahAppType AppType(int InstanceID)
        {
            ClientIF.NoahAppType ret_val;

            lock (this)
            {
                ret_val = m_AppType;
            }
            return ret_val;
        }
        public ClientIF.NoahAppType PreferredAppType(int InstanceID)
        {
            ClientIF.NoahAppType ret_val;

            lock (this)
            {
                ret_val = m_PreferredAppType;
            }
            return ret_val;
        }
        public DateTime RegistrationDate(int InstanceID)
        {
            DateTime ret_val;

            lock (this)
            {
                ret_val = m_RegistrationDate;
            }
            return ret_val;
        }

        /// <summary>
        /// Obsolete, keeping only to be backwards compatible.
        /// </summary>
        public string ExePath(int InstanceID)
        {
            string ret_val;

            lock (this)
            {
                ret_val = m_ExePath;
            }
            return ret_val;
        }
        /// <summary>
        /// Obsolete, keeping only to be backwards compatible.
        /// </summary>
        public string ExeStartIn(int InstanceID)
        {
            string ret_val;

            lock (this)
            {
                ret_val = m_ExeStartIn;
            }
            return ret_val;
        }
        /// <summary>
        /// Obsolete, keeping only to be backwards compatible.
        /// </summary>
        public string CmdLineArgs(int InstanceID)
        {
            string ret_val;

            lock (this)
            {
                ret_val = m_CmdLineArgs;
            }
            return ret_val;
        }
    }

    /// <summary>
    /// Client details set only in the constructor. The fields are private and never reassigned, so
    /// the getters read them without a lock.
    /// </summary>
    public class ConnectedClientInfo : RemoteByRef, ClientIF.IConnectedClientInfo
    {
        private string m_ComputerName;
        private string m_IPAddress;
        private int m_ProcessID;
        private int m_PatientID;

        public ConnectedClientInfo(string computerName, string ipAddress, int processID, int PatientID)
        {
            m_ComputerName = computerName;
            m_IPAddress = ipAddress;
            m_ProcessID = processID;
            m_PatientID = PatientID;
        }

        public string ComputerName(int InstanceID)
        {
            return m_ComputerName;
        }

        public string IPAddress(int InstanceID)
        {
            return m_IPAddress;
        }

        public int ProcessID(int InstanceID)
        {
            return m_ProcessID;
        }

        public int PatientID(int InstanceID)
        {
            return m_PatientID;
        }

    }
    // Basically a struct, not RemoteByRef
    internal class NoahConsoleReq
    {
        /// <summary>
        /// All five fields are public and writable, so whoever holds a request can change it after
        /// construction.
        /// </summary>
        public int InstanceID;
        public ClientIF.NoahConsoleAction Action;
        public ClientIF.NoahConsoleActionIcon Icon;
        public string Text;
        public int Timeout;  // in ms

        public NoahConsoleReq(int instanceID,ClientIF.NoahConsoleAction action, ClientIF.NoahConsoleActionIcon icon, string text, int timeout)
        {
            InstanceID = instanceID;
            Action = action;
            Icon = icon;
            Text = text;
            Timeout = timeout;
        }
    }
    /// <summary>
    /// Describes one connection. Every value comes from the constructor except the connect time,
    /// which is read from the clock.
    /// </summary>
    internal class Connection : RemoteByRef,ClientIF.IConnection
    {
        internal int m_InstanceID;
        internal ClientIF.NoahAppType m_ConnectType;
        /// <summary>
        /// The callback is kept as an untyped object and returned unchanged by ICallBackType, so
        /// callers must cast it to the type they expect.
        /// </summary>
        internal object m_ICallBackType;
        internal DateTime m_ConnectTime;
        internal uint m_WinSesID;
        internal string m_WinUserName;
        internal string m_FullPath;

        public Connection(int InstanceID, ClientIF.NoahAppType ConnectType, object CallBack, uint WinSesID, string WinUserName, string FullPath)
        {
            m_InstanceID = InstanceID;
            m_ConnectType = ConnectType;
            m_ICallBackType = CallBack;
            // DateTime.Now yields local wall-clock time with DateTimeKind.Local, taken at the
            // moment the object is built rather than supplied by the caller.
            m_ConnectTime = DateTime.Now;
            m_WinSesID = WinSesID;
            m_WinUserName = WinUserName;
            m_FullPath = FullPath;
        }

        /// <summary>
        /// The parameter shares the method's name, but the stored m_InstanceID is what is returned.
        /// A connection built with 5 returns 5 from InstanceID(9).
        /// </summary>
        public int InstanceID(int InstanceID)
        {
            return m_InstanceID;
        }
        public ClientIF.NoahAppType ConnectType(int InstanceID)
        {
            return m_ConnectType;
        }
        public object ICallBackType(int InstanceID)
        {
            return m_ICallBackType;
        }
        public DateTime ConnectTime(int InstanceID)
        {
            return m_ConnectTime;
        }
        /// <summary>
        /// The session id is stored unsigned as given, so no negative value can be stored or
        /// returned.
        /// </summary>
        public uint WinSesID(int InstanceID)
        {
            return m_WinSesID;
        }
        public string WinUserName(int InstanceID)
        {
            return m_WinUserName;
        }
        /// <summary>
        /// Returns the path passed to the constructor unchanged, which may be null.
        /// </summary>
        public string FullPath(int InstanceID)
        {
            return m_FullPath;
        }
    }
}
