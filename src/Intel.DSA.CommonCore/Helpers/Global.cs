/*
 * Code that takes the interfaces can use these shared objects, while tests pass their own
 * implementations. Each wrapper holds no state of its own.
 */
using System;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;

namespace Intel.DSA.CommonCore.Helpers
{
    /// <summary>
    /// The service's logging, telemetry, localization and registry as instances; each forwards to the static class of the same name
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// All four are created once, when the class is first used, and shared by every caller.
        /// </summary>
        public static ILogging Logging { get; } = new LoggingInstance();
        public static ITelemetry Telemetry { get; } = new TelemetryInstance();
        public static ILocalization Localization { get; } = new LocalizationInstance();
        /// <summary>
        /// The registry object is the real BaseRegistryController, so reads through it reach the
        /// machine's registry.
        /// </summary>
        public static IRegistry Registry { get; } = new BaseRegistryController();

        private class LoggingInstance : ILogging
        {
            public void TraceError(string message, Type type, string method = null)
            {
                // Supplies the static Logging class's log file and console output behind ILogging.
                CommonCore.Global.Logging.TraceError(message, type, method);
            }

            public void TraceError(Exception exception, Type type, string method = null)
            {
                CommonCore.Global.Logging.TraceError(exception, type, method);
            }
        }

        private class TelemetryInstance : ITelemetry
        {
            public void RecordException(Exception exception, Type type, bool fromIntegrationBridge = false, string method = null)
            {
                // The static Telemetry class writes the exception to the log under the initiator
                // name "IntegrationBridge" or "Ui".
                CommonCore.Global.Telemetry.RecordException(exception, type, fromIntegrationBridge, method);
            }

            public bool GetOptIn()
            {
                // True only when the ICIP Consent value is present and equals 1.
                return CommonCore.Global.Telemetry.GetOptIn();
            }
        }

        private class LocalizationInstance : ILocalization
        {
            public void SetThreadCulture(UserLanguage userLanguage)
            {
                CommonCore.Global.Localization.SetThreadCulture(userLanguage);
            }

            public UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage)
            {
                // SystemDefault gives systemDefaultLanguage; any other setting is cast to
                // UserLanguage by number.
                return CommonCore.Global.Localization.GetUserLanguageFromLanguageSetting(languageSetting, systemDefaultLanguage);
            }
        }
    }
}
