/*
 * Contracts for settings, logging, telemetry, localization and the registry, so callers can be
 * given other implementations. SettingsReadController and CachedSettingsController both implement
 * ISettingsRead, and the cached one wraps another ISettingsRead.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Models.Settings;
using Microsoft.Win32;

namespace Intel.DSA.CommonCore.Interfaces
{
    public interface ISettingsRead
    {
        string GetDsaDataDirectory();
        NotificationFrequencyEnum GetNotificationFrequency();
        bool GetAutoDownload();
        bool GetBetaOptIn();
        string GetDownloadsDirectory();
        LanguageSetting GetLanguageSetting();
        UserLanguage GetSystemDefaultLanguage();
        bool GetDataEnvironmentFlag();
        SourceEnvironment GetSourceEnvironment();
        bool GetDisableAutoSelfUpdate();
        bool GetOverrideIntelDetection();
        List<DateTime> GetRefreshTimes();
        /// <summary>
        /// listName picks which stored list is read; the cached reader also uses it as its cache
        /// key.
        /// </summary>
        List<HiddenItem> GetHiddenItems(string listName);
    }

    /// <summary>
    /// Adds a setter for each writable setting; the directories, system language and the remaining
    /// flags have none here.
    /// </summary>
    public interface ISettings : ISettingsRead
    {
        void SetNotificationFrequency(NotificationFrequencyEnum frequency);
        void SetAutoDownload(bool autoDownload);
        void SetBetaOptIn(bool betaOptIn);
        void SetLanguageSetting(LanguageSetting languageSetting);
        void SetSourceEnvironment(SourceEnvironment sourceEnvironment);
        void SetOverrideIntelDetection(bool overrideIntelDetection);
        /// <summary>
        /// SettingsReadController reads this list back from JSON text.
        /// </summary>
        void SetRefreshTimes(List<DateTime> refreshTimes);
        void SetHiddenItems(string listName, List<HiddenItem> hiddenItems);
    }

    public interface ILogging
    {
        void TraceError(string message, Type type, string method = null);
        void TraceError(Exception exception, Type type, string method = null);
    }

    public interface ITelemetry
    {
        void RecordException(Exception exception, Type type, bool fromIntegrationBridge = false, string method = null);
        /// <summary>
        /// True when the user consented to the Intel Computing Improvement Program.
        /// </summary>
        bool GetOptIn();
    }

    public interface ILocalization
    {
        void SetThreadCulture(UserLanguage userLanguage);
        UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage);
    }

    public interface IRegistry
    {
        /// <summary>
        /// Only reading is part of this contract, though BaseRegistryController also writes, checks
        /// keys and lists subkeys.
        /// </summary>
        object GetValue(RegistryHive hive, string keyPath, string valueName);
    }
}
