// Stand-in for the NOAH database server (see Program.cs): the connected client cores and the
// notifications sent to all of them.
using System;
using System.Collections.Generic;
using System.Linq;
using NoahServerLib;

namespace NoahServerStandIn
{
    public partial class NoahServer
    {
        public NoahDataObjects.ConnectedClient[] GetConnectedClients()
        {
            KeyValuePair<int, IServerEvents>[] clients;
            lock (m_Lock)
                clients = m_Clients.ToArray();
            List<NoahDataObjects.ConnectedClient> infos = new List<NoahDataObjects.ConnectedClient>();
            foreach (var c in clients)
            {
                try
                {
                    infos.Add(((IClientInfo)c.Value).GetClientInfo());
                }
                catch (Exception)
                {
                    UnregisterClient(c.Key);
                }
            }
            return infos.ToArray();
        }

        public void SendNotification(INotifyEventArgs Notification)
        {
            Notify(Notification);
        }
    }
}
