/*
 * Status objects serialized for the page: per-download progress with its state string, all
 * gathered in AllDownloadsStatus, and the state of each install.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DSAClientCore.Models
{
    public class AllDownloadsStatus
    {
        public List<DownloadStatus> Downloads { get; set; } = new List<DownloadStatus>();
    }

    public class DownloadStatus
    {
        /// <summary>
        /// State holds one of these four strings.
        /// </summary>
        public const string DOWNLOADING = "downloading";
        public const string COMPLETED = "completed";
        public const string FAILED = "failed";
        public const string CANCELLED = "cancelled";

        public int Id { get; set; }
        public string State { get; set; }
        public long BytesReceived { get; set; }
        public long TotalBytes { get; set; }
        public int Percent { get; set; }

        /// <summary>
        /// The local path of the download stays in the service and is left out of the JSON sent to
        /// the page.
        /// </summary>
        [JsonIgnore]
        public string FilePath { get; set; }
    }

    public class InstallStatus
    {
        /// <summary>
        /// An install's State holds one of these four strings.
        /// </summary>
        public const string QUEUED = "queued";
        public const string INSTALLING = "installing";
        public const string INSTALLED = "installed";
        public const string FAILED = "failed";

        public int Id { get; set; }
        public string State { get; set; }
    }
}
