/*
 * Builds the Detailed System Report as HTML from a template string. Labels for the user's
 * language, falling back to English, are merged with machine data. Every {{Name}} placeholder is
 * replaced, and {{DeviceRows}} becomes one table row per scanned product. With WriteToDisk the
 * result goes to the DSA data directory after a path check. The translations need an "En" entry,
 * and the chosen labels need "Yes" and "No" keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DSAClientCore.Models;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Helpers;
using Intel.DSA.CommonCore.Interfaces;
using Microsoft.Win32;

namespace DSAClientCore.Controllers.Computer
{
    /// <summary>
    /// Writes the Detailed System Report: the data source's template filled with its labels in the user's language,
    /// the system (computer, OS, processor), the devices and their updates
    /// </summary>
    public class SystemReportController : LoggingBaseClass
    {
        private const string REPORT_FILE_NAME = "Detailed-System-Report.html";
        private const string PROCESSOR_KEY = @"HARDWARE\DESCRIPTION\System\CentralProcessor\0";

        private readonly ISettingsRead _settings;
        /// <summary>
        /// Keyed by UserLanguage name, such as "En" or "PtBr". Each inner dictionary maps a
        /// placeholder name to its label.
        /// </summary>
        private readonly Dictionary<string, Dictionary<string, string>> _translations;

        /// <param name="translations">The template's labels, by UserLanguage name</param>
        public SystemReportController(ISettingsRead settings, Dictionary<string, Dictionary<string, string>> translations)
        {
            _settings = settings;
            _translations = translations;
        }

        public void GenerateReport(ScanResults scanResults, UserLanguage userLanguage, string template, SystemReportOutputType outputType)
        {
            // A language without translations falls back to English; if "En" is also missing, the
            // indexer throws KeyNotFoundException.
            if (!_translations.TryGetValue(userLanguage.ToString(), out var labels))
            {
                labels = _translations[UserLanguage.En.ToString()];
            }
            var culture = Localization.GetCultureInfo(userLanguage);
            // Copying the labels keeps the four machine values below out of the shared translation
            // dictionary. A label with one of these names is overridden.
            var values = new Dictionary<string, string>(labels)
            {
                ["ComputerName"] = Environment.MachineName,
                ["OsName"] = Environment.OSVersion.VersionString,
                ["ProcessorName"] = Global.Registry.GetValue(RegistryHive.LocalMachine, PROCESSOR_KEY, "ProcessorNameString")?.ToString(),
                ["ScanTime"] = scanResults.ScanTime.ToLocalTime().ToString(culture)
            };
            // Each cell value is HTML-encoded, and a product with UpdateAvailable true shows
            // labels["Yes"]. The joined row markup itself is inserted unencoded below.
            var deviceRows = string.Concat(scanResults.Products.Select(product =>
                "<tr>" + string.Concat(new[]
                {
                    product.DeviceName, product.InstalledVersion, product.UpdateName, product.LatestVersion,
                    product.UpdateAvailable ? labels["Yes"] : labels["No"]
                }.Select(cell => $"<td>{WebUtility.HtmlEncode(cell)}</td>")) + "</tr>"));

            // \w+ takes names such as ScanTime from {{ScanTime}}. DeviceRows is inserted as built,
            // known names are HTML-encoded, and unknown placeholders stay as written.
            var report = Regex.Replace(template, @"\{\{(\w+)\}\}", match =>
                match.Groups[1].Value == "DeviceRows" ? deviceRows
                : values.TryGetValue(match.Groups[1].Value, out var value) ? WebUtility.HtmlEncode(value)
                : match.Value);

            if (outputType == SystemReportOutputType.WriteToDisk)
            {
                var reportPath = Path.Combine(_settings.GetDsaDataDirectory(), REPORT_FILE_NAME);
                // The report is written only when the check returns IsFile; any other result
                // throws before the directory is created or the file touched.
                if (new FileSystemSafetyController(new FileSystemController()).IsFileSafe(reportPath, false) != PathSafetyEnum.IsFile)
                {
                    throw new IOException(reportPath + " is not a normal file");
                }
                // Creates the data directory if it is absent; an existing directory is left as it
                // is.
                Directory.CreateDirectory(_settings.GetDsaDataDirectory());
                File.WriteAllText(reportPath, report);
                TraceInformation("System report written");
            }
        }
    }
}
