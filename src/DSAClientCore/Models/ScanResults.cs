using System;
using System.Collections.Generic;

namespace DSAClientCore.Models
{
    /// <summary>
    /// A scan of this PC: its Intel devices that the catalog has updates for, the catalog's messages and the first page of the install history
    /// </summary>
    public class ScanResults
    {
        public DateTime ScanTime { get; set; }
        public List<ProductResult> Products { get; set; } = new List<ProductResult>();
        public List<Message> Messages { get; set; } = new List<Message>();
        public InstallHistoryPage InstallHistory { get; set; }
    }

    public class ProductResult
    {
        public string DeviceName { get; set; }
        public string DeviceId { get; set; }
        public string InstalledVersion { get; set; }
        public string LatestVersion { get; set; }
        public bool UpdateAvailable { get; set; }
        public int UpdateId { get; set; }
        public string UpdateName { get; set; }
        public string Package { get; set; }
        public long Size { get; set; }
        public bool Hidden { get; set; }
        public DateTime? HiddenUntil { get; set; }
    }

    public class Message
    {
        public int Id { get; set; }
        public string Title { get; set; }
        public string Text { get; set; }
        public bool Hidden { get; set; }
        public DateTime? HiddenUntil { get; set; }
    }
}
