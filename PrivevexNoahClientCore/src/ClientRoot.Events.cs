using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Runtime.Remoting;
using System.Threading;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class ClientRoot
    {
        /// <summary>
        /// One event, with the arguments of NCEventDelegate.
        /// </summary>
        private class NCEvent
        {
            internal NCEventType EventType;
            internal int UpdatedID, ActionId, SessionId, ModuleId, UserId, RunningModuleHandle;
            internal string Description;
        }

        /// <summary>
        /// The event delivery of one instance: its delegates, its queue, and the thread that calls
        /// the delegates with one event after the other. The object is the lock of its members.
        /// </summary>
        private class EventInstance
        {
            internal int InstanceID;
            internal List<NCEventDelegate> Delegates = new List<NCEventDelegate>();
            internal Queue<NCEvent> Queue = new Queue<NCEvent>();
            internal Thread Thread;
            internal bool Stop;
            internal bool Busy;
        }

        /// <summary>
        /// The event delivery of each instance, by InstanceID; Lock.el guards the table.
        /// </summary>
        private Dictionary<int, EventInstance> m_EventInstances = new Dictionary<int, EventInstance>();

        /// <summary>
        /// Adds a delegate to the instance's event delivery, which starts on its first call.
        /// </summary>
        internal void NCEventAdd(int InstanceID, NCEventDelegate EventFct)
        {
            EventInstance ei;
            Lock.el.EnterWriteLock(InstanceID, "NCEventAdd");
            try
            {
                if (!m_EventInstances.TryGetValue(InstanceID, out ei))
                {
                    ei = new EventInstance { InstanceID = InstanceID };
                    ei.Thread = new Thread(() => DeliverEvents(ei)) { Name = "NCEvent " + InstanceID, IsBackground = true };
                    m_EventInstances[InstanceID] = ei;
                    ei.Thread.Start();
                }
            }
            finally
            {
                Lock.el.ExitWriteLock(InstanceID, "NCEventAdd");
            }
            if (EventFct != null)
                lock (ei)
                    ei.Delegates.Add(EventFct);
        }

        /// <summary>
        /// Ends the instance's event delivery after the event it delivers now; returns its thread,
        /// null when it had none.
        /// </summary>
        internal Thread NCEventRemoveInstance(int InstanceID)
        {
            EventInstance ei;
            Lock.el.EnterWriteLock(InstanceID, "NCEventRemoveInstance");
            try
            {
                if (!m_EventInstances.TryGetValue(InstanceID, out ei))
                    return null;
                m_EventInstances.Remove(InstanceID);
            }
            finally
            {
                Lock.el.ExitWriteLock(InstanceID, "NCEventRemoveInstance");
            }
            lock (ei)
            {
                ei.Stop = true;
                Monitor.PulseAll(ei);
            }
            return ei.Thread;
        }

        internal int EventInstanceCount
        {
            get
            {
                Lock.el.EnterReadLock(InstanceID, "EventInstanceCount");
                try
                {
                    return m_EventInstances.Count;
                }
                finally
                {
                    Lock.el.ExitReadLock(InstanceID, "EventInstanceCount");
                }
            }
        }

        /// <summary>
        /// Delivers an event to the delegates of one instance, in the order the events are fired.
        /// </summary>
        internal void FireEvent(int InstanceID, NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
        {
            EventInstance ei;
            Lock.el.EnterReadLock(InstanceID, "FireEvent");
            try
            {
                m_EventInstances.TryGetValue(InstanceID, out ei);
            }
            finally
            {
                Lock.el.ExitReadLock(InstanceID, "FireEvent");
            }
            if (ei == null)
                Trace.WriteLine("ClientRoot.FireEvent: no event delivery for InstanceID " + InstanceID);
            else
                Enqueue(ei, new NCEvent { EventType = EventType, UpdatedID = UpdatedID, ActionId = ActionId, SessionId = SessionId, ModuleId = ModuleId, UserId = UserId, RunningModuleHandle = RunningModuleHandle, Description = Description });
        }

        /// <summary>
        /// Delivers an event to every connected instance but ExcludeInstanceID (0 excludes none).
        /// </summary>
        internal void FireEventToAll(int ExcludeInstanceID, NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
        {
            List<EventInstance> all;
            Lock.el.EnterReadLock(ExcludeInstanceID, "FireEventToAll");
            try
            {
                all = new List<EventInstance>(m_EventInstances.Values);
            }
            finally
            {
                Lock.el.ExitReadLock(ExcludeInstanceID, "FireEventToAll");
            }
            NCEvent e = new NCEvent { EventType = EventType, UpdatedID = UpdatedID, ActionId = ActionId, SessionId = SessionId, ModuleId = ModuleId, UserId = UserId, RunningModuleHandle = RunningModuleHandle, Description = Description };
            foreach (EventInstance ei in all)
                if (ExcludeInstanceID == 0 || ei.InstanceID != ExcludeInstanceID)
                    Enqueue(ei, e);
        }

        private static void Enqueue(EventInstance ei, NCEvent e)
        {
            lock (ei)
            {
                if (ei.Stop)
                    return;
                ei.Queue.Enqueue(e);
                Monitor.PulseAll(ei);
            }
        }

        /// <summary>
        /// The thread of one instance: calls its delegates with each queued event in turn. A
        /// delegate whose application is gone is dropped; one that throws otherwise is kept.
        /// </summary>
        private void DeliverEvents(EventInstance ei)
        {
            while (true)
            {
                NCEvent e;
                NCEventDelegate[] delegates;
                lock (ei)
                {
                    ei.Busy = false;
                    Monitor.PulseAll(ei);
                    while (ei.Queue.Count == 0 && !ei.Stop)
                        Monitor.Wait(ei);
                    if (ei.Stop)
                        break;
                    e = ei.Queue.Dequeue();
                    ei.Busy = true;
                    delegates = ei.Delegates.ToArray();
                }
                foreach (NCEventDelegate d in delegates)
                {
                    try
                    {
                        d(e.EventType, e.UpdatedID, e.ActionId, e.SessionId, e.ModuleId, e.UserId, e.RunningModuleHandle, e.Description);
                    }
                    catch (Exception ex)
                    {
                        bool gone = ex is RemotingException || ex is SocketException || ex is IOException;
                        Trace.WriteLine("ClientRoot: event " + e.EventType + " to InstanceID " + ei.InstanceID + " failed" + (gone ? ", its delegate is dropped: " : ": ") + ex.Message);
                        if (gone)
                            lock (ei)
                                ei.Delegates.Remove(d);
                    }
                }
            }
            Trace.WriteLine("ClientRoot: event delivery of InstanceID " + ei.InstanceID + " ends");
        }

        /// <summary>
        /// Waits until the server events received so far and the instance's queued events have
        /// been delivered, at most Timeout ms; false when they have not.
        /// </summary>
        internal bool WaitPendingEvents(int InstanceID, int Timeout)
        {
            Stopwatch sw = Stopwatch.StartNew();
            while (!m_ServerEventHandler.Idle)
            {
                if (sw.ElapsedMilliseconds >= Timeout)
                    return false;
                Thread.Sleep(10);
            }
            EventInstance ei;
            Lock.el.EnterReadLock(InstanceID, "WaitPendingEvents");
            try
            {
                if (!m_EventInstances.TryGetValue(InstanceID, out ei))
                    return true;
            }
            finally
            {
                Lock.el.ExitReadLock(InstanceID, "WaitPendingEvents");
            }
            lock (ei)
            {
                while ((ei.Queue.Count != 0 || ei.Busy) && !ei.Stop)
                {
                    int left = Timeout - (int)sw.ElapsedMilliseconds;
                    if (left <= 0 || !Monitor.Wait(ei, left))
                        return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The connections of the client applications, a copy.
        /// </summary>
        internal List<Connection> GetConnections()
        {
            lock (m_Connections)
                return new List<Connection>(m_Connections.Values);
        }
    }
}
