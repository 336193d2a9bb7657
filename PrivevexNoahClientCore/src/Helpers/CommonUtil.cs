using System;
using System.Threading;

namespace PRIVEVEX.Noah.CommonUtil
{
    /// <summary>
    /// The command line by which an application is asked to start and connect another one.
    /// </summary>
    public static class CmdLineBusinessAPI
    {
        public enum AppToConnectType
        {
            None,
            NoahGUI,
            UserManager,
            PatientManager,
            Console
        }
    }
}

namespace PrivevexEQATECLog
{
    /// <summary>
    /// The usage log of the client core; it writes to the trace.
    /// </summary>
    public class EQATECLog
    {
        public static readonly EQATECLog Log = new EQATECLog();

        public void DoLog(string Text)
        {
            System.Diagnostics.Trace.WriteLine(Text);
        }
    }
}

namespace CommonUtil
{
    /// <summary>
    /// The lock that the client service processes share around the global settings. Create and
    /// Open take it; Unlock hands it back.
    /// </summary>
    public class MemoryMappedFile
    {
        public static readonly MemoryMappedFile Instance = new MemoryMappedFile();

        private SemaphoreSlim m_Lock = new SemaphoreSlim(1, 1);
        private string m_Path;

        /// <summary>
        /// False when the mapping was already made; then it is opened instead.
        /// </summary>
        public bool Create(string path)
        {
            if (m_Path != null)
                return false;
            m_Lock.Wait();
            m_Path = path;
            return true;
        }

        public void Open(string path)
        {
            m_Lock.Wait();
        }

        public void Lock()
        {
            m_Lock.Wait();
        }

        public void Unlock()
        {
            m_Lock.Release();
        }
    }

    /// <summary>
    /// The settings the client service processes share.
    /// </summary>
    public class GlobalSetting
    {
        public static readonly GlobalSetting Default = new GlobalSetting();

        public long NextSettingsBackupSchedule;
        public string BackupPath = AppDomain.CurrentDomain.BaseDirectory;
        public int ConnectedClients;
        public string ThisVersion = typeof(GlobalSetting).Assembly.GetName().Version.ToString();
        public string InstalledVersion;
        public string PreviousVersion;
        public bool BackupIsScheduled;

        private GlobalSetting()
        {
            InstalledVersion = null;
            PreviousVersion = ThisVersion;
        }
    }
}
