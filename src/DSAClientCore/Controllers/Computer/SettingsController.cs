/*
 * Writes the client's settings as values under DSA_KEY in HKLM, beside the reading side inherited
 * from SettingsReadController. Every setter goes through SetString or SetBool. Enums are stored as
 * their member names, flags as integers 1 or 0, and lists as JSON strings, so the read side must
 * parse the same forms.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.CommonCore.Controllers.Computer;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Settings;
using Microsoft.Win32;
using Newtonsoft.Json;

namespace DSAClientCore.Controllers.Computer
{
    /// <summary>
    /// Reads and writes the settings in the registry (HKLM\SOFTWARE\Intel\DSA)
    /// </summary>
    public class SettingsController : SettingsReadController, ISettings
    {
        public void SetNotificationFrequency(NotificationFrequencyEnum frequency)
        {
            SetString("NotificationFrequency", frequency.ToString());
        }

        public void SetAutoDownload(bool autoDownload)
        {
            SetBool("AutoDownload", autoDownload);
        }

        public void SetBetaOptIn(bool betaOptIn)
        {
            SetBool("BetaOptIn", betaOptIn);
        }

        public void SetLanguageSetting(LanguageSetting languageSetting)
        {
            SetString("LanguageSetting", languageSetting.ToString());
        }

        public void SetSourceEnvironment(SourceEnvironment sourceEnvironment)
        {
            SetString("SourceEnvironment", sourceEnvironment.ToString());
        }

        public void SetOverrideIntelDetection(bool overrideIntelDetection)
        {
            SetBool("OverrideIntelDetection", overrideIntelDetection);
        }

        public void SetRefreshTimes(List<DateTime> refreshTimes)
        {
            // The refresh times are stored as one JSON array; SessionController reads them back
            // through GetRefreshTimes to count the refreshes in the past day.
            SetString("RefreshTimes", JsonConvert.SerializeObject(refreshTimes));
        }

        public void SetHiddenItems(string listName, List<HiddenItem> hiddenItems)
        {
            // listName is the registry value name itself, so "HiddenUpdates" and "HiddenMessages"
            // are kept as separate values.
            SetString(listName, JsonConvert.SerializeObject(hiddenItems));
        }

        private void SetString(string valueName, string value)
        {
            SetValue(RegistryHive.LocalMachine, DSA_KEY, valueName, value);
        }

        private void SetBool(string valueName, bool value)
        {
            // true is stored as 1 and false as 0.
            SetIntvalue(RegistryHive.LocalMachine, DSA_KEY, valueName, value ? 1 : 0);
        }
    }
}
