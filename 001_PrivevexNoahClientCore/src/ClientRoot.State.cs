using System;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class ClientRoot
    {
        /// <summary>
        /// The current user and patient, shared by every client application; null when none.
        /// </summary>
        internal User m_CurrentUser;
        internal Patient m_CurrentPatient;

        /// <summary>
        /// The current patient's ID, 0 when none is selected.
        /// </summary>
        internal int CurrentPatientID
        {
            get
            {
                Patient p = m_CurrentPatient;
                return p != null ? p.ID(InstanceID) : 0;
            }
        }

        /// <summary>
        /// No patient is current any more: the root's lock of it goes and every instance is told.
        /// </summary>
        internal void ClearPatient()
        {
            Patient p = m_CurrentPatient;
            if (p == null)
                return;
            m_CurrentPatient = null;
            UnlockPatient(InstanceID, p.ID(InstanceID));
            FireEventToAll(0, NCEventType.ncPatientChanged, 0, 0, 0, 0, CurrentUserID, 0, null);
        }

        /// <summary>
        /// The current session of the instance; NoahException when there is none.
        /// </summary>
        internal int CurrentSessionID(int InstanceID)
        {
            throw new NotImplementedException("C7");
        }

        internal NoahVersionType NoahVersionType(int InstanceID)
        {
            throw new NotImplementedException("C9");
        }

        internal void UpdateUnBoundActionFromServer(int InstanceID, int Id, bool Reload = false)
        {
            throw new NotImplementedException("C9");
        }

        internal void AddHIPAALog(int InstanceID, HIPAAActivityType ActivityType, HIPAAActivityInf ActivityInf, short ActionDataTypeCode, byte[] Data, string Notes)
        {
            throw new NotImplementedException("C19");
        }
    }
}
