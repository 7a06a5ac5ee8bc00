using System;
using System.Linq;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Interfaces;

namespace DSAClientCore.Controllers.Session
{
    /// <summary>
    /// Limits how often a day the user may ask for a new scan
    /// </summary>
    public static class SessionController
    {
        public const int DAILY_REFRESH_LIMIT = 20;
        public const int PROD_DAILY_REFRESH_LIMIT = 5;

        /// <summary>
        /// The daily limit less the refreshes recorded in the 24 hours before now
        /// </summary>
        public static int GetRemainingRefreshes(DateTime now, ISettingsRead settings, BuildKindController buildKind)
        {
            var limit = buildKind.IsProdBuild() ? PROD_DAILY_REFRESH_LIMIT : DAILY_REFRESH_LIMIT;
            var recentRefreshes = settings.GetRefreshTimes().Count(time => time > now.AddDays(-1) && time <= now);
            return Math.Max(0, limit - recentRefreshes);
        }

        public static void RecordRefresh(DateTime now, ISettings settings)
        {
            var refreshTimes = settings.GetRefreshTimes();
            refreshTimes.RemoveAll(time => time <= now.AddDays(-1));
            refreshTimes.Add(now);
            settings.SetRefreshTimes(refreshTimes);
        }
    }
}
