using System;
using System.Diagnostics;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The server calls Notify across the link, so the handler is passed by reference and lives
    /// as long as the process.
    /// </summary>
    public partial class ServerEventHandler : MarshalByRefObject, NoahServerLib.IClientInfo
    {
        /// <summary>
        /// True while FireServerEventThread hands on an event it dequeued.
        /// </summary>
        volatile bool Handing;

        /// <summary>
        /// True when every event received so far has been handed on.
        /// </summary>
        internal bool Idle
        {
            get { return EventQue.Count == 0 && !Handing; }
        }

        /// <summary>
        /// The server asks who this client core is.
        /// </summary>
        public NoahDataObjects.ConnectedClient GetClientInfo()
        {
            return m_Root.GetClientInfo();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>
        /// Shows a backup failure: it goes to the log.
        /// </summary>
        private void OnShowBackupError(string Text)
        {
            Trace.WriteLine("Backup error: " + Text);
        }
    }
}
