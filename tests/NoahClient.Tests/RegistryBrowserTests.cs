/*
 * Checks RegistryBrowser in two ways: it calls private static helpers through reflection, and it
 * checks that settings survive a save followed by a fresh read of the settings file. The byte test
 * turns a list of descriptors into bytes and back again. The settings test writes through
 * RegistryBrowser and reads NoahSettings.xml with a separate SettingsCollection. The class is in
 * the Core collection, so it shares the fixture's settings directory with the other classes there.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Privevex.Noah.ClientCore;
using Privevex.Noah.ClientIF;
using Privevex.Utility;
using Xunit;

namespace NoahClient.Tests
{
    [Collection("Core")]
    public class RegistryBrowserTests
    {
        private static readonly string SettingsDir = CoreFixture.SettingsDir;

        private static object Call(string method, object arg)
        {
            // Finds a non-public static method by name and invokes it with a single argument. A
            // wrong name makes GetMethod return null, and the test then fails with a
            // NullReferenceException. An exception thrown inside the method arrives wrapped in a
            // TargetInvocationException.
            return typeof(RegistryBrowser).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new[] { arg });
        }

        [Fact]
        public void ActionMakeWordPairsRoundTrip()
        {
            List<IDataDescr> make = new List<IDataDescr> { new DataDescr(0x0102, 0x0304), new DataDescr(7, -1) };

            byte[] bytes = (byte[])Call("IDataDescrListToByteArray", make);
            List<IDataDescr> back = (List<IDataDescr>)Call("MakeDataDescrList", Call("DecodeWordPairs", bytes));

            // Each short is written as two little-endian bytes, low byte first: 0x0102 becomes 02
            // 01, 7 becomes 07 00, and -1 becomes FF FF.
            Assert.Equal(new byte[] { 0x02, 0x01, 0x04, 0x03, 0x07, 0x00, 0xFF, 0xFF }, bytes);
            Assert.Equal(new short[] { 0x0102, 7 }, back.Select(d => d.DataType(0)));
            Assert.Equal(new short[] { 0x0304, -1 }, back.Select(d => d.DataFmtStd(0)));
        }

        [Fact]
        public void SettingsSurviveReloadOfTheFile()
        {
            RegistryBrowser.LanguageID = 1031;
            Assert.True(RegistryBrowser.RegisterActionConverterUnchecked(0, NoahVersionType.Native, "Conv.Plain, conv.dll", 2, 5, 0x10, true));
            RegistryBrowser.ClientSettingsSave();

            // A new SettingsCollection reads the file from disk, so the asserts below see only
            // what ClientSettingsSave actually wrote.
            SettingsCollection sc = new SettingsCollection(Path.Combine(SettingsDir, "NoahSettings.xml"));
            sc.Initialize();
            RegistryBrowser.RegisteredActionConverter ac = new RegistryBrowser.RegisteredActionConverter();

            Assert.Equal(1031, sc.GetSetting<int>("Settings", "LanguageID", 0));
            Assert.True(ac.Load(sc, @"NOAH\Version-4.0\ActionConverters\{0002000500101}"));
            Assert.Equal("Conv.Plain, conv.dll", ac.m_CLSIDorPath);
            Assert.Equal(new short[] { 2, 5, 0x10 }, new[] { ac.m_DataType, ac.m_FromDataFormat, ac.m_ToDataFormat });
            Assert.Equal(NoahVersionType.Native, ac.m_VersionType);
            // Removes the converter again, so other tests that share the settings file do not see
            // it.
            RegistryBrowser.UnregisterActionConverter(2, 5, 0x10, true);
        }
    }
}
