using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using NoahServerLib;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class ClientRoot
    {
        /// <summary>
        /// The connected client applications, by InstanceID.
        /// </summary>
        private Dictionary<int, Connection> m_Connections = new Dictionary<int, Connection>();

        /// <summary>
        /// The InstanceIDs of the connected applications and the root's own (0), checked when the
        /// CheckInstanceID setting is on.
        /// </summary>
        internal InstanceIDCheck m_InstanceIDCheck = NewInstanceIDCheck();

        private Dictionary<int, object> m_CallContexts = new Dictionary<int, object>();
        private Dictionary<string, object> m_GlobalClientSettings = new Dictionary<string, object>();
        private Queue<NoahConsoleReq> m_ConsoleRequests = new Queue<NoahConsoleReq>();

        /// <summary>
        /// The table of running modules.
        /// </summary>
        internal RunningModules RM = new RunningModules();

        private static InstanceIDCheck NewInstanceIDCheck()
        {
            InstanceIDCheck check = new InstanceIDCheck(RegistryBrowser.CheckInstanceID);
            check.Add(0);
            return check;
        }

        internal void AddConnection(Connection c)
        {
            lock (m_Connections)
                m_Connections.Add(c.m_InstanceID, c);
            m_InstanceIDCheck.Add(c.m_InstanceID);
        }

        /// <summary>
        /// Forgets the application: its connection, its call context and its InstanceID.
        /// </summary>
        internal void RemoveConnection(int InstanceID)
        {
            lock (m_Connections)
                m_Connections.Remove(InstanceID);
            lock (m_CallContexts)
                m_CallContexts.Remove(InstanceID);
            m_InstanceIDCheck.Delete(InstanceID);
        }

        internal object GetCallContext(int InstanceID)
        {
            object o;
            lock (m_CallContexts)
                return m_CallContexts.TryGetValue(InstanceID, out o) ? o : null;
        }

        internal void SetCallContext(int InstanceID, object o)
        {
            lock (m_CallContexts)
                m_CallContexts[InstanceID] = o;
        }

        /// <summary>
        /// The global client settings, shared by every application; null for a missing key.
        /// </summary>
        internal object GetGlobalClientSetting(string Key)
        {
            object o;
            lock (m_GlobalClientSettings)
                return m_GlobalClientSettings.TryGetValue(Key, out o) ? o : null;
        }

        internal void SetGlobalClientSetting(string Key, object o)
        {
            lock (m_GlobalClientSettings)
                m_GlobalClientSettings[Key] = o;
        }

        internal void RemoveGlobalClientSetting(string Key)
        {
            lock (m_GlobalClientSettings)
                m_GlobalClientSettings.Remove(Key);
        }

        /// <summary>
        /// The console action requests, handed out in the order they came; null when none is left.
        /// </summary>
        internal void AddConsoleRequest(NoahConsoleReq Req)
        {
            lock (m_ConsoleRequests)
                m_ConsoleRequests.Enqueue(Req);
        }

        internal NoahConsoleReq NextConsoleRequest()
        {
            lock (m_ConsoleRequests)
                return m_ConsoleRequests.Count != 0 ? m_ConsoleRequests.Dequeue() : null;
        }

        /// <summary>
        /// Sends an event through the server to the applications of every client core.
        /// </summary>
        internal void NotifyAllClients(int InstanceID, NCEventType EventType, bool ExcludeSender, string Text)
        {
            Global.g_NoahServer.SendNotification(new NotifyClients { EventType = EventType, SenderCookie = Global.g_NoahServerCookie, SenderInstanceID = InstanceID, ExcludeSender = ExcludeSender, Text = Text });
        }

        /// <summary>
        /// The client cores connected to the server; none while no server is connected.
        /// </summary>
        internal NoahDataObjects.ConnectedClient[] GetConnectedClients()
        {
            return Global.g_NoahServer == null ? new NoahDataObjects.ConnectedClient[0] : Global.g_NoahServer.GetConnectedClients();
        }

        /// <summary>
        /// This client core as the server lists it.
        /// </summary>
        internal NoahDataObjects.ConnectedClient GetClientInfo()
        {
            IPAddress ip = null;
            try
            {
                ip = Array.Find(Dns.GetHostAddresses(Dns.GetHostName()), a => a.AddressFamily == AddressFamily.InterNetwork);
            }
            catch (SocketException)
            {
            }
            Patient p = m_CurrentPatient;
            return new NoahDataObjects.ConnectedClient { ComputerName = Environment.MachineName, IPAddress = (ip ?? IPAddress.Loopback).ToString(),
                ProcessID = Process.GetCurrentProcess().Id, PatientID = p != null ? p.ID(InstanceID) : 0 };
        }

        /// <summary>
        /// Hands a server event, dequeued by ServerEventHandler, on: a changed action to the chain
        /// of its session of the current patient (the Add of an action in a session of that patient
        /// that another core created brings the session in) and to every instance; a message or
        /// disconnect request to every instance but the sender when it asked so.
        /// </summary>
        internal void HandleServerEvent(INotifyEventArgs Args)
        {
            NotifyActionChanged ac = Args as NotifyActionChanged;
            NotifyClients nc = Args as NotifyClients;
            if (ac != null)
            {
                Patient p = m_CurrentPatient;
                Session s = p != null ? p.Sessions.getObject(ac.SessionID) : null;
                try
                {
                    if (s == null && p != null && ac.EventType == NCEventType.Add)
                        lock (p.Sessions.ObjectList)
                            if ((s = p.Sessions.getObject(ac.SessionID)) == null)
                                foreach (NoahDataObjects.Session d in Global.g_NoahServer.GetSessions(InstanceID, p.ID(InstanceID)))
                                    if (d.ID == ac.SessionID)
                                        p.AddSession(InstanceID, s = new Session(d));
                    if (s != null)
                        s.HandleRequest(new Notification(InstanceID, ac.EventType, ac.ID, ac.ModuleID));
                }
                catch (Exception e)
                {
                    Trace.WriteLine("ClientRoot.HandleServerEvent: session " + ac.SessionID + ": " + e.Message);
                }
                FireEventToAll(0, ac.EventType, ac.ID, ac.ID, ac.SessionID, ac.ModuleID, 0, 0, null);
            }
            else if (nc != null)
                FireEventToAll(nc.ExcludeSender && nc.SenderCookie == Global.g_NoahServerCookie ? nc.SenderInstanceID : 0, nc.EventType, 0, 0, 0, 0, 0, 0, nc.Text);
            else
                Trace.WriteLine("ClientRoot.HandleServerEvent: " + Args.GetType().Name + " is not handed on");
        }

        /// <summary>
        /// The client object of a server data object a module received in an event; other objects
        /// as they are.
        /// </summary>
        internal object ToClientObject(int InstanceID, object o)
        {
            if (o is NoahDataObjects.Action)
                return new Action((NoahDataObjects.Action)o);
            if (o is NoahDataObjects.Session)
                return new Session((NoahDataObjects.Session)o);
            if (o is NoahDataObjects.UnBoundAction)
                return new UnBoundAction((NoahDataObjects.UnBoundAction)o);
            if (o is NoahDataObjects.Patient)
                return new Patient(InstanceID, (NoahDataObjects.Patient)o);
            return o;
        }
    }
}
