/*
 * Checks the connection layer of the shared client core from the "Core" fixture. Each test
 * connects one or more applications with Initialize, then drives one feature: call context,
 * events, messages, console requests, global settings or counters. It then removes every instance
 * with Uninitialize, so the next test finds the core as it was. Events are not checked as they
 * arrive: each App stores them as strings, and a test calls CheckPendingNotifications on an
 * instance before comparing its list. The last test checks the Lock helper's timeout and restores
 * the static timeout afterwards.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Threading;
using NoahServerLib;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;
using Xunit;

namespace NoahClient.Tests
{
    /// <summary>
    /// Tests in one xUnit collection share the CoreFixture and run one after another, so they never
    /// use the shared client at the same time.
    /// </summary>
    [Collection("Core")]
    public class ConnectionTests
    {
        /// <summary>
        /// The single client core under test, taken from the fixture; every test addresses it with
        /// the instance IDs that Connect hands out.
        /// </summary>
        private readonly Privevex.Noah.ClientCore.NoahClient nc;

        public ConnectionTests(CoreFixture f)
        {
            nc = f.Client;
        }

        /// <summary>
        /// A client application: its InstanceID and the events its delegate received.
        /// </summary>
        private class App
        {
            /// <summary>
            /// The out value of Initialize; every later call on the core names this application by
            /// it.
            /// </summary>
            public int ID;
            /// <summary>
            /// The asserts compare this list with string arrays, so the format built in OnEvent
            /// decides how the expected lines must be spelled.
            /// </summary>
            public List<string> Events = new List<string>();

            /// <summary>
            /// Matches the delegate that Initialize takes. UserId and RunningModuleHandle are left
            /// out, so an entry reads like "ncTest 1 0 0 0 own": type, UpdatedID, ActionId,
            /// SessionId, ModuleId, Description.
            /// </summary>
            public void OnEvent(NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
            {
                // Locked because delivery may run on a thread of the core rather than on the test
                // thread.
                lock (Events)
                    Events.Add(EventType + " " + UpdatedID + " " + ActionId + " " + SessionId + " " + ModuleId + " " + Description);
            }
        }

        /// <summary>
        /// Registers a new application of the given type under user "user" and program "app.exe",
        /// with OnEvent as its delegate, and returns it with its new ID.
        /// </summary>
        private App Connect(NoahAppType type = NoahAppType.WindowsApp)
        {
            App a = new App();
            nc.Initialize(a.OnEvent, null, null, type, null, 0, "user", "app.exe", out a.ID);
            return a;
        }

        [Fact]
        public void InitializeGivesEachApplicationItsIDUntilUninitialize()
        {
            App a = Connect(), b = Connect();

            Assert.NotEqual(a.ID, b.ID);
            // Subset checks that a and b are both among the instances listed from a; other
            // connections on the shared core may also be listed.
            Assert.Subset(new HashSet<int>(nc.GetConnections(a.ID).Select(c => c.InstanceID(a.ID))), new HashSet<int> { a.ID, b.ID });
            nc.Uninitialize(b.ID);
            Assert.DoesNotContain(b.ID, nc.GetConnections(a.ID).Select(c => c.InstanceID(a.ID)));
            // Once b is uninitialized its ID is rejected with ArgumentException, not answered with
            // an empty list.
            Assert.Throws<ArgumentException>(() => nc.GetConnections(b.ID));
            nc.Uninitialize(a.ID);
        }

        [Fact]
        public void TheServerAndTheSettingsDescribeThisCore()
        {
            App a = Connect();
            int uid, pid;
            string user, patient, server;
            bool canSet;

            List<IConnectedClientInfo> infos = nc.GetConnectedClientInfo(a.ID);
            // Only the server name and the can-set-patient flag are checked, against the values
            // RegistryBrowser holds.
            nc.GetNoahClientDataNoConnectCall(out uid, out user, out pid, out patient, out server, false, out canSet);

            // The current process appears because the test connected a from inside it.
            Assert.Contains(Process.GetCurrentProcess().Id, infos.Select(i => i.ProcessID(a.ID)));
            Assert.Equal(infos.Count, nc.GetNumberOfConnectedNoahClients(a.ID));
            Assert.Equal(RegistryBrowser.ServerName, server);
            Assert.Equal(RegistryBrowser.ModulesCanSetPatient, canSet);
            nc.Uninitialize(a.ID);
        }

        [Fact]
        public void CallContextIsKeptPerInstance()
        {
            App a = Connect(), b = Connect();

            // Setting the context on a alone must leave b's context null, because the context is
            // kept per InstanceID and not per core.
            nc.SetNoahCallContext(a.ID, "ctx");

            Assert.Equal("ctx", nc.NoahCallContext(a.ID));
            Assert.Null(nc.NoahCallContext(b.ID));
            nc.Uninitialize(a.ID);
            nc.Uninitialize(b.ID);
        }

        [Fact]
        public void EventTestReachesTheCallerInOrderOrEveryInstance()
        {
            App a = Connect(), b = Connect();

            // Three events that a raises for itself only (false), numbered 1, 2, 3 in UpdatedID.
            for (int i = 1; i <= 3; i++)
                nc.EventTest(a.ID, false, NCEventType.ncTest, i, 0, 0, 0, 0, 0, "own");
            // b raises event 4 with true, which sends it to every instance, a included.
            nc.EventTest(b.ID, true, NCEventType.ncTest, 4, 0, 0, 0, 0, 0, "all");
            nc.CheckPendingNotifications(a.ID);
            nc.CheckPendingNotifications(b.ID);

            // a receives its own three events in order and then the broadcast; b receives only the
            // broadcast, so a's own events never reach it.
            Assert.Equal(new[] { "ncTest 1 0 0 0 own", "ncTest 2 0 0 0 own", "ncTest 3 0 0 0 own", "ncTest 4 0 0 0 all" }, a.Events);
            Assert.Equal(new[] { "ncTest 4 0 0 0 all" }, b.Events);
            nc.Uninitialize(a.ID);
            nc.Uninitialize(b.ID);
        }

        [Fact]
        public void ServerEventsReachEveryInstance()
        {
            App a = Connect(), b = Connect();

            // An event that fails to be handed on (no module 1) leaves the next ones to be delivered.
            Global.g_Root.m_ServerEventHandler.Notify(new NoahBackupFaileurs { ModuleID = 1 });
            // a sends an action change and b receives it too; the line shows 77 both as UpdatedID
            // and as ActionId, then session 5 and module 3.
            nc.SendNotification(a.ID, new NotifyActionChanged { EventType = NCEventType.Update, ID = 77, SessionID = 5, ModuleID = 3 });
            // Only b is flushed here, because only b's list is checked.
            nc.CheckPendingNotifications(b.ID);

            Assert.Equal(new[] { "Update 77 77 5 3 " }, b.Events);
            nc.Uninitialize(a.ID);
            nc.Uninitialize(b.ID);
        }

        [Fact]
        public void MessagesAndDisconnectRequestsReachTheOtherApplications()
        {
            App a = Connect(), b = Connect();

            // With true the message skips the sender; with false it also reaches a, as the two
            // asserts show.
            nc.MsgToAllNoahClients(a.ID, true, "hello");
            nc.RequestNoahClientsToDisconnect(a.ID);
            nc.MsgToAllNoahClients(a.ID, false, "all");
            nc.CheckPendingNotifications(a.ID);
            nc.CheckPendingNotifications(b.ID);

            // b receives the two messages and the disconnect request in the order sent; a receives
            // neither the first message nor its own disconnect request.
            Assert.Equal(new[] { "ncMessage 0 0 0 0 hello", "ncRequestDisconnect 0 0 0 0 ", "ncMessage 0 0 0 0 all" }, b.Events);
            Assert.Equal(new[] { "ncMessage 0 0 0 0 all" }, a.Events);
            nc.Uninitialize(a.ID);
            nc.Uninitialize(b.ID);
        }

        [Fact]
        public void RemovedInstanceHandsBackItsThreadAndGoneDelegatesAreDropped()
        {
            App a = Connect();
            int gone = 0;
            // A second delegate that throws RemotingException on every call and counts its calls.
            nc.NCEventAdd(a.ID, delegate { gone++; throw new RemotingException("gone"); });

            nc.EventTest(a.ID, false, NCEventType.ncTest, 1, 0, 0, 0, 0, 0, null);
            nc.EventTest(a.ID, false, NCEventType.ncTest, 2, 0, 0, 0, 0, 0, null);
            nc.CheckPendingNotifications(a.ID);
            Thread t;
            // Removing the instance hands back the thread that delivered its events; the 5-second
            // Join fails the test rather than hanging if the thread does not end.
            nc.NCEventRemoveInstance(a.ID, out t);

            Assert.True(t.Join(5000));
            // Event 3 is raised after removal and reaches neither delegate.
            nc.EventTest(a.ID, false, NCEventType.ncTest, 3, 0, 0, 0, 0, 0, null);
            // gone is 1 although two events came before removal: after the RemotingException the
            // delegate was dropped, and event 2 went to OnEvent alone.
            Assert.Equal(1, gone);
            Assert.Equal(new[] { "ncTest 1 0 0 0 ", "ncTest 2 0 0 0 " }, a.Events);
            nc.Uninitialize(a.ID);
        }

        [Fact]
        public void DataObjectsBecomeClientObjects()
        {
            App a = Connect();
            // Both actions are boxed as object because the two handlers replace the reference
            // through ref.
            object o = new NoahDataObjects.Action { ID = 12 }, e = new NoahDataObjects.Action { ID = 13 };

            nc.HandleNoahDataObjectWrapper(a.ID, ref o);
            nc.HandleNoahEngineDataObject(a.ID, ref e);

            // After the calls the references hold client IAction objects that carry the same IDs,
            // 12 and 13.
            Assert.Equal(12, ((IAction)o).ID(a.ID));
            Assert.Equal(13, ((IAction)e).ID(a.ID));
            nc.Uninitialize(a.ID);
        }

        [Fact]
        public void GlobalClientSettingsAreSharedByTheApplications()
        {
            App a = Connect(), b = Connect();

            // The value is written through a and read through b, so the settings belong to the
            // core, not to an instance; after b removes the key, a reads null.
            nc.SetGlobalClientSettings(a.ID, "key", 42);
            Assert.Equal(42, nc.GetGlobalClientSettings(b.ID, "key"));
            nc.RemoveGlobalClientSettings(b.ID, "key");
            Assert.Null(nc.GetGlobalClientSettings(a.ID, "key"));
            nc.Uninitialize(a.ID);
            nc.Uninitialize(b.ID);
        }

        [Fact]
        public void ConsoleRequestsAreHandedOutInOrderThenNone()
        {
            App a = Connect();
            NoahConsoleAction act;
            NoahConsoleActionIcon icon;
            string text;
            int timeout;
            bool more;
            List<string> got = new List<string>();

            // A configured console that does not connect is started once.
            string started = Path.GetTempFileName(), script = started + ".sh";
            File.WriteAllText(script, "#!/bin/sh\necho x >> " + started + "\n");
            Process.Start("chmod", "+x " + script).WaitForExit();
            RegistryBrowser.SetManagerPath(NoahAppType.Console, script);
            // The core waits ManagerTimeout for the started console to connect; the timeout is
            // shortened only around this request and set back to 60000 right after.
            ClientRoot.ManagerTimeout = 300;
            // The request is queued although no console is connected; it comes back first in the
            // retrieval loop.
            nc.NoahConsoleActionRequest(a.ID, NoahConsoleAction.NoahConsolActionShowMessage, NoahConsoleActionIcon.NoahConsolActionIconWarning, "first", 3);
            ClientRoot.ManagerTimeout = 60000;
            RegistryBrowser.SetManagerPath(NoahAppType.Console, "");
            // Exactly one line: the configured console was started once.
            Assert.Single(File.ReadAllLines(started));
            // With no console connected, this IfRunning request is not queued; its text "no
            // console" never comes back.
            nc.NoahConsoleActionRequestIfRunning(a.ID, NoahConsoleAction.NoahConsolActionUserMan, NoahConsoleActionIcon.NoahConsolActionIconNone, "no console");
            App console = Connect(NoahAppType.Console);
            // A console is now connected, so this IfRunning request is queued behind "first".
            nc.NoahConsoleActionRequestIfRunning(a.ID, NoahConsoleAction.NoahConsolActionPatientMan, NoahConsoleActionIcon.NoahConsolActionIconNone, "second");
            // Each call returns one request and whether another follows; the loop stops on the
            // first false.
            do
            {
                nc.NoahConsoleActionRetrieve(console.ID, out act, out icon, out text, out timeout, out more);
                got.Add(more + " " + act + " " + icon + " " + text + " " + timeout);
            } while (more);

            // The two queued requests come back in order with more true; the last call returns
            // more false, with action UserMan, no icon, empty text and timeout 0.
            Assert.Equal(new[] { "True NoahConsolActionShowMessage NoahConsolActionIconWarning first 3", "True NoahConsolActionPatientMan NoahConsolActionIconNone second 0",
                "False NoahConsolActionUserMan NoahConsolActionIconNone  0" }, got);
            nc.Uninitialize(a.ID);
            nc.Uninitialize(console.ID);
        }

        [Fact]
        public void TestFctCountsConnectionsInstancesAndRunningModules()
        {
            App a = Connect();
            // Baselines are taken because the shared core may already hold other connections; the
            // asserts compare differences only.
            long conns = nc.TestFct(a.ID, TestType.Connections, 0), insts = nc.TestFct(a.ID, TestType.Instances, 0);
            App b = Connect();

            // Connecting b adds exactly one connection and one instance.
            Assert.Equal(conns + 1, nc.TestFct(a.ID, TestType.Connections, 0));
            Assert.Equal(insts + 1, nc.TestFct(a.ID, TestType.Instances, 0));
            // No module was connected in this test, so the core reports no running modules.
            Assert.Equal(0, nc.TestFct(a.ID, TestType.RunningModules, 0));
            nc.Uninitialize(a.ID);
            nc.Uninitialize(b.ID);
        }

        [Fact]
        public void LockThatCannotBeEnteredInTimeThrows()
        {
            Lock l = new Lock("test", LockRecursionPolicy.NoRecursion);
            int timeout = Lock.LockTimeout;
            // Another thread enters the write lock and ends without leaving it, so the lock stays
            // held.
            Thread holder = new Thread(() => l.EnterWriteLock(0, "holder"));
            holder.Start();
            holder.Join();

            // LockTimeout is static and shared by every Lock, so it is shortened only around the
            // assert and restored in finally.
            Lock.LockTimeout = 50;
            try
            {
                // The reader waits up to LockTimeout and then gets TimeoutException instead of
                // blocking forever.
                Assert.Throws<TimeoutException>(() => l.EnterReadLock(0, "reader"));
            }
            finally
            {
                Lock.LockTimeout = timeout;
            }
        }
    }
}
