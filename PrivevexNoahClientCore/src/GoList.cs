/*
 * Turns server proxy objects into client wrapper objects. Each element gets a new T, whose
 * Initialize copies it, and the result list is typed by the interface IT. GoList takes an object
 * array and GoList2 a typed List. A null input gives null, not an empty list.
 */
using System.Collections.Generic;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    internal class GoList<T, IT> where T : IFactory, IT, new()
    {
        static public List<IT> createObjects(object[] objs)
        {
            if (objs != null)
            {
                List<IT> list = new List<IT>();
                foreach (object a in objs)
                {
                    T t = new T();
                    t.Initialize(a);
                    list.Add(t);
                }
                return list;
            }

            return null;
        }
    }

    internal class GoList2<T, IT, NGOT> where T : IFactory, IT, new()
    {
        static public List<IT> createObjects(List<NGOT> objs)
        {
            if (objs != null)
            {
                List<IT> list = new List<IT>();
                foreach (NGOT a in objs)
                {
                    T t = new T();
                    t.Initialize(a);
                    list.Add(t);
                }
                return list;
            }
            return null;
        }
    }
}
