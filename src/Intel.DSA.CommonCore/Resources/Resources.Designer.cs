//------------------------------------------------------------------------------
// Strongly-typed access to the strings of Resources.resx
//------------------------------------------------------------------------------

using System.Globalization;
using System.Resources;

namespace Intel.DSA.CommonCore.Resources
{
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("Intel.DSA.CommonCore.Resources.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string DsaUrl => ResourceManager.GetString("DsaUrl", Culture);

        internal static string DsaBetaUrl => ResourceManager.GetString("DsaBetaUrl", Culture);
    }
}
