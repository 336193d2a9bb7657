using System.Diagnostics;

namespace Privevex.Noah.ClientCore
{
    public partial class ServerEventHandler
    {
        /// <summary>
        /// Shows a backup failure: it goes to the log.
        /// </summary>
        private void OnShowBackupError(string Text)
        {
            Trace.WriteLine("Backup error: " + Text);
        }
    }
}
