/*
 * Starts the client application, checks that it opens a per-user Unix domain socket and sets up
 * the root and server globals, and then checks that Stop closes the socket again. ChannelAnswers
 * probes the socket by trying to connect to it.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using CommonUtil;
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
                    // The socket path is the temp directory plus "DPNET_" and the user name, so
                    // each user gets one channel.
                    s.Connect(new UnixEndPoint(Path.Combine(Path.GetTempPath(), "DPNET_" + Environment.UserName)));
                    return true;
                }
                catch (SocketException)
                {
                    // A refused or missing socket ends up here, so the probe reports the channel
                    // as closed.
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
            // A settings backup is due, so the backup thread waits for its next period.
            GlobalSetting.Default.BackupIsScheduled = true;
            GlobalSetting.Default.NextSettingsBackupSchedule = 0;

            Assert.True(app.Start(new string[0], out core, out iid));
            Assert.True(ChannelAnswers());
            Assert.NotNull(Global.g_Root);
            Assert.NotNull(Global.g_NoahServer);

            // Gives the threads started by Start time to run before Stop is called.
            Thread.Sleep(200);
            // Stop runs on a task with a 10-second wait, so a hang fails the test instead of
            // blocking the run.
            Assert.True(Task.Run(() => app.Stop()).Wait(10000));
            // Reset so that later tests in the collection do not see a pending backup.
            GlobalSetting.Default.BackupIsScheduled = false;
            Assert.False(ChannelAnswers());
        }
    }
}
