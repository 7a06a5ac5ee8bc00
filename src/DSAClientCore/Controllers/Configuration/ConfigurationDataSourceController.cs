/*
 * Resolves the data source address for a source environment from a registry value under
 * DataSources, names the files published there, and parses their JSON. GetDataSourceUri makes the
 * address end in "/" so the relative file names combine beneath it. GetLatestVersionUri builds on
 * that, and Deserialize reads UTF-8 JSON bytes through Json.NET.
 */
using System;
using System.Text;
using System.Threading.Tasks;
using DSAClientCore.Models;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DSAClientCore.Controllers.Configuration
{
    /// <summary>
    /// Intel's data for each source environment: its base address is in HKLM\SOFTWARE\Intel\DSA\DataSources
    /// </summary>
    public static class ConfigurationDataSourceController
    {
        public const string CATALOG = "catalog.json";
        public const string SYSTEM_REPORT_TEMPLATE = "report-template.html";
        public const string SYSTEM_REPORT_TRANSLATIONS = "report-translations.json";
        private const string LATEST_VERSION = "latestversion.json";
        private const string DATA_SOURCES_KEY = SettingsReadController.DSA_KEY + @"\DataSources";

        public static Uri GetDataSourceUri(SourceEnvironment sourceEnvironment)
        {
            // The value name is the SourceEnvironment member's name; a missing or empty value
            // throws InvalidOperationException below.
            var address = Global.Registry.GetValue(RegistryHive.LocalMachine, DATA_SOURCES_KEY, sourceEnvironment.ToString())?.ToString();
            if (string.IsNullOrEmpty(address))
            {
                throw new InvalidOperationException($"No data source for {sourceEnvironment}");
            }
            return new Uri(address.EndsWith("/") ? address : address + "/");
        }

        public static Uri GetLatestVersionUri(SourceEnvironment sourceEnvironment)
        {
            return new Uri(GetDataSourceUri(sourceEnvironment), LATEST_VERSION);
        }

        public static Task<LatestClientVersionData> GetLatestClientVersion(byte[] latestVersionBytes)
        {
            // Parsing runs synchronously, and its result comes back as an already completed Task.
            return Task.FromResult(Deserialize<LatestClientVersionData>(latestVersionBytes));
        }

        public static T Deserialize<T>(byte[] data)
        {
            return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(data));
        }
    }
}
