/*
 * Wraps another settings reader so that each key is read from it once and then served from a
 * dictionary for the life of the instance. Each getter passes its own method name as the key, and
 * the inner reader's method as the delegate, to Cached. Cached reads only on a miss and stores the
 * result. Values never expire, so a change in the underlying store after the first read is not
 * seen through this instance.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Enums;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Settings;

namespace Intel.DSA.CommonCore.Controllers.Computer
{
    /// <summary>
    /// Reads each setting once from the settings it is given and keeps it
    /// </summary>
    public class CachedSettingsController : ISettingsRead
    {
        private readonly ISettingsRead _settings;
        /// <summary>
        /// Holds boxed results keyed by getter name or hidden-list name; it is also the lock
        /// object.
        /// </summary>
        private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

        public CachedSettingsController(ISettingsRead settings)
        {
            _settings = settings;
        }

        public string GetDsaDataDirectory() => Cached(nameof(GetDsaDataDirectory), _settings.GetDsaDataDirectory);
        public NotificationFrequencyEnum GetNotificationFrequency() => Cached(nameof(GetNotificationFrequency), _settings.GetNotificationFrequency);
        public bool GetAutoDownload() => Cached(nameof(GetAutoDownload), _settings.GetAutoDownload);
        public bool GetBetaOptIn() => Cached(nameof(GetBetaOptIn), _settings.GetBetaOptIn);
        public string GetDownloadsDirectory() => Cached(nameof(GetDownloadsDirectory), _settings.GetDownloadsDirectory);
        public LanguageSetting GetLanguageSetting() => Cached(nameof(GetLanguageSetting), _settings.GetLanguageSetting);
        public UserLanguage GetSystemDefaultLanguage() => Cached(nameof(GetSystemDefaultLanguage), _settings.GetSystemDefaultLanguage);
        public bool GetDataEnvironmentFlag() => Cached(nameof(GetDataEnvironmentFlag), _settings.GetDataEnvironmentFlag);
        public SourceEnvironment GetSourceEnvironment() => Cached(nameof(GetSourceEnvironment), _settings.GetSourceEnvironment);
        public bool GetDisableAutoSelfUpdate() => Cached(nameof(GetDisableAutoSelfUpdate), _settings.GetDisableAutoSelfUpdate);
        public bool GetOverrideIntelDetection() => Cached(nameof(GetOverrideIntelDetection), _settings.GetOverrideIntelDetection);
        public List<DateTime> GetRefreshTimes() => Cached(nameof(GetRefreshTimes), _settings.GetRefreshTimes);
        /// <summary>
        /// The list name itself is the key, so each hidden list is cached on its own.
        /// </summary>
        public List<HiddenItem> GetHiddenItems(string listName) => Cached(listName, () => _settings.GetHiddenItems(listName));

        private T Cached<T>(string name, Func<T> read)
        {
            // The read runs inside the lock, so two threads asking for the same key at once cause
            // a single read. A slow read blocks every other getter until it finishes.
            lock (_cache)
            {
                if (!_cache.TryGetValue(name, out var value))
                {
                    // If read throws, nothing is stored and the next call tries again.
                    value = read();
                    _cache[name] = value;
                }
                // The cast unboxes stored value types back to their type, e.g. a stored true back
                // to bool.
                return (T)value;
            }
        }
    }
}
