/*
 * Holds one module alias received from the server: the manufacturer and module IDs it stands for,
 * and the list of IDs it may replace. Initialize copies both out of a NoahModuleAlias proxy.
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
    public class ModuleAlias : RemoteByRef, IModuleAlias, IFactory
    {
        internal IManufacModulIds m_ManModIds;
        internal List<IManufacModulIds> m_CanReplaceManModIds;

        /// <summary>
        /// Only the exact NoahModuleAlias type is accepted. Anything else throws a plain Exception,
        /// unlike Module.Initialize, which wraps its errors in a NoahException. A null replacement
        /// list on the proxy stays null.
        /// </summary>
        public void Initialize(Object o)
        {
            if (o.GetType() == typeof(NoahServerProxy.NoahModuleAlias))
            {
                NoahServerProxy.NoahModuleAlias nma = (NoahServerProxy.NoahModuleAlias)o;

                m_ManModIds = new ManufacModulIds(nma.ManModIds.ManufacturerID, nma.ManModIds.ManufactureModuleID);
                m_CanReplaceManModIds = GoList2<ManufacModulIds, IManufacModulIds,NoahServerProxy.NoahManufacturerPerModule>.createObjects(nma.CanReplaceManModIds);
            }
            else
            {
                throw new Exception("Type mismtach: Given type doesn't match with expected type");
            }
        }

        public IManufacModulIds ManModIds(Int32 InstanceID)
        {
            return m_ManModIds;
        }

        public List<IManufacModulIds> CanReplaceManModIds(Int32 InstanceID)
        {
            return m_CanReplaceManModIds;
        }
    }
}
