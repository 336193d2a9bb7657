/*
 * Describes one registered module: its identity, paths, data descriptions, protocols and aliases.
 * It is filled either by the internal constructor from values given by the caller or by Initialize
 * from a server NoahModuleInstance proxy, whose nested lists are converted through GoList and
 * GoList2. Cardinality reads the module's category from the root's category list, and Interfaces
 * lists its print handler and IMC server links as ModuleInterface entries. All getters ignore
 * InstanceID and return the stored fields.
 */
using System;
using System.Collections.Generic;
using Privevex.Noah.ClientIF;
using NOAHErrorHandling;
using System.Diagnostics;

namespace Privevex.Noah.ClientCore
{
    /// <summary>
    /// This type is designed for subtypes of which 
    /// the reference of the instance can be copied
    /// and distributed over clients.
    /// It is threadsafe.
    /// </summary>
    
    public class Module : RemoteByRef, IModule, IFactory
    {
        /// <summary>
        /// Initialize sets this to Dummy only when the class path is exactly "dummy".
        /// Action.ConvertData returns null for actions of such a module.
        /// </summary>
        internal NoahVersionType m_ExeType;
        internal string m_ModuleName;
        internal int m_ModuleID;
        internal int m_ModuleCategory;
        internal string m_Version;
        internal string m_ClassPath;
        internal string m_ButtonDLLPath;
        internal List<IProtocol> m_Protocols;
        internal bool m_Show;
        internal List<IDataDescr> m_ActionMake;
        internal List<IDataDescr> m_ActionShow;
        internal List<IManufacModulIds> m_SubSelect;
        internal string m_HelpPath;
        internal int m_ManufactureModuleID;
        internal int m_ManufacturerID;
        internal DateTime m_RegistrationDate;
        internal string m_IMCServer;
        internal string m_UnregistrationCmd;
        internal string m_PrintHandler;
        internal List<IManufacModulIds> m_ModuleAlias;
        /// <summary>
        /// The IMC client of this module's category that its IMC server serves.
        /// </summary>
        internal int activeClientID;

        public Module()
        {
        }

        /// <summary>
        /// A module as RegistryBrowser reads or registers it in the settings file. Ids above 0x7FFF
        /// are kept as their 16-bit values.
        /// </summary>
        internal Module(ManufacModulIds Mmi, string Name, string Version, int Category, string PathOrCLSID, NoahVersionType ExeType, string ButtonDLLPath, string HelpPath,
            List<IDataDescr> ActionMake, List<IDataDescr> ActionShow, string PrintHandler, bool Show, List<IManufacModulIds> SubSelect, List<IManufacModulIds> ModuleAlias, string Uninstall, string IMCServer)
        {
            // In the default unchecked context, the ushort casts keep the low 16 bits, so both
            // parts lie between 0 and 65535 before MakeModuleID combines them. Only this
            // constructor applies the cast; Initialize copies the server's values unchanged.
            m_ManufacturerID = (ushort)Mmi.m_ManufactureID;
            m_ManufactureModuleID = (ushort)Mmi.m_ManufactureModuleID;
            m_ModuleID = Util.MakeModuleID(m_ManufacturerID, m_ManufactureModuleID);
            m_ModuleName = Name;
            m_Version = Version;
            m_ModuleCategory = Category;
            m_ClassPath = PathOrCLSID;
            m_ExeType = ExeType;
            m_ButtonDLLPath = ButtonDLLPath;
            m_HelpPath = HelpPath;
            m_ActionMake = ActionMake;
            m_ActionShow = ActionShow;
            m_PrintHandler = PrintHandler;
            m_Show = Show;
            m_SubSelect = SubSelect;
            m_ModuleAlias = ModuleAlias;
            m_UnregistrationCmd = Uninstall;
            m_IMCServer = IMCServer;
        }
        
        /// <summary>
        /// Accepts only an object whose exact runtime type is NoahModuleInstance, so even a
        /// subclass is rejected. Any failure, including that mismatch or an error inside a list
        /// conversion, is logged with its stack trace and rethrown as a NoahException with
        /// ErrorCode.UnExpectedResponse that wraps the original. Protocols and the registration
        /// date are set only here; the other constructor leaves them null and default.
        /// </summary>
        public void Initialize(Object o)
        {
            try
            {
                if (o.GetType() == typeof(NoahServerProxy.NoahModuleInstance))
                {
                    NoahServerProxy.NoahModuleInstance xnmi = (NoahServerProxy.NoahModuleInstance)o;

                    m_ModuleID = xnmi.ModuleID;
                    m_ModuleName = xnmi.ModuleName;
                    m_ModuleCategory = xnmi.ModuleCategory;
                    m_ManufactureModuleID = xnmi.ManufactureModuleID;
                    m_ManufacturerID = xnmi.ManufacturerID;
                    m_ClassPath = xnmi.ClassPath;
                    m_ButtonDLLPath = xnmi.ButtonDLLPath;
                    m_Version = xnmi.Version;
                    // A null list on the proxy stays null here and in the three lists below,
                    // because createObjects returns null for null input.
                    m_Protocols = GoList2<Protocol, IProtocol, NoahServerProxy.NoahProtocol>.createObjects(xnmi.Protocols);
                    m_Show = xnmi.Show;
                    m_RegistrationDate = xnmi.RegistrationDate;
                    m_ActionMake = GoList<DataDescr, IDataDescr>.createObjects(xnmi.ActionMake);
                    m_ActionShow = GoList<DataDescr, IDataDescr>.createObjects(xnmi.ActionShow);
                    m_SubSelect=GoList<ManufacModulIds,IManufacModulIds>.createObjects(xnmi.SubSelect);
                    m_HelpPath = xnmi.HelpPath;
                    m_PrintHandler = xnmi.PrintHandler;

                    // The comparison is exact and case-sensitive. Any other value, including null,
                    // gives Normal.
                    if (xnmi.ClassPath != "dummy")
                        m_ExeType = NoahVersionType.Normal;
                    else
                        m_ExeType = NoahVersionType.Dummy;

                    m_IMCServer = xnmi.IMCServer;
                    m_UnregistrationCmd = xnmi.UnregistrationCmd;
                    m_ModuleAlias = GoList<ManufacModulIds, IManufacModulIds>.createObjects(xnmi.ModuleAlias);
                }
                else
                {
                    throw new Exception("Type mismtach: Given type doesn't match with expected type");
                }
            }
            catch (Exception e)
            {
                Trace.WriteLine("Exception message: " + e.Message + Environment.NewLine + "Exception stack trace:" + e.StackTrace);
                throw new NoahException(ErrorCode.UnExpectedResponse, e);
            }           
        }

        public NoahVersionType ExeType(Int32 InstanceID)
        {
            return m_ExeType;
        }

        public string ModuleName(Int32 InstanceID)
        {
            return m_ModuleName;
        }

        public Int32 ModuleID(Int32 InstanceID)
        {
            return m_ModuleID;
        }

        public Int32 ModuleCategory(Int32 InstanceID)
        {
            return m_ModuleCategory;
        }

        public string Version(Int32 InstanceID)
        {
            return m_Version;
        }

        public string ClassPath(Int32 InstanceID)
        {
            return m_ClassPath;
        }

        public string ButtonDLLPath(Int32 InstanceID)
        {
            return m_ButtonDLLPath;
        }

        public List<IProtocol> Protocols(Int32 InstanceID)
        {
            return m_Protocols;
        }

        public bool Show(Int32 InstanceID)
        {
            return m_Show;
        }

        public List<IDataDescr> ActionMake(Int32 InstanceID)
        {
            return m_ActionMake;
        }

        public List<IDataDescr> ActionShow(Int32 InstanceID)
        {
            return m_ActionShow;
        }

        public List<IManufacModulIds> SubSelect(Int32 InstanceID)
        {
            return m_SubSelect;
        }

        public string HelpPath(Int32 InstanceID)
        {
            return m_HelpPath;
        }

        public Int32 ManufactureModuleID(Int32 InstanceID)
        {
            return m_ManufactureModuleID;
        }

        public Int32 ManufacturerID(Int32 InstanceID)
        {
            return m_ManufacturerID;
        }

        public DateTime RegistrationDate(Int32 InstanceID)
        {
            return m_RegistrationDate;
        }

        public string IMCServer(Int32 InstanceID)
        {
            return m_IMCServer;
        }

        public string UnregistrationCmd(Int32 InstanceID)
        {
            return m_UnregistrationCmd;
        }

        public string PrintHandler(Int32 InstanceID)
        {
            return m_PrintHandler;
        }

        public List<IManufacModulIds> ModuleAlias(Int32 InstanceID)
        {
            return m_ModuleAlias;
        }

        /// <summary>
        /// How many modules of this module's category may run at once, from the server's category
        /// list; 0 when the category is not known.
        /// </summary>
        public Int32 Cardinality(Int32 InstanceID)
        {
            // Returns 0 when the root is not set, when it yields no category list, or when no
            // category's Code equals this module's category. Otherwise it takes the first matching
            // category's Cardinality.
            List<IModuleCategory> categories = Global.g_Root == null ? null : Global.g_Root.GetModuleCategories(InstanceID);
            IModuleCategory c = categories == null ? null : categories.Find(x => x.Code(InstanceID) == m_ModuleCategory);
            return c == null ? 0 : c.Cardinality(InstanceID);
        }

        /// <summary>
        /// The interfaces the module registered, its print handler and its IMC server, the asked
        /// category first; a module that registered neither has one entry of category nciNone.
        /// </summary>
        internal List<ModuleInterface> Interfaces(Int32 InstanceID, Privevex.Noah.ClientIF.Client.SDKInterfaceCategory Category, string Name, bool AskedFirst)
        {
            // The print handler is listed before the IMC server. An empty or null path is skipped.
            List<ModuleInterface> list = new List<ModuleInterface>();
            if (!String.IsNullOrEmpty(m_PrintHandler))
                list.Add(new ModuleInterface(Privevex.Noah.ClientIF.Client.SDKInterfaceCategory.nciPrintHandlerLink, m_PrintHandler));
            if (!String.IsNullOrEmpty(m_IMCServer))
                list.Add(new ModuleInterface(Privevex.Noah.ClientIF.Client.SDKInterfaceCategory.nciIMCLink, m_IMCServer));
            // A module with neither link still yields one entry, so callers always get a non-empty
            // list.
            if (list.Count == 0)
                list.Add(new ModuleInterface(Privevex.Noah.ClientIF.Client.SDKInterfaceCategory.nciNone, String.Empty));
            // The comparison puts entries whose category equals Category before the others. For
            // example, with both links registered and Category nciIMCLink, the order becomes IMC,
            // then print handler. Without AskedFirst the default order is kept.
            if (AskedFirst)
                list.Sort((a, b) => (b.category == Category).CompareTo(a.category == Category));
            return list;
        }
    }

    /// <summary>
    /// One interface a module registered.
    /// </summary>
    internal class ModuleInterface
    {
        internal Privevex.Noah.ClientIF.Client.SDKInterfaceCategory category;
        internal string name;

        internal ModuleInterface(Privevex.Noah.ClientIF.Client.SDKInterfaceCategory category, string name)
        {
            this.category = category;
            this.name = name;
        }
    }
}
