using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class ClientRoot
    {
        /// <summary>
        /// How long the service waits for the GUI or a manager it asked for, in ms.
        /// </summary>
        internal static int ManagerTimeout = 60000;

        /// <summary>
        /// The patients SetPatientIDByInfo has the patient manager choose from.
        /// </summary>
        internal int[] m_PatientIDsToChoose;

        /// <summary>
        /// The current user's ID, 0 when none is set.
        /// </summary>
        internal int CurrentUserID
        {
            get
            {
                User u = m_CurrentUser;
                return u != null ? u.ID(InstanceID) : 0;
            }
        }

        /// <summary>
        /// The patients each instance holds locked, as (InstanceID, PatientID).
        /// </summary>
        private HashSet<Tuple<int, int>> m_PatientLocks = new HashSet<Tuple<int, int>>();

        /// <summary>
        /// Locks the patient on the server for the instance of this core, on behalf of the
        /// current user; false with the holder's user when another holds it.
        /// </summary>
        internal bool LockPatient(int InstanceID, int PatientID, bool ForDelete, out int LockedByUserID)
        {
            bool locked = Global.g_LockPatient.LockPatient(Global.g_NoahServerCookie, InstanceID, CurrentUserID, PatientID, ForDelete, out LockedByUserID);
            if (locked)
                lock (m_PatientLocks)
                    m_PatientLocks.Add(Tuple.Create(InstanceID, PatientID));
            return locked;
        }

        internal bool UnlockPatient(int InstanceID, int PatientID)
        {
            lock (m_PatientLocks)
                m_PatientLocks.Remove(Tuple.Create(InstanceID, PatientID));
            return Global.g_LockPatient.UnlockPatient(Global.g_NoahServerCookie, InstanceID, PatientID);
        }

        /// <summary>
        /// Releases every patient lock the instance holds.
        /// </summary>
        internal void UnlockPatients(int InstanceID)
        {
            List<Tuple<int, int>> held;
            lock (m_PatientLocks)
                held = m_PatientLocks.Where(l => l.Item1 == InstanceID).ToList();
            foreach (Tuple<int, int> l in held)
                UnlockPatient(InstanceID, l.Item2);
        }

        /// <summary>
        /// The connection of the instance, null when it has none.
        /// </summary>
        internal Connection GetConnection(int InstanceID)
        {
            return GetConnections().Find(c => c.m_InstanceID == InstanceID);
        }

        /// <summary>
        /// The first connected application of the type, null when none is connected.
        /// </summary>
        internal Connection GetConnection(NoahAppType AppType)
        {
            return GetConnections().Find(c => c.m_ConnectType == AppType);
        }
    }
}
