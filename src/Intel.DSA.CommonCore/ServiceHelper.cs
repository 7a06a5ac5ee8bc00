using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore
{
    /// <summary>
    /// Asks the service helper, the product's program in the user's desktop session, to do what the service can't do there
    /// </summary>
    public static class ServiceHelper
    {
        public static int OpenFolder(string folder)
        {
            return Start("OpenFolder", folder);
        }

        public static int OpenFolderDialog()
        {
            return Start("OpenFolderDialog", null);
        }

        /// <summary>
        /// Its exit code is the process id of the ICIP consent dialog
        /// </summary>
        public static int OpenIcip()
        {
            return Start("OpenIcip", null);
        }

        /// <summary>
        /// Its exit code is the system default user language
        /// </summary>
        public static int UpdateTrayLanguage()
        {
            return Start("UpdateTrayLanguage", null);
        }

        private static int Start(string verb, string argument)
        {
            var helperPath = Helpers.Global.Registry.GetValue(RegistryHive.LocalMachine, SettingsReadController.DSA_KEY, "ServiceHelperPath");
            var arguments = argument == null ? verb : $"{verb} \"{argument}\"";
            return ProcessController.GetInstance().Start(helperPath?.ToString(), arguments);
        }
    }
}
