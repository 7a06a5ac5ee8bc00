/*
 * One page of install history as returned by InstallHistoryController. TotalCount covers all
 * stored entries, so the page can work out how many pages exist.
 */
using System;
using System.Collections.Generic;

namespace DSAClientCore.Models
{
    public class InstallHistoryPage
    {
        public int TotalCount { get; set; }
        public List<InstallHistoryEntry> Entries { get; set; }
    }

    public class InstallHistoryEntry
    {
        public int UpdateId { get; set; }
        public string Name { get; set; }
        public string Version { get; set; }
        public DateTime InstallDate { get; set; }
        public bool Success { get; set; }
    }
}
