using System.Collections.Generic;
using System.Linq;
using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class ClientRoot
    {
        /// <summary>
        /// The pending close requests: the running module's table handle and the instance that
        /// asked it to close. Used under the lock of RM, like RM itself.
        /// </summary>
        internal Dictionary<int, int> m_CloseRequests = new Dictionary<int, int>();

        /// <summary>
        /// The module IDs being connected at this moment.
        /// </summary>
        internal HashSet<int> m_ConnectingModules = new HashSet<int>();

        private bool m_ModulesLoaded;

        /// <summary>
        /// Fills Modules with the modules of the settings file, once the root is Global.g_Root and
        /// the server's manufacturers are there to check the entries against (entries of unknown
        /// manufacturers are dropped, see RegistryBrowser.GetInstalledModules). Until then it does
        /// nothing, and it runs once; Reload reads the file again into an emptied list.
        /// </summary>
        internal void LoadModules(int InstanceID, bool Reload = false)
        {
            lock (Modules)
            {
                if ((m_ModulesLoaded && !Reload) || Global.g_Root != this || GetManufactures(InstanceID).Count == 0)
                    return;
                foreach (Module m in Modules.GetModules())
                    Modules.RemoveModule(m.m_ModuleID);
                foreach (Module m in RegistryBrowser.GetInstalledModules(InstanceID))
                    Modules.AddModule(m);
                m_ModulesLoaded = true;
            }
        }

        /// <summary>
        /// The aliases of the registered modules: each module that names modules it can replace.
        /// </summary>
        internal List<IModuleAlias> GetModuleAliases(int InstanceID)
        {
            return Modules.GetModules().Where(m => m.m_ModuleAlias != null && m.m_ModuleAlias.Count > 0).Select(m => (IModuleAlias)new ModuleAlias {
                m_ManModIds = new ManufacModulIds(m.m_ManufacturerID, m.m_ManufactureModuleID), m_CanReplaceManModIds = m.m_ModuleAlias }).ToList();
        }
    }
}
