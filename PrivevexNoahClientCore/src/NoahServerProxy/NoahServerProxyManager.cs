using System;
using System.Collections;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;

namespace NoahServerProxy
{
    /// <summary>
    /// Connects the client core to the database server over .NET Remoting on TCP:
    /// tcp://ServerName:ServerTCPPort/NoahServer.rem. The server calls back on a TCP channel this
    /// process opens on a free port.
    /// </summary>
    public class NoahServerProxyManager
    {
        public const string ObjectUri = "NoahServer.rem";

        private static object ChannelLock = new object();
        private static TcpChannel CallbackChannel;

        public string ServerName { get; private set; }
        public int ServerTCPPort { get; private set; }
        public INoahServer Server { get; private set; }
        public ILockPatient LockPatient { get; private set; }
        public bool Connected { get; private set; }

        public NoahServerProxyManager(string serverName, int serverTCPPort)
        {
            ServerName = serverName;
            ServerTCPPort = serverTCPPort;
        }

        public string Url
        {
            get { return "tcp://" + ServerName + ":" + ServerTCPPort + "/" + ObjectUri; }
        }

        /// <summary>
        /// Opens the callback channel once per process, gets the server object and pings it.
        /// Throws when the server does not answer.
        /// </summary>
        public void Connect()
        {
            RegisterChannel();
            object server = Activator.GetObject(typeof(INoahServer), Url);
            Server = (INoahServer)server;
            LockPatient = (ILockPatient)server;
            Server.Ping();
            Connected = true;
        }

        /// <summary>
        /// Pings the server and records whether it answered.
        /// </summary>
        public bool Ping()
        {
            try
            {
                Server.Ping();
                Connected = true;
            }
            catch (Exception)
            {
                Connected = false;
            }
            return Connected;
        }

        public static void RegisterChannel()
        {
            lock (ChannelLock)
            {
                if (CallbackChannel != null)
                    return;
                IDictionary props = new Hashtable();
                props["port"] = 0;
                props["name"] = "NoahServerCallback";
                BinaryServerFormatterSinkProvider serverSinks = new BinaryServerFormatterSinkProvider();
                serverSinks.TypeFilterLevel = TypeFilterLevel.Full;
                CallbackChannel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), serverSinks);
                ChannelServices.RegisterChannel(CallbackChannel, false);
            }
        }
    }
}
