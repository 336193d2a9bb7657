using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Linq;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// Base collection type of noah objects.
    /// This type is designed for subtypes of which 
    /// the reference of the instance can be copied
    /// and distributed over clients.
    /// It is threadsafe.
    /// </summary>
    class NoahObjectCollection<T> : IDisposable where T : BaseObject, new()
    {
        /// <summary>
        /// This member is thread safe.
        /// </summary>
        protected List<T> m_objects;

        /// <summary>
        /// Initializes a new instance of the NoahObjectCollection type.     
        /// </summary>
        public NoahObjectCollection()
        {
            m_objects = new List<T>();
        }

        /// <summary>
        /// The list itself, not a copy as GetEnumerator returns.
        /// </summary>
        public List<T> ObjectList
        {
            get { return m_objects; }
        }

        public virtual T this[int index]
        {
            get
            {
                return m_objects[index];
            }
        }
        
        /// <summary>
        /// Add an instance of type T to the collection.
        /// This method is threadsafe.
        /// </summary>
        /// <param name="t">Collection member.</param>
        public void Add(T t)
        {
            // The same lock is used by every locking member here and by
            // NoahObjectsCollectionWithChain.HandleRequest.
            lock (m_objects)
            {
                Debug.Assert(t != null);
                m_objects.Add(t);
            }
        }
        /// <summary>
        /// Remove an instance of type T from the collection.
        /// This method is threadsafe.
        /// </summary>
        /// <param name="t">Collection member.</param>
        public void remove(T t)
        {
            lock (m_objects)
            {
                Debug.Assert(t != null);
                // remove(int) takes the same lock again; Monitor locks are reentrant, so this does
                // not deadlock.
                remove(t.ID(InstanceID:0));
            }
        }
        /// <summary>
        /// Removes an instance of type T from the collection.
        /// This method is threadsafe.
        /// </summary>
        /// <param name="id">Collection member ID.</param>
        /// <returns>True on succes, else false.</returns>
        public bool remove(int id)
        {
            lock (m_objects)
            {
                // Removes every member with this ID; true if at least one was removed.
                return m_objects.RemoveAll(a => a.ID(InstanceID:0) == id) != 0;
            }
        }
        /// <summary>
        /// Gets an instance of type T from the collection.
        /// This method is threadsafe.
        /// </summary>
        /// <param name="id">Collection member ID.</param>
        /// <returns>Collection instance. If nessasary a new instance is created.</returns>
        public T getObject(int id)
        {
            lock (m_objects)
            {
                // Null when no member has the ID; SingleOrDefault throws if more than one has it.
                return m_objects.SingleOrDefault<T>(a => a.ID(InstanceID:0) == id);
            }
        }
        /// <summary>
        /// Returns an enumerator that iterate threadsafe through a copy of the collection.
        /// </summary>
        /// <returns></returns>
        public IEnumerator<T> GetEnumerator()
        {
            // Enumerates a snapshot, so callers iterate without holding the lock and concurrent
            // Add or remove cannot invalidate the enumerator.
            List<T> tmp;
            lock (m_objects)
            {
                tmp = new List<T>(m_objects);
            }
            return tmp.GetEnumerator();
        }
        public int Count
        {
            get
            {
                return m_objects.Count;
            }
        }

        public void Dispose()
        {
        }

    }
}
