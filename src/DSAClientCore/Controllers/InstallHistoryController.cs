/*
 * Keeps the list of install results in memory. It is loaded once from InstallHistory.json in the
 * DSA data directory when constructed and rewritten whole after each Add. Reads and writes lock
 * the list so a page is consistent while installs are being added, and GetInstallHistoryPage sorts
 * newest first and slices one page.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Newtonsoft.Json;

namespace DSAClientCore.Controllers
{
    /// <summary>
    /// The installs done on this PC, kept in the data directory
    /// </summary>
    public class InstallHistoryController : LoggingBaseClass
    {
        private const string HISTORY_FILE_NAME = "InstallHistory.json";
        private readonly string _historyPath;
        private readonly List<InstallHistoryEntry> _entries = new List<InstallHistoryEntry>();

        public InstallHistoryController()
        {
            _historyPath = Path.Combine(new SettingsReadController().GetDsaDataDirectory(), HISTORY_FILE_NAME);
            if (File.Exists(_historyPath))
            {
                _entries = JsonConvert.DeserializeObject<List<InstallHistoryEntry>>(File.ReadAllText(_historyPath));
            }
        }

        public void Add(InstallHistoryEntry entry)
        {
            lock (_entries)
            {
                _entries.Add(entry);
                // The data directory is created first. The whole list is serialized each time, so
                // the file holds every entry.
                Directory.CreateDirectory(Path.GetDirectoryName(_historyPath));
                File.WriteAllText(_historyPath, JsonConvert.SerializeObject(_entries, Formatting.Indented));
            }
            TraceInformation($"Install of update {entry.UpdateId} recorded, success: {entry.Success}");
        }

        public InstallHistoryPage GetInstallHistoryPage(string pageIndex, string pageSize)
        {
            // Parses the page numbers from strings; int.Parse throws FormatException on
            // non-numeric text.
            return GetInstallHistoryPage(int.Parse(pageIndex), int.Parse(pageSize));
        }

        /// <summary>
        /// A page of the history, newest first
        /// </summary>
        public InstallHistoryPage GetInstallHistoryPage(int pageIndex, int pageSize)
        {
            lock (_entries)
            {
                return new InstallHistoryPage
                {
                    TotalCount = _entries.Count,
                    Entries = _entries.OrderByDescending(e => e.InstallDate).Skip(pageIndex * pageSize).Take(pageSize).ToList()
                };
            }
        }
    }
}
