// Stand-in for the NOAH database server (see Program.cs): sessions, actions, unbound actions,
// their archives and the HIPAA log, kept in memory.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using NoahServerLib;
using NOAHErrorHandling;
using Privevex.Noah.ClientIF;

namespace NoahServerStandIn
{
    public partial class NoahServer
    {
        /// <summary>
        /// Records per page of HIPAALogRetrieveRecs.
        /// </summary>
        internal const int HIPAALogPageSize = 100;

        // Actions and unbound actions share one ID range, as one table of the real server would.
        private int m_LastActionID = 0;
        private Dictionary<int, NoahDataObjects.Action> m_Actions = new Dictionary<int, NoahDataObjects.Action>();
        private Dictionary<int, List<NoahDataObjects.Action>> m_ArchivedActions = new Dictionary<int, List<NoahDataObjects.Action>>();
        private Dictionary<int, NoahDataObjects.UnBoundAction> m_UnBoundActions = new Dictionary<int, NoahDataObjects.UnBoundAction>();
        private Dictionary<int, List<NoahDataObjects.UnBoundAction>> m_ArchivedUnBoundActions = new Dictionary<int, List<NoahDataObjects.UnBoundAction>>();
        private bool m_HIPAALogEnabled = false;
        private List<NoahDataObjects.HIPAALogRec> m_HIPAALog = new List<NoahDataObjects.HIPAALogRec>();

        /// <summary>
        /// What is stored and what is handed out are copies, also when the caller is in this process.
        /// </summary>
        private static T Copy<T>(T o)
        {
            if (o == null)
                return o;
            BinaryFormatter f = new BinaryFormatter();
            using (MemoryStream m = new MemoryStream())
            {
                f.Serialize(m, o);
                m.Position = 0;
                return (T)f.Deserialize(m);
            }
        }

        private void NotifyAction(NCEventType EventType, int ID, int ModuleID, int SessionID)
        {
            Notify(new NotifyActionChanged { EventType = EventType, ID = ID, ModuleID = ModuleID, SessionID = SessionID, TimeStamp = DateTime.Now });
        }

        private NoahDataObjects.Action StoredAction(int Id)
        {
            NoahDataObjects.Action a;
            if (!m_Actions.TryGetValue(Id, out a))
                throw new NoahException(ErrorCode.ActionNotExist);
            return a;
        }

        /// <summary>
        /// A copy without the data blocks; the ask flags tell which blocks are here.
        /// </summary>
        private static NoahDataObjects.Action MetaCopy(NoahDataObjects.Action a)
        {
            NoahDataObjects.Action c = Copy(a);
            c.ActionData.ClientAskForPublicData = c.ActionData.ClientData != null;
            c.ActionData.IncAskForPrivateData = c.ActionData.IncData != null;
            c.ActionData.ClientData = null;
            c.ActionData.IncData = null;
            c.ActionData.ModelState = NoahDataObjects.DataObjectModelState.Unchanged;
            return c;
        }

        public NoahDataObjects.Session AddSession(int PatientID, DateTime CreateDate)
        {
            lock (m_Lock)
            {
                NoahDataObjects.Session s = new NoahDataObjects.Session {
                    ID = m_Sessions.Count == 0 ? 1 : m_Sessions.Keys.Max() + 1, PatientID = PatientID, CreateDate = CreateDate };
                m_Sessions[s.ID] = s;
                return Copy(s);
            }
        }

        public NoahDataObjects.Action[] GetActionCollection(int sessionId)
        {
            lock (m_Lock)
                return m_Actions.Values.Where(a => a.SessionID == sessionId).OrderBy(a => a.ID).Select(MetaCopy).ToArray();
        }

        public NoahDataObjects.Action AddAction(NoahDataObjects.Action action)
        {
            NoahDataObjects.Action a = Copy(action);
            lock (m_Lock)
            {
                a.ID = ++m_LastActionID;
                DateTime now = DateTime.Now;
                if (a.CreateDate == default(DateTime))
                    a.CreateDate = now;
                a.LastModifiedDate = now;
                a.ActionData.UpdateMetaInfoOnly = false;
                m_Actions[a.ID] = a;
                action = MetaCopy(a);
            }
            NotifyAction(NCEventType.Add, action.ID, action.ModuleID, action.SessionID);
            return action;
        }

        public NoahDataObjects.Action GetAction(int Id)
        {
            lock (m_Lock)
                return MetaCopy(StoredAction(Id));
        }

        public byte[] GetActionData(int Id, NoahDataObjects.DataFormat fmt)
        {
            lock (m_Lock)
            {
                NoahDataObjects.ActionData d = StoredAction(Id).ActionData;
                return Copy(fmt == NoahDataObjects.DataFormat.Client ? d.ClientData : d.IncData);
            }
        }

        public NoahDataObjects.Action SaveAction(NoahDataObjects.Action action)
        {
            NCEventType ev;
            NoahDataObjects.Action a;
            lock (m_Lock)
            {
                NoahDataObjects.Action old = StoredAction(action.ID);
                a = Copy(old);
                a.SessionID = action.SessionID;
                a.ModuleID = action.ModuleID;
                a.Description = action.Description;
                a.DeviceType = action.DeviceType;
                a.DataTypeCode = action.DataTypeCode;
                a.DataFmtStd = action.DataFmtStd;
                a.DataFmtExt = action.DataFmtExt;
                a.Removed = action.Removed;
                a.Hidden = action.Hidden;
                a.ActionGroup = action.ActionGroup;
                a.DataManConf.ManufacturerID = action.DataManConf.ManufacturerID;
                if (action.ReferencedActionIDs != null)
                    a.ReferencedActionIDs = Copy(action.ReferencedActionIDs);
                if (!action.ActionData.UpdateMetaInfoOnly)
                {
                    if (action.ActionData.ClientData != null)
                        a.ActionData.ClientData = Copy(action.ActionData.ClientData);
                    if (action.ActionData.IncData != null)
                        a.ActionData.IncData = Copy(action.ActionData.IncData);
                }
                a.ActionData.Removed = a.Removed;
                if (Same(old, a))
                    return MetaCopy(old);
                a.LastModifiedDate = DateTime.Now;
                List<NoahDataObjects.Action> archive;
                if (!m_ArchivedActions.TryGetValue(a.ID, out archive))
                    m_ArchivedActions[a.ID] = archive = new List<NoahDataObjects.Action>();
                archive.Add(old);
                m_Actions[a.ID] = a;
                ev = a.Removed && !old.Removed ? NCEventType.Remove : NCEventType.Update;
                action = MetaCopy(a);
            }
            NotifyAction(ev, a.ID, a.ModuleID, a.SessionID);
            return action;
        }

        private static bool Same(object a, object b)
        {
            BinaryFormatter f = new BinaryFormatter();
            using (MemoryStream ma = new MemoryStream())
            using (MemoryStream mb = new MemoryStream())
            {
                f.Serialize(ma, a);
                f.Serialize(mb, b);
                return ma.ToArray().SequenceEqual(mb.ToArray());
            }
        }

        public void PurgeAction(int Id)
        {
            NoahDataObjects.Action a;
            lock (m_Lock)
            {
                a = StoredAction(Id);
                m_Actions.Remove(Id);
                m_ArchivedActions.Remove(Id);
            }
            NotifyAction(NCEventType.PurgeFromDataServer, a.ID, a.ModuleID, a.SessionID);
        }

        public ReadOnlyCollection<NoahDataObjects.Action> GetArchivedActions(int Id)
        {
            lock (m_Lock)
            {
                List<NoahDataObjects.Action> archive;
                m_ArchivedActions.TryGetValue(Id, out archive);
                return new ReadOnlyCollection<NoahDataObjects.Action>(Copy(archive ?? new List<NoahDataObjects.Action>()));
            }
        }

        private NoahDataObjects.UnBoundAction StoredUnBoundAction(int Id)
        {
            NoahDataObjects.UnBoundAction a;
            if (!m_UnBoundActions.TryGetValue(Id, out a))
                throw new NoahException(ErrorCode.ActionNotExist);
            return a;
        }

        /// <summary>
        /// The members under the keys UnBoundAction reads, and the data blocks and references.
        /// </summary>
        private static Dictionary<string, object> ToDictionary(NoahDataObjects.UnBoundAction a)
        {
            return new Dictionary<string, object> {
                { "Id", a.Id }, { "CreateDate", a.CreateDate }, { "LastModifiedDate", a.LastModifiedDate },
                { "UserID", a.UserID }, { "UserInitials", a.UserInitials }, { "ModuleID", a.ModuleID },
                { "Description", a.Description }, { "DeviceType", a.DeviceType }, { "DataTypeCode", a.DataTypeCode },
                { "DataFmtStd", a.DataFmtStd }, { "DataFmtExt", a.DataFmtExt }, { "Removed", a.Removed },
                { "Hidden", a.Hidden }, { "ActionGroup", a.ActionGroup }, { "PrivateData", a.PrivateData },
                { "PublicData", a.PublicData }, { "ReferencedActionIDs", a.ReferencedActionIDs } };
        }

        /// <summary>
        /// The unbound action that holds exactly these data blocks; dict is null when none does.
        /// </summary>
        public void ReestablishUnBoundAction(ref Dictionary<string, object> dict, byte[] PrivateData, byte[] PublicData)
        {
            lock (m_Lock)
            {
                NoahDataObjects.UnBoundAction a = m_UnBoundActions.Values.FirstOrDefault(u =>
                    (u.PrivateData ?? new byte[0]).SequenceEqual(PrivateData ?? new byte[0]) &&
                    (u.PublicData ?? new byte[0]).SequenceEqual(PublicData ?? new byte[0]));
                dict = a == null ? null : Copy(ToDictionary(a));
            }
        }

        /// <summary>
        /// The unbound action Id; dict is null when there is none. The data blocks passed in are
        /// not used.
        /// </summary>
        public void GetUnBoundAction(ref Dictionary<string, object> dict, int Id, byte[] PrivateData, byte[] PublicData)
        {
            lock (m_Lock)
            {
                NoahDataObjects.UnBoundAction a;
                dict = m_UnBoundActions.TryGetValue(Id, out a) ? Copy(ToDictionary(a)) : null;
            }
        }

        public int AddUnBoundAction(NoahDataObjects.UnBoundAction action)
        {
            NoahDataObjects.UnBoundAction a = Copy(action);
            lock (m_Lock)
            {
                a.Id = ++m_LastActionID;
                a.CreateDate = a.LastModifiedDate = DateTime.Now;
                m_UnBoundActions[a.Id] = a;
                return a.Id;
            }
        }

        public NoahDataObjects.UnBoundAction[] GetUnBoundActions()
        {
            lock (m_Lock)
            {
                NoahDataObjects.UnBoundAction[] list = Copy(m_UnBoundActions.Values.OrderBy(u => u.Id).ToArray());
                foreach (NoahDataObjects.UnBoundAction u in list)
                    u.PrivateData = u.PublicData = null;
                return list;
            }
        }

        public void SaveUnBoundAction(NoahDataObjects.UnBoundAction action, NCEventType EventType)
        {
            NoahDataObjects.UnBoundAction a = Copy(action);
            lock (m_Lock)
            {
                NoahDataObjects.UnBoundAction old = StoredUnBoundAction(a.Id);
                a.CreateDate = old.CreateDate;
                a.LastModifiedDate = old.LastModifiedDate;
                if (Same(old, a))
                    return;
                a.LastModifiedDate = DateTime.Now;
                List<NoahDataObjects.UnBoundAction> archive;
                if (!m_ArchivedUnBoundActions.TryGetValue(a.Id, out archive))
                    m_ArchivedUnBoundActions[a.Id] = archive = new List<NoahDataObjects.UnBoundAction>();
                archive.Add(old);
                m_UnBoundActions[a.Id] = a;
            }
            NotifyAction(EventType, a.Id, a.ModuleID, 0);
        }

        /// <summary>
        /// Marks the unbound action removed.
        /// </summary>
        public void Remove(int Id)
        {
            NoahDataObjects.UnBoundAction a;
            lock (m_Lock)
                a = Copy(StoredUnBoundAction(Id));
            a.Removed = true;
            SaveUnBoundAction(a, NCEventType.ncRemoveAction);
        }

        public void Restore(int Id)
        {
            NoahDataObjects.UnBoundAction a;
            lock (m_Lock)
                a = Copy(StoredUnBoundAction(Id));
            a.Removed = false;
            SaveUnBoundAction(a, NCEventType.Update);
        }

        public bool PurgeUnBoundAction(int Id, short DataTypeCode)
        {
            NoahDataObjects.UnBoundAction a;
            lock (m_Lock)
            {
                a = StoredUnBoundAction(Id);
                if (a.DataTypeCode != DataTypeCode)
                    return false;
                m_UnBoundActions.Remove(Id);
                m_ArchivedUnBoundActions.Remove(Id);
            }
            NotifyAction(NCEventType.PurgeFromDataServer, a.Id, a.ModuleID, 0);
            return true;
        }

        public ReadOnlyCollection<NoahDataObjects.UnBoundAction> GetArchivedUnBoundActions(int Id)
        {
            lock (m_Lock)
            {
                List<NoahDataObjects.UnBoundAction> archive;
                m_ArchivedUnBoundActions.TryGetValue(Id, out archive);
                return new ReadOnlyCollection<NoahDataObjects.UnBoundAction>(Copy(archive ?? new List<NoahDataObjects.UnBoundAction>()));
            }
        }

        public void HIPAALogEnable(bool Enable)
        {
            lock (m_Lock)
                m_HIPAALogEnabled = Enable;
        }

        public bool HIPAALogEnabled()
        {
            lock (m_Lock)
                return m_HIPAALogEnabled;
        }

        /// <summary>
        /// Stores the record when the log is enabled.
        /// </summary>
        public void HIPAALogAddRec(NoahDataObjects.HIPAALogRec rec)
        {
            lock (m_Lock)
            {
                if (m_HIPAALogEnabled)
                    m_HIPAALog.Add(Copy(rec));
            }
        }

        /// <summary>
        /// ObjNextRec is the position in the log of the next page's first record.
        /// </summary>
        public NoahDataObjects.HIPAALogRec[] HIPAALogRetrieveRecs(ref object ObjNextRec, DateTime StartDT, DateTime StopDT)
        {
            lock (m_Lock)
            {
                Func<int, bool> inRange = i => m_HIPAALog[i].DateTime >= StartDT.Ticks && m_HIPAALog[i].DateTime <= StopDT.Ticks;
                List<NoahDataObjects.HIPAALogRec> page = new List<NoahDataObjects.HIPAALogRec>();
                int next = ObjNextRec == null ? 0 : (int)ObjNextRec;
                for (; next < m_HIPAALog.Count && page.Count < HIPAALogPageSize; next++)
                {
                    if (inRange(next))
                        page.Add(m_HIPAALog[next]);
                }
                while (next < m_HIPAALog.Count && !inRange(next))
                    next++;
                ObjNextRec = next < m_HIPAALog.Count ? (object)next : null;
                return Copy(page.ToArray());
            }
        }
    }
}
