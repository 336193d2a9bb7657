// Stand-in for the NOAH database server (see Program.cs): users, patients, locks.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using NoahServerProxy;
using Privevex.Noah.ClientIF;

namespace NoahServerStandIn
{
    public partial class NoahServer
    {
        private class PatientLock
        {
            internal int Cookie, InstanceID, UserID;
            internal bool ForDelete;
        }

        private class Identification
        {
            internal int PatientID, ManufactureID;
            internal string Text;
        }

        private int m_NextPatientID = 0;
        private Dictionary<int, NoahDataObjects.Patient> m_Patients = new Dictionary<int, NoahDataObjects.Patient>();
        /// <summary>
        /// The sessions of every patient, by session ID; each names its patient.
        /// </summary>
        private Dictionary<int, NoahDataObjects.Session> m_Sessions = new Dictionary<int, NoahDataObjects.Session>();
        private Dictionary<Tuple<Guid, int>, byte[]> m_PatientSetups = new Dictionary<Tuple<Guid, int>, byte[]>();
        private Dictionary<Tuple<string, int>, byte[]> m_UserSetups = new Dictionary<Tuple<string, int>, byte[]>();
        private List<Identification> m_Identifications = new List<Identification>();
        private Dictionary<int, List<PatientLock>> m_PatientLocks = new Dictionary<int, List<PatientLock>>();
        /// <summary>
        /// The locks of ILockPatient.Lock: by id, the instance holding it and how often it took it.
        /// </summary>
        private Dictionary<int, Tuple<int, int>> m_IdLocks = new Dictionary<int, Tuple<int, int>>();

        public NoahDataObjects.User GetUserByID(int InstanceID, int userID)
        {
            return m_Users.Find(u => u.ID == userID);
        }

        public int[] GetUserIDList(int InstanceID)
        {
            return m_Users.Select(u => u.ID).ToArray();
        }

        public void GetUser(int InstanceID, string UserInitials, out NoahDataObjects.User user)
        {
            user = m_Users.Find(u => u.UserInitials == UserInitials);
        }

        public int PutPatient(int InstanceID, NoahDataObjects.Patient patient)
        {
            lock (m_Lock)
            {
                patient.ID = ++m_NextPatientID;
                patient.PatientGUID = Guid.NewGuid();
                patient.CreateDate = DateTime.Now;
                m_Patients[patient.ID] = patient;
                return patient.ID;
            }
        }

        public void GetPatient(int InstanceID, int patientId, out NoahDataObjects.Patient patient)
        {
            lock (m_Lock)
            {
                m_Patients.TryGetValue(patientId, out patient);
                if (patient != null)
                    CountSessions(patient);
            }
        }

        public NoahDataObjects.Patient[] QueryPatients(int InstanceID, NoahDataObjects.Patient info)
        {
            var given = new List<Tuple<FieldInfo, object>>();
            foreach (FieldInfo f in typeof(NoahDataObjects.Patient).GetFields())
            {
                object v = f.GetValue(info);
                if (v != null && !"".Equals(v) && !(f.FieldType.IsValueType && v.Equals(Activator.CreateInstance(f.FieldType))))
                    given.Add(Tuple.Create(f, v));
            }
            lock (m_Lock)
                return m_Patients.Values.Where(p => given.All(g => g.Item2 is string
                    ? String.Equals((string)g.Item2, (string)g.Item1.GetValue(p), StringComparison.OrdinalIgnoreCase)
                    : g.Item2.Equals(g.Item1.GetValue(p)))).Select(CountSessions).ToArray();
        }

        private NoahDataObjects.Patient CountSessions(NoahDataObjects.Patient patient)
        {
            patient.SessionCount = m_Sessions.Values.Count(s => s.PatientID == patient.ID);
            return patient;
        }

        public NoahDataObjects.Session[] GetSessions(int InstanceID, int patientId)
        {
            lock (m_Lock)
                return m_Sessions.Values.Where(s => s.PatientID == patientId).ToArray();
        }

        public short GetPatientSetup(int InstanceID, Guid patientGuid, int moduleID, out byte[] setup)
        {
            lock (m_Lock)
                return m_PatientSetups.TryGetValue(Tuple.Create(patientGuid, moduleID), out setup) ? Constants.SUCCESS : Constants.NOT_FOUND;
        }

        public void UpdatePatientSetup(int InstanceID, Guid patientGuid, int moduleID, byte[] setup)
        {
            lock (m_Lock)
                m_PatientSetups[Tuple.Create(patientGuid, moduleID)] = setup;
        }

        public PatientSetup[] GetPatientSetups(int InstanceID, int patientId, int moduleId, bool CompanyModules)
        {
            lock (m_Lock)
                return m_PatientSetups.Select(s => new PatientSetup {
                        PatientID = m_Patients.Values.Where(p => p.PatientGUID == s.Key.Item1).Select(p => p.ID).FirstOrDefault(),
                        ModuleID = s.Key.Item2, Setup = s.Value })
                    .Where(s => (patientId == 0 || s.PatientID == patientId)
                        && (CompanyModules ? s.ModuleID >> 16 == moduleId >> 16 : s.ModuleID == moduleId)).ToArray();
        }

        public short GetUserSetup(int InstanceID, string UserInitials, int ModuleID, out byte[] setup)
        {
            lock (m_Lock)
                return m_UserSetups.TryGetValue(Tuple.Create(UserInitials, ModuleID), out setup) ? Constants.SUCCESS : Constants.NOT_FOUND;
        }

        public void DeleteUserSetup(int InstanceID, string UserInitials, int ModuleID)
        {
            lock (m_Lock)
                m_UserSetups.Remove(Tuple.Create(UserInitials, ModuleID));
        }

        public void PutUserSetup(int InstanceID, string UserInitials, int ModuleID, byte[] setup)
        {
            lock (m_Lock)
                m_UserSetups[Tuple.Create(UserInitials, ModuleID)] = setup;
        }

        public void PutPatientIdentification(int InstanceID, int patientId, int manufactureId, string identification)
        {
            lock (m_Lock)
                if (GetPatientFromIdentification(InstanceID, identification, manufactureId).All(id => id != patientId))
                    m_Identifications.Add(new Identification { PatientID = patientId, ManufactureID = manufactureId, Text = identification });
        }

        public int[] GetPatientFromIdentification(int InstanceID, string identification, int manufactureId)
        {
            lock (m_Lock)
                return m_Identifications.Where(i => i.ManufactureID == manufactureId && i.Text == identification).Select(i => i.PatientID).ToArray();
        }

        public void DeletePatientIdentification(int InstanceID, int patientId, int manufactureId, string identification)
        {
            lock (m_Lock)
                m_Identifications.RemoveAll(i => i.PatientID == patientId && i.ManufactureID == manufactureId && i.Text == identification);
        }

        public bool LockPatient(int Cookie, int InstanceID, int UserID, int PatientID, bool ForDelete, out int LockedByUserID)
        {
            lock (m_Lock)
            {
                List<PatientLock> locks;
                if (!m_PatientLocks.TryGetValue(PatientID, out locks))
                    m_PatientLocks[PatientID] = locks = new List<PatientLock>();
                PatientLock own = locks.Find(l => l.Cookie == Cookie && l.InstanceID == InstanceID);
                PatientLock other = locks.Find(l => l != own && (ForDelete || l.ForDelete || l.UserID != UserID));
                LockedByUserID = other != null ? other.UserID : 0;
                if (other != null)
                    return false;
                if (own == null)
                    locks.Add(own = new PatientLock { Cookie = Cookie, InstanceID = InstanceID, UserID = UserID });
                own.ForDelete |= ForDelete;
                return true;
            }
        }

        public bool UnlockPatient(int Cookie, int InstanceID, int PatientID)
        {
            lock (m_Lock)
            {
                List<PatientLock> locks;
                return m_PatientLocks.TryGetValue(PatientID, out locks) && locks.RemoveAll(l => l.Cookie == Cookie && l.InstanceID == InstanceID) > 0;
            }
        }

        public string DumpPatientLocks()
        {
            StringBuilder sb = new StringBuilder();
            lock (m_Lock)
                foreach (var p in m_PatientLocks)
                    foreach (PatientLock l in p.Value)
                        sb.AppendLine("Patient " + p.Key + " locked by user " + l.UserID + " (client " + l.Cookie + ", instance " + l.InstanceID + ")" + (l.ForDelete ? " for delete" : ""));
            return sb.ToString();
        }

        /// <summary>
        /// Waits until no other instance holds the id; the holder may take it again.
        /// </summary>
        public void Lock(int InstanceID, int id)
        {
            lock (m_Lock)
            {
                Tuple<int, int> held;
                while (m_IdLocks.TryGetValue(id, out held) && held.Item1 != InstanceID)
                    Monitor.Wait(m_Lock);
                m_IdLocks[id] = Tuple.Create(InstanceID, held != null ? held.Item2 + 1 : 1);
            }
        }

        public void Unlock(int InstanceID, int id)
        {
            lock (m_Lock)
            {
                Tuple<int, int> held;
                if (!m_IdLocks.TryGetValue(id, out held) || held.Item1 != InstanceID)
                    return;
                if (held.Item2 > 1)
                    m_IdLocks[id] = Tuple.Create(InstanceID, held.Item2 - 1);
                else
                {
                    m_IdLocks.Remove(id);
                    Monitor.PulseAll(m_Lock);
                }
            }
        }
    }
}
