/*
 * Checks the scan routes against the seeded devices and catalog: which products and messages come
 * back, the report file the scan writes, and what the scan keeps or rescans. It also covers the
 * refresh limit kept in settings, the path checks guarding report/save, hiding updates and
 * messages, and the self-update version check. Where a test points the registry or files somewhere
 * else, it puts them back before asserting or in finally, so other tests in the collection see the
 * seeded state.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using DSAClientCore.Controllers.Computer;
using DSAClientCore.Controllers.Session;
using Intel.DSA.CommonCore.Controllers;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Controllers.SelfUpdate;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Helpers;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class ScanTests
    {
        private const string SCAN = "detect/getproductsanddownloads";
        private const string QUERY = "?language=en&country=us&pagesize=5";
        /// <summary>
        /// Registry.SetValue takes a full key name starting with the hive, hence the
        /// HKEY_LOCAL_MACHINE prefix.
        /// </summary>
        private static readonly string DataSourcesKey = @"HKEY_LOCAL_MACHINE\" + SettingsReadController.DSA_KEY + @"\DataSources";
        /// <summary>
        /// The scan writes the report here and report/save reads it back.
        /// </summary>
        private static readonly string ReportPath = Path.Combine(SettingsReadController.DsaDataDirectory, "Detailed-System-Report.html");
        /// <summary>
        /// This package file's length is what the scan reports as an update's Size.
        /// </summary>
        private static readonly string PackagePath = Path.Combine(ServiceFixture.Root, "stubs", "data", "packages", "DriverInstaller.exe");
        private readonly ServiceFixture _service;

        public ScanTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void ScanMatchesTheDevicesAgainstTheCatalogAndWritesTheReport()
        {
            // French language and country make the scan, and the report it writes, use French
            // text.
            var results = _service.Get(SCAN + "afterinstall?language=fr&country=fr&pagesize=5");

            var graphics = results["Products"].Single(product => (int)product["UpdateId"] == 1001);
            Assert.Equal("Intel(R) Iris(R) Xe Graphics", (string)graphics["DeviceName"]);
            Assert.Equal("31.0.101.4255", (string)graphics["InstalledVersion"]);
            Assert.Equal("31.0.101.5333", (string)graphics["LatestVersion"]);
            Assert.True((bool)graphics["UpdateAvailable"]);
            Assert.Equal(new FileInfo(PackagePath).Length, (long)graphics["Size"]);
            Assert.False((bool)results["Products"].Single(product => (int)product["UpdateId"] == 1003)["UpdateAvailable"]);
            // The seeded devices and catalog yield exactly three products.
            Assert.Equal(3, results["Products"].Count());
            Assert.Equal(1, (int)results["Messages"].Single()["Id"]);
            Assert.NotNull(results["InstallHistory"]["TotalCount"]);

            // report/save answers the report HTML as a JSON string, with accented letters written
            // as HTML entities.
            var report = (string)_service.Post("report/save", "");
            Assert.Contains("<h1>Rapport syst&#232;me d&#233;taill&#233;</h1>", report);
            Assert.Contains("11th Gen Intel(R) Core(TM) i7-1165G7", report);
            Assert.Contains("<td>Intel(R) Iris(R) Xe Graphics</td><td>31.0.101.4255</td>", report);
        }

        [Fact]
        public void ScanNeedsLanguageCountryAndAReadableCatalogButNotItsPackages()
        {
            // A scan without a country is refused with 400.
            Assert.Equal(400, _service.Status("GET", "v1/" + SCAN + "?language=en"));

            Registry.SetValue(DataSourcesKey, "Production", "file:///nonexistent/");
            var status = _service.Status("GET", "v1/" + SCAN + "afterinstall" + QUERY);
            // The data source is restored before the assertion so a failure cannot leave the
            // registry pointing at a missing directory.
            Registry.SetValue(DataSourcesKey, "Production", ServiceFixture.DataSource);
            Assert.Equal(500, status);

            File.Move(PackagePath, PackagePath + ".moved");
            var response = _service.Send("GET", "v1/" + SCAN + "afterinstall" + QUERY);
            File.Move(PackagePath + ".moved", PackagePath);
            // A missing package does not fail the scan: the reply is still 200 and every product's
            // Size is -1.
            Assert.All(ServiceFixture.Json(response)["Products"], product => Assert.Equal(-1, (long)product["Size"]));
        }

        [Fact]
        public void TheScanIsKeptAndRefreshScansAgainWhileRefreshesRemain()
        {
            var settings = new SettingsController();
            // Only times within the last day count: the one 25 hours old drops out, so two
            // refreshes are used.
            settings.SetRefreshTimes(new[] { DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(-2), DateTime.UtcNow.AddHours(-25) }.ToList());
            Assert.Equal(SessionController.DAILY_REFRESH_LIMIT - 2, (int)_service.Get("settings/remainingrefreshes")["RemainingRefreshes"]);
            // ProductionBuild makes GetRemainingRefreshes use the production limit, so the same
            // two times leave that limit minus two.
            Assert.Equal(SessionController.PROD_DAILY_REFRESH_LIMIT - 2,
                SessionController.GetRemainingRefreshes(DateTime.UtcNow, settings, new ProductionBuild()));

            var kept = (DateTime)_service.Get(SCAN + QUERY)["ScanTime"];
            // A plain scan is kept: asking again returns the same ScanTime.
            Assert.Equal(kept, (DateTime)_service.Get(SCAN + QUERY)["ScanTime"]);

            // The refresh route scans again and uses one refresh, giving the limit minus three.
            var refreshed = (DateTime)_service.Get(SCAN + "refresh" + QUERY)["ScanTime"];
            Assert.NotEqual(kept, refreshed);
            Assert.Equal(SessionController.DAILY_REFRESH_LIMIT - 3, (int)_service.Get("settings/remainingrefreshes")["RemainingRefreshes"]);

            // With the limit's worth of refresh times all now, none remain and refresh returns the
            // kept scan unchanged.
            settings.SetRefreshTimes(Enumerable.Repeat(DateTime.UtcNow, SessionController.DAILY_REFRESH_LIMIT).ToList());
            Assert.Equal(refreshed, (DateTime)_service.Get(SCAN + "refresh" + QUERY)["ScanTime"]);
            // Clearing the times leaves the full limit for the other tests.
            settings.SetRefreshTimes(new DateTime[0].ToList());
        }

        [Fact]
        public void ReportSaveRefusesAMissingReportAndOneThatIsNotAPlainFile()
        {
            var safety = new FileSystemSafetyController(new FileSystemController());
            var link = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            _service.Get(SCAN + "afterinstall" + QUERY);
            Assert.Equal(PathSafetyEnum.IsFile, safety.IsFileSafe(ReportPath, true));
            // With the second argument false, a path that does not exist yet counts as IsFile;
            // with true it is DoesNotExist.
            Assert.Equal(PathSafetyEnum.IsFile, safety.IsFileSafe(link, false));
            Assert.Equal(PathSafetyEnum.DoesNotExist, safety.IsFileSafe(link, true));
            Assert.Equal(PathSafetyEnum.IsDirectory, safety.IsFileSafe(Path.GetTempPath(), false));

            File.Delete(ReportPath);
            // Once the report is deleted, report/save fails with 500.
            Assert.Equal(500, _service.Status("POST", "v1/report/save", ""));

            // ln makes the report path a symbolic link to the temporary file, so this test needs a
            // system with ln.
            System.Diagnostics.Process.Start("ln", $"-s {link} {ReportPath}").WaitForExit();
            File.WriteAllText(link, "<html></html>");
            Assert.Equal(PathSafetyEnum.IsSymbolicLink, safety.IsFileSafe(ReportPath, false));
            // The link is refused even though its target is a plain HTML file.
            Assert.Equal(500, _service.Status("POST", "v1/report/save", ""));
            File.Delete(ReportPath);
            File.Delete(link);
        }

        [Fact]
        public void SetHiddenStatusHidesUpdatesAndMessagesForTheirDuration()
        {
            // French is set only around the hide call so that HiddenUntil is formatted as a French
            // short date.
            new SettingsController().SetLanguageSetting(LanguageSetting.Fr);
            var hidden = _service.Post("update/sethiddenstatus", new { UpdateId = "1001", Hidden = "True", Duration = "7" });
            new SettingsController().SetLanguageSetting(LanguageSetting.SystemDefault);
            Assert.True((bool)hidden["Success"]);
            // The expected date is seven days from now in UTC, turned to local time and printed
            // with fr-FR's "d" format.
            Assert.Equal(DateTime.UtcNow.AddDays(7).ToLocalTime().ToString("d", new CultureInfo("fr-FR")), (string)hidden["HiddenUntil"]);
            Assert.True((bool)_service.Post("message/sethiddenstatus", new { MessageId = "1", Hidden = "True", Duration = "7" })["Success"]);

            var results = _service.Get(SCAN + "afterinstall" + QUERY);
            Assert.True((bool)results["Products"].Single(product => (int)product["UpdateId"] == 1001)["Hidden"]);
            Assert.False((bool)results["Products"].Single(product => (int)product["UpdateId"] == 1002)["Hidden"]);
            Assert.True((bool)results["Messages"][0]["Hidden"]);

            // Hidden False with duration 0 unhides the update, and the next line the message.
            _service.Post("update/sethiddenstatus", new { UpdateId = "1001", Hidden = "False", Duration = "0" });
            _service.Post("message/sethiddenstatus", new { MessageId = "1", Hidden = "False", Duration = "0" });
            results = _service.Get(SCAN + "afterinstall" + QUERY);
            Assert.False((bool)results["Products"].Single(product => (int)product["UpdateId"] == 1001)["Hidden"]);
            Assert.False((bool)results["Messages"][0]["Hidden"]);

            // A non-numeric id, a Hidden that is not True or False, and a non-numeric duration
            // each give a non-zero ErrorCode in a 200 reply.
            Assert.NotEqual(0, (int)_service.Post("update/sethiddenstatus", new { UpdateId = "one", Hidden = "True", Duration = "7" })["ErrorCode"]);
            Assert.NotEqual(0, (int)_service.Post("update/sethiddenstatus", new { UpdateId = "1001", Hidden = "yes", Duration = "7" })["ErrorCode"]);
            Assert.NotEqual(0, (int)_service.Post("message/sethiddenstatus", new { MessageId = "1", Hidden = "True", Duration = "week" })["ErrorCode"]);
        }

        [Fact]
        public void IsLatestComparesTheInstalledVersionWithTheDataSource()
        {
            var dataSource = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            Registry.SetValue(DataSourcesKey, "Production", new Uri(dataSource).AbsoluteUri);
            try
            {
                // With the latest version released long ago, IsLatest is false.
                File.WriteAllText(Path.Combine(dataSource, "latestversion.json"), "{\"LatestClientVersion\":\"9.0\",\"LatestClientReleaseDate\":\"2020-01-01T00:00:00Z\"}");
                var result = _service.Get("selfupdate/islatest");
                Assert.Equal(typeof(Common).Assembly.GetName().Version.ToString(), (string)result["InstalledVersion"]);
                Assert.False((bool)result["IsLatest"]);

                // Released just now, the same version still counts as latest.
                File.WriteAllText(Path.Combine(dataSource, "latestversion.json"), $"{{\"LatestClientVersion\":\"9.0\",\"LatestClientReleaseDate\":\"{DateTime.UtcNow:o}\"}}");
                Assert.True((bool)_service.Get("selfupdate/islatest")["IsLatest"]);

                File.Delete(Path.Combine(dataSource, "latestversion.json"));
                // When latestversion.json is missing, the installed version counts as latest.
                Assert.True((bool)_service.Get("selfupdate/islatest")["IsLatest"]);
            }
            finally
            {
                Registry.SetValue(DataSourcesKey, "Production", ServiceFixture.DataSource);
            }

            var settings = new SettingsController();
            Assert.True(SelfUpdateController.IsUpToDate(new Version(1, 0), new Version(1, 0), settings));
            // A higher first version is not up to date, unless DisableAutoSelfUpdate is 1, which
            // makes IsUpToDate true.
            Assert.False(SelfUpdateController.IsUpToDate(new Version(1, 1), new Version(1, 0), settings));
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + SettingsReadController.DSA_KEY, "DisableAutoSelfUpdate", 1);
            Assert.True(SelfUpdateController.IsUpToDate(new Version(1, 1), new Version(1, 0), settings));
            // The setting is put back to 0 so later checks see self-update enabled.
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + SettingsReadController.DSA_KEY, "DisableAutoSelfUpdate", 0);
        }

        /// <summary>
        /// Forces IsProdBuild true so GetRemainingRefreshes can be checked against the production
        /// limit.
        /// </summary>
        private class ProductionBuild : BuildKindController
        {
            public override bool IsProdBuild()
            {
                return true;
            }
        }
    }
}
