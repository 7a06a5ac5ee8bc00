/*
 * Accepts only API version "v1", compared exactly and with case.
 */
namespace DSAClientCore.Controllers
{
    public class VersionController
    {
        private const string SUPPORTED_VERSION = "v1";

        public bool ValidVersion(string version)
        {
            return version == SUPPORTED_VERSION;
        }
    }
}
