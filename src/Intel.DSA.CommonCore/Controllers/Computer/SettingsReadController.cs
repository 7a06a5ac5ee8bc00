/*
 * Turns values under one HKLM key into typed settings. Strings come through GetString, flags
 * through GetBool and enums through GetEnum, and the two lists are parsed from JSON text. Each of
 * these falls back to a default when the value is absent. The data directory and the system
 * language come from the machine, not the registry.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Settings;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Reads the settings from the registry (HKLM\SOFTWARE\Intel\DSA); an absent value gives its default
    /// </summary>
    public class SettingsReadController : BaseRegistryController, ISettingsRead
    {
        public const string DSA_KEY = @"SOFTWARE\Intel\DSA";

        /// <summary>
        /// Under CommonApplicationData, usually C:\ProgramData, giving e.g.
        /// C:\ProgramData\Intel\DSA; Logging also builds its Logs folder from this field.
        /// </summary>
        public static readonly string DsaDataDirectory =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Intel", "DSA");

        public string GetDsaDataDirectory()
        {
            return DsaDataDirectory;
        }

        public NotificationFrequencyEnum GetNotificationFrequency()
        {
            return GetEnum("NotificationFrequency", NotificationFrequencyEnum.Weekly);
        }

        public bool GetAutoDownload()
        {
            return GetBool("AutoDownload");
        }

        public bool GetBetaOptIn()
        {
            return GetBool("BetaOptIn");
        }

        public string GetDownloadsDirectory()
        {
            // Only a missing value falls back to the Downloads subfolder; an empty string stored
            // there is returned as is.
            return GetString("DownloadsDirectory") ?? Path.Combine(DsaDataDirectory, "Downloads");
        }

        public LanguageSetting GetLanguageSetting()
        {
            return GetEnum("LanguageSetting", LanguageSetting.SystemDefault);
        }

        public UserLanguage GetSystemDefaultLanguage()
        {
            // "pt-BR" splits into "pt" and "BR"; a neutral name such as "en" gives one part, so
            // the country passed is null.
            var culture = CultureInfo.InstalledUICulture.Name.Split('-');
            return Localization.GetUserLanguageFromUriPath(culture[0], culture.Length > 1 ? culture[1] : null);
        }

        public bool GetDataEnvironmentFlag()
        {
            return GetBool("DataEnvironmentFlag");
        }

        public SourceEnvironment GetSourceEnvironment()
        {
            return GetEnum("SourceEnvironment", SourceEnvironment.Production);
        }

        public bool GetDisableAutoSelfUpdate()
        {
            return GetBool("DisableAutoSelfUpdate");
        }

        public bool GetOverrideIntelDetection()
        {
            return GetBool("OverrideIntelDetection");
        }

        public List<DateTime> GetRefreshTimes()
        {
            // A missing value parses "[]" into an empty list, while malformed JSON makes
            // JsonConvert throw.
            return JsonConvert.DeserializeObject<List<DateTime>>(GetString("RefreshTimes") ?? "[]");
        }

        public List<HiddenItem> GetHiddenItems(string listName)
        {
            return JsonConvert.DeserializeObject<List<HiddenItem>>(GetString(listName) ?? "[]");
        }

        protected string GetString(string valueName)
        {
            return GetValue(RegistryHive.LocalMachine, DSA_KEY, valueName)?.ToString();
        }

        private bool GetBool(string valueName)
        {
            var value = GetValue(RegistryHive.LocalMachine, DSA_KEY, valueName);
            // Convert.ToInt32 takes a DWORD or numeric text, so 1 gives true, 0 gives false and an
            // absent value false; non-numeric text throws FormatException.
            return value != null && Convert.ToInt32(value) != 0;
        }

        private T GetEnum<T>(string valueName, T defaultValue) where T : struct
        {
            // Enum.TryParse accepts a member name such as "Daily" or its number; a null or
            // unparsable string gives defaultValue.
            return Enum.TryParse(GetString(valueName), out T value) ? value : defaultValue;
        }
    }
}
