using System.IO;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// DCA (a separate Intel program) runs the consent dialog of the Intel Computing Improvement Program
    /// </summary>
    public static class DcaHelper
    {
        public static string DcaExecutablePath()
        {
            return Global.Registry.GetValue(RegistryHive.LocalMachine, CommonCore.Global.Telemetry.ICIP_KEY, "ConsentPath")?.ToString();
        }

        public static bool IsDcaAvailable()
        {
            var path = DcaExecutablePath();
            return !string.IsNullOrEmpty(path) && File.Exists(path);
        }
    }
}
