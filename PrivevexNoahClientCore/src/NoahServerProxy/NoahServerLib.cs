using System;
using Privevex.Noah.ClientIF;

// The event interface of the database server: the server notifies each registered client core.
namespace NoahServerLib
{
    /// <summary>
    /// The sink a client core registers with the server.
    /// </summary>
    public interface IServerEvents
    {
        void Notify(INotifyEventArgs Args);
    }

    public interface INotifyEventArgs
    {
    }

    [Serializable]
    public class NotifyActionChanged : INotifyEventArgs
    {
        public NCEventType EventType;
        public int ID;
        public int ModuleID;
        public int SessionID;
        public DateTime TimeStamp;
        public bool ChangedByThisInstance;
    }

    public enum BackupError
    {
        BackupUploadFailed,
        BackupDownloadFailed,
        ExceedMaximumCaseCountOfModule,
        ExceedMaximumCaseCount
    }

    [Serializable]
    public class NoahBackupFaileurs : INotifyEventArgs
    {
        public int ModuleID;
        public BackupError Error;
        public string ErrorMessage;
        public int count;
    }
}
