/*
 * Returns the text of the detailed system report stored in the data directory. The path must first
 * be classed by FileSystemSafetyController as PathSafetyEnum.IsFile and must then exist. Either
 * failure throws, so callers receive the HTML or an exception, never an empty fallback.
 */
using System;
using System.IO;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;

namespace DSARestService
{
    public class Report
    {
        public string ReportHtml()
        {
            ISettingsRead settingsRead = new SettingsReadController();
            var dsaDataDirectory = settingsRead.GetDsaDataDirectory();
            var fileNamePath = Path.Combine(dsaDataDirectory, "Detailed-System-Report.html");
            var fileSystemSafetyController =
                new FileSystemSafetyController(new FileSystemController());
            if (fileSystemSafetyController.IsFileSafe(fileNamePath, false) != PathSafetyEnum.IsFile)
            {
                throw new Exception(fileNamePath + " is not a normal file");
            }
            if (!File.Exists(fileNamePath))
            {
                throw new FileNotFoundException("No system report has been generated", fileNamePath);
            }
            return File.ReadAllText(fileNamePath);
        }
    }
}
