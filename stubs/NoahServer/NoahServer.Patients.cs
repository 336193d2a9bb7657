// Stand-in for the NOAH database server (see Program.cs): users, patients, locks.
using System;

namespace NoahServerStandIn
{
    public partial class NoahServer
    {
        public void GetPatient(int InstanceID, int patientId, out NoahDataObjects.Patient patient)
        {
            throw new NotImplementedException("C4");
        }

        public short GetPatientSetup(int InstanceID, Guid patientGuid, int moduleID, out byte[] setup)
        {
            throw new NotImplementedException("C4");
        }

        public void UpdatePatientSetup(int InstanceID, Guid patientGuid, int moduleID, byte[] setup)
        {
            throw new NotImplementedException("C4");
        }

        public short GetUserSetup(int InstanceID, string UserInitials, int ModuleID, out byte[] setup)
        {
            throw new NotImplementedException("C3");
        }

        public void DeleteUserSetup(int InstanceID, string UserInitials, int ModuleID)
        {
            throw new NotImplementedException("C3");
        }

        public void PutUserSetup(int InstanceID, string UserInitials, int ModuleID, byte[] setup)
        {
            throw new NotImplementedException("C3");
        }

        public void GetUser(int InstanceID, string UserInitials, out NoahDataObjects.User user)
        {
            throw new NotImplementedException("C3");
        }

        public void Lock(int InstanceID, int id)
        {
            throw new NotImplementedException("C5");
        }

        public void Unlock(int InstanceID, int id)
        {
            throw new NotImplementedException("C5");
        }
    }
}
