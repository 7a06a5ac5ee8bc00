/*
 * Checks how the service's HTTP front end answers requests by path, verb, version and Origin
 * header, through the shared service fixture. It covers the test image served with no Origin, the
 * CORS preflight for the fixture's origin, refusal of any other origin, status codes for unknown
 * routes and verbs, ping's input checks and the self-update route's refusal. The last test adds
 * two certificates to machine stores and checks that the certificate controller removes both.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Xunit;

namespace DSARestService.Tests
{
    [Collection("Service")]
    public class RequestPathTests
    {
        private readonly ServiceFixture _service;

        public RequestPathTests(ServiceFixture service)
        {
            _service = service;
        }

        [Fact]
        public void TestPngIsServedWithoutOrigin()
        {
            // Passing null makes Send omit the Origin header, so this route must not require one.
            var response = _service.Send("GET", "test.png", origin: null);

            Assert.Equal(200, (int)response.StatusCode);
            Assert.Equal("image/png", response.Content.Headers.ContentType.MediaType);
            // The first four bytes are the PNG file signature, showing image bytes rather than an
            // error page.
            Assert.Equal(new byte[] { 0x89, 0x50, 0x4E, 0x47 }, response.Content.ReadAsByteArrayAsync().Result.Take(4));
        }

        [Fact]
        public void PreflightAnswersTheProductPageAndOtherOriginsAreRefused()
        {
            // Send adds the fixture's default origin, so this preflight comes from the allowed
            // page.
            var preflight = _service.Send("OPTIONS", "v1/ping");

            Assert.Equal(200, (int)preflight.StatusCode);
            Assert.Equal(ServiceFixture.ORIGIN, preflight.Headers.GetValues("Access-Control-Allow-Origin").Single());
            // This header answers the browser's check before a public page may reach a loopback
            // address.
            Assert.Equal("true", preflight.Headers.GetValues("Access-Control-Allow-Private-Network").Single());
            Assert.Contains("OPTIONS", preflight.Headers.GetValues("Access-Control-Allow-Methods").Single());
            // A valid ping from any other origin is refused with 403.
            Assert.Equal(403, (int)_service.Send("GET", "v1/ping?id=1", origin: "https://www.example.com").StatusCode);
        }

        [Fact]
        public void PingDoublesItsIdAndRefusesAMissingOrInvalidId()
        {
            // Ping answers its id doubled: 21 gives 42.
            Assert.Equal(42, (int)_service.Get("ping?id=21")["id"]);
            Assert.Equal(400, _service.Status("GET", "v1/ping"));
            Assert.Equal(400, _service.Status("GET", "v1/ping?id=x"));
        }

        [Fact]
        public void UnknownMethodsVerbsAndVersionsAreRefused()
        {
            // An unknown route and a wrong verb both give 405, while an unknown version prefix
            // gives 404.
            Assert.Equal(405, _service.Status("GET", "v1/nothing"));
            Assert.Equal(405, _service.Status("POST", "v1/ping?id=1", ""));
            Assert.Equal(404, _service.Status("GET", "v9/ping?id=1"));
        }

        [Fact]
        public void SelfUpdateUpdateAnswersWhySelfUpdateIsNotDone()
        {
            // Post sends the string "" as an empty body and asserts 200, so the refusal is carried
            // in success and reason.
            var result = _service.Post("selfupdate/update", "");

            Assert.False((bool)result["success"]);
            Assert.NotNull(result["reason"]);
        }

        [Fact]
        public void RemoveCertificatesRemovesTheLegacyCertificates()
        {
            // Self-signed certificates named as the legacy ones
            var sslCertificate = new X509Certificate2(Convert.FromBase64String(
                "MIIBjzCCATWgAwIBAgIUXNPY8s/TNs+qI+cWEeumoP7ZcwkwCgYIKoZIzj0EAwIwHTEbMBkGA1UEAwwSZHNhbG9jYWwuaW50ZWwuY29tMB4XDTI2MTIxMTAwMDEzN1oXDTM2MTIwODAwMDEzN1owHTEbMBkGA1UEAwwSZHNhbG9jYWwuaW50ZWwuY29tMFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEN+j9YCHqJFOvXN9MMo6bx9qagy7ziZXrPMOz6x3DqQmIGVoz6qQN8RhXUjlaRF/R0h1JTAJUBOWt1kzOORB8BqNTMFEwHQYDVR0OBBYEFIeHJFluN/QQsT4DhFtoDBq7m11dMB8GA1UdIwQYMBaAFIeHJFluN/QQsT4DhFtoDBq7m11dMA8GA1UdEwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDSAAwRQIhAOjJidOzfxLJjdQHh5R0VnvfiYktExkjkMpeJg1AReENAiAVpcIKIc+l+kcIEEbZb+UQxEqnz3l0sm0b2t3VEIav9Q=="));
            var rootCertificate = new X509Certificate2(Convert.FromBase64String(
                "MIIBgTCCASegAwIBAgIUE4KK2NapWeN6b4Tl0cI7un7vaWkwCgYIKoZIzj0EAwIwFjEUMBIGA1UEAwwLRFNBIFJvb3QgQ0EwHhcNMjYxMjExMDAwMTM3WhcNMzYxMjA4MDAwMTM3WjAWMRQwEgYDVQQDDAtEU0EgUm9vdCBDQTBZMBMGByqGSM49AgEGCCqGSM49AwEHA0IABFV2dtOf3eGoZKuXpEitJImcswXUpOOZSOvyBkk4B9K1j69udXdB7JaF5KLiQzvRyqup96KkmsgY0hcC2Bm6YZ2jUzBRMB0GA1UdDgQWBBSRjMIhPbo1jyiY6+7yTFO92M4AwzAfBgNVHSMEGDAWgBSRjMIhPbo1jyiY6+7yTFO92M4AwzAPBgNVHRMBAf8EBTADAQH/MAoGCCqGSM49BAMCA0gAMEUCIQDhA8kioAWhTkA7zGvy7ebZt3u2u58//Jn/jszw+XNNFAIgNBkIK1u+95MwipuRGkbHOF++0hbaQURuDMcxw3fSBkY="));
            // Both certificates go into LocalMachine stores, which needs the rights to write
            // there.
            AddCertificate(StoreName.TrustedPeople, sslCertificate);
            AddCertificate(StoreName.Root, rootCertificate);

            new SslCertificateController().RemoveCertificates();

            // Find matches by subject name with validOnly false, so untrusted certificates still
            // count.
            Assert.Empty(Find(StoreName.TrustedPeople, "dsalocal.intel.com"));
            Assert.Empty(Find(StoreName.Root, "DSA Root CA"));
        }

        private static void AddCertificate(StoreName storeName, X509Certificate2 certificate)
        {
            // Each helper opens and closes its own store, so nothing stays open between the add,
            // the removal and the search.
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadWrite);
            store.Add(certificate);
            store.Close();
        }

        private static X509Certificate2Collection Find(StoreName storeName, string subjectName)
        {
            var store = new X509Store(storeName, StoreLocation.LocalMachine);
            store.Open(OpenFlags.ReadOnly);
            var certificates = store.Certificates.Find(X509FindType.FindBySubjectName, subjectName, false);
            store.Close();
            return certificates;
        }
    }
}
