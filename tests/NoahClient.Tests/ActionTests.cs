/*
 * xUnit tests of the client core's actions, unbound actions, archives, HIPAA log and server-event
 * queue. Each test gets the shared client and test server from CoreFixture, takes a fresh instance
 * ID in the constructor and mostly starts with NewCurrentPatient, then adds actions through Add or
 * the client's own calls. Changes made as if by another core go straight through F.Server, and the
 * tests call Global.g_Root.WaitPendingEvents so that the server's events have reached this client
 * before they assert. The last test drives ServerEventHandler alone, built without its
 * constructor, to see which events it keeps in its queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using NoahServerLib;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;
using Xunit;

namespace NoahClient.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another and share the CoreFixture instance, so
    /// patients and log records from earlier tests stay in the same store; each test makes its own
    /// patient with a unique last name for that reason.
    /// </summary>
    [Collection("Core")]
    public class ActionTests
    {
        /// <summary>
        /// The one client shared by every test through the fixture; only iid tells the tests apart.
        /// </summary>
        private readonly Privevex.Noah.ClientCore.NoahClient nc;
        private readonly CoreFixture F;
        /// <summary>
        /// Instance ID that Initialize hands out; every client call passes it.
        /// </summary>
        private readonly int iid;
        /// <summary>
        /// Last name of the patient NewCurrentPatient made most recently; the HIPAA test expects it
        /// in a record's patient text.
        /// </summary>
        private string Last;

        public ActionTests(CoreFixture f)
        {
            F = f;
            nc = f.Client;
            // xUnit builds a new ActionTests for each test, so each test registers a new instance
            // with the shared client.
            nc.Initialize(null, null, null, NoahAppType.WindowsApp, null, 0, "test", "ActionTests", out iid);
        }

        /// <summary>
        /// A new patient, made current with user 1; returns its ID.
        /// </summary>
        private int NewCurrentPatient()
        {
            int LockedByUserID;
            // A fresh GUID in the last name lets the query below match exactly this patient, since
            // Single throws on zero or several matches.
            Last = "A" + Guid.NewGuid().ToString("N");
            // The user is set before the patient is stored, and the HIPAA test expects this user's
            // initials on its records.
            Assert.True(nc.SetCurrentUser(iid, 1));
            nc.PutPatient(iid, "No1", "ADM", "Ann", Last, "", "", "", "", "", "", "", "", "", "", "", "", 2, new DateTime(1960, 1, 2));
            // Only the last name is given, with DateTime.MinValue for the date, to find the
            // patient just stored and read its ID.
            int id = nc.QueryPatient(iid, null, null, Last, DateTime.MinValue).Single().ID(iid);
            Assert.True(nc.SetCurrentPatient(iid, id, out LockedByUserID));
            return id;
        }

        /// <summary>
        /// Adds one action to the current patient and session, failing the test if AddAction
        /// returns false; module defaults to 7, which GetActionCollection is asked for later, and
        /// the session ID is thrown away.
        /// </summary>
        private int Add(string description, byte[] pub, byte[] priv, int module = 7)
        {
            int actionID, sessionID;
            Assert.True(nc.AddAction(iid, description, 1, 2, 0, module, 3, pub, priv, new[] { 5 }, false, DateTime.Today, out actionID, out sessionID));
            return actionID;
        }

        [Fact]
        public void ActionsAddedToTheCurrentPatientAreReadBack()
        {
            NewCurrentPatient();
            int[] ids;
            int sessionID;
            // The arrays run in parallel, one slot per action: "a" goes to module 7 and "b" to
            // module 8, and "b" has no private data.
            Assert.True(nc.AddActions(iid, new[] { "a", "b" }, new short[] { 1, 1 }, new short[] { 2, 2 }, new short[] { 0, 0 },
                new[] { 7, 8 }, new short[] { 3, 3 }, new[] { new byte[] { 1 }, new byte[] { 2 } }, new[] { new byte[] { 9 }, null },
                new int[][] { null, null }, new[] { false, false }, new[] { DateTime.Today, DateTime.Today }, out ids, out sessionID));
            int old, oldSession;
            // The action dated three days back is expected to go to a different session, which the
            // NotEqual below checks.
            Assert.True(nc.AddNonCurrentAction(iid, DateTime.Today.AddDays(-3), "c", 1, 2, 0, 7, 3, null, null, null, out old, out oldSession, false, DateTime.Today));

            ISession s = nc.GetCurrentSession(iid);
            Assert.Equal(sessionID, s.ID(iid));
            Assert.Equal(sessionID, nc.GetLatestSession(iid).ID(iid));
            Assert.NotEqual(sessionID, oldSession);
            // The current session lists its actions in the order they were added.
            Assert.Equal(ids, s.ActionsIF(iid).Select(a => a.ID(iid)));
            Assert.Equal(new byte[] { 2 }, s.GetAction(iid, ids[1]).PublicData(iid));
            Assert.Equal(new byte[] { 9 }, s.GetAction(iid, ids[0]).PrivateData(iid));
            // Only module 7 is asked for, so "b" is left out; the action of the current session
            // comes before the older one.
            Assert.Equal(new[] { ids[0], old }, nc.GetActionCollection(iid, 7).Select(a => a.ID(iid)));
        }

        [Fact]
        public void SavingAChangedActionArchivesItsPreviousState()
        {
            NewCurrentPatient();
            int id = Add("x", new byte[] { 1 }, null);
            IAction a = nc.GetCurrentSession(iid).GetAction(iid, id);

            // Changing the public data once is expected to leave one archived copy holding the
            // data as it was before.
            a.PutPublicData(iid, new byte[] { 2 });

            Assert.Equal(1, nc.GetArchivedActionsCount(iid, id, false));
            Assert.Equal(new byte[] { 1 }, nc.GetArchivedActions(iid, id).Single().PublicData(iid));
            // The new patient has no other archived actions, so its archive holds this action's ID
            // alone.
            Assert.Equal(new[] { id }, nc.GetArchivedActionsForPatient(iid).Keys);
            Assert.Equal(new byte[] { 2 }, a.PublicData(iid));
        }

        [Fact]
        public void ALocalChangeIsSavedWhenTheServerAnnouncesAnUpdate()
        {
            NewCurrentPatient();
            int id = Add("x", new byte[] { 1 }, null);
            IAction a = nc.GetCurrentSession(iid).GetAction(iid, id);
            // The local change sets the description "mine" and public data {2}; the server's copy
            // is changed next and saved, as another core would do.
            a.Update(iid, "mine", null, null, new byte[] { 2 }, null, null, null, null, null, null, null);

            NoahDataObjects.Action other = F.Server.GetAction(id);
            other.Hidden = true;
            F.Server.SaveAction(other);
            // Waits at most 5000 ms for the server's update event to be handled; the local
            // description and data are expected to have been saved when it arrived.
            Assert.True(Global.g_Root.WaitPendingEvents(iid, 5000));
            Assert.Equal("mine", F.Server.GetAction(id).Description);
            Assert.Equal(new byte[] { 2 }, F.Server.GetActionData(id, NoahDataObjects.DataFormat.Client));
            // An action with nothing loaded, and its copy, have no data to convert.
            Assert.Null(new Privevex.Noah.ClientCore.Action(new Privevex.Noah.ClientCore.Action()).ConvertData(iid, 2));
        }

        [Fact]
        public void UnboundActionsAreAddedChangedAndPurged()
        {
            NewCurrentPatient();
            int id;
            // The value 4 after the module is what PurgeUnBoundAction must be given to remove the
            // action, here and in the purge test.
            nc.AddUnBoundAction(iid, "u", 1, 2, 0, 7, 4, new byte[] { 1 }, new byte[] { 2 }, null, false, DateTime.Today, out id);
            IUnBoundAction u = nc.GetUnBoundAction(iid, id);

            u.PutPublicData(iid, new byte[] { 3 });
            // Changing the public data leaves the private data as it was.
            Assert.Equal(new byte[] { 2 }, u.PrivateData(iid));

            Assert.Contains(id, nc.GetUnBoundActions(iid).Select(x => x.ID(iid)));
            Assert.Equal(new byte[] { 1 }, nc.GetArchivedUnBoundActions(iid, id).Single().PublicData(iid));
            Assert.Equal(1, nc.GetArchivedActionsCount(iid, id, true));
            // The NoEvent call is expected to write to the server too: after the ID list is set
            // through ReferencedActionIDs and then through it, the server holds the last list each
            // time.
            u.SetReferencedActionIDsNoEvent(iid, new[] { 5 }, true);
            u.ReferencedActionIDs(iid, new[] { 5, 6 });
            Assert.Equal(new[] { 5, 6 }, F.Server.GetUnBoundActions().Single(x => x.Id == id).ReferencedActionIDs);
            u.SetReferencedActionIDsNoEvent(iid, new[] { 7 }, true);
            Assert.Equal(new[] { 7 }, F.Server.GetUnBoundActions().Single(x => x.Id == id).ReferencedActionIDs);
            nc.PurgeUnBoundAction(iid, id, 4);
            Assert.Null(nc.GetUnBoundAction(iid, id));
        }

        [Fact]
        public void HIPAARecordsAreStoredWhileEnabledAndReadBackInTheirTimeRange()
        {
            int pid = NewCurrentPatient();
            // Taken before logging is enabled, so the retrieval range covers both records made
            // below.
            DateTime start = DateTime.Now;
            nc.HIPAALogEnable(iid, true);
            Assert.True(nc.HIPAALogEnabled(iid));
            nc.HIPAALogAddRec(iid, HIPAAActivityType.PatientLoaded, HIPAAActivityInf.ActivityInfNotSpecified, 0, "Ann", "Lee", 5, "seen", null);
            // Adding an action is expected to log a second record by itself, of type
            // AccessPHIOnRequest.
            Add("h", null, null);

            object next = null;
            List<IHIPAALogRec> recs = nc.HIPAALogRetrieveRecs(iid, ref next, start, DateTime.Now);
            // A null cursor after the call means all records in the range came back at once.
            Assert.Null(next);
            Assert.Equal(new[] { HIPAAActivityType.PatientLoaded, HIPAAActivityType.AccessPHIOnRequest }, recs.Select(r => r.ActivityType(iid)).ToArray());
            DateTime[] dtc;
            string[] dt, user, computer, patient, type, inf, version, notes;
            object[] data;
            nc.HIPAALogRetrieveAsStrings(iid, ref next, start, DateTime.Now, out dtc, out dt, out user, out computer, out patient, out type, out inf, out version, out notes, out data);
            // Each patient text shows the given and last names with the ID in brackets: the
            // explicit record keeps the values passed to HIPAALogAddRec, the automatic one those
            // of the current patient.
            Assert.Equal(new[] { "Name=Ann/Lee[5]", "Name=Ann/" + Last + "[" + pid + "]" }, patient);
            // The AccessPHIOnRequest record is written out as "AT_UserRequestAccess".
            Assert.Equal(new[] { "AT_PatientLoaded", "AT_UserRequestAccess" }, type);
            Assert.Equal(new[] { "ADM", "ADM" }, user);
            // The expected text shows month and day without leading zeros, a two-digit hour on a
            // 12-hour clock, milliseconds and AM or PM.
            Assert.Equal("1/2/2026 01:00:00.000 PM", HIPAALogFmt.FormatDate(new DateTime(2026, 1, 2, 13, 0, 0).Ticks));
        }

        [Fact]
        public void AddingNeedsACurrentPatientAndArraysOfOneLength()
        {
            NewCurrentPatient();
            int[] ids;
            int actionID, sessionID;
            // The DateTime array has one slot where the others have two, so nothing is added and
            // false comes back.
            Assert.False(nc.AddActions(iid, new[] { "a", "b" }, new short[2], new short[2], new short[2], new int[2], new short[2],
                new byte[2][], new byte[2][], new int[2][], new bool[2], new DateTime[1], out ids, out sessionID));
            // Logging off and setting the same user again is expected to leave no current patient,
            // so adding then fails and there is no current session.
            Assert.True(nc.LogoffCurrentUser(iid));
            Assert.True(nc.SetCurrentUser(iid, 1));
            Assert.False(nc.AddAction(iid, "a", 1, 2, 0, 7, 3, null, null, null, false, DateTime.Today, out actionID, out sessionID));
            Assert.Null(nc.GetCurrentSession(iid));
        }

        [Fact]
        public void ARemovedActionsDataIsNotFetchedUntilItIsRestored()
        {
            int pid = NewCurrentPatient(), LockedByUserID;
            int id = Add("r", new byte[] { 1 }, null);
            // Making the same patient current again must succeed even though this instance already
            // has it; the action is then read from the current session after that call.
            Assert.True(nc.SetCurrentPatient(iid, pid, out LockedByUserID));
            IAction a = nc.GetCurrentSession(iid).GetAction(iid, id);

            a.Remove(iid);
            Assert.True(a.IsRemoved(iid));
            // While removed, the action gives no public data; restoring it brings back the stored
            // {1}.
            Assert.Null(a.PublicData(iid));
            a.Restore(iid);
            Assert.Equal(new byte[] { 1 }, a.PublicData(iid));
        }

        [Fact]
        public void PurgingDeletesTheActionWithItsArchiveAndAnUnboundActionOnlyOfItsDataType()
        {
            NewCurrentPatient();
            int id = Add("p", new byte[] { 1 }, null);
            IAction a = nc.GetCurrentSession(iid).GetAction(iid, id);
            // Gives the action one archived copy, so the purge below has an archive to delete.
            a.PutPublicData(iid, new byte[] { 2 });
            int uid;
            nc.AddUnBoundAction(iid, "u", 1, 2, 0, 7, 4, null, null, null, false, DateTime.Today, out uid);

            a.Purge(iid);
            nc.PurgeUnBoundAction(iid, uid, 5);

            // The archive count is checked at once, while the action leaving the session is
            // checked only after pending events are handled.
            Assert.Equal(0, nc.GetArchivedActionsCount(iid, id, false));
            Assert.True(Global.g_Root.WaitPendingEvents(iid, 5000));
            Assert.Null(nc.GetCurrentSession(iid).GetAction(iid, id));
            // The unbound action was made with 4, so purging with 5 leaves it in place.
            Assert.NotNull(nc.GetUnBoundAction(iid, uid));
            // Purging the current session removes the patient's only session, and with it the
            // current session.
            nc.GetCurrentSession(iid).Purge(iid);
            Assert.Empty(nc.CurrentPatient(iid).SessionsIF(iid));
            Assert.Null(nc.GetCurrentSession(iid));
        }

        [Fact]
        public void ActionsAndSessionsAnotherCoreAddsJoinTheCurrentPatient()
        {
            int pid = NewCurrentPatient();
            // The session and both actions are added on the server as another core would; waiting
            // after each add lets its event reach this client before the next one.
            int sid = F.Server.AddSession(pid, DateTime.Now).ID;
            int first = F.Server.AddAction(new NoahDataObjects.Action { SessionID = sid, ModuleID = 65537, Description = "other" }).ID;
            Assert.True(Global.g_Root.WaitPendingEvents(iid, 5000));
            int second = F.Server.AddAction(new NoahDataObjects.Action { SessionID = sid, ModuleID = 65537, Description = "other" }).ID;
            Assert.True(Global.g_Root.WaitPendingEvents(iid, 5000));

            // Arguments are evaluated left to right, so Add runs before GetCurrentSession is read;
            // the server's session is expected to have become the current one, holding its two
            // actions and then this client's own.
            Assert.Equal(new[] { first, second, Add("own", null, null) }, nc.GetCurrentSession(iid).ActionsIF(iid).Select(a => a.ID(iid)));
            Assert.Equal(new[] { "other", "other" }, nc.GetActionCollection(iid, 65537).Select(a => a.Description(iid)));
        }

        [Fact]
        public void AnEmptyTimeRangeGivesNoRecords()
        {
            nc.HIPAALogEnable(iid, true);
            nc.HIPAALogAddRec(iid, HIPAAActivityType.PatientLoaded, HIPAAActivityInf.ActivityInfNotSpecified, 0, "Ann", "Lee", 5, null, null);
            object next = null;
            DateTime[] dtc;
            string[] dt, user, computer, patient, type, inf, version, notes;
            object[] data;

            // A one-hour range a year back holds no records and leaves the cursor null.
            Assert.Empty(nc.HIPAALogRetrieveRecs(iid, ref next, DateTime.Now.AddYears(-1), DateTime.Now.AddYears(-1).AddHours(1)));
            Assert.Null(next);
            // The string form gives empty arrays for a range that lies in the future.
            nc.HIPAALogRetrieveAsStrings(iid, ref next, DateTime.Now.AddDays(1), DateTime.Now.AddDays(2), out dtc, out dt, out user, out computer, out patient, out type, out inf, out version, out notes, out data);
            Assert.Empty(dt);
            Assert.Null(next);
        }

        [Fact]
        public void ServerEventHandlerDropsAnEventEqualToAPendingOneButNoAdd()
        {
            // The handler is made without running its constructor, and only the sync object and
            // queue it needs for Notify are set by reflection.
            ServerEventHandler h = (ServerEventHandler)FormatterServices.GetUninitializedObject(typeof(ServerEventHandler));
            Queue queue = Queue.Synchronized(new Queue());
            typeof(ServerEventHandler).GetField("SyncObj", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h, new ClientRoot.SyncObject());
            typeof(ServerEventHandler).GetField("EventQue", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(h, queue);

            // Five events for action 1, then an Update for action 2: the second Update1 matches a
            // pending one and is dropped, both Add1 events stay, and Update2 differs by ID so it
            // is kept.
            foreach (NCEventType t in new[] { NCEventType.Update, NCEventType.Update, NCEventType.Remove, NCEventType.Add, NCEventType.Add })
                h.Notify(new NotifyActionChanged { EventType = t, ID = 1, ModuleID = 7 });
            h.Notify(new NotifyActionChanged { EventType = NCEventType.Update, ID = 2, ModuleID = 7 });

            Assert.Equal(new[] { "Update1", "Remove1", "Add1", "Add1", "Update2" },
                queue.Cast<NotifyActionChanged>().Select(e => e.EventType.ToString() + e.ID));
        }
    }
}
