//------------------------------------------------------------------------------
// Strongly-typed access to the strings of Resources.resx
//------------------------------------------------------------------------------

using System.Globalization;
using System.Resources;

namespace DSARestService.Resources
{
    internal class Resources
    {
        private static ResourceManager _resourceManager;

        internal static ResourceManager ResourceManager =>
            _resourceManager ?? (_resourceManager = new ResourceManager("DSARestService.Resources.Resources", typeof(Resources).Assembly));

        internal static CultureInfo Culture { get; set; }

        internal static string NotificationFrequency_Never => ResourceManager.GetString("NotificationFrequency_Never", Culture);

        internal static string NotificationFrequency_Immediate => ResourceManager.GetString("NotificationFrequency_Immediate", Culture);

        internal static string NotificationFrequency_Daily => ResourceManager.GetString("NotificationFrequency_Daily", Culture);

        internal static string NotificationFrequency_Weekly => ResourceManager.GetString("NotificationFrequency_Weekly", Culture);

        internal static string Settings_DefaultLanguageText => ResourceManager.GetString("Settings_DefaultLanguageText", Culture);
    }
}
