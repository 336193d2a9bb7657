using System;
using System.IO;
using System.Net.Sockets;
using Mono.Unix;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;
using Xunit;

namespace NoahClient.Tests
{
    [Collection("Core")]
    public class StartTests
    {
        private static bool ChannelAnswers()
        {
            using (Socket s = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified))
            {
                try
                {
                    s.Connect(new UnixEndPoint(Path.Combine(Path.GetTempPath(), "DPNET_" + Environment.UserName)));
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }
        }

        [Fact]
        public void StartOpensTheChannelWithTheRootConnectedAndStopClosesIt()
        {
            ClientApp app = new ClientApp();
            INoahClient core;
            int iid;

            Assert.True(app.Start(new string[0], out core, out iid));
            Assert.True(ChannelAnswers());
            Assert.NotNull(Global.g_Root);
            Assert.NotNull(Global.g_NoahServer);

            app.Stop();
            Assert.False(ChannelAnswers());
        }
    }
}
