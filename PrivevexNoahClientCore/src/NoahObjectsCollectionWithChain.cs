using System.Collections.Generic;
using System.Diagnostics;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// Collection of active and removed actions.
    ///
    /// A collection of T objects with chain of responsibility. 
    /// Objects can be added and removed by ID. 
    /// Thread safe bulk processing can be concurent. 
    /// Consequently data response order of a request for a bulk have a non deterministic order in each upgrade.
    /// Old data in the objects is overwritten by new data.
    /// </summary>
    class NoahObjectsCollectionWithChain<T,P>:NoahObjectCollection<T> where T:BaseObject,IChainOfResponsibility, new()
    {
        private P m_parent;

        public P Parent { get { return m_parent; } }

        public NoahObjectsCollectionWithChain(P parent)
        {
            m_parent = parent;
        }

        /// <summary>
        /// Offers a notification to every member of a snapshot until one returns true.
        /// </summary>
        public bool HandleRequest(Notification nt)
        {
            switch (nt.EventType)
            {
                case NCEventType.Add:
                    lock (m_objects) //refresh data for current ID
                    {
                        // Add creates a placeholder holding only the ID; its data is fetched
                        // lazily.
                        T req = new T();
                        req.SetID(nt.InstanceId, nt.ID);
                        Add(req);
                    }
                    break;
                case NCEventType.Load: //refresh data for bulk of ID's
                case NCEventType.NoUpdate: //refresh data for bulk of ID's
                case NCEventType.Remove: //route to application layer, else
                case NCEventType.Update:
                    break;
                case NCEventType.PurgeFromDataServer:
                    remove(nt.ID);
                    break;
            }
            List<T> cpy;
            // Handlers run on a copy and outside the lock, so they may change the collection and
            // may call the server.
            lock (m_objects) cpy = new List<T>(m_objects);
            foreach (T t in cpy)
            {
                 // Action.HandleRequest always returns false, so every action sees the
                 // notification.
                 if (t.HandleRequest(nt)) return true; 
            }
            switch (nt.EventType)
            {
                case NCEventType.Add:
                    Debug.Assert(false);
                    break;
                case NCEventType.PurgeFromDataServer:
                case NCEventType.Load: //IAction not available or not found -> refresh data for bulk of ID's
                case NCEventType.NoUpdate: //IAction not available or not found -> refresh data for bulk of ID's
                case NCEventType.Remove: //route to application layer, else
                case NCEventType.Update:
                    break;
            }
            return false;
        }
    }

    /// <summary>
    /// Handles every notification, so it stops the chain at itself.
    /// </summary>
    class testertype : BaseObject, IChainOfResponsibility
    {
        public bool HandleRequest(Notification nt)
        {
            return true;
        }
    }
}
