/*
 * Deletes leftover certificates from the local machine's certificate stores. From TrustedPeople it
 * removes those matching a fixed thumbprint and those whose subject name matches SSL_CERT_NAME.
 * From Root it removes those matching the legacy root CA subject name. Each store is opened
 * read-write, emptied of matches and closed in turn, and any exception is only logged, so
 * RemoveCertificates does not throw to its caller.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Intel.DSA.CommonCore.Global;

namespace DSARestService
{
    public class SslCertificateController
    {

        private const string LEGACY_CERT_THUMBPRINT = "91259F6FDFD393892F845FE6DA04875F4EACBFD3";
        private const string LEGACY_ROOT_CA_CERT_NAME = "DSA Root CA";
        private const string SSL_CERT_NAME = "dsalocal.intel.com";

        public void RemoveCertificates()
        {
            try
            {
                var trustedPeopleStore = new X509Store(StoreName.TrustedPeople, StoreLocation.LocalMachine);

                trustedPeopleStore.Open(OpenFlags.ReadWrite);

                // validOnly is false, so expired or untrusted certificates match too. Find returns
                // a new collection, so removing from the store inside the loop does not disturb
                // the iteration.
                var foundCertificates = trustedPeopleStore.Certificates.Find(X509FindType.FindByThumbprint, LEGACY_CERT_THUMBPRINT, false);
                foreach (var cert in foundCertificates)
                {
                    Logging.TraceInformation("Removing certificate " + cert.FriendlyName, GetType());

                    trustedPeopleStore.Remove(cert);
                }

                // Runs while TrustedPeople is still open read-write, before Close below.
                RemoveSslCertificate(trustedPeopleStore);

                trustedPeopleStore.Close();

                var rootStore = new X509Store(StoreName.Root, StoreLocation.LocalMachine);

                rootStore.Open(OpenFlags.ReadWrite);

                foundCertificates = rootStore.Certificates.Find(X509FindType.FindBySubjectName, LEGACY_ROOT_CA_CERT_NAME, false);
                foreach (var cert in foundCertificates)
                {
                    Logging.TraceInformation("Removing certificate " + cert.FriendlyName, GetType());

                    rootStore.Remove(cert);
                }

                rootStore.Close();
            }
            catch (Exception ex)
            {
                Logging.TraceError(ex, GetType());
            }
        }

        private void RemoveSslCertificate(X509Store trustedPeopleStore)
        {
            var foundCertificates = trustedPeopleStore.Certificates.Find(X509FindType.FindBySubjectName, SSL_CERT_NAME, false);
            foreach (var cert in foundCertificates)
            {
                Logging.TraceInformation("Removing certificate " + cert.FriendlyName, GetType());

                trustedPeopleStore.Remove(cert);
            }
        }
    }
}
