/*
 * Reports whether the installed client is current by downloading the latest-version data for the
 * configured source environment and comparing it with the running version. IsLatest always returns
 * a result that carries the installed version string. Any exception during the download, parse or
 * compare steps is logged, recorded to telemetry and turns into IsLatest = true, so a failed check
 * reports the client as current. Update returns a fixed dictionary with success false and the
 * AlreadyUpToDate reason, without doing any work.
 */
using DSAClientCore.Controllers.Configuration;
using DSAClientCore.DsaApp;
using DSARestService.ClientModels;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.SelfUpdate;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Models.Telemetry;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace DSARestService
{
    public class SelfUpdate
    {

        public async Task<IsLatestResult> IsLatest()
        { 
            var result = new IsLatestResult { InstalledVersion = Common.DsaVersionString };
            try
            {
                var settings = new SettingsReadController();
                var latestVersionUri = ConfigurationDataSourceController.GetLatestVersionUri(settings.GetSourceEnvironment());
                var latestVersionBytes = await DSAClientCore.DsaApp.Download.DownloadBinary(latestVersionUri);
                
                var latestClientVersionData = await ConfigurationDataSourceController.GetLatestClientVersion(latestVersionBytes);
                // The Version constructor throws on a malformed version string, which lands in the
                // catch below.
                var latestDsaClientVersion = new Version(latestClientVersionData.LatestClientVersion);

                var upToDate = SelfUpdateController.IsUpToDate(latestDsaClientVersion, Common.DsaVersion, settings);

                // A release published less than two days ago counts as current even if the
                // installed version is older. For example, a release dated yesterday gives
                // recentReleaseDate = true, so IsLatest is true whatever upToDate says.
                bool recentReleaseDate = latestClientVersionData.LatestClientReleaseDate > DateTimeOffset.UtcNow.AddDays(-2);

                result.IsLatest = upToDate || recentReleaseDate;
            }
            catch (Exception ex)
            {
                Logging.TraceError("Failed to get latest DSA version. Assuming up-to-date", ex, GetType());
                Telemetry.RecordException(new NoVersionFromConfigurationDataException(ex.Message), GetType(), false);
                result.IsLatest = true;
            }

            return result;
        }

        /// <summary>
        /// Not in use
        /// </summary>
        /// <param name="requestInitiator">Determines where the update originates from</param>
        internal Dictionary<string, object> Update(TelemetryRequestInitiator requestInitiator)
        {
            return new Dictionary<string, object> { { "success", false }, { "reason", DSAUpdateCommunicationServiceProxy.SelfUpdateResult.AlreadyUpToDate } };
        }
    }
}
