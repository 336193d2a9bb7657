using Privevex.Noah.ClientIF;

namespace Privevex.Noah.ClientCore
{
    public partial class RegistryBrowser
    {
        // The programs the service starts for the Noah GUI, the user and patient managers and the
        // console: a value named by the NoahAppType under this key.
        private const string ManagersKey = "Managers";

        /// <summary>
        /// The program configured for the application type; empty when none is.
        /// </summary>
        public static string ManagerPath(NoahAppType AppType)
        {
            return ClientSettingsCollection().GetSetting<string>(ManagersKey, AppType.ToString(), "");
        }

        public static void SetManagerPath(NoahAppType AppType, string Path)
        {
            SetSetting(ClientSettingsCollection(), ManagersKey, AppType.ToString(), Path);
            ClientSettingsSave();
        }
    }
}
