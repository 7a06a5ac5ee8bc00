/*
 * Fetches scan results from the shared PersistentSession instance through one of three getters,
 * then builds a system report from them and returns the same results object. The public methods
 * differ only in which session getter they pass in. The common method sets the thread culture,
 * awaits that getter, and builds a SystemReportController from a new SettingsController and the
 * session's gather translations. It then generates the report with WriteToDisk output.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using DSAClientCore.Controllers.Session;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.Common.Rules.Enums;
using System.Threading.Tasks;

namespace DSARestService
{
    public class Detect : LoggingBaseClass
    {
        public async Task<ScanResults> GetProductsAndDownloads(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge,
                PersistentSession.GetInstance().GetResults);
        }
        public async Task<ScanResults> GetProductsAndDownloadsRefresh(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge,
                PersistentSession.GetInstance().GetResultsRefresh);
        }

        public async Task<ScanResults> GetProductsAndDownloadsAfterInstall(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            return await GetProductsAndDownloadsCommon(userLanguage, historyPageSize, fromIntegrationBridge,
                PersistentSession.GetInstance().GetResultsAfterInstall);
        }

        /// <summary>
        /// getResults receives the caller's three arguments unchanged, so each public method only
        /// picks where the results come from.
        /// </summary>
        private async Task<ScanResults> GetProductsAndDownloadsCommon(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge,
            Func<UserLanguage, int, bool, Task<ScanResults>> getResults)
        {
            // Runs first so that both the getter and the report generation start under the
            // caller's language culture.
            Localization.SetThreadCulture(userLanguage);
            var scanResults = await getResults(userLanguage, historyPageSize, fromIntegrationBridge);
            DSAClientCore.Controllers.Computer.SystemReportController systemReportController =
                new DSAClientCore.Controllers.Computer.SystemReportController(new DSAClientCore.Controllers.Computer.SettingsController(),
                PersistentSession.GetInstance().GetSystemGatherTranslations());
            // Runs after the results are awaited and before they are returned, so an exception
            // thrown here reaches the caller and no results are returned.
            systemReportController.GenerateReport(scanResults, userLanguage, PersistentSession.GetInstance().GetSystemReportTemplate(),
                SystemReportOutputType.WriteToDisk);
            return scanResults;
        }
    }
}
