using System;
using System.Diagnostics;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The server calls Notify across the link, so the handler is passed by reference and lives
    /// as long as the process.
    /// </summary>
    public partial class ServerEventHandler : MarshalByRefObject
    {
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
