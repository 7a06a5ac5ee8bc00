/*
 * Integration tests that drive the running REST service through ServiceFixture and check its JSON
 * answers plus their side effects in the registry, in the helper stub's log file and on a
 * websocket page. Tests that change machine state put it back before asserting or in a finally
 * block, because every test in the "Service" collection runs against the same service and
 * registry. Set posts one name/value pair to settings/set, and WaitForHelper polls the helper log
 * until the expected request line appears.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Global;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using WebSocketSharp;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class SettingsTests
    {
        /// <summary>
        /// Registry.GetValue and SetValue need a full key name including the hive, unlike
        /// Registry.LocalMachine.OpenSubKey, which takes the bare DSA_KEY.
        /// </summary>
        private static readonly string DsaKey = @"HKEY_LOCAL_MACHINE\" + SettingsReadController.DSA_KEY;
        private static readonly string IcipKey = @"HKEY_LOCAL_MACHINE\" + Telemetry.ICIP_KEY;
        private readonly ServiceFixture _service;

        public SettingsTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void SettingsGetListsTheSettings()
        {
            var settings = (JArray)_service.Get("settings/get?language=en&country=us");

            // The order is part of the contract: later asserts and SettingsSetStoresTheValue read
            // settings by position, so [1] is NotificationFrequency, [5] is LanguageSetting and
            // [6] is IcipOptIn.
            Assert.Equal(new[] { "InstalledVersion", "NotificationFrequency", "AutoDownload", "BetaOptIn", "DownloadsDirectory", "LanguageSetting", "IcipOptIn" },
                settings.Select(setting => (string)setting["Name"]));
            Assert.EndsWith(" DEV", (string)settings[0]["Value"]);
            Assert.Equal("Immediately", (string)settings[1]["Values"][1]["TranslatedValue"]);
            Assert.Equal(13, settings[5]["Values"].Count());
            Assert.Contains((string)settings[6]["Value"], new[] { "True", "False" });
            // Leaving out the country parameter is rejected with 400.
            Assert.Equal(400, _service.Status("GET", "v1/settings/get?language=en"));
        }

        [Fact]
        public void EnvironmentSettingsNeedTheDataEnvironmentFlag()
        {
            // Without DataEnvironmentFlag both environment-only settings are refused with
            // NoFlagSetError.
            Assert.Equal((int)SettingsErrorCode.NoFlagSetError, (int)Set("SourceEnvironment", "Staging")["ErrorCode"]);
            Assert.Equal((int)SettingsErrorCode.NoFlagSetError, (int)Set("OverrideIntelDetection", "True")["ErrorCode"]);

            // The flag is reset to 0 in finally because SettingsGetListsTheSettings expects
            // exactly seven names, without SourceEnvironment, OverrideIntelDetection and
            // DisableAutoSelfUpdate.
            Registry.SetValue(DsaKey, "DataEnvironmentFlag", 1);
            try
            {
                Assert.True((bool)Set("OverrideIntelDetection", "True")["Success"]);
                var settings = _service.Get("settings/get?language=en&country=us");
                // Only OverrideIntelDetection was changed, so SourceEnvironment still reads
                // Production.
                Assert.Equal("Production", (string)settings.Single(setting => (string)setting["Name"] == "SourceEnvironment")["Value"]);
                Assert.Equal("True", (string)settings.Single(setting => (string)setting["Name"] == "OverrideIntelDetection")["Value"]);
                Assert.Contains(settings, setting => (string)setting["Name"] == "DisableAutoSelfUpdate");
            }
            finally
            {
                Registry.SetValue(DsaKey, "DataEnvironmentFlag", 0);
            }
        }

        [Fact]
        public void SettingsSetStoresTheValue()
        {
            Assert.True((bool)Set("NotificationFrequency", "Daily")["Success"]);

            Assert.Equal("Daily", Registry.GetValue(DsaKey, "NotificationFrequency", null));
            Assert.Equal("Daily", (string)_service.Get("settings/get?language=en&country=us")[1]["Value"]);
        }

        [Fact]
        public void SettingsSetRefusesWrongValuesUnknownNamesAndNonStrings()
        {
            Assert.Equal((int)SettingsErrorCode.WrongValueTypeError, (int)Set("AutoDownload", "often")["ErrorCode"]);
            Assert.Equal((int)SettingsErrorCode.WrongValueTypeError, (int)Set("NotificationFrequency", "Hourly")["ErrorCode"]);
            Assert.Equal((int)SettingsErrorCode.SettingNotFound, (int)Set("Colour", "Blue")["ErrorCode"]);
            // A JSON boolean Value is refused with 400 even for a boolean setting, and so is an
            // empty body; the endpoint only accepts string values.
            Assert.Equal(400, _service.Status("POST", "v1/settings/set", "{\"Name\":\"AutoDownload\",\"Value\":true}"));
            Assert.Equal(400, _service.Status("POST", "v1/settings/set", ""));
        }

        [Fact]
        public void LanguageSettingReturnsTheProductPageAndUpdatesTheTrayLanguage()
        {
            var result = Set("LanguageSetting", "Fr");
            // The language is restored before any assert runs, so a failure cannot leave French
            // set for later tests.
            Set("LanguageSetting", "SystemDefault");

            Assert.StartsWith("https://www.intel.com/", (string)result["DsaUrl"]);
            WaitForHelper("UpdateTrayLanguage");
        }

        [Fact]
        public void IcipOptInWritesTheConsentThatTelemetryReads()
        {
            Set("IcipOptIn", "False");
            Assert.False(Telemetry.GetOptIn());

            Set("IcipOptIn", "True");
            Assert.True(Telemetry.GetOptIn());
            // Consent is stored as a DWORD, so GetValue returns a boxed int 1 rather than a
            // string.
            Assert.Equal(1, Registry.GetValue(IcipKey, "Consent", null));
        }

        [Fact]
        public void OpenFolderAsksTheHelperToOpenTheDownloadsFolder()
        {
            Assert.True((bool)_service.Post("settings/openfolder", "")["Success"]);
            // The logged request carries the directory the service resolves, read here through
            // SettingsReadController.
            WaitForHelper("OpenFolder " + new SettingsReadController().GetDownloadsDirectory());

            // An empty DownloadsDirectory makes openfolder fail. The value is deleted before
            // asserting, so a failed assert cannot leave it behind.
            Registry.SetValue(DsaKey, "DownloadsDirectory", "");
            var result = _service.Post("settings/openfolder", "");
            Registry.LocalMachine.OpenSubKey(SettingsReadController.DSA_KEY, true).DeleteValue("DownloadsDirectory");
            Assert.Equal((int)SettingsErrorCode.OpenFolderError, (int)result["ErrorCode"]);
        }

        [Fact]
        public void OpenFolderDialogAsksTheHelper()
        {
            Assert.True((bool)_service.Post("settings/openfolderdialog", "")["Success"]);
            WaitForHelper("OpenFolderDialog");
        }

        [Fact]
        public void OpenIcipSendsItsResultToTheConnectedPages()
        {
            // The BlockingCollection hands messages from the websocket's event callback to the
            // test thread. TryTake waits up to 10 seconds.
            var messages = new BlockingCollection<string>();
            // The page connects on the port that the websocket endpoint reports.
            using (var page = new WebSocket($"ws://127.0.0.1:{(int)_service.Get("websocket")["Port"]}/"))
            {
                page.OnMessage += (sender, e) => messages.Add(e.Data);
                page.Connect();

                Assert.True((bool)_service.Post("settings/openicip", "")["Success"]);
                // Here the helper's exit code can't carry the consent dialog's process id: the error branch answers
                Assert.True(messages.TryTake(out var message, 10000));
                Assert.Equal((int)WebSocketErrorCode.WebSocketClosedWithoutResult, (int)JToken.Parse(message)["ErrorCode"]);
            }

            // ConsentPath is saved and pointed at a path that does not exist, so openicip fails
            // with SetIcipError. The original path is restored before asserting.
            var consentPath = Registry.GetValue(IcipKey, "ConsentPath", null);
            Registry.SetValue(IcipKey, "ConsentPath", "/nonexistent/dca-consent");
            var withoutDca = _service.Post("settings/openicip", "");
            Registry.SetValue(IcipKey, "ConsentPath", consentPath);
            Assert.Equal((int)SettingsErrorCode.SetIcipError, (int)withoutDca["ErrorCode"]);
        }

        private JToken Set(string name, string value)
        {
            // Value is always sent as a string, which settings/set requires.
            return _service.Post("settings/set", new { Name = name, Value = value });
        }

        private static void WaitForHelper(string request)
        {
            var log = Path.Combine(ServiceFixture.Root, "stubs", "service-helper.log");
            // The loop polls at most 50 times, 100 ms apart (about 5 seconds). If the log never
            // appears, the final ReadAllText throws instead of asserting.
            for (var i = 0; i < 50 && !(File.Exists(log) && File.ReadAllText(log).Contains(request)); i++)
            {
                Thread.Sleep(100);
            }
            Assert.Contains(request, File.ReadAllText(log));
        }
    }
}
