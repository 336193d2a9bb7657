/*
 * Checks how the client core registers modules, converters and applications, and the rules for
 * running modules. Registration writes entries under NOAH\Version-4.0 in the client settings.
 * LoadModules reads them back and drops entries it cannot use; GetModules, GetModuleAliases and
 * NoahRepositoryDump show the result. Running modules go through ConnectModule and the close
 * handshake with two applications, so each side's events can be checked after
 * CheckPendingNotifications. RunningModules is also driven directly to test category cardinality.
 * Module IDs come from Util.MakeModuleID, with the manufacturer in the upper 16 bits. Entries
 * registered here are unregistered because the settings are shared across the collection.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;
using Privevex.Utility;
using Xunit;

namespace NoahClient.Tests
{
    [Collection("Core")]
    public class ModuleTests
    {
        /// <summary>
        /// The shared client core from the fixture.
        /// </summary>
        private readonly Privevex.Noah.ClientCore.NoahClient nc;
        // An existing file: a module or app whose path is missing is dropped from the settings.
        private static readonly string Exe = typeof(ModuleTests).Assembly.Location;

        public ModuleTests(CoreFixture f)
        {
            nc = f.Client;
        }

        private class App
        {
            public int ID;
            public List<string> Events = new List<string>();

            /// <summary>
            /// Records type, UpdatedID, ModuleId and RunningModuleHandle, the fields that the
            /// module events here carry.
            /// </summary>
            public void OnEvent(NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
            {
                lock (Events)
                    Events.Add(EventType + " " + UpdatedID + " " + ModuleId + " " + RunningModuleHandle);
            }
        }

        private App Connect()
        {
            App a = new App();
            // Connects as a Module application, so the module events are delivered to it.
            nc.Initialize(a.OnEvent, null, null, NoahAppType.Module, null, 0, "user", "module.exe", out a.ID);
            return a;
        }

        /// <summary>
        /// Registers, on instance 0, a module of manufacturer 3 with the given number and category,
        /// named "M" plus the number; the test fails if the core refuses it.
        /// </summary>
        private void Register(int ManufactureModuleID, int Category)
        {
            Assert.True(nc.RegisterModule4(0, 3, ManufactureModuleID, "M" + ManufactureModuleID, "1", Category, Exe, "", "", "", true, null, null, null, null, "", ""));
        }

        /// <summary>
        /// Calls a private static method of RegistryBrowser by name; reflection copies out
        /// arguments back into the args array, which is how the migration test reads them.
        /// </summary>
        private static object CallPrivate(string Method, params object[] args)
        {
            return typeof(RegistryBrowser).GetMethod(Method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
        }

        [Fact]
        public void RegisteredModuleIsListedFromTheSettingsAndLeavesOnUnregister()
        {
            App a = Connect();
            // One data description (type 1, format 2) and one protocol with code 2 built on it.
            List<IDataDescr> make = new List<IDataDescr> { nc.IDataDescrCreate(a.ID, 1, 2) };
            List<IProtocol> protocols = new List<IProtocol> { nc.IProtocolCreate(a.ID, 2, make) };
            // The alias entry names manufacturer 3, module 7 as a module this one can replace.
            List<IManufacModulIds> alias = new List<IManufacModulIds> { nc.IManufacModulIdsCreate(a.ID, 3, 7) };
            // MakeModuleID(2, 0x0105) gives 0x00020105: manufacturer 2 in the high word, module
            // 0x0105 in the low word.
            int id = Util.MakeModuleID(2, 0x0105);

            Assert.True(nc.RegisterModule4(a.ID, 2, 0x0105, "Fitting", "1.0", 1, Exe, "", "", "", true, make, null, protocols, alias, "", ""));
            IModule m = nc.GetModules(a.ID).Single(x => x.ModuleID(a.ID) == id);
            IModuleAlias ma = nc.GetModuleAliases(a.ID).Single(x => x.ManModIds(a.ID).ManufactureModuleID(a.ID) == 0x0105);
            Assert.Equal(0x00020105, id);
            // Checks name, type, protocol code, data description "type:format" and alias in one
            // comparison, so a mismatch shows all the values together.
            Assert.Equal(new object[] { "Fitting", NoahVersionType.Native, (short)2, "1:2", (short)7 }, new object[] { m.ModuleName(a.ID), m.ExeType(a.ID),
                m.Protocols(a.ID).Single().Code(a.ID), m.ActionMake(a.ID).Select(d => d.DataType(a.ID) + ":" + d.DataFmtStd(a.ID)).Single(), ma.CanReplaceManModIds(a.ID).Single().ManufactureModuleID(a.ID) });
            // The module's settings key is its ID written as eight hex digits in braces.
            Assert.Contains(@"NOAH\Version-4.0\Modules\{00020105}\Name = Fitting", nc.NoahRepositoryDump(a.ID, false));

            Assert.True(nc.UnregisterModule(a.ID, 2, 0x0105));
            // A second unregister finds no entry and returns false.
            Assert.False(nc.UnregisterModule(a.ID, 2, 0x0105));
            nc.CheckPendingNotifications(a.ID);
            Assert.DoesNotContain(nc.GetModules(a.ID), x => x.ModuleID(a.ID) == id);
            // a receives the install event and then the uninstall event, each with the module ID,
            // UpdatedID 0 and handle 0.
            Assert.Equal(new[] { "ncModuleInstalled 0 " + id + " 0", "ncModuleUninstalled 0 " + id + " 0" }, a.Events);
            nc.Uninitialize(a.ID);
        }

        [Fact]
        public void UnknownManufacturerOrCategoryIsRefusedAndAStoredEntryOfOneIsDroppedOnLoad()
        {
            // A key in module-ID form; the entry below gives it manufacturer 99, which the core
            // does not know.
            string key = @"NOAH\Version-4.0\Modules\{00630001}";
            // Unknown manufacturer 99 is refused, and so is category 9 for a known manufacturer.
            Assert.False(nc.RegisterModule4(0, 99, 1, "X", "1", 1, Exe, "", "", "", true, null, null, null, null, "", ""));
            Assert.False(nc.RegisterModule4(0, 2, 1, "X", "1", 9, Exe, "", "", "", true, null, null, null, null, "", ""));
            // Writing straight into the settings bypasses the checks that RegisterModule4 makes.
            RegistryBrowser.ClientSettingsCollection().SetSetting(key, "ManufactureID", 99);

            // Reloading removes the whole key, not just the bad value.
            Global.g_Root.LoadModules(0, true);
            Assert.False(RegistryBrowser.ClientSettingsCollection().HasKey(key));
        }

        [Fact]
        public void ReferenceListsAreTheServersData()
        {
            // Manufacturer 2 is known by name; an unknown manufacturer gives null, not an
            // exception.
            Assert.Equal("Acoustic Instruments", nc.GetManufactureName(0, 2));
            Assert.Null(nc.GetManufactureName(0, 99));
            Assert.Equal(3, nc.GetManufatures(0).Count);
            // Category 0 allows one running module at a time, which the single-instance test
            // relies on.
            Assert.Equal(1, nc.GetModuleCategories(0).Single(c => c.Code(0) == 0).Cardinality(0));
            Assert.Equal("Journal", nc.GetActionCategories(0).Single(c => c.Code(0) == 3).Name(0));
            // Data type 3 offers the standard formats 1, 2 and 3.
            Assert.Equal(new short[] { 1, 2, 3 }, nc.GetDataTypes(0).Single(d => d.DataTypeCode(0) == 3).DataFormatTypeStd(0));
            // Protocol 2 carries two data descriptions, listed as "type:format".
            Assert.Equal(new[] { "1:2", "3:1" }, nc.GetProtocols(0).Single(p => p.Code(0) == 2).DataTypes(0).Select(d => d.DataType(0) + ":" + d.DataFmtStd(0)));
        }

        [Fact]
        public void AModuleWhoseExeIsMissingIsKeptWhileItsDllExistsAndAMissingRelativePathIsDropped()
        {
            string dir = Path.Combine(CoreFixture.SettingsDir, "dllmodule");
            Directory.CreateDirectory(dir);
            File.WriteAllText(Path.Combine(dir, "m.dll"), "");
            // The path names a missing m.exe next to an existing m.dll in the same folder.
            Assert.True(nc.RegisterModule4(0, 3, 0x0601, "D", "1", 3, Path.Combine(dir, "m.exe"), "", "", "", true, null, null, null, null, "", ""));
            // A relative path of more than 300 characters that does not exist.
            Assert.True(nc.RegisterModule4(0, 3, 0x0602, "R", "1", 3, @"..\" + new string('r', 300) + ".exe", "", "", "", true, null, null, null, null, "", ""));

            // Loading twice shows the result holds after a reload, not only after registration.
            Global.g_Root.LoadModules(0, true);
            Global.g_Root.LoadModules(0, true);
            // The module whose exe is missing is kept, with m.dll as its button DLL path.
            Assert.Equal(Path.Combine(dir, "m.dll"), nc.GetModules(0).Single(m => m.ModuleID(0) == Util.MakeModuleID(3, 0x0601)).ButtonDLLPath(0));
            // The module with the missing relative path is gone from the list.
            Assert.DoesNotContain(nc.GetModules(0), m => m.ModuleID(0) == Util.MakeModuleID(3, 0x0602));
            // Only 0x0601 needs unregistering; loading already removed 0x0602.
            nc.UnregisterModule(0, 3, 0x0601);
        }

        [Fact]
        public void SecondModuleOfASingleInstanceCategoryIsRefusedAndTheCloseHandshakeReachesBothSides()
        {
            App a = Connect(), b = Connect();
            int m1 = Util.MakeModuleID(3, 0x0301), m2 = Util.MakeModuleID(3, 0x0302), h, h2;
            object imc;
            // Both modules are in category 0, which allows one running module at a time.
            Register(0x0301, 0);
            Register(0x0302, 0);

            Assert.Equal(NCRCode.ncSuccess, nc.ConnectModule(a.ID, m1, false, out imc, out h));
            // b sees the module that a runs, with the same table handle.
            Assert.Contains(nc.GetRunningModules(b.ID), r => r.ModuleID(b.ID) == m1 && r.TableHandle(b.ID) == h);
            // LegalToStartModule reports the same refusal code that ConnectModule then returns.
            Assert.Equal(NCRCode.ncNewModuleOfCategoryDeniedByNoah, nc.LegalToStartModule(b.ID, m2));
            Assert.Equal(NCRCode.ncNewModuleOfCategoryDeniedByNoah, nc.ConnectModule(b.ID, m2, false, out imc, out h2));

            // b asks for m1 to be closed, and a receives ncCloseModuleRequest.
            nc.CloseModuleRequest(b.ID, m1, h);
            // a answers with false, which reaches b as ncCloseModuleDeny; a second answer to the
            // same request returns false.
            Assert.True(nc.CloseModuleAccept(a.ID, false, h));
            Assert.False(nc.CloseModuleAccept(a.ID, true, h));
            // b then closes m1 directly, which a receives as ncCloseModule.
            nc.CloseModule(b.ID, m1, h);
            Assert.Equal(NCRCode.ncSuccess, nc.DisconnectModule(a.ID, h));
            // The handle stays invalid after the first disconnect.
            Assert.Equal(NCRCode.ncModuleRefDoesNotExist, nc.DisconnectModule(a.ID, h));
            Assert.DoesNotContain(nc.GetRunningModules(b.ID), r => r.ModuleID(b.ID) == m1);
            nc.CheckPendingNotifications(a.ID);
            nc.CheckPendingNotifications(b.ID);
            // Filtered to ncClose events, because other module events also reach these lists.
            Assert.Equal(new[] { "ncCloseModuleRequest 0 " + m1 + " " + h, "ncCloseModule 0 " + m1 + " " + h }, a.Events.Where(e => e.StartsWith("ncClose")));
            Assert.Equal(new[] { "ncCloseModuleDeny 0 " + m1 + " " + h }, b.Events.Where(e => e.StartsWith("ncClose")));

            // An application that leaves takes its running module out of the table.
            Assert.Equal(NCRCode.ncSuccess, nc.ConnectModule(a.ID, m1, false, out imc, out h));
            nc.Uninitialize(a.ID);
            Assert.DoesNotContain(nc.GetRunningModules(b.ID), r => r.ModuleID(b.ID) == m1);
            // Instance 0 of a has already been uninitialized, so the cleanup goes through b.
            nc.UnregisterModule(b.ID, 3, 0x0301);
            nc.UnregisterModule(b.ID, 3, 0x0302);
            nc.Uninitialize(b.ID);
        }

        [Fact]
        public void IMCServerIsAnnouncedToTheRunningModulesOncePerCategoryAndRevoked()
        {
            App a = Connect(), b = Connect();
            // running is a category 2 module that a runs; server and other are both category 3
            // modules registered with "imc" as IMC server.
            int running = Util.MakeModuleID(3, 0x0501), server = Util.MakeModuleID(3, 0x0502), other = Util.MakeModuleID(3, 0x0503), h;
            object imc;
            Register(0x0501, 2);
            Assert.True(nc.RegisterModule4(0, 3, 0x0502, "S", "1", 3, Exe, "", "", "", true, null, null, null, null, "imc", ""));
            Assert.True(nc.RegisterModule4(0, 3, 0x0503, "T", "1", 3, Exe, "", "", "", true, null, null, null, null, "imc", ""));
            Assert.Equal(NCRCode.ncSuccess, nc.ConnectModule(a.ID, running, false, out imc, out h));

            // b asks for server with 7; a, which runs a module, receives ncStartIMCServer with 7
            // as UpdatedID.
            Assert.Equal(NCRCode.ncSuccess, nc.IMCRequest(b.ID, server, 7, null));
            // While server's request stands, a second IMC server of the same category is refused
            // with ncModuleExists.
            Assert.Equal(NCRCode.ncModuleExists, nc.IMCRequest(b.ID, other, 8, null));
            // Revoking sends ncClosingIMCServer with the same 7.
            nc.RevokeIMCRequest(b.ID, server);
            nc.CheckPendingNotifications(a.ID);
            Assert.Equal(new[] { "ncStartIMCServer 7 " + server + " 0", "ncClosingIMCServer 7 " + server + " 0" }, a.Events.Where(e => e.Contains("IMC")));
            // The requests of the IMC server's module end when it disconnects.
            Assert.Equal(NCRCode.ncSuccess, nc.IMCRequest(b.ID, server, 9, null));
            Assert.Equal(NCRCode.ncSuccess, nc.ConnectModule(b.ID, server, false, out imc, out h));
            // Disconnecting server ends the request made for it with 9.
            Assert.Equal(NCRCode.ncSuccess, nc.DisconnectModule(b.ID, h));
            // A running module registers itself as IMC server.
            Assert.Equal(NCRCode.ncSuccess, nc.ConnectModule(b.ID, other, false, out imc, out h));
            // This request succeeds only because server's request ended when it disconnected.
            Assert.Equal(NCRCode.ncSuccess, nc.IMCRequest(b.ID, other, 8, null));
            nc.RevokeIMCRequest(b.ID, other);

            nc.Uninitialize(a.ID);
            nc.Uninitialize(b.ID);
            // Cleanup on instance 0, since a and b are already gone.
            foreach (int m in new[] { 0x0501, 0x0502, 0x0503 })
                nc.UnregisterModule(0, 3, m);
        }

        [Fact]
        public void RunningModulesKeepTheCategoryCardinality()
        {
            // Category 2 lets two modules run at once; the IMC reader (101125) may run twice.
            int[] ids = new[] { 0x0401, 0x0402, 0x0403, 0x8B05 }.Select(i => Util.MakeModuleID(i == 0x8B05 ? 1 : 3, i)).ToArray();
            foreach (int i in ids)
                Global.g_Root.Modules.AddModule(new Privevex.Noah.ClientCore.Module(new ManufacModulIds(i >> 16, i), "M", "", i == 101125 ? 3 : 2, "M.Prog", NoahVersionType.Native, "", "", null, null, "", true, null, null, "", ""));
            // A fresh RunningModules table, apart from the core's own table.
            RunningModules rm = new RunningModules();
            object o;
            int h;

            Assert.Equal(NCRCode.ncSuccess, rm.Connect(ids[0], 1, false, out o, out h));
            Assert.Equal(NCRCode.ncSuccess, rm.Connect(ids[1], 2, false, out o, out h));
            // The first two modules fill category 2, so a third is refused, and h is set to -1.
            Assert.Equal(NCRCode.ncNewModuleOfCategoryDeniedByNoah, rm.Connect(ids[2], 3, false, out o, out h));
            Assert.Equal(-1, h);
            // Connecting a module that already runs returns ncModuleAlreadyRunning.
            Assert.Equal(NCRCode.ncModuleAlreadyRunning, rm.Connect(ids[0], 4, false, out o, out h));
            Assert.Equal(NCRCode.ncSuccess, rm.Connect(101125, 5, false, out o, out h));
            // Module 101125 is in category 3 and connects twice.
            Assert.Equal(NCRCode.ncSuccess, rm.Connect(101125, 6, false, out o, out h));
            // A module ID that is not in the list returns ncModuleRefDoesNotExist.
            Assert.Equal(NCRCode.ncModuleRefDoesNotExist, rm.Connect(Util.MakeModuleID(3, 0x0499), 7, false, out o, out h));
            rm.Disconnect(2, 2, out h);
            // Disconnecting the second module frees a place in category 2, so the third now
            // connects.
            Assert.Equal(NCRCode.ncSuccess, rm.Connect(ids[2], 3, false, out o, out h));
            // This Disconnect throws exactly Exception, which Assert.Throws requires.
            Assert.Throws<Exception>(() => rm.Disconnect(1, h, out h));
            foreach (int i in ids)
                Global.g_Root.Modules.RemoveModule(i);
        }

        [Fact]
        public void RegisteredConverterConvertsThroughTheChain()
        {
            // Assembly-qualified type name, in the form "type, assembly".
            const string Conv = "PlainConverter.TextFormatConverter, PlainConverter";
            byte[] utf8 = Encoding.UTF8.GetBytes("Hörtest");
            Assert.False(nc.RegisterActionConverter(0, NoahVersionType.Native, Conv, 1, 1, 3, false));
            Assert.False(nc.RegisterActionConverter(0, NoahVersionType.Native, Conv, 8, 1, 2, false));
            // Both registrations above were refused, so no conversion exists yet and null is
            // returned.
            Assert.Null(nc.ConvertPublicData(0, 1, 1, 2, utf8));

            Assert.True(nc.RegisterActionConverter(0, NoahVersionType.Native, Conv, 1, 1, 2, false));
            Assert.Contains(nc.GetActionConverters(0), c => ((RegistryBrowser.RegisteredActionConverter)c).m_CLSIDorPath == Conv);
            // Once registered, converting type 1 from format 1 to 2 turns the UTF-8 bytes into the
            // UTF-16 bytes of Encoding.Unicode.
            Assert.Equal(Encoding.Unicode.GetBytes("Hörtest"), nc.ConvertPublicData(0, 1, 1, 2, utf8));
            // The reverse direction has no converter and gives null.
            Assert.Null(nc.ConvertPublicData(0, 1, 2, 1, utf8));
            // Converting to the same format returns the input bytes unchanged.
            Assert.Equal(utf8, nc.ConvertPublicData(0, 1, 1, 1, utf8));
            int uid;
            nc.AddUnBoundAction(0, "u", 1, 1, 0, 7, 1, utf8, null, null, false, DateTime.Today, out uid);
            // An unbound action that holds the UTF-8 data goes through the same converter when
            // asked for format 2.
            Assert.Equal(Encoding.Unicode.GetBytes("Hörtest"), nc.GetUnBoundAction(0, uid).ConvertData(0, 2));
            Assert.True(nc.UnregisterActionConverter(0, 1, 1, 2, false));
            // After unregistering, the conversion gives null again.
            Assert.Null(nc.ConvertPublicData(0, 1, 1, 2, utf8));
        }

        private IEnumerable<string> Apps(string Company)
        {
            // One string per app of the company, sorted by name: "name type preferred-type".
            return nc.GetNoahApps(0).Where(a => a.CompanyName(0) == Company).OrderBy(a => a.AppName(0)).Select(a => a.AppName(0) + " " + a.AppType(0) + " " + a.PreferredAppType(0));
        }

        [Fact]
        public void NoahAppsAreRegisteredWithTheirPreferenceRulesAndOldNamesRenamed()
        {
            // An entry written straight into the settings; after loading, the core lists it under
            // its new name, with no preferred type (Unknown).
            RegistryBrowser.ClientSettingsCollection().SetSetting(@"NOAH\Version-4.0\NoahApps\{Lanvirio Dental}{Supplier Expert}", "AppType", 2);
            // Registration is refused without a company, and for type WindowsApp.
            Assert.False(nc.RegisterNoahApp(0, null, "Viewer", NoahAppType.ExportOrPreview, Exe, "", ""));
            Assert.False(nc.RegisterNoahApp(0, "TestCo", "Viewer", NoahAppType.WindowsApp, Exe, "", ""));
            Assert.True(nc.RegisterNoahApp(0, "TestCo", "Viewer", NoahAppType.ExportOrPreview, Exe, "", ""));
            Assert.True(nc.RegisterNoahApp(0, "TestCo", "Report", NoahAppType.PredefinedTestReport, Exe, "", "-r"));
            // Viewer becomes the preferred ExportOrPreview app; Report is of type
            // PredefinedTestReport but shows ExportOrPreview as its preferred type.
            Assert.Equal(new[] { "Report PredefinedTestReport ExportOrPreview", "Viewer ExportOrPreview ExportOrPreview" }, Apps("TestCo"));
            Assert.Equal(new[] { "Digital Scanner ExportOrPreview Unknown" }, Apps("Lanvirio Dental"));

            // An empty path with true is refused, and so is a path that belongs to no registered
            // app; only Report's own path is accepted.
            Assert.False(nc.SetPreferredNoahApp(0, "TestCo", "Report", NoahAppType.PredefinedTestReport, "", true));
            Assert.False(nc.SetPreferredNoahApp(0, "TestCo", "Report", NoahAppType.PredefinedTestReport, "/other.exe", false));
            Assert.True(nc.SetPreferredNoahApp(0, "TestCo", "Report", NoahAppType.PredefinedTestReport, Exe, false));
            // Registered again with the same path, the app keeps its type.
            Assert.True(nc.RegisterNoahApp(0, "TestCo", "Report", NoahAppType.ExportOrPreview, Exe, "", ""));
            // Report is now preferred as PredefinedTestReport.
            Assert.Equal(new[] { "Report PredefinedTestReport PredefinedTestReport", "Viewer ExportOrPreview ExportOrPreview" }, Apps("TestCo"));
            Assert.True(nc.UnregisterNoahApp(0, "TestCo", "Viewer"));
            Assert.True(nc.UnregisterNoahApp(0, "TestCo", "Report"));
            // The stored entry is unregistered by the name it was renamed to.
            Assert.True(nc.UnregisterNoahApp(0, "Lanvirio Dental", "Digital Scanner"));
            Assert.Empty(Apps("TestCo"));
        }

        [Fact]
        public void LanguageAndRegionAreSavedAndAnnounced()
        {
            App a = Connect();
            // Both changes are raised as events with the new ID as UpdatedID.
            nc.ChangeLanguageID(a.ID, 1053);
            nc.ChangeRegionID(a.ID, 46);
            nc.CheckPendingNotifications(a.ID);
            // A separate SettingsCollection reads NoahSettings.xml, showing that the values
            // reached the file.
            SettingsCollection file = new SettingsCollection(Path.Combine(CoreFixture.SettingsDir, "NoahSettings.xml"));
            file.Initialize();

            Assert.Equal(new[] { 1053, 46 }, new[] { nc.GetLanguageID(a.ID), nc.GetRegionID(a.ID) });
            Assert.Equal(new[] { 1053, 46 }, new[] { file.GetSetting("Settings", "LanguageID", 0), file.GetSetting("Settings", "RegionID", 0) });
            Assert.Equal(new[] { "ncLanguageChanged 1053 0 0", "ncRegionChanged 46 0 0" }, a.Events);
            Assert.Equal(Path.Combine(Constants.NoahPath, "Languages"), nc.GetLanguageFilesDir(a.ID));
            nc.Uninitialize(a.ID);
        }

        [Fact]
        public void RepositoryIsDumpedAndTheRegistryImportKeepsTheSettings()
        {
            SettingsCollection sc = new SettingsCollection(null);
            sc.SetSetting(@"A\B", "Bytes", new byte[] { 1, 0xAB });
            // A byte value is dumped as hex pairs joined by hyphens: { 1, 0xAB } gives "01-AB".
            Assert.Equal(@"A\B\Bytes = 01-AB", nc.SettingsCollectingDump(0, sc, false));

            nc.ChangeLanguageID(0, 1044);
            List<string> exported;
            // Imports from the settings folder for server "srv"; nothing is exported.
            nc.ClientRegistryEntriesToRepository(0, CoreFixture.SettingsDir, "srv", null, out exported);
            string dump = nc.NoahRepositoryDump(0, true);
            Assert.Empty(exported);
            // The dump holds the language set just before, along with the loaded module entries.
            Assert.Contains(@"Settings\LanguageID = 1044", dump);
            Assert.Contains(@"NOAH\Version-4.0\Modules\{1, 0}\Name = Mdality Driver", dump);
            // The import leaves the client TCP port at 8000.
            Assert.Equal(8000, RegistryBrowser.ClientTCPPort);
        }

        [Fact]
        public void MigrationMovesModuleAndConverterEntriesToTheirVersion4Keys()
        {
            SettingsCollection sc = new SettingsCollection(null);
            string guid = "{00000000-0000-0000-0000-000000000001}";
            sc.SetSetting(@"NOAH\Version 3.0\Modules\Audio", "CLSIDorPath", "abc.def.ghi");
            sc.SetSetting(@"NOAH\Version 3.0\Modules\Legacy", "CLSIDorPath", guid);
            sc.SetSetting(@"NOAH\Version 3.0\Modules\{0002}{0003}", "Name", "exported");
            sc.SetSetting(@"NOAH\Version-4.0\Modules\Mdality", "Name", "old");
            sc.SetSetting(@"NOAH\Version-4.0\ActionConverters\{0002}000500101", "CLSID", "Conv");
            // An array is passed so that the out argument args[2] can be read after the call.
            object[] args = { sc, null, null };
            CallPrivate("FixModuleEntries", args);
            CallPrivate("FixActionConverterEntries", sc);

            // The entry whose name is already in "{0002}{0003}" form is reported in the out list
            // and not carried over.
            Assert.Equal(new[] { "{0002}{0003}" }, (List<string>)args[2]);
            // Audio and Legacy move to the Version-4.0 key; "Mdality" is renamed to "{1, 0}", and
            // ordinal ordering keeps the asserted order fixed.
            Assert.Equal(new[] { "Audio", "Legacy", "{1, 0}" }, sc.GetAllSubKeyNames(@"NOAH\Version-4.0\Modules").OrderBy(s => s, StringComparer.Ordinal));
            // A dotted CLSIDorPath such as "abc.def.ghi" becomes IMCServer "abc.def", with its
            // last part removed.
            Assert.Equal("abc.def", sc.GetSetting(@"NOAH\Version-4.0\Modules\Audio", "IMCServer", ""));
            // A GUID-form CLSIDorPath is kept as it is.
            Assert.Equal(guid, sc.GetSetting(@"NOAH\Version-4.0\Modules\Legacy", "CLSIDorPath", ""));
            // The old converter key is replaced by the single key that MakeActionConverterKey
            // builds for 2, 5, 0x10 and true.
            Assert.Equal(new[] { (string)CallPrivate("MakeActionConverterKey", 2, (short)5, (short)0x10, true) }, sc.GetAllSubKeyNames(@"NOAH\Version-4.0\ActionConverters"));
            // The converter's CLSID moves with it to the new key "{0002000500101}".
            Assert.Equal("Conv", sc.GetSetting(@"NOAH\Version-4.0\ActionConverters\{0002000500101}", "CLSID", ""));
        }
    }
}
