using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using NoahServerProxy;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The one root object of the client core, reached as Global.g_Root. It holds the connection
    /// to the database server and the state shared by every client application. It is partial:
    /// the other parts hold the state of one group of jobs each.
    /// </summary>
    public partial class ClientRoot
    {
        /// <summary>
        /// The lock ServerEventHandler.Notify holds.
        /// </summary>
        public class SyncObject
        {
        }

        internal SyncObject m_syncObj = new SyncObject();

        /// <summary>
        /// The instance the root itself uses for its own calls.
        /// </summary>
        internal int InstanceID = 0;

        internal ModuleList Modules = new ModuleList();
        internal DataAccess DAL = new DataAccess();
        internal NoahObjectCollection<Action> NoahActions = new NoahObjectCollection<Action>();
        internal ServerEventHandler m_ServerEventHandler;

        private Timer m_PingTimer;
        private object m_ConnectLock = new object();
        /// <summary>
        /// Keep-alive period of the server connection, in ms.
        /// </summary>
        internal static int PingPeriod = 10000;

        public ClientRoot(NoahClient nc)
        {
            m_ServerEventHandler = new ServerEventHandler(this);
            Connect(null, null);
            PingTimerEnable(true);
        }

        /// <summary>
        /// Connects to the database server unless connected: the given name and port, else the
        /// settings, else this machine on the default port.
        /// </summary>
        internal bool Connect(string ServerName, int? ServerTCPPort)
        {
            lock (m_ConnectLock)
            {
                if (Global.g_NoahServer != null && Global.g_NoahServerProxy.Connected)
                    return true;
                string name = !String.IsNullOrEmpty(ServerName) ? ServerName : RegistryBrowser.ServerName;
                if (String.IsNullOrEmpty(name))
                    name = Constants.LocalHost;
                int port = ServerTCPPort ?? RegistryBrowser.ServerTCPPort;
                if (port <= 0)
                    port = Constants.DefaultServerTCPPort;
                NoahServerProxyManager proxy = new NoahServerProxyManager(name, port);
                try
                {
                    proxy.Connect();
                    Global.g_NoahServerCookie = proxy.Server.RegisterClient(Environment.MachineName, m_ServerEventHandler);
                }
                catch (Exception e)
                {
                    Trace.WriteLine("ClientRoot.Connect: no server at " + proxy.Url + ": " + e.Message);
                    return false;
                }
                Global.g_NoahServerProxy = proxy;
                Global.g_NoahServer = proxy.Server;
                Global.g_LockPatient = proxy.LockPatient;
                Trace.WriteLine("ClientRoot.Connect: connected to " + proxy.Url);
                LoadModules(InstanceID);
                return true;
            }
        }

        /// <summary>
        /// Starts or stops the keep-alive ping of the server; a ping that fails reconnects.
        /// </summary>
        public void PingTimerEnable(bool Enable)
        {
            lock (m_ConnectLock)
            {
                if (m_PingTimer != null)
                {
                    m_PingTimer.Dispose();
                    m_PingTimer = null;
                }
                if (Enable)
                    m_PingTimer = new Timer(Ping, null, PingPeriod, PingPeriod);
            }
        }

        private void Ping(object state)
        {
            NoahServerProxyManager proxy = Global.g_NoahServerProxy;
            if (proxy == null || !proxy.Ping())
            {
                Global.g_NoahServer = null;
                Connect(null, null);
            }
        }

        /// <summary>
        /// The machine goes to sleep: no ping until Resume, and every activity finishes first.
        /// </summary>
        public void Standby()
        {
            PingTimerEnable(false);
            Global.StandbyMode = true;
            Global.EnterExitStandbyWriteLock("ClientRoot.Standby");
        }

        /// <summary>
        /// The machine woke up: reconnect if the link was lost, and ping again.
        /// </summary>
        public void Resume()
        {
            Global.StandbyMode = false;
            Ping(null);
            PingTimerEnable(true);
        }

        /// <summary>
        /// The server unregistered this client: the link is given up.
        /// </summary>
        internal void EndHandleConnectionForSilentUpdate(bool Deactivate)
        {
            if (Deactivate)
            {
                PingTimerEnable(false);
                Global.g_NoahServer = null;
            }
        }

        internal void OnClientDeactivated(EventArgs e)
        {
            Trace.WriteLine("ClientRoot: client deactivated by the server");
        }

        internal NCRCode GetModule(int InstanceID, int ModuleID, out Module m)
        {
            m = Modules.GetModule(InstanceID, ModuleID);
            return m != null ? NCRCode.ncSuccess : NCRCode.ncModuleRefDoesNotExist;
        }
    }

    /// <summary>
    /// The registered modules, by module ID.
    /// </summary>
    internal class ModuleList
    {
        private Dictionary<int, Module> m_Modules = new Dictionary<int, Module>();

        internal Module GetModule(int InstanceID, int ModuleID)
        {
            lock (m_Modules)
            {
                Module m;
                return m_Modules.TryGetValue(ModuleID, out m) ? m : null;
            }
        }

        internal void AddModule(Module m)
        {
            lock (m_Modules)
                m_Modules[m.m_ModuleID] = m;
        }

        internal bool RemoveModule(int ModuleID)
        {
            lock (m_Modules)
                return m_Modules.Remove(ModuleID);
        }

        internal List<Module> GetModules()
        {
            lock (m_Modules)
                return new List<Module>(m_Modules.Values);
        }
    }
}
