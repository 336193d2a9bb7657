using System;
using System.Collections.Generic;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class ClientRoot
    {
        /// <summary>
        /// The unbound actions the client applications got, one object per ID.
        /// </summary>
        internal NoahObjectCollection<UnBoundAction> UnBoundActions = new NoahObjectCollection<UnBoundAction>();

        /// <summary>
        /// The current patient's session of the day of Date, created on the server when Create is
        /// set and there is none; null without a current patient.
        /// </summary>
        internal Session GetSession(int InstanceID, DateTime Date, bool Create)
        {
            Patient p = m_CurrentPatient;
            if (p == null)
                return null;
            lock (p.Sessions.ObjectList)
            {
                foreach (Session s in p.Sessions)
                {
                    if (s.CreateDate(InstanceID).Date == Date.Date)
                        return s;
                }
                if (!Create)
                    return null;
                Session n = new Session(Global.g_NoahServer.AddSession(p.ID(InstanceID), Date));
                p.AddSession(InstanceID, n);
                return n;
            }
        }

        /// <summary>
        /// Every action of the current patient's sessions.
        /// </summary>
        internal List<Action> GetActions(int InstanceID)
        {
            List<Action> actions = new List<Action>();
            Patient p = m_CurrentPatient;
            if (p != null)
            {
                foreach (Session s in p.Sessions)
                {
                    foreach (Action a in s.Actions)
                        actions.Add(a);
                }
            }
            return actions;
        }

        /// <summary>
        /// The action joins NoahActions, in place of an older object of the same ID.
        /// </summary>
        internal void RegisterAction(Action a)
        {
            lock (NoahActions.ObjectList)
            {
                NoahActions.remove(a.ID(InstanceID));
                NoahActions.Add(a);
            }
        }

        /// <summary>
        /// Stores the actions described by the arrays, element i making action i, in the current
        /// patient's session of CreateDate (today when null), and logs each in the HIPAA log.
        /// False without a current patient and user.
        /// </summary>
        internal bool AddActions(int InstanceID, DateTime? CreateDate, String[] descriptions, Int16[] deviceTypes, Int16[] dataFmtStds, Int16[] dataFmtExts, int[] moduleIDs, Int16[] dataTypeCodes, byte[][] publicDatas, byte[][] privateDatas, int[][] refActionIDss, bool[] Hiddens, DateTime[] actionGroups, out int[] actionIDs, out int sessionID)
        {
            actionIDs = new int[0];
            sessionID = 0;
            if (m_CurrentPatient == null || m_CurrentUser == null)
                return false;
            Session s = GetSession(InstanceID, CreateDate ?? DateTime.Now, true);
            sessionID = s.ID(InstanceID);
            actionIDs = new int[descriptions.Length];
            for (int i = 0; i < descriptions.Length; i++)
            {
                Action a = new Action();
                a.Update(InstanceID, descriptions[i], deviceTypes[i], moduleIDs[i], publicDatas[i], privateDatas[i], refActionIDss[i], dataTypeCodes[i], dataFmtStds[i], dataFmtExts[i], Hiddens[i], actionGroups[i]);
                a.m_SessionID = sessionID;
                if (CreateDate != null)
                    a.m_CreateDate = CreateDate.Value;
                lock (s.Actions.ObjectList)
                {
                    DAL.AddNewAction(InstanceID, a);
                    s.AddAction(InstanceID, a);
                }
                actionIDs[i] = a.ID(InstanceID);
                AddHIPAALog(InstanceID, HIPAAActivityType.AccessPHIOnRequest, HIPAAActivityInf.AddActionData__ActionDataProvided, dataTypeCodes[i], null, descriptions[i]);
            }
            return true;
        }

        /// <summary>
        /// The cached unbound action, else the server's; null when there is none.
        /// </summary>
        internal UnBoundAction GetUnBoundAction(int InstanceID, int Id)
        {
            lock (UnBoundActions.ObjectList)
            {
                UnBoundAction ua = UnBoundActions.getObject(Id);
                if (ua == null)
                {
                    NoahDataObjects.UnBoundAction d = UnboundActionDbInterface.GetUnboundAction(Id);
                    if (d == null)
                        return null;
                    ua = new UnBoundAction(d);
                    UnBoundActions.Add(ua);
                }
                return ua;
            }
        }

        /// <summary>
        /// Every unbound action of the server; cached objects are refreshed.
        /// </summary>
        internal List<IUnBoundAction> GetUnBoundActions(int InstanceID)
        {
            List<IUnBoundAction> list = new List<IUnBoundAction>();
            foreach (NoahDataObjects.UnBoundAction d in Global.g_NoahServer.GetUnBoundActions())
            {
                lock (UnBoundActions.ObjectList)
                {
                    UnBoundAction ua = UnBoundActions.getObject(d.Id);
                    if (ua == null)
                        UnBoundActions.Add(ua = new UnBoundAction(d));
                    else
                        ua.SetVariables(d);
                    list.Add(ua);
                }
            }
            return list;
        }

        /// <summary>
        /// Stores a HIPAA record of the current user on this computer; the server keeps it while the
        /// log is enabled.
        /// </summary>
        internal void AddHIPAARec(int InstanceID, HIPAAActivityType ActivityType, HIPAAActivityInf ActivityInf, short ActionDataTypeCode, string PatientFirstName, string PatientLastName, int PatientID, string Notes, object ProprietaryData)
        {
            User user = m_CurrentUser;
            Version v = typeof(ClientRoot).Assembly.GetName().Version;
            Global.g_NoahServer.HIPAALogAddRec(new NoahDataObjects.HIPAALogRec
            {
                DateTime = DateTime.Now.Ticks, UserInitials = user != null ? user.m_UserInitials : null,
                ComputerName = Environment.MachineName, PatientFirstName = PatientFirstName, PatientLastName = PatientLastName,
                PatientNo = PatientID, ActivityType = HIPAALogFmt.ToNDOActivityType(ActivityType),
                ActivityInf = HIPAALogFmt.ToNDOActivityInf(ActivityInf), ActionDataTypeCode = ActionDataTypeCode,
                NoahVersionMajorPart = v.Major, NoahVersionMinorPart = v.Minor, NoahVersionBuildPart = v.Build,
                NoahVersionPrivatePart = v.Revision, Notes = Notes, ProprietaryData = ProprietaryData
            });
        }
    }
}
