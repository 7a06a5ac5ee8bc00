/*
 * Keeps one shared session for the service: Scan downloads the catalog, report template and
 * translations, matches them against the registry's device instances, and stores the results
 * together with the catalog's updates keyed by id. StartDownloads and StartInstalls look updates
 * up in that stored catalog, so they need a completed scan first; an id missing from it ends
 * FAILED. Downloads run on their own WebClient each and report into DownloadStatus objects.
 * Installs are chained onto one task so they run one after another, and each needs that update's
 * download to have COMPLETED. Shared dictionaries and lists are read and changed under _lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using DSAClientCore.Controllers.Computer;
using DSAClientCore.Controllers.Configuration;
using DSAClientCore.DsaApp;
using DSAClientCore.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Microsoft.Win32;

namespace DSAClientCore.Controllers.Session
{
    /// <summary>
    /// What the service keeps between calls: the last scan with the catalog it used, the downloads and the installs
    /// </summary>
    public class PersistentSession : LoggingBaseClass
    {
        /// <summary>
        /// Each subkey is a device class, and each class's subkeys are the device instances that
        /// GetDevices reads.
        /// </summary>
        private const string DEVICE_CLASSES_KEY = @"SYSTEM\CurrentControlSet\Control\Class";
        /// <summary>
        /// Only whether this key exists is checked; its values are not read.
        /// </summary>
        private const string REBOOT_PENDING_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";

        private static readonly PersistentSession _instance = new PersistentSession();

        /// <summary>
        /// Guards the fields that Scan replaces and the download and install collections, which are
        /// touched both by API calls and by download callbacks and queued installs.
        /// </summary>
        private readonly object _lock = new object();
        private readonly BaseRegistryController _registry = new BaseRegistryController();
        private ScanResults _scanResults;
        /// <summary>
        /// Replaced as a whole by each scan, so downloads and installs always go by the catalog of
        /// the latest scan.
        /// </summary>
        private Dictionary<int, CatalogUpdate> _updates = new Dictionary<int, CatalogUpdate>();
        private Uri _dataSourceUri;
        private string _systemReportTemplate;
        private Dictionary<string, Dictionary<string, string>> _systemGatherTranslations;
        /// <summary>
        /// One entry per update id; starting the same id again replaces the entry, and entries are
        /// never removed, so finished ones stay visible in progress.
        /// </summary>
        private readonly Dictionary<int, DownloadStatus> _downloads = new Dictionary<int, DownloadStatus>();
        /// <summary>
        /// Holds a client only while its download runs; the completion handler removes it, so
        /// CancelDownload reaches only running downloads.
        /// </summary>
        private readonly Dictionary<int, WebClient> _webClients = new Dictionary<int, WebClient>();
        /// <summary>
        /// At most one entry per update id, because StartInstalls removes the old one before
        /// adding.
        /// </summary>
        private readonly List<InstallStatus> _installs = new List<InstallStatus>();
        /// <summary>
        /// The tail of the install chain; it starts completed so the first queued install begins at
        /// once.
        /// </summary>
        private Task _installQueue = Task.CompletedTask;

        public static PersistentSession GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The kept scan, or a new one when there is none
        /// </summary>
        public async Task<ScanResults> GetResults(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            // Scans only when no scan is kept yet; a kept scan is returned whatever the arguments.
            return _scanResults ?? await Scan(historyPageSize);
        }

        /// <summary>
        /// A new scan while refreshes remain today, else the kept scan
        /// </summary>
        public async Task<ScanResults> GetResultsRefresh(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            var settings = new SettingsController();
            // Example: on a Release build the limit is 5; with 5 refreshes recorded in the last 24
            // hours none remain and the kept scan is returned instead.
            if (SessionController.GetRemainingRefreshes(DateTime.UtcNow, settings, new BuildKindController()) <= 0)
            {
                TraceInformation("No refreshes remain");
                return await GetResults(userLanguage, historyPageSize, fromIntegrationBridge);
            }
            // Recorded before scanning, so a scan that throws still uses up a refresh.
            SessionController.RecordRefresh(DateTime.UtcNow, settings);
            return await Scan(historyPageSize);
        }

        public async Task<ScanResults> GetResultsAfterInstall(UserLanguage userLanguage, int historyPageSize, bool fromIntegrationBridge)
        {
            // Always scans, without checking or recording the refresh limit.
            return await Scan(historyPageSize);
        }

        public string GetSystemReportTemplate()
        {
            // Null until the first scan completes.
            return _systemReportTemplate;
        }

        public Dictionary<string, Dictionary<string, string>> GetSystemGatherTranslations()
        {
            return _systemGatherTranslations;
        }

        /// <summary>
        /// Matches the PC's devices against the catalog of the data source
        /// </summary>
        private async Task<ScanResults> Scan(int historyPageSize)
        {
            // All three downloads finish before anything is stored, so if any download or
            // deserialization throws, the kept scan and catalog stay as they were.
            var settings = new SettingsReadController();
            var dataSourceUri = ConfigurationDataSourceController.GetDataSourceUri(settings.GetSourceEnvironment());
            var catalog = ConfigurationDataSourceController.Deserialize<Catalog>(
                await Download.DownloadBinary(new Uri(dataSourceUri, ConfigurationDataSourceController.CATALOG)));
            var template = Encoding.UTF8.GetString(
                await Download.DownloadBinary(new Uri(dataSourceUri, ConfigurationDataSourceController.SYSTEM_REPORT_TEMPLATE)));
            var translations = ConfigurationDataSourceController.Deserialize<Dictionary<string, Dictionary<string, string>>>(
                await Download.DownloadBinary(new Uri(dataSourceUri, ConfigurationDataSourceController.SYSTEM_REPORT_TRANSLATIONS)));

            // One timestamp serves as ScanTime and as the cutoff for hidden items.
            var now = DateTime.UtcNow;
            // Items whose HiddenUntil has passed are dropped here, so their products and messages
            // show as not hidden.
            var hiddenUpdates = settings.GetHiddenItems(HiddenUpdatesController.HIDDEN_UPDATES).Where(item => item.HiddenUntil > now).ToList();
            var hiddenMessages = settings.GetHiddenItems(HiddenMessagesController.HIDDEN_MESSAGES).Where(item => item.HiddenUntil > now).ToList();
            var results = new ScanResults
            {
                ScanTime = now,
                InstallHistory = DSARestService.DsaApp.InstallHistory.GetInstallHistoryPage(0, historyPageSize)
            };

            // One ProductResult per matching device and update pair: a device matched by two
            // updates yields two products.
            foreach (var device in GetDevices())
            {
                // The registry's MatchingDeviceId is compared with each update's DeviceIds
                // ignoring case.
                foreach (var update in catalog.Updates.Where(u => u.DeviceIds.Contains(device.Id, StringComparer.OrdinalIgnoreCase)))
                {
                    var hidden = hiddenUpdates.FirstOrDefault(item => item.Id == update.Id);
                    // A missing or unparsable DriverVersion leaves installedVersion null, which
                    // counts as an update available. Example: installed 27.20.100.8681 against
                    // 27.20.100.9000 gives true. An unparsable catalog version makes new Version
                    // throw and the whole scan fail.
                    Version.TryParse(device.Version, out var installedVersion);
                    results.Products.Add(new ProductResult
                    {
                        DeviceName = device.Name,
                        DeviceId = device.Id,
                        InstalledVersion = device.Version,
                        LatestVersion = update.Version,
                        UpdateAvailable = installedVersion == null || new Version(update.Version) > installedVersion,
                        UpdateId = update.Id,
                        UpdateName = update.Name,
                        Package = Path.GetFileName(update.Package),
                        Size = GetPackageSize(new Uri(dataSourceUri, update.Package)),
                        Hidden = hidden != null,
                        HiddenUntil = hidden?.HiddenUntil
                    });
                }
            }

            // Every catalog message is kept; hidden ones are flagged, not removed, and the
            // catalog's own objects are changed and added.
            foreach (var message in catalog.Messages)
            {
                var hidden = hiddenMessages.FirstOrDefault(item => item.Id == message.Id);
                message.Hidden = hidden != null;
                message.HiddenUntil = hidden?.HiddenUntil;
                results.Messages.Add(message);
            }

            // The results and the catalog they came from are stored in one locked step, so
            // downloads and installs look up the updates of the scan the caller saw.
            lock (_lock)
            {
                _scanResults = results;
                _updates = catalog.Updates.ToDictionary(update => update.Id);
                _dataSourceUri = dataSourceUri;
                _systemReportTemplate = template;
                _systemGatherTranslations = translations;
            }
            TraceInformation($"Scan found {results.Products.Count} products");
            return results;
        }

        /// <summary>
        /// The devices in the registry, as Windows keeps them: Class\{class guid}\NNNN
        /// </summary>
        private List<(string Id, string Name, string Version)> GetDevices()
        {
            // Name and Version may be null when DriverDesc or DriverVersion is absent.
            var devices = new List<(string Id, string Name, string Version)>();
            foreach (var deviceClass in _registry.GetSubKeyNames(RegistryHive.LocalMachine, DEVICE_CLASSES_KEY))
            {
                var classKey = DEVICE_CLASSES_KEY + "\\" + deviceClass;
                foreach (var instance in _registry.GetSubKeyNames(RegistryHive.LocalMachine, classKey))
                {
                    var key = classKey + "\\" + instance;
                    var id = _registry.GetValue(RegistryHive.LocalMachine, key, "MatchingDeviceId")?.ToString();
                    // Instances without MatchingDeviceId can't be matched to the catalog, so they
                    // are skipped.
                    if (id != null)
                    {
                        devices.Add((id,
                            _registry.GetValue(RegistryHive.LocalMachine, key, "DriverDesc")?.ToString(),
                            _registry.GetValue(RegistryHive.LocalMachine, key, "DriverVersion")?.ToString()));
                    }
                }
            }
            return devices;
        }

        /// <summary>
        /// The package's size, or -1, as an unknown ContentLength, when the data source can't give it
        /// </summary>
        private static long GetPackageSize(Uri packageUri)
        {
            var request = WebRequest.Create(packageUri);
            // Only HTTP requests are switched to HEAD so the package isn't downloaded; other
            // schemes keep their default method.
            if (request is HttpWebRequest)
            {
                request.Method = "HEAD";
            }
            try
            {
                using (var response = request.GetResponse())
                {
                    // May also be -1 when the server sends no length.
                    return response.ContentLength;
                }
            }
            catch (WebException)
            {
                // Only WebException is caught; any other exception fails the whole scan.
                return -1;
            }
        }

        /// <summary>
        /// Downloads the packages of the kept scan's updates into the downloads folder, in the background
        /// </summary>
        public Task StartDownloads(List<int> updateIds, bool fromIntegrationBridge)
        {
            var downloadsDirectory = new SettingsReadController().GetDownloadsDirectory();
            Directory.CreateDirectory(downloadsDirectory);
            var fileSafety = new FileSystemSafetyController(new FileSystemController());

            foreach (var id in updateIds)
            {
                // Registered before the checks, so a refused update also shows in the progress
                // list, as FAILED.
                var status = new DownloadStatus { Id = id, State = DownloadStatus.DOWNLOADING };
                CatalogUpdate update;
                lock (_lock)
                {
                    _updates.TryGetValue(id, out update);
                    _downloads[id] = status;
                }

                // Example: id 42 with Package drivers/gfx.exe gives 42-gfx.exe in the downloads
                // folder; for an unknown id the name is just 42-.
                status.FilePath = Path.Combine(downloadsDirectory, $"{id}-{Path.GetFileName(update?.Package)}");
                // With mustExist false a missing path counts as a file, so only an existing folder
                // or reparse point is refused; an existing plain file passes.
                if (update == null || fileSafety.IsFileSafe(status.FilePath, false) != PathSafetyEnum.IsFile)
                {
                    TraceInformation($"Update {id} can't be downloaded");
                    status.State = DownloadStatus.FAILED;
                    continue;
                }

                var client = new WebClient();
                // Writes into the same object that _downloads holds, so GetDownloadProgress sees
                // progress without copying.
                client.DownloadProgressChanged += (sender, e) =>
                {
                    status.BytesReceived = e.BytesReceived;
                    status.TotalBytes = e.TotalBytesToReceive;
                    status.Percent = e.ProgressPercentage;
                };
                client.DownloadFileCompleted += (sender, e) =>
                {
                    if (e.Error == null && !e.Cancelled)
                    {
                        // On success the sizes come from the file on disk, so the total is right
                        // even when the server gave no length.
                        status.BytesReceived = status.TotalBytes = new FileInfo(status.FilePath).Length;
                        status.Percent = 100;
                    }
                    // Cancelled is checked before Error, so a download stopped by CancelDownload
                    // ends CANCELLED rather than FAILED.
                    status.State = e.Cancelled ? DownloadStatus.CANCELLED : e.Error != null ? DownloadStatus.FAILED : DownloadStatus.COMPLETED;
                    TraceInformation($"Download of update {id}: {status.State} {e.Error?.Message}");
                    lock (_lock)
                    {
                        _webClients.Remove(id);
                    }
                    // Disposed only after it is removed, so CancelDownload can't reach a disposed
                    // client.
                    client.Dispose();
                };
                lock (_lock)
                {
                    // Registered before starting, so CancelDownload can reach it for the whole
                    // download.
                    _webClients[id] = client;
                }
                // The package address is relative to the data source of the last scan.
                client.DownloadFileAsync(new Uri(_dataSourceUri, update.Package), status.FilePath);
            }
            // Returns at once; the downloads go on in the background.
            return Task.CompletedTask;
        }

        public Task<AllDownloadsStatus> GetDownloadProgress()
        {
            lock (_lock)
            {
                // The list is new, but it holds the live status objects, which callbacks may still
                // change.
                return Task.FromResult(new AllDownloadsStatus { Downloads = _downloads.Values.ToList() });
            }
        }

        /// <summary>
        /// Cancels the download of one update, or of all when updateId is null
        /// </summary>
        public Task CancelDownload(int? updateId)
        {
            lock (_lock)
            {
                // Matches are copied first, so the dictionary may change while clients are
                // cancelled.
                foreach (var download in _webClients.Where(d => updateId == null || d.Key == updateId).ToList())
                {
                    download.Value.CancelAsync();
                }
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Queues the installs of downloaded updates; they run one after another in the background
        /// </summary>
        public Task StartInstalls(List<int> updateIds, InstallMode installMode, bool fromIntegrationBridge)
        {
            // Checked once per call before anything is queued, so a pending reboot refuses all the
            // ids.
            if (IsRebootPending())
            {
                throw new RebootRequiredException();
            }

            lock (_lock)
            {
                foreach (var id in updateIds)
                {
                    var install = new InstallStatus { Id = id, State = InstallStatus.QUEUED };
                    // Replacing an id's entry makes an earlier queued run for it find its own
                    // object gone and skip.
                    _installs.RemoveAll(i => i.Id == id);
                    _installs.Add(install);
                    // ContinueWith runs however the previous install ended, so one failure doesn't
                    // stop the queue.
                    _installQueue = _installQueue.ContinueWith(previous => RunInstall(install), TaskScheduler.Default);
                }
            }
            return Task.CompletedTask;
        }

        private void RunInstall(InstallStatus install)
        {
            DownloadStatus download;
            CatalogUpdate update;
            lock (_lock)
            {
                // Skips installs dropped by CancelInstall or replaced by a later StartInstalls for
                // the same id.
                if (!_installs.Contains(install))
                {
                    return;
                }
                install.State = InstallStatus.INSTALLING;
                _downloads.TryGetValue(install.Id, out download);
                _updates.TryGetValue(install.Id, out update);
            }

            var success = false;
            try
            {
                // Without a COMPLETED download and an update in the current catalog, nothing runs
                // and the install ends FAILED.
                if (download?.State == DownloadStatus.COMPLETED && update != null)
                {
                    var processId = ProcessController.GetInstance().Start(download.FilePath, update.Arguments);
                    // Only exit code 0 counts as success; WaitForProcess gives -1 when it can't
                    // wait.
                    success = ProcessController.GetInstance().WaitForProcess(processId) == 0;
                }
            }
            catch (Exception ex)
            {
                TraceError($"Install of update {install.Id} failed", ex);
            }

            install.State = success ? InstallStatus.INSTALLED : InstallStatus.FAILED;
            // Every install that got past the queue check is recorded, failed ones too; Name and
            // Version are null when the update wasn't in the catalog.
            DSARestService.DsaApp.InstallHistory.Add(new InstallHistoryEntry
            {
                UpdateId = install.Id,
                Name = update?.Name,
                Version = update?.Version,
                InstallDate = DateTime.UtcNow,
                Success = success
            });
        }

        public Task<Dictionary<string, object>> GetInstallProgress()
        {
            lock (_lock)
            {
                return Task.FromResult(new Dictionary<string, object>
                {
                    { "Installs", _installs.Select(i => new InstallStatus { Id = i.Id, State = i.State }).ToList() },
                    { "RebootPending", IsRebootPending() }
                });
            }
        }

        /// <summary>
        /// Drops the installs not yet started: of one update, or all when updateId is null
        /// </summary>
        public Task CancelInstall(int? updateId)
        {
            lock (_lock)
            {
                // Only QUEUED entries go; one already INSTALLING runs to the end, and finished
                // entries stay listed.
                _installs.RemoveAll(i => i.State == InstallStatus.QUEUED && (updateId == null || i.Id == updateId));
            }
            return Task.CompletedTask;
        }

        private bool IsRebootPending()
        {
            return _registry.KeyExists(RegistryHive.LocalMachine, REBOOT_PENDING_KEY);
        }
    }
}
