using System;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Global
{
    /// <summary>
    /// Records exceptions in the log; nothing is sent off this PC
    /// </summary>
    public static class Telemetry
    {
        public const string ICIP_KEY = @"SOFTWARE\Intel\SUR\ICIP";

        public static void RecordException(Exception exception, Type type, bool fromIntegrationBridge = false, string method = null)
        {
            var initiator = fromIntegrationBridge ? "IntegrationBridge" : "Ui";
            Logging.TraceError($"Telemetry ({initiator}) {exception.GetType().Name}: {exception.Message}", type, method);
        }

        /// <summary>
        /// The consent to the Intel Computing Improvement Program
        /// </summary>
        public static bool GetOptIn()
        {
            var consent = Helpers.Global.Registry.GetValue(RegistryHive.LocalMachine, ICIP_KEY, "Consent");
            return consent != null && Convert.ToInt32(consent) == 1;
        }
    }
}
