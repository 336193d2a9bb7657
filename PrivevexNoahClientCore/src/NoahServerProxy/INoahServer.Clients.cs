using Privevex.Noah.ClientIF;

// The server calls of the client connections and broadcasts.
namespace NoahServerProxy
{
    public partial interface INoahServer
    {
        /// <summary>
        /// The registered client cores, each asked for its data (NoahServerLib.IClientInfo); a core
        /// that does not answer is unregistered.
        /// </summary>
        NoahDataObjects.ConnectedClient[] GetConnectedClients();

        /// <summary>
        /// Passes the notification to every registered client core (IServerEvents.Notify).
        /// </summary>
        void SendNotification(NoahServerLib.INotifyEventArgs Notification);
    }
}

namespace NoahServerLib
{
    /// <summary>
    /// Implemented by a client core's event sink: the server asks it who it is.
    /// </summary>
    public interface IClientInfo
    {
        NoahDataObjects.ConnectedClient GetClientInfo();
    }

    /// <summary>
    /// An event a client application sends through the server to the applications of every client
    /// core: a message or a request to disconnect. ExcludeSender leaves out the sending application
    /// (SenderInstanceID on the core with SenderCookie).
    /// </summary>
    [System.Serializable]
    public class NotifyClients : INotifyEventArgs
    {
        public NCEventType EventType;
        public int SenderCookie;
        public int SenderInstanceID;
        public bool ExcludeSender;
        public string Text;
    }
}
