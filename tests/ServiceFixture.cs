/*
 * Builds the single service instance the "Service" collection shares: it clears the product's
 * registry key and the service helper log, seeds the machine through the seed script, starts the
 * app and keeps the base address with the app's HTTP port. Send attaches the allowed Origin by
 * default; Get and Post add the v1/ prefix and go through Json, which fails on any status but 200
 * before parsing. Tests call Seed again to reset the machine after changing it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Text;
using Intel.DSA.CommonCore.Controllers.Computer;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using Xunit;

namespace DSARestService.Tests
{
    /// <summary>
    /// This machine seeded as a PC with the product installed (stubs/seed.sh, data source stubs/data as a file address),
    /// and the service started as DsaApp starts it
    /// </summary>
    public class ServiceFixture
    {
        public const string ORIGIN = "https://www.intel.com";
        /// <summary>
        /// FindRoot walks up from the test binaries' directory to the first directory containing
        /// "stubs".
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// The data source is the stubs/data directory as a file URI ending in a slash, as written
        /// into the registry.
        /// </summary>
        public static readonly string DataSource = new Uri(Path.Combine(Root, "stubs", "data")).AbsoluteUri + "/";
        private readonly HttpClient _client = new HttpClient();
        private readonly string _baseAddress;

        public ServiceFixture()
        {
            // Passing false makes the delete quiet when the key is not there.
            Registry.LocalMachine.DeleteSubKeyTree(SettingsReadController.DSA_KEY, false);
            File.Delete(Path.Combine(Root, "stubs", "service-helper.log"));
            Seed(DataSource);
            _baseAddress = $"http://127.0.0.1:{DsaApp.Start().HttpPort}/intel/";
        }

        public static void Seed(string dataSource)
        {
            // UseShellExecute false runs the script directly with the data source URI as its
            // argument.
            var seed = Process.Start(new ProcessStartInfo(Path.Combine(Root, "stubs", "seed.sh"), dataSource) { UseShellExecute = false });
            seed.WaitForExit();
            // A seed that exits non-zero fails the test at once.
            Assert.Equal(0, seed.ExitCode);
        }

        public HttpResponseMessage Send(string verb, string route, string body = null, string origin = ORIGIN)
        {
            var request = new HttpRequestMessage(new HttpMethod(verb), _baseAddress + route);
            if (origin != null)
            {
                request.Headers.Add("Origin", origin);
            }
            if (body != null)
            {
                request.Content = new StringContent(body, Encoding.UTF8, "application/json");
            }
            return _client.SendAsync(request).Result;
        }

        public int Status(string verb, string route, string body = null)
        {
            return (int)Send(verb, route, body).StatusCode;
        }

        public JToken Get(string route)
        {
            return Json(Send("GET", "v1/" + route));
        }

        public JToken Post(string route, object body)
        {
            // A string body is sent unchanged, so "" posts an empty body; any other object is
            // serialized to JSON.
            return Json(Send("POST", "v1/" + route, body as string ?? JObject.FromObject(body).ToString()));
        }

        public static JToken Json(HttpResponseMessage response)
        {
            Assert.Equal(200, (int)response.StatusCode);
            return JToken.Parse(response.Content.ReadAsStringAsync().Result);
        }

        private static string FindRoot()
        {
            // Each step up takes the parent directory until stubs is found.
            var directory = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(directory, "stubs")))
            {
                directory = Path.GetDirectoryName(directory);
            }
            return directory;
        }
    }

    /// <summary>
    /// Binds the "Service" collection name to ServiceFixture, so xUnit creates one fixture for
    /// every class marked with that collection.
    /// </summary>
    [CollectionDefinition("Service")]
    public class ServiceCollection : ICollectionFixture<ServiceFixture>
    {
    }
}
