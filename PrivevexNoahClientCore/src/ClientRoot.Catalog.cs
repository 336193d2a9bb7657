/*
 * Maps each reference list of the database server (manufacturers, module and action categories,
 * data types, protocols) to client interface objects. Each method passes the server's array to
 * GoList.createObjects, together with the concrete class and the interface the list exposes.
 */
using System.Collections.Generic;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class ClientRoot
    {
        /// <summary>
        /// The reference lists of the server; empty while no server is connected.
        /// </summary>
        internal List<IManufacture> GetManufactures(int InstanceID)
        {
            // With no server connected, each method returns a new empty list rather than null, so
            // callers can iterate the result without a check.
            return Global.g_NoahServer == null ? new List<IManufacture>() : GoList<Manufacture, IManufacture>.createObjects(Global.g_NoahServer.GetManufactures());
        }

        internal List<IModuleCategory> GetModuleCategories(int InstanceID)
        {
            return Global.g_NoahServer == null ? new List<IModuleCategory>() : GoList<ModuleCategory, IModuleCategory>.createObjects(Global.g_NoahServer.GetModuleCategories());
        }

        internal List<IActionCategory> GetActionCategories(int InstanceID)
        {
            return Global.g_NoahServer == null ? new List<IActionCategory>() : GoList<ActionCategory, IActionCategory>.createObjects(Global.g_NoahServer.GetActionCategories());
        }

        internal List<IDataType> GetDataTypes(int InstanceID)
        {
            return Global.g_NoahServer == null ? new List<IDataType>() : GoList<DataType, IDataType>.createObjects(Global.g_NoahServer.GetDataTypes());
        }

        internal List<IProtocol> GetProtocols(int InstanceID)
        {
            return Global.g_NoahServer == null ? new List<IProtocol>() : GoList<Protocol, IProtocol>.createObjects(Global.g_NoahServer.GetProtocols());
        }
    }
}
