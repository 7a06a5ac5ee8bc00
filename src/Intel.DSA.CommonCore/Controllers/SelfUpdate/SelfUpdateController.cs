using System;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Controllers.SelfUpdate
{
    public static class SelfUpdateController
    {
        /// <summary>
        /// Up to date when the installed version is at least the latest, or while automatic self-update is disabled
        /// </summary>
        public static bool IsUpToDate(Version latestVersion, Version installedVersion, ISettingsRead settings)
        {
            return installedVersion >= latestVersion || settings.GetDisableAutoSelfUpdate();
        }
    }
}
