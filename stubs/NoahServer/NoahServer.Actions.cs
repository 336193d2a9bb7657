// Stand-in for the NOAH database server (see Program.cs): sessions, actions, unbound actions.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace NoahServerStandIn
{
    public partial class NoahServer
    {
        public NoahDataObjects.Action[] GetActionCollection(int sessionId)
        {
            throw new NotImplementedException("C7");
        }

        public void ReestablishUnBoundAction(ref Dictionary<string, object> dict, byte[] PrivateData, byte[] PublicData)
        {
            throw new NotImplementedException("C9");
        }

        public void GetUnBoundAction(ref Dictionary<string, object> dict, int Id, byte[] PrivateData, byte[] PublicData)
        {
            throw new NotImplementedException("C9");
        }

        public void Remove(int Id)
        {
            throw new NotImplementedException("C9");
        }

        public void Restore(int Id)
        {
            throw new NotImplementedException("C9");
        }

        public ReadOnlyCollection<NoahDataObjects.UnBoundAction> GetArchivedUnBoundActions(int Id)
        {
            throw new NotImplementedException("C8");
        }
    }
}
