using System;
using Privevex.Noah.ClientIF;
using NOAHErrorHandling;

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
        /// The current session of the instance, the current patient's session of today;
        /// NoahException when there is none.
        /// </summary>
        internal int CurrentSessionID(int InstanceID)
        {
            Session s = GetSession(InstanceID, DateTime.Now, false);
            if (s == null)
                throw new NoahException(ErrorCode.SessionNotExist);
            return s.ID(InstanceID);
        }

        /// <summary>
        /// The version type of the module the instance runs; Undefined for an instance that runs
        /// no registered module.
        /// </summary>
        internal NoahVersionType NoahVersionType(int InstanceID)
        {
            Module m = Modules.GetModule(InstanceID, RM.GetModuleID(InstanceID));
            return m != null ? m.ExeType(InstanceID) : Privevex.Noah.ClientIF.NoahVersionType.Undefined;
        }

        /// <summary>
        /// Refreshes the cached unbound action Id from the server: its members and references, and
        /// with Reload its data blocks too.
        /// </summary>
        internal void UpdateUnBoundActionFromServer(int InstanceID, int Id, bool Reload = false)
        {
            UnBoundAction ua = UnBoundActions.getObject(Id);
            NoahDataObjects.UnBoundAction d = ua == null ? null : UnboundActionDbInterface.GetUnboundAction(Id);
            if (d == null)
                return;
            ua.SetVariables(d);
            if (Reload)
                ua.UpdateAction(InstanceID, NCEventType.Load, null, null);
        }

        /// <summary>
        /// A HIPAA record of the current patient.
        /// </summary>
        internal void AddHIPAALog(int InstanceID, HIPAAActivityType ActivityType, HIPAAActivityInf ActivityInf, short ActionDataTypeCode, byte[] Data, string Notes)
        {
            Patient p = m_CurrentPatient;
            AddHIPAARec(InstanceID, ActivityType, ActivityInf, ActionDataTypeCode, p != null ? p.m_FirstName : null,
                p != null ? p.m_LastName : null, p != null ? p.ID(InstanceID) : 0, Notes, Data);
        }
    }
}
