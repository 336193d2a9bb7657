/*
 * Describes one protocol by its code and the data types it carries. The values are set either by
 * the two-argument constructor or by Initialize from a NoahProtocol proxy, which is how
 * Module.Initialize builds a module's protocol list through GoList2.
 */
using System;
using System.Collections.Generic;
using Privevex.Noah.ClientIF;
using NOAHErrorHandling;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// This type is designed for subtypes of which 
    /// the reference of the instance can be copied
    /// and distributed over clients.
    /// It is threadsafe.
    /// </summary>
    public class Protocol : RemoteByRef, IProtocol, IFactory
    {
        internal List<IDataDescr> m_DataTypes;
        internal short m_Code;

        public Protocol()
        {
        }

        public Protocol(Int16 ProtocolCode, List<IDataDescr> Types)
        {
            m_Code = ProtocolCode;
            m_DataTypes = Types;
        }

        /// <summary>
        /// Any type other than exactly NoahProtocol throws a plain Exception. A null DataTypes
        /// array on the proxy leaves m_DataTypes null, because GoList returns null for null input.
        /// </summary>
        public void Initialize(Object o)
        {
            if (o.GetType() == typeof(NoahServerProxy.NoahProtocol))
            {
                NoahServerProxy.NoahProtocol np = (NoahServerProxy.NoahProtocol)o;

                m_DataTypes = GoList<DataDescr, IDataDescr>.createObjects(np.DataTypes);
                m_Code = np.Code;
            }
            else
            {
                throw new Exception("Type mismtach: Given type doesn't match with expected type");
            }
        }

        public List<IDataDescr> DataTypes(Int32 InstanceID)
        {
            return m_DataTypes;
        }

        public Int16 Code(Int32 InstanceID)
        {
            return m_Code;
        }
    }
}
