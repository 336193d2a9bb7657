using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace Privevex.Utility
{
    /// <summary>
    /// A tree of keys and named values kept in one XML file, like a registry hive. Paths use
    /// backslashes ("NOAH\Version-4.0\Modules\{00120003}"); empty segments are ignored, and names
    /// are compared case-sensitively and stored verbatim as attribute values. A value path names a
    /// value by its last segment. Every member locks the collection, so one instance can be shared
    /// by threads.
    /// </summary>
    public class SettingsCollection
    {
        private const string KeyTag = "Key";
        private const string ValueTag = "Value";
        private const string NameAttr = "Name";
        private const string TypeAttr = "Type";

        private readonly object m_Lock = new object();
        private readonly string m_FilePath;
        private XElement m_Root = new XElement("Settings");

        public SettingsCollection(string filePath)
        {
            m_FilePath = filePath;
        }

        /// <summary>
        /// Stored by MergeWithExistingSettings before the final save; nothing reads it back.
        /// </summary>
        public bool ProductionMode { get; set; }

        /// <summary>
        /// Loads the file; a missing file gives an empty collection.
        /// </summary>
        public void Initialize()
        {
            lock (m_Lock)
                m_Root = File.Exists(m_FilePath) ? XElement.Load(m_FilePath) : new XElement("Settings");
        }

        public void Save()
        {
            Save(m_FilePath);
        }

        public void Save(string path)
        {
            lock (m_Lock)
                m_Root.Save(path);
        }

        public T GetSetting<T>(string key, string valueName, T defaultValue)
        {
            lock (m_Lock)
            {
                XElement v = Find(Find(m_Root, key, false), ValueTag, valueName, false);
                object o = v == null ? null : Read(v);
                if (o == null)
                    return defaultValue;
                try
                {
                    if (o is T)
                        return (T)o;
                    if (typeof(T).IsEnum)
                        return (T)Enum.ToObject(typeof(T), Convert.ToInt64(o, CultureInfo.InvariantCulture));
                    return (T)Convert.ChangeType(o, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }
        }

        public T GetSetting<T>(string valuePath, T defaultValue)
        {
            string key, name;
            Split(valuePath, out key, out name);
            return GetSetting<T>(key, name, defaultValue);
        }

        /// <summary>
        /// Creates missing keys. Enums are stored as their integer, byte arrays as base64, null as
        /// an empty value that reads back as the caller's default.
        /// </summary>
        public void SetSetting(string key, string valueName, object value)
        {
            lock (m_Lock)
            {
                XElement v = Find(Find(m_Root, key, true), ValueTag, valueName, true);
                if (value is Enum)
                    value = Convert.ToInt32(value, CultureInfo.InvariantCulture);
                string type = value == null ? "Null" : value is byte[] ? "Binary" : value.GetType().Name;
                v.SetAttributeValue(TypeAttr, type);
                v.Value = value == null ? "" : value is byte[] ? Convert.ToBase64String((byte[])value) : Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }

        public bool HasAllSubKeyNames(string key)
        {
            lock (m_Lock)
            {
                XElement k = Find(m_Root, key, false);
                return k != null && k.Elements(KeyTag).Any();
            }
        }

        public IEnumerable<string> GetAllSubKeyNames(string key)
        {
            lock (m_Lock)
            {
                XElement k = Find(m_Root, key, false);
                return k == null ? new List<string>() : k.Elements(KeyTag).Select(e => (string)e.Attribute(NameAttr)).ToList();
            }
        }

        /// <summary>
        /// True when a key or a value exists at the path.
        /// </summary>
        public bool HasKey(string path)
        {
            lock (m_Lock)
                return FindEntry(path) != null;
        }

        public bool RemoveKey(string path)
        {
            return RemoveKey1(path) > 0;
        }

        /// <summary>
        /// Removes the key or value at the path and returns how many keys and values went with it.
        /// </summary>
        public int RemoveKey1(string path)
        {
            lock (m_Lock)
            {
                XElement e = FindEntry(path);
                if (e == null || e == m_Root)
                    return 0;
                int n = 1 + e.Descendants().Count();
                e.Remove();
                return n;
            }
        }

        /// <summary>
        /// Moves a key (with its subtree) or a value to a new path. An entry already at the new path
        /// is replaced. Returns false when nothing exists at the old path.
        /// </summary>
        public bool Rename(string oldPath, string newPath)
        {
            lock (m_Lock)
            {
                XElement e = FindEntry(oldPath);
                if (e == null || e == m_Root)
                    return false;
                string key, name;
                Split(newPath, out key, out name);
                e.Remove();
                XElement parent = Find(m_Root, key, true);
                XElement old = Find(parent, e.Name.LocalName, name, false);
                if (old != null)
                    old.Remove();
                e.SetAttributeValue(NameAttr, name);
                parent.Add(e);
                return true;
            }
        }

        public bool Rename(string oldPath, string newPath, string note)
        {
            System.Diagnostics.Trace.WriteLine("SettingsCollection: " + note);
            return Rename(oldPath, newPath);
        }

        /// <summary>
        /// A copy of the subtree at key, re-rooted so that names relative to key work. It has no
        /// file.
        /// </summary>
        public SettingsCollection Clone(string key)
        {
            SettingsCollection sc = new SettingsCollection(null);
            lock (m_Lock)
            {
                XElement k = Find(m_Root, key, false);
                if (k != null)
                    sc.m_Root = new XElement("Settings", k.Elements());
            }
            return sc;
        }

        /// <summary>
        /// Copies every key and value of other into this collection; other's values win.
        /// </summary>
        public void Merge(SettingsCollection other)
        {
            foreach (KeyValuePair<string, object> kv in other.Entries())
            {
                string key, name;
                Split(kv.Key, out key, out name);
                SetSetting(key, name, kv.Value);
            }
        }

        /// <summary>
        /// Every value as "key\name = value", in file order, for dumps.
        /// </summary>
        public List<string> Dump()
        {
            return Entries().Select(kv => kv.Key + " = " + (kv.Value is byte[] ? BitConverter.ToString((byte[])kv.Value) : Convert.ToString(kv.Value, CultureInfo.InvariantCulture))).ToList();
        }

        private List<KeyValuePair<string, object>> Entries()
        {
            lock (m_Lock)
                return m_Root.Descendants(ValueTag).Select(v => new KeyValuePair<string, object>(
                    string.Join("\\", v.AncestorsAndSelf().Reverse().Skip(1).Select(e => (string)e.Attribute(NameAttr))), Read(v))).ToList();
        }

        private static object Read(XElement v)
        {
            string s = v.Value;
            switch ((string)v.Attribute(TypeAttr))
            {
                case "Null": return null;
                case "Binary": return Convert.FromBase64String(s);
                case "Int16": return short.Parse(s, CultureInfo.InvariantCulture);
                case "Int32": return int.Parse(s, CultureInfo.InvariantCulture);
                case "Int64": return long.Parse(s, CultureInfo.InvariantCulture);
                case "Boolean": return bool.Parse(s);
                default: return s;
            }
        }

        private static void Split(string path, out string key, out string name)
        {
            string[] p = Segments(path);
            name = p.Length == 0 ? "" : p[p.Length - 1];
            key = string.Join("\\", p, 0, Math.Max(p.Length - 1, 0));
        }

        private static string[] Segments(string path)
        {
            return (path ?? "").Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private XElement FindEntry(string path)
        {
            string key, name;
            Split(path, out key, out name);
            XElement parent = Find(m_Root, key, false);
            if (Segments(path).Length == 0)
                return m_Root;
            return Find(parent, KeyTag, name, false) ?? Find(parent, ValueTag, name, false);
        }

        private static XElement Find(XElement start, string key, bool create)
        {
            XElement e = start;
            foreach (string s in Segments(key))
                e = Find(e, KeyTag, s, create);
            return e;
        }

        private static XElement Find(XElement parent, string tag, string name, bool create)
        {
            if (parent == null)
                return null;
            XElement e = parent.Elements(tag).FirstOrDefault(x => (string)x.Attribute(NameAttr) == name);
            if (e == null && create)
                parent.Add(e = new XElement(tag, new XAttribute(NameAttr, name)));
            return e;
        }
    }
}
