// Stand-in for the NOAH database server (see Program.cs): the object the client core calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using NoahServerLib;
using NoahServerProxy;

namespace NoahServerStandIn
{
    /// <summary>
    /// The server object. It is partial: each part holds the calls of one group of jobs.
    /// </summary>
    public partial class NoahServer : MarshalByRefObject, INoahServer, ILockPatient
    {
        private object m_Lock = new object();
        private Dictionary<int, IServerEvents> m_Clients = new Dictionary<int, IServerEvents>();
        private int m_NextCookie = 0;

        private List<NoahDataObjects.User> m_Users;
        private NoahDataObjects.Manufacture[] m_Manufactures;
        private NoahDataObjects.ModuleCategory[] m_ModuleCategories;
        private NoahDataObjects.ActionCategory[] m_ActionCategories;
        private NoahDataObjects.DataType[] m_DataTypes;

        public NoahServer(string DataFile)
        {
            XElement data = XDocument.Load(DataFile).Root;
            m_Users = data.Element("Users").Elements().Select(e => new NoahDataObjects.User {
                ID = (int)e.Attribute("ID"), UserInitials = (string)e.Attribute("Initials"),
                UserName = (string)e.Attribute("Name"), CreateDate = (DateTime)e.Attribute("Created") }).ToList();
            m_Manufactures = data.Element("Manufacturers").Elements().Select(e => new NoahDataObjects.Manufacture {
                Code = (int)e.Attribute("Code"), Name = (string)e.Attribute("Name") }).ToArray();
            m_ModuleCategories = data.Element("ModuleCategories").Elements().Select(e => new NoahDataObjects.ModuleCategory {
                Code = (int)e.Attribute("Code"), Name = (string)e.Attribute("Name"), Cardinality = (int)e.Attribute("Cardinality") }).ToArray();
            m_ActionCategories = data.Element("ActionCategories").Elements().Select(e => new NoahDataObjects.ActionCategory {
                Code = (int)e.Attribute("Code"), Name = (string)e.Attribute("Name"), Description = (string)e.Attribute("Description"),
                Ear = (int)e.Attribute("Ear"), IconPath = (string)e.Attribute("IconPath") }).ToArray();
            m_DataTypes = data.Element("DataTypes").Elements().Select(e => new NoahDataObjects.DataType {
                DataTypeCode = (short)(int)e.Attribute("Code"),
                DataFormatTypeStd = ((string)e.Attribute("Formats")).Split(',').Select(short.Parse).ToArray() }).ToArray();
            m_Protocols = ReadProtocols(data);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }

        public DateTime Ping()
        {
            return DateTime.Now;
        }

        public int RegisterClient(string ComputerName, IServerEvents Events)
        {
            lock (m_Lock)
            {
                int cookie = ++m_NextCookie;
                m_Clients[cookie] = Events;
                return cookie;
            }
        }

        /// <summary>
        /// The client core leaves, and its patient locks with it.
        /// </summary>
        public void UnregisterClient(int Cookie)
        {
            lock (m_Lock)
            {
                m_Clients.Remove(Cookie);
                foreach (List<PatientLock> locks in m_PatientLocks.Values)
                    locks.RemoveAll(l => l.Cookie == Cookie);
            }
        }

        /// <summary>
        /// Sends an event to every registered client core; one that does not answer is dropped.
        /// </summary>
        internal void Notify(INotifyEventArgs Args)
        {
            KeyValuePair<int, IServerEvents>[] clients;
            lock (m_Lock)
                clients = m_Clients.ToArray();
            foreach (var c in clients)
            {
                try
                {
                    c.Value.Notify(Args);
                }
                catch (Exception)
                {
                    UnregisterClient(c.Key);
                }
            }
        }

        public NoahDataObjects.Manufacture[] GetManufactures()
        {
            return m_Manufactures;
        }

        public NoahDataObjects.ModuleCategory[] GetModuleCategories()
        {
            return m_ModuleCategories;
        }

        public NoahDataObjects.ActionCategory[] GetActionCategories()
        {
            return m_ActionCategories;
        }

        public NoahDataObjects.DataType[] GetDataTypes()
        {
            return m_DataTypes;
        }
    }
}
