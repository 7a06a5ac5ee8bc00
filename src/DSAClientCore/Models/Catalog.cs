using System;
using System.Collections.Generic;

namespace DSAClientCore.Models
{
    /// <summary>
    /// The driver updates and messages that Intel's data offers (catalog.json of the data source)
    /// </summary>
    public class Catalog
    {
        public List<CatalogUpdate> Updates { get; set; } = new List<CatalogUpdate>();
        public List<Message> Messages { get; set; } = new List<Message>();
    }

    public class CatalogUpdate
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public List<string> DeviceIds { get; set; } = new List<string>();
        public string Version { get; set; }
        /// <summary>
        /// The package's address, relative to the data source
        /// </summary>
        public string Package { get; set; }
        /// <summary>
        /// The package's silent-install arguments
        /// </summary>
        public string Arguments { get; set; }
    }

    /// <summary>
    /// latestversion.json of the data source
    /// </summary>
    public class LatestClientVersionData
    {
        public string LatestClientVersion { get; set; }
        public DateTimeOffset LatestClientReleaseDate { get; set; }
    }
}
