/*
 * Exercises the server-facing calls of the shared client: preferences, connection and version
 * information, reachability checks, XML validation against schemas, and the network round-trip
 * timing. The client comes from the Core collection fixture, which is already connected, so every
 * call uses index 0. Some checks read NoahSettings.xml back from the fixture's settings directory
 * to confirm that a value was written to disk.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;
using Privevex.Utility;
using Xunit;

namespace NoahClient.Tests
{
    [Collection("Core")]
    public class ServerInfoTests
    {
        /// <summary>
        /// The fixture's one client is shared by every test in the collection, so state set here,
        /// such as preferences and the net-perf threshold, persists between tests.
        /// </summary>
        private readonly Privevex.Noah.ClientCore.NoahClient nc;
        /// <summary>
        /// Static and incremented before each use, so each run of the preference test takes an ID
        /// not used before in this process, starting at 901.
        /// </summary>
        private static int NextPreferenceID = 900;

        public ServerInfoTests(CoreFixture f)
        {
            nc = f.Client;
        }

        private const string Audiogram = "<Audiogram><Curve Ear=\"Left\" Conduction=\"Air\"><Point Frequency=\"1000\" Level=\"25\" /></Curve></Audiogram>";

        [Fact]
        public void PreferenceIsStoredAndReadBackAndReplacedOnlyWithAllowUpdate()
        {
            int id = ++NextPreferenceID;
            byte[] read;
            nc.GetPreference(0, id, out read);
            // A preference that was never set reads back as null rather than as an empty array.
            Assert.Null(read);

            nc.SetPreference(0, id, new byte[] { 1, 2 }, false);
            // Without allowUpdate the second write does not replace the first value, so { 1, 2 }
            // is still read back.
            nc.SetPreference(0, id, new byte[] { 3 }, false);
            nc.GetPreference(0, id, out read);
            Assert.Equal(new byte[] { 1, 2 }, read);

            nc.SetPreference(0, id, new byte[] { 3 }, true);
            nc.GetPreference(0, id, out read);
            Assert.Equal(new byte[] { 3 }, read);
        }

        [Fact]
        public void ServerInformationDescribesTheConnectionToTheStandIn()
        {
            int port = Global.g_NoahServerProxy.ServerTCPPort;
            // The client reports its server as the loopback address plus the proxy's TCP port.
            Assert.Equal("127.0.0.1:" + port, nc.ServerLocation(0));
            Assert.True(nc.ConnectedToLocalHost(0));
            Assert.Equal(NOAHConnectionState.Connected, nc.ConnectionState(0));
            Assert.True(nc.IsNoahAlive(0));
            // The server time only has to fall within one minute either side of the local clock.
            Assert.InRange(nc.NoahServerTime(0), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            // Only the major version is compared with the server assembly's version.
            Assert.Equal(typeof(NoahServerStandIn.NoahServer).Assembly.GetName().Version.Major, nc.GetServerVersion(0).Major);
            object licence;
            nc.GetLicenseInfo(0, out licence);
            Assert.Null(licence);
            // The same port is also reached by host name, through a check that does not open a
            // client connection.
            Assert.True(nc.CheckServerAvailabilityNoConnectCall("localhost", port));
        }

        [Fact]
        public void AClosedPortIsUnreachable()
        {
            // Port 0 makes the operating system pick a free port. Stopping the listener leaves
            // that port known but closed.
            TcpListener l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            Assert.False(nc.CheckServerAvailabilityNoConnectCall("127.0.0.1", port, 1000));
        }

        [Fact]
        public void AnAudiogramIsValidatedAgainstItsSchema()
        {
            string result = null;
            Assert.True(nc.ValidateXMLAudiogramFormat(0, Encoding.UTF8.GetBytes(Audiogram), ref result));
            // On success the result is set to an empty string, not left null.
            Assert.Equal("", result);

            // The same document with the Ear value "Both" fails validation, and the message names
            // the Ear attribute.
            Assert.False(nc.ValidateXMLAudiogramFormat(0, Encoding.UTF8.GetBytes(Audiogram.Replace("Left", "Both")), ref result));
            Assert.Contains("Ear", result);
            // A truncated document is not well-formed XML, and it also fails with a non-empty
            // message.
            Assert.False(nc.ValidateXMLAudiogramFormat(0, Encoding.UTF8.GetBytes("<Audiogram><Curve"), ref result));
            Assert.NotEqual("", result);
            // The same audiogram bytes fail when checked through ValidateXMLFormatAction with
            // arguments 3 and 1.
            Assert.False(nc.ValidateXMLFormatAction(0, Encoding.UTF8.GetBytes(Audiogram), 3, 1, ref result));
        }

        [Fact]
        public void NetPerfTimesARoundTripAndTheThresholdIsKept()
        {
            long elapsed, frequency;
            nc.NetPerf(0, 65536, 0, out elapsed, out frequency);
            Assert.True(elapsed > 0);
            // The frequency returned equals Stopwatch.Frequency, so elapsed is measured in
            // Stopwatch ticks.
            Assert.Equal(Stopwatch.Frequency, frequency);

            nc.SetNetPerfThreshold(0, 250);
            Assert.Equal(250, nc.GetNetPerfThreshold(0));
            SettingsCollection sc = new SettingsCollection(Path.Combine(CoreFixture.SettingsDir, "NoahSettings.xml"));
            sc.Initialize();
            // The threshold is also persisted: a fresh read of the settings file finds 250.
            Assert.Equal(250, sc.GetSetting<int>("Settings", "NetPerfThreshold", 0));
        }
    }
}
