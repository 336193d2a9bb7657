/*
 * Checks users, patients, patient locks, setups and identifications through the fixture's client
 * core. F.Server is called directly where a test needs setups or locks that did not come through
 * this client. Each patient gets a GUID-based last name, so a query by last name finds only that
 * test's patients in the shared data. The last test publishes the client over an IPC remoting
 * channel and sets the manager executables, which then choose the patient and the user.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;
using Xunit;

namespace NoahClient.Tests
{
    [Collection("Core")]
    public class PatientTests
    {
        /// <summary>
        /// Gives access to both the client core (Client) and the server object (Server).
        /// </summary>
        private CoreFixture F;
        private static readonly DateTime Birth = new DateTime(1950, 5, 17);

        public PatientTests(CoreFixture f)
        {
            F = f;
        }

        private int Connect(NoahAppType AppType = NoahAppType.WindowsApp)
        {
            int iid;
            // No event delegate is given, so these tests check return values only.
            F.Client.Initialize(null, null, null, AppType, null, 0, "test", "PatientTests", out iid);
            return iid;
        }

        // A patient with a last name of its own; returns its ID.
        private int NewPatient(int iid, string first = "Ann")
        {
            // The GUID in "N" format is 32 hex digits, so no other test's patient shares this last
            // name and Single below finds exactly one.
            string last = "P" + Guid.NewGuid().ToString("N");
            F.Client.PutPatient(iid, "No1", "ADM", first, last, "M", "Street 1", "Flat 2", "Town", "Prov", "1234", "111", "222", "Dr. X", "Ref", "Ins1", "Ins2", 2, Birth);
            // Null first and middle names and DateTime.MinValue still find the patient by its last
            // name alone, even though its birth date is in 1950.
            return F.Client.QueryPatient(iid, null, null, last, DateTime.MinValue).Single().ID(iid);
        }

        [Fact]
        public void UsersComeFromTheServerAndOneIsCurrentUntilLogoff()
        {
            int iid = Connect();
            int[] ids;
            IUser other;
            F.Client.GetNoahUserIDList(iid, out ids);
            F.Client.GetNoahUser(iid, 3, out other);
            // The server provides users 1, 2 and 3.
            Assert.Equal(new[] { 1, 2, 3 }, ids);
            Assert.Equal("Richard Smith", other.UserName(iid));

            Assert.True(F.Client.SetCurrentUser(iid, 2));
            IUser u = F.Client.GetSetCurrentUser(iid);
            Assert.Equal("JD", u.UserInitials(iid));
            u.PutUserSetup(iid, 1, new byte[] { 7 });
            // A setup written through the IUser is read back through CurrentUser, so both refer to
            // the same stored user.
            Assert.Equal(new byte[] { 7 }, F.Client.CurrentUser(iid).GetUserSetup(iid, 1));
            u.DeleteUserSetup(iid, 1);
            Assert.Null(u.GetUserSetup(iid, 1));
            // A setup ID above 0xFFFF is stored and read back as well.
            u.PutUserSetup(iid, 65537, new byte[] { 8 });
            Assert.Equal(new byte[] { 8 }, u.GetUserSetup(iid, 65537));

            Assert.True(F.Client.LogoffCurrentUser(iid));
            // After logoff there is no current user.
            Assert.Null(F.Client.CurrentUser(iid));
        }

        [Fact]
        public void AnUnknownUserIsNeitherFoundNorMadeCurrent()
        {
            int iid = Connect();
            IUser u;
            F.Client.GetNoahUser(iid, 99, out u);
            // An unknown user comes back as null rather than an exception.
            Assert.Null(u);
            Assert.False(F.Client.SetCurrentUser(iid, 99));
        }

        [Fact]
        public void PatientsAreStoredFoundAndMadeCurrentWithTheirFields()
        {
            int iid = Connect(), LockedByUserID;
            F.Client.SetCurrentUser(iid, 1);
            string last = "P" + Guid.NewGuid().ToString("N");
            F.Client.PutPatient(iid, "No1", "ADM", "Ann", last, "M", "Street 1", "Flat 2", "Town", "Prov", "1234", "111", "222", "Dr. X", "Ref", "Ins1", "Ins2", 2, Birth);
            // A second patient with the same last name, with most fields null.
            F.Client.PutPatient(iid, "No2", "ADM", "Bob", last, null, null, null, null, null, null, null, null, null, null, null, null, 1, Birth.AddYears(1));
            int[] ids;
            Assert.True(F.Client.GetPatientIDsByInfo(iid, new NoahDataObjects.Patient { LastName = last }, out ids));
            // Searching by last name finds both patients.
            Assert.Equal(2, ids.Length);

            // "ann" in lower case matches Ann, and the birth date rules out Bob, who was born a
            // year later.
            IPatient found = F.Client.QueryPatient(iid, "ann", null, last, Birth).Single();
            Assert.True(F.Client.SetCurrentPatient(iid, found.ID(iid), out LockedByUserID));
            IPatient p = F.Client.CurrentPatient(iid);
            Assert.Equal(new object[] { "No1", "ADM", "Ann", last, "M", "Street 1", "Flat 2", "Town", "Prov", "1234", "111", "222", "Dr. X", "Ref", "Ins1", "Ins2", (short)2, Birth },
                new object[] { p.PatientNo(iid), p.CreatedBy(iid), p.FirstName(iid), p.LastName(iid), p.MiddleName(iid), p.Address1(iid), p.Address2(iid), p.City(iid), p.Province(iid),
                    p.PostalCode(iid), p.HomeTelephone(iid), p.WorkTelephone(iid), p.Physician(iid), p.Referral(iid), p.Insurance1(iid), p.Insurance2(iid), p.Gender(iid), p.BirthDate(iid) });
            Assert.Empty(p.SessionsIF(iid));
            // Refreshing keeps the same patient current.
            p.Refresh(iid);
            Assert.Equal(found.ID(iid), F.Client.CurrentPatient(iid).ID(iid));

            p.SetPatientSetup(iid, 1, new byte[] { 1 });
            Assert.Equal(new byte[] { 1 }, p.GetPatientSetup(iid, 1));
            // GetPatientsSetup, called with the patient's ID, returns the setup that was stored
            // through the IPatient.
            Assert.Equal(new byte[] { 1 }, F.Client.GetPatientsSetup(iid, p.ID(iid), 1).Single().Setup);
            p.SetPatientSetup(iid, 65537, new byte[] { 4 });
            Assert.Equal(new byte[] { 4 }, p.GetPatientSetup(iid, 65537));
        }

        [Fact]
        public void CompanyModuleSetupsAreThoseOfTheModulesManufacturer()
        {
            int iid = Connect(), LockedByUserID;
            F.Client.SetCurrentPatient(iid, NewPatient(iid), out LockedByUserID);
            // Setups the modules of two manufacturers stored.
            Guid g = F.Client.CurrentPatient(iid).PatientGUID(iid);
            // Setups stored for modules 1 and 2 of manufacturer 1 and for module 1 of manufacturer
            // 2.
            F.Server.UpdatePatientSetup(iid, g, Util.MakeModuleID(1, 1), new byte[] { 1 });
            F.Server.UpdatePatientSetup(iid, g, Util.MakeModuleID(1, 2), new byte[] { 2 });
            F.Server.UpdatePatientSetup(iid, g, Util.MakeModuleID(2, 1), new byte[] { 3 });
            // Asking for manufacturer 1's module 9, which stored nothing, returns both setups of
            // manufacturer 1 but not manufacturer 2's.
            Assert.Equal(new[] { 1, 2 }, F.Client.GetPatientSetupForCompanyModules(iid, Util.MakeModuleID(1, 9)).Select(s => (int)s.Setup[0]).OrderBy(b => b));
        }

        [Fact]
        public void AModuleSetsThePatientOnlyWhileModulesMay()
        {
            int m = Connect(NoahAppType.Module), id = NewPatient(m), LockedByUserID;
            // While modules may not set the patient, the call fails; after allowing it, the same
            // call succeeds.
            F.Client.ModulesCanSetPatient(m, false);
            Assert.False(F.Client.SetCurrentPatient(m, id, out LockedByUserID));
            F.Client.ModulesCanSetPatient(m, true);
            Assert.True(F.Client.SetCurrentPatient(m, id, out LockedByUserID));
        }

        [Fact]
        public void ALockIsSeenByAnotherApplicationUntilUnlocked()
        {
            int a = Connect(), b = Connect(), LockedByUserID;
            // The lock is taken while user 2 is current on a, so b is told that user 2 holds it.
            F.Client.SetCurrentUser(a, 2);
            int id = NewPatient(a);
            Assert.True(F.Client.LockPatient(a, id, out LockedByUserID));
            Assert.False(F.Client.LockPatientForDelete(b, id, out LockedByUserID));
            Assert.Equal(2, LockedByUserID);

            Assert.True(F.Client.UnlockPatient(a, id));
            Assert.True(F.Client.LockPatientForDelete(b, id, out LockedByUserID));
            // Once b holds the lock, a can no longer lock the patient.
            Assert.False(F.Client.LockPatient(a, id, out LockedByUserID));
            Assert.True(F.Client.UnlockPatient(b, id));
            // The locks of an application that leaves are released.
            Assert.True(F.Client.LockPatient(a, id, out LockedByUserID));
            // Uninitializing a releases its locks, so b can lock the patient right after.
            F.Client.Uninitialize(a);
            Assert.True(F.Client.LockPatientForDelete(b, id, out LockedByUserID));
        }

        [Fact]
        public void APatientLockedByAnotherUserIsNotMadeCurrent()
        {
            int iid = Connect(), LockedByUserID;
            F.Client.SetCurrentUser(iid, 1);
            int id = NewPatient(iid);
            // Another client core holds the patient for user 3.
            F.Server.LockPatient(-1, 1, 3, id, false, out LockedByUserID);

            Assert.False(F.Client.SetCurrentPatient(iid, id, out LockedByUserID));
            Assert.Equal(3, LockedByUserID);
            // The lock request is refused too while user 3 holds the patient.
            Assert.False(F.Client.LockRquest(iid, id, 1));
            F.Server.UnlockPatient(-1, 1, id);
            // After the server-side unlock, the patient can be made current.
            Assert.True(F.Client.SetCurrentPatient(iid, id, out LockedByUserID));
        }

        [Fact]
        public void AnIdentificationFindsItsPatientForItsManufacturerOnly()
        {
            int iid = Connect(), id = NewPatient(iid);
            string ident = Guid.NewGuid().ToString("N");
            int[] ids;
            F.Client.PutPatientIdentification(iid, id, 1, ident);
            F.Client.GetPatientFromIdentification(iid, ident, 1, out ids);
            Assert.Equal(new[] { id }, ids);
            F.Client.GetPatientFromIdentification(iid, ident, 2, out ids);
            // The identification belongs to manufacturer 1; looking it up for manufacturer 2 gives
            // an empty array, not null.
            Assert.Empty(ids);

            F.Client.DeletePatientIdentification(iid, id, 1, ident);
            F.Client.GetPatientFromIdentification(iid, ident, 1, out ids);
            // After deletion the lookup finds nothing.
            Assert.Empty(ids);
        }

        [Fact]
        public void TheManagersAreStartedAndChooseThePatientAndTheUser()
        {
            // The service's channel, for the managers to connect to. A process registers the service
            // type once (StartTests may have done it), so the client is published itself otherwise.
            IDictionary props = new Hashtable();
            // The port name is built from the current user name, so the managers must use the same
            // name to connect.
            props["portName"] = "DPNET_" + Environment.UserName;
            BinaryServerFormatterSinkProvider sink = new BinaryServerFormatterSinkProvider();
            // Full filter level lets delegates and object references pass through the binary
            // formatter.
            sink.TypeFilterLevel = TypeFilterLevel.Full;
            IpcChannel channel = new IpcChannel(props, new BinaryClientFormatterSinkProvider(), sink);
            ChannelServices.RegisterChannel(channel, false);
            bool publish = !RemotingConfiguration.GetRegisteredWellKnownServiceTypes().Any(e => e.ObjectUri == "NoahClient.rem");
            if (publish)
                RemotingServices.Marshal(F.Client, "NoahClient.rem");
            try
            {
                // The same executable from the test output folder serves as both patient manager
                // and user manager.
                string manager = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NoahManager.exe");
                RegistryBrowser.SetManagerPath(NoahAppType.PatientManager, manager);
                RegistryBrowser.SetManagerPath(NoahAppType.UserManager, manager);
                int iid = Connect(), p1 = NewPatient(iid), p2 = NewPatient(iid), chosen;

                // The patient manager chooses between p1 and p2; it picks p2, which becomes the
                // current patient.
                Assert.True(F.Client.SetPatientIDByInfo(iid, new[] { p1, p2 }, out chosen));
                Assert.Equal(p2, chosen);
                Assert.Equal(p2, F.Client.CurrentPatient(iid).ID(iid));

                F.Client.LogoffCurrentUser(iid);
                // After logoff, GetSetCurrentUser has the user manager choose a user, and it picks
                // user 3.
                Assert.Equal(3, F.Client.GetSetCurrentUser(iid).ID(iid));
            }
            finally
            {
                // The client is disconnected only if this test published it, but the channel is
                // always unregistered, so a later registration of the same port can succeed.
                if (publish)
                    RemotingServices.Disconnect(F.Client);
                ChannelServices.UnregisterChannel(channel);
            }
        }
    }
}
