using System;
using Privevex.Noah.ClientIF;

namespace NoahServerProxy
{
    /// <summary>
    /// Users, patients, their sessions and setups, and the patients' alternative identifications.
    /// </summary>
    public partial interface INoahServer
    {
        /// <summary>
        /// The user with the ID; null when the server has none.
        /// </summary>
        NoahDataObjects.User GetUserByID(int InstanceID, int userID);

        int[] GetUserIDList(int InstanceID);

        /// <summary>
        /// Stores a new patient; the server gives its ID, GUID and creation date. Returns the ID.
        /// </summary>
        int PutPatient(int InstanceID, NoahDataObjects.Patient patient);

        /// <summary>
        /// The patients whose fields equal those set in info; a field left at its default (null,
        /// empty, 0, MinValue) matches any value, and names compare ignoring case.
        /// </summary>
        NoahDataObjects.Patient[] QueryPatients(int InstanceID, NoahDataObjects.Patient info);

        /// <summary>
        /// The sessions of the patient.
        /// </summary>
        NoahDataObjects.Session[] GetSessions(int InstanceID, int patientId);

        /// <summary>
        /// The stored setups of the patient (every patient for 0) for the module, or with
        /// CompanyModules for every module of the module's manufacturer.
        /// </summary>
        PatientSetup[] GetPatientSetups(int InstanceID, int patientId, int moduleId, bool CompanyModules);

        void PutPatientIdentification(int InstanceID, int patientId, int manufactureId, string identification);

        /// <summary>
        /// The patients that have the identification of the manufacturer.
        /// </summary>
        int[] GetPatientFromIdentification(int InstanceID, string identification, int manufactureId);

        void DeletePatientIdentification(int InstanceID, int patientId, int manufactureId, string identification);
    }

    /// <summary>
    /// The patient locks. A lock is held by one instance of one client core (its cookie) on behalf
    /// of a user.
    /// </summary>
    public partial interface ILockPatient
    {
        /// <summary>
        /// Locks the patient for the holder. It fails when another user holds the patient, when
        /// another holder locked it for delete, and ForDelete when anyone else holds it;
        /// LockedByUserID then names the user of that holder.
        /// </summary>
        bool LockPatient(int Cookie, int InstanceID, int UserID, int PatientID, bool ForDelete, out int LockedByUserID);

        /// <summary>
        /// Releases the holder's lock of the patient; false when it held none.
        /// </summary>
        bool UnlockPatient(int Cookie, int InstanceID, int PatientID);

        /// <summary>
        /// The lock table as text, one line per lock.
        /// </summary>
        string DumpPatientLocks();
    }
}
