/*
 * Exercises the service's download, install and cancel routes end to end, polling the progress
 * routes until an item reaches a named state. All classes in the "Service" collection share one
 * running service and one seeded machine. Tests that change the machine restore it in finally, by
 * reseeding, deleting the reboot key or pointing the data source back. To make a download stay in
 * progress long enough to cancel, one test points the catalog at a loopback TCP server that
 * announces a million bytes but sends only a thousand.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSARestService.Tests
{
    /// <summary>
    /// Tests in the same xUnit collection share one ServiceFixture instance and do not run in
    /// parallel with each other, which these tests rely on because they change shared registry and
    /// history state.
    /// </summary>
    [Collection("Service")]
    public class DownloadInstallTests
    {
        /// <summary>
        /// Each test scans with this route before posting ids to download or install, and the
        /// cancel test scans again after restoring its data source.
        /// </summary>
        private const string AFTER_INSTALL = "detect/getproductsanddownloadsafterinstall?language=en&country=us&pagesize=5";
        /// <summary>
        /// This key's existence is how a pending reboot is signalled here; the installer creates it
        /// when given "reboot", and one test creates it directly.
        /// </summary>
        private const string REBOOT_PENDING_KEY = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Component Based Servicing\RebootPending";
        private readonly ServiceFixture _service;

        public DownloadInstallTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void DownloadedUpdatesInstallAndGoIntoTheHistory()
        {
            try
            {
                _service.Get(AFTER_INSTALL);
                // The history count is read first so later assertions are relative, since other
                // tests in the collection may already have added entries.
                var historyCount = (int)_service.Get("installhistory/getpage?pageindex=0&pagesize=10")["TotalCount"];

                _service.Post("download", new { ids = new[] { 1001 } });
                // WaitFor fails the test if the item is not "completed" after its polling budget.
                var download = WaitFor("download/progress", progress => progress["Downloads"].Single(d => (int)d["Id"] == 1001), "completed");
                Assert.Equal(100, (int)download["Percent"]);
                Assert.Equal((long)download["TotalBytes"], (long)download["BytesReceived"]);

                _service.Post("install", new { ids = new[] { 1001 } });
                WaitFor("install/progress", progress => progress["Installs"].Single(i => (int)i["Id"] == 1001), "installed");

                var history = _service.Get("installhistory/getpage?pageindex=0&pagesize=1");
                // With page 0 and page size 1, the single entry must be update 1001, so the new
                // entry comes first in the page.
                Assert.Equal(historyCount + 1, (int)history["TotalCount"]);
                Assert.Equal(1001, (int)history["Entries"].Single()["UpdateId"]);
                Assert.True((bool)history["Entries"].Single()["Success"]);
                // The in-process history controller must report the same total as the REST route.
                Assert.Equal(historyCount + 1, new DSAClientCore.Controllers.InstallHistoryController().GetInstallHistoryPage(0, 10).TotalCount);

                var graphics = _service.Get(AFTER_INSTALL)["Products"].Single(product => (int)product["UpdateId"] == 1001);
                // After installing, a rescan shows the package's version as installed, so no
                // update is offered.
                Assert.Equal("31.0.101.5333", (string)graphics["InstalledVersion"]);
                Assert.False((bool)graphics["UpdateAvailable"]);
                // Leaving out pagesize makes the route answer 400.
                Assert.Equal(400, _service.Status("GET", "v1/installhistory/getpage?pageindex=0"));
            }
            finally
            {
                // Reseeding restores the original driver versions and install history for the
                // other tests.
                ServiceFixture.Seed(ServiceFixture.DataSource);
            }
        }

        [Fact]
        public void InstallCancelDropsTheInstallsNotStarted()
        {
            try
            {
                _service.Get(AFTER_INSTALL);
                _service.Post("download", new { ids = new[] { 1001, 1003 } });
                WaitFor("download/progress", progress => progress["Downloads"].Single(d => (int)d["Id"] == 1003), "completed");
                WaitFor("download/progress", progress => progress["Downloads"].Single(d => (int)d["Id"] == 1001), "completed");

                _service.Post("install", new { ids = new[] { 1001, 1003 } });
                // Cancel with id -1 is posted right after the install; 1001 is expected to finish
                // while 1003, not yet started, is dropped.
                _service.Post("install/cancel", new { id = -1 });
                WaitFor("install/progress", progress => progress["Installs"].Single(i => (int)i["Id"] == 1001), "installed");

                // The pause gives 1003 time to appear in progress if the cancel had not removed
                // it.
                Thread.Sleep(1000);
                Assert.DoesNotContain(_service.Get("install/progress")["Installs"], i => (int)i["Id"] == 1003);
                // An empty body is refused with 400 on both cancel and install.
                Assert.Equal(400, _service.Status("POST", "v1/install/cancel", ""));
                Assert.Equal(400, _service.Status("POST", "v1/install", ""));
            }
            finally
            {
                ServiceFixture.Seed(ServiceFixture.DataSource);
            }
        }

        [Fact]
        public void InstallWhileARebootIsPendingAnswersErrorCode1()
        {
            Registry.LocalMachine.CreateSubKey(REBOOT_PENDING_KEY).Close();
            try
            {
                // The refusal arrives in a 200 reply, since Post asserts 200, with errorCode 1 in
                // the body.
                Assert.Equal(1, (int)_service.Post("install", new { ids = new[] { 1001 } })["errorCode"]);
                Assert.True((bool)_service.Get("install/progress")["RebootPending"]);
            }
            finally
            {
                Registry.LocalMachine.DeleteSubKeyTree(REBOOT_PENDING_KEY);
            }
        }

        [Fact]
        public void DownloadCancelStopsADownload()
        {
            // A data source whose packages are served by a server that never finishes sending it
            var server = new TcpListener(IPAddress.Loopback, 0);
            server.Start();
            // ServeForever never returns on its own; server.Stop in finally makes AcceptTcpClient
            // throw, which ends the task.
            Task.Run(() => ServeForever(server));
            // The catalog is copied to a fresh temporary directory so the shared data source is
            // never modified.
            var dataSource = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
            foreach (var file in Directory.GetFiles(Path.Combine(ServiceFixture.Root, "stubs", "data")))
            {
                File.Copy(file, Path.Combine(dataSource, Path.GetFileName(file)));
            }
            var catalogPath = Path.Combine(dataSource, "catalog.json");
            var catalog = JObject.Parse(File.ReadAllText(catalogPath));
            foreach (var update in catalog["Updates"])
            {
                // Every update in the catalog now downloads from the loopback server.
                update["Package"] = $"http://127.0.0.1:{((IPEndPoint)server.LocalEndpoint).Port}/package.exe";
            }
            File.WriteAllText(catalogPath, catalog.ToString());
            Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + SettingsReadController.DSA_KEY + @"\DataSources", "Production", new Uri(dataSource).AbsoluteUri);
            try
            {
                _service.Get(AFTER_INSTALL);
                _service.Post("download", new { ids = new[] { 1001 } });
                // SingleOrDefault gives null until the download has received bytes, and WaitFor
                // handles a null item.
                var download = WaitFor("download/progress", progress => progress["Downloads"].SingleOrDefault(d => (int)d["Id"] == 1001 && (long)d["BytesReceived"] > 0), "downloading");
                // TotalBytes comes from the Content-Length the server announced.
                Assert.Equal(1000000, (long)download["TotalBytes"]);

                _service.Post("download/cancel", new { id = 1001 });
                WaitFor("download/progress", progress => progress["Downloads"].Single(d => (int)d["Id"] == 1001), "cancelled");
                Assert.Equal(400, _service.Status("POST", "v1/download/cancel", ""));
                Assert.Equal(400, _service.Status("POST", "v1/download", ""));
            }
            finally
            {
                Registry.SetValue(@"HKEY_LOCAL_MACHINE\" + SettingsReadController.DSA_KEY + @"\DataSources", "Production", ServiceFixture.DataSource);
                server.Stop();
                // Rescanning after the data source is restored leaves the service's kept scan
                // based on the seeded catalog again.
                _service.Get(AFTER_INSTALL);
            }
        }

        private static void ServeForever(TcpListener server)
        {
            var header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 1000000\r\nConnection: close\r\n\r\n");
            while (true)
            {
                var stream = server.AcceptTcpClient().GetStream();
                // The request is read once, up to 4096 bytes, and never parsed.
                stream.Read(new byte[4096], 0, 4096);
                stream.Write(header, 0, header.Length);
                // Only 1000 of the announced 1000000 bytes are written and the connection is left
                // open, so the download cannot complete.
                stream.Write(new byte[1000], 0, 1000);
            }
        }

        /// <summary>
        /// Polls a progress route until the item that select picks is in the state
        /// </summary>
        private JToken WaitFor(string route, Func<JToken, JToken> select, string state)
        {
            JToken item = null;
            // 100 polls at 100 ms apart give an item about ten seconds to reach the state.
            for (var i = 0; i < 100; i++)
            {
                item = select(_service.Get(route));
                if ((string)item?["State"] == state)
                {
                    break;
                }
                Thread.Sleep(100);
            }
            // Asserting after the loop reports the last state seen when the wait runs out.
            Assert.Equal(state, (string)item?["State"]);
            return item;
        }
    }
}
