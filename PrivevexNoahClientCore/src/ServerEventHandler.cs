using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Text;
using NoahServerProxy;
using NoahServerLib;
using System.Diagnostics;
using Privevex.Noah.ClientIF;
using Privevex.Noah.Helpers.CSTools;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// This type recieves events from the Server, and distributes it over the clients. 
    /// It is threadsafe.
    /// </summary>
    public partial class ServerEventHandler : IServerEvents
    {
        /// <summary>
        /// Is true after Dispose is called.
        /// </summary>
        bool Disposed;

        /// <summary>
        /// Root that receives the events; its modules resolve backup failures.
        /// </summary>
        ClientRoot m_Root;
        /// <summary>
        /// Shared with ClientRoot: Notify holds this lock, so notifications are serialized with
        /// other code that locks it.
        /// </summary>
        ClientRoot.SyncObject SyncObj;
        Queue EventQue;

        /// <summary>
        /// Event data distribution routine (LastChance Delivery).
        /// </summary>
        /// <param name="root">Client root to receive events and data distribution.</param>
        public ServerEventHandler(ClientRoot root)
        {
            Trace.WriteLine("Create ServerEventHandler");
            m_Root = root;
            SyncObj = root.m_syncObj;
            // Synchronized because Notify callers enqueue while the distribution thread dequeues.
            EventQue = Queue.Synchronized(new Queue());
            //Start Event Distribution Thread
            Thread evqth = new Thread(this.FireServerEventThread);
            evqth.Name = "FireServerEventThread";
            // Background thread, so it never keeps the process alive on its own.
            evqth.IsBackground = true;
            Trace.WriteLine("Start ServerEventHandler thread");
            evqth.Start();
        }
        
        /// <summary>
        /// Thread to synchronize and distribute events from Server.
        /// </summary>
        void FireServerEventThread()
        {
            try
            {
                // Counts 10 ms polls after Dispose while events remain; reset on each non-backup
                // event.
                int TimeoutCounter = 0;
                do
                {
                    // Polls every 10 ms rather than blocking, so the exit condition is checked
                    // even with an empty queue.
                    if (EventQue.Count != 0)
                    {
                        Handing = true;
                        INotifyEventArgs Args = (INotifyEventArgs)EventQue.Dequeue();
                        try
                        {
                            // Backup failures become one message and do not reset the timeout counter.
                            if (Args is NoahBackupFaileurs)
                            {
                                HandleBackupFailures(Args as NoahBackupFaileurs);
                            }
                            else
                            {
                                // Matched by type name, not by type.
                                if (Args.GetType().Name == "NotifyUnregister")
                                {
                                    //deactivate the client
                                    Trace.WriteLine("received unregister : deactivation started");
                                    // The client is deactivated before the unregister event itself is
                                    // passed on.
                                    m_Root.EndHandleConnectionForSilentUpdate(true);
                                    Trace.WriteLine("received unregister : deactivation finished");
                                    m_Root.OnClientDeactivated(MainLib.ToEventArgs(true));
                                }
                                // Handed on to the instances and the object chains.
                                m_Root.HandleServerEvent(Args);
                                TimeoutCounter = 0;
                            }
                        }
                        catch (Exception Error)
                        {
                            // An event that fails is logged and dropped; the next ones are still handed on.
                            Trace.WriteLine(Error.Message);
                        }
                        Handing = false;
                    }
                    Thread.Sleep(10);
                }
                //on exit: Dispose called: Disposed == true and EventQue is empty or after ten seconds.
                while (!Disposed || EventQue.Count != 0 && TimeoutCounter++ < 10 * 100);
                Trace.WriteLine("FireServerEventThread terminates");
                if (EventQue.Count != 0) Trace.WriteLine("not all events have fired");
                // Events left after the timeout are dropped.
                EventQue.Clear();
            }
            catch (Exception Error)
            {
                // An exception outside the handling of an event ends the thread.
                Trace.WriteLine(Error.Message);
            } 
        }

        /// <summary>
        /// Current queue will not be filled.
        /// Current queue still must be handled.
        /// </summary>
        public void Dispose()
        {
            Trace.WriteLine("interrupt ServerEventHandler thread");
            // Only sets the flag; the thread drains the queue, for at most about 10 s.
            Disposed = true;
        }

        /// <summary>
        /// Builds one translated message for a backup failure and shows it via OnShowBackupError.
        /// </summary>
        private void HandleBackupFailures(NoahBackupFaileurs Fail)
        {
            StringBuilder sb = new StringBuilder();
            Module module = m_Root.Modules.GetModule(0, Fail.ModuleID);

            // Short module text: "CCGXContainer" and "INXContainer" both become "X". A prefix is
            // stripped only when the name ends in "Container"; other names stay as they are.
            string ModuleText = module.ModuleName(InstanceID:0);
            if (ModuleText.EndsWith("Container"))
            {
                ModuleText = ModuleText.Remove(ModuleText.Length - "Container".Length);
                if (ModuleText.StartsWith("CCG"))
                {
                    ModuleText = ModuleText.Remove(0, "CCG".Length);
                }
                else if (ModuleText.StartsWith("IN"))
                {
                    ModuleText = ModuleText.Remove(0, "IN".Length);
                }
            }
            // Upload and per-module count messages name the module; download and total count
            // messages do not.
            switch (Fail.Error)
            {
                case BackupError.BackupUploadFailed:
                    sb.AppendLine(Translation.GetTranslation(
                        GenericStrings.BackupUploadFailed,
                        ModuleText, "BackupUploadFailed"));
                    // The detailed line appears only when the server supplied a message.
                    if (Fail.ErrorMessage != null)
                        sb.AppendLine(
                            Translation.GetTranslation(
                                GenericStrings.DetailedInfo, "Detailed Info:") +
                            ":\r\n" +
                            Fail.ErrorMessage);
                    break;
                case BackupError.BackupDownloadFailed:
                    sb.AppendLine(Translation.GetTranslation(
                        GenericStrings.BackupDownloadFailed,
                        "BackupDownloadFailed"));
                    if (Fail.ErrorMessage != null)
                        sb.AppendLine(
                            Translation.GetTranslation(
                                GenericStrings.DetailedInfo, "Detailed Info:") +
                            ":\r\n" +
                            Fail.ErrorMessage);
                    break;
                case BackupError.ExceedMaximumCaseCountOfModule:
                    sb.AppendLine(Translation.GetTranslation(
                        GenericStrings.ExceedMaximumCaseCountOfModule,
                        ModuleText, "ExceedMaximumCaseCountOfModule"));
                    sb.AppendLine(
                        Translation.GetTranslation(
                            GenericStrings.MaximumCaseCount, "Maximum case count") + ": " + Fail.count);
                    break;
                case BackupError.ExceedMaximumCaseCount:
                    sb.AppendLine(Translation.GetTranslation(
                        GenericStrings.ExceedMaximumCaseCount, "ExceedMaximumCaseCount"));
                    sb.AppendLine(
                        Translation.GetTranslation(
                            GenericStrings.MaximumCaseCount, "Maximum case count") + ": " + Fail.count);
                    break;
                default:
                    // Unknown error values show the enum member name, untranslated.
                    sb.AppendLine(Enum.GetName(typeof(BackupError), Fail.Error));
                    break;
            }//switch

            OnShowBackupError(sb.ToString());
        }//HandleBackupFailures

        /// <summary>
        /// Enqueue serverEvent for synchronous firing in FireServerEventThread.
        /// </summary>
        /// <param name="Args"></param>
        private void FireEvent(INotifyEventArgs Args)
        {
            // True when an equal update is already waiting in the queue.
            bool dismissEvent = false;

            // Exact type comparison: subclasses of NotifyActionChanged are never deduplicated.
            if (Args.GetType() == typeof(NotifyActionChanged))
            {
                NotifyActionChanged ParamActionChanged = (NotifyActionChanged)Args;
                //search for preceeding pending equal actions
                // A copy, since the distribution thread dequeues meanwhile.
                foreach (var QueueEvent in EventQue.ToArray())
                {
                    Type QueueEventType = QueueEvent.GetType();
                    if (QueueEventType == typeof(NotifyActionChanged))
                    {
                        NotifyActionChanged QueueActionChanged = (NotifyActionChanged)QueueEvent;
                        // Same event type, action ID and module ID counts as a duplicate. Add is
                        // never dropped, because each Add is a distinct new item.
                        if (QueueActionChanged.EventType == ParamActionChanged.EventType
                            && QueueActionChanged.ID == ParamActionChanged.ID
                            && QueueActionChanged.ModuleID == ParamActionChanged.ModuleID
                            && ParamActionChanged.EventType != NCEventType.Add
                             )
                        {
                            dismissEvent = true; //Prevent this event to be put in the queue, because an equal action was previously added
                        }
                    }
                }
            }

            if (!dismissEvent)
            {
                if (Args.GetType() == typeof(NotifyActionChanged))
                {
                    NotifyActionChanged ParamActionChanged = (NotifyActionChanged)Args;
                    // Add events are logged with their time stamp, others with the action ID.
                    Trace.WriteLine("ServerEventHandler enqueued event: " + ParamActionChanged.EventType.ToString() + (ParamActionChanged.EventType == NCEventType.Add ? " (TimeStamp)" + ParamActionChanged.TimeStamp.ToString("yyyy-MM-dd_hh:mm:ss.fff") : ": ActionID: " + ParamActionChanged.ID.ToString()) + " changedByThisInstance: " + ParamActionChanged.ChangedByThisInstance);
                }
                else
                {
                    Trace.WriteLine("ServerEventHandler enqueued event: " + Args.GetType().Name);
                }
                EventQue.Enqueue(Args);
            }
        }

        /// <summary>
        /// Puts the event to the event queue.
        /// </summary>
        /// <param name="Args">Notify event.</param>
        public void Notify(INotifyEventArgs Args)
        {
            /* the event arguments are passed by reference
             * which means the events arguments only live
             * as long the event is handled.
             * When the event handler are fired they are deleted,
             * so if the C# client is asynchronous goes wrong.
             */
            Monitor.Enter(SyncObj);
            try
            {
                FireEvent(Args);
            }
            finally
            {
                Monitor.Exit(SyncObj);
            }
        }
    }
}
