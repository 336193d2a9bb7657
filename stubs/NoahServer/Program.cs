// Stand-in for the NOAH database server, written for this project: the real server is another
// program that is not here. It publishes one object implementing INoahServer and ILockPatient
// over .NET Remoting on TCP, bound to 127.0.0.1 on the port its setting gives, keeps what the
// client core stores in memory and reads its reference lists from NoahServerData.xml.
using System;
using System.Collections;
using System.Configuration;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Runtime.Serialization.Formatters;
using System.Threading;

namespace NoahServerStandIn
{
    static class Program
    {
        static int Main(string[] args)
        {
            int port = int.Parse(ConfigurationManager.AppSettings["ServerTCPPort"]);
            string dataFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["DataFile"]);
            NoahServer server = new NoahServer(dataFile);
            Start(server, port);
            Console.WriteLine("NoahServer stand-in listening on tcp://127.0.0.1:" + port + "/" + NoahServerProxy.NoahServerProxyManager.ObjectUri);

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            if (Type.GetType("Mono.Runtime") != null)
                new Thread(() =>
                {
                    Mono.Unix.UnixSignal.WaitAny(new[] {
                        new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGINT),
                        new Mono.Unix.UnixSignal(Mono.Unix.Native.Signum.SIGTERM) });
                    stop.Set();
                }) { IsBackground = true }.Start();
            stop.WaitOne();
            Console.WriteLine("NoahServer stand-in stopped");
            return 0;
        }

        /// <summary>
        /// Opens the TCP channel on 127.0.0.1 and publishes the server object.
        /// </summary>
        internal static TcpChannel Start(NoahServer server, int port)
        {
            IDictionary props = new Hashtable();
            props["port"] = port;
            props["bindTo"] = "127.0.0.1";
            props["name"] = "NoahServer";
            BinaryServerFormatterSinkProvider sink = new BinaryServerFormatterSinkProvider();
            sink.TypeFilterLevel = TypeFilterLevel.Full;
            TcpChannel channel = new TcpChannel(props, new BinaryClientFormatterSinkProvider(), sink);
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(server, NoahServerProxy.NoahServerProxyManager.ObjectUri);
            return channel;
        }
    }
}
