using System;
using System.Collections.Generic;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class ClientRoot
    {
        /// <summary>
        /// Delivers an event to the delegates of one instance, in the order the events are fired.
        /// </summary>
        internal void FireEvent(int InstanceID, NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
        {
            throw new NotImplementedException("C2");
        }

        /// <summary>
        /// Delivers an event to every connected instance but ExcludeInstanceID (0 excludes none).
        /// </summary>
        internal void FireEventToAll(int ExcludeInstanceID, NCEventType EventType, int UpdatedID, int ActionId, int SessionId, int ModuleId, int UserId, int RunningModuleHandle, string Description)
        {
            throw new NotImplementedException("C2");
        }

        /// <summary>
        /// The connections of the client applications, a copy.
        /// </summary>
        internal List<Connection> GetConnections()
        {
            throw new NotImplementedException("C1");
        }
    }
}
