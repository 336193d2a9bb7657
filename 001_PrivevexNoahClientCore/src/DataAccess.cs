using System;
using System.Collections.ObjectModel;
using NoahDataObjects;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// The action calls of the database server, as the object classes use them (ClientRoot.DAL).
    /// </summary>
    internal class DataAccess
    {
        internal NoahDataObjects.Action GetAction(int InstanceID, int ID)
        {
            throw new NotImplementedException("C7");
        }

        internal void SaveAction(int InstanceID, NoahDataObjects.Action action)
        {
            throw new NotImplementedException("C7");
        }

        internal void SaveAction(int InstanceID, Action action)
        {
            throw new NotImplementedException("C7");
        }

        internal void AddNewAction(int InstanceID, Action action)
        {
            throw new NotImplementedException("C7");
        }

        internal byte[] GetActionData(int InstanceID, int ID, DataFormat fmt)
        {
            throw new NotImplementedException("C7");
        }

        internal void Purge(int ID)
        {
            throw new NotImplementedException("C7");
        }

        internal ReadOnlyCollection<NoahDataObjects.Action> GetArchivedActions(int ID)
        {
            throw new NotImplementedException("C8");
        }
    }
}
