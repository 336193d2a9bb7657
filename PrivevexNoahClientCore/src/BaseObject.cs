using System;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// Base type for noah objects.
    /// This type is designed for subtypes of which 
    /// the reference of the instance can be copied
    /// and distributed over clients.
    /// It is threadsafe.
    /// </summary>
    public class BaseObject : RemoteByRef, IBaseObject
    {
        /// <summary>
        /// ID 0 means the object is not yet stored on the server; Action adds it then instead of
        /// saving.
        /// </summary>
        internal int m_ID;

        /// <summary>
        /// Gets the Noah Object ID.
        /// </summary>
        /// <returns>Noah Object ID.</returns>
        public int ID(int InstanceID)
        {
            return m_ID;
        }

        public void SetID(int InstanceID, int ID)
        {
            m_ID = ID;
        }

        /// <summary>
        /// The ID under the names Session and UnBoundAction use.
        /// </summary>
        public int Id
        {
            get { return m_ID; }
        }

        internal int m_Id
        {
            get { return m_ID; }
            set { m_ID = value; }
        }
    }

    /// <summary>
    /// Events handled by Chain of Responsibility
    /// </summary>
    class Notification
    {
        /// <summary>
        /// ModuleID defaults to 0.
        /// </summary>
        public Notification(int _InstanceId, NCEventType _EventType, int _ID)
            : this(_InstanceId, _EventType, _ID, 0)
        { }

        public Notification(int _InstanceId, NCEventType _EventType, int _ID, int _ModuleID)
        {
            InstanceId = _InstanceId;
            EventType = _EventType;
            ID = _ID;
            ModuleID = _ModuleID;
        }
       

        /// <summary>
        /// Private setters: a notification is immutable once created.
        /// </summary>
        public int InstanceId
        {
            get;
            private set;
        }
        public NCEventType EventType
        {
            get;
            private set;
        }
        public int ID
        {
            get;
            private set;
        }
        public int ModuleID
        {
            get;
            private set;
        }
    }
}
