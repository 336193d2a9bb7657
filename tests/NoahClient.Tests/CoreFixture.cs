using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Privevex.Noah.ClientCore;
using Xunit;

namespace NoahClient.Tests
{
    /// <summary>
    /// Points the settings at a folder of its own, starts the server stand-in in this process on a
    /// free port and creates the NoahClient as remoting does, which connects the root to it.
    /// </summary>
    public class CoreFixture
    {
        public static readonly string SettingsDir = Path.Combine(Path.GetTempPath(), "NoahClientTests-" + Guid.NewGuid().ToString("N"));

        static CoreFixture()
        {
            Environment.SetEnvironmentVariable("NOAH_SETTINGS_PATH", SettingsDir);
        }

        public NoahServerStandIn.NoahServer Server;
        public Privevex.Noah.ClientCore.NoahClient Client;

        public CoreFixture()
        {
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Server = new NoahServerStandIn.NoahServer(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NoahServerData.xml"));
            NoahServerStandIn.Program.Start(Server, port);
            RegistryBrowser.ServerName = "127.0.0.1";
            RegistryBrowser.ServerTCPPort = port;
            Client = new Privevex.Noah.ClientCore.NoahClient();
        }
    }

    [CollectionDefinition("Core")]
    public class CoreCollection : ICollectionFixture<CoreFixture>
    {
    }
}
