/*
 * Keeps the hidden-item lists in settings. SetHiddenStatus, shared with HiddenMessagesController,
 * parses the id, flag and day count, then removes the item and any expired entries from the named
 * list. When hiding, it re-adds the item with an end time and then saves the list.
 * SetUpdateHiddenStatus applies this to the HiddenUpdates list and formats the end for the user.
 */
using System;
using DSAClientCore.Controllers.Computer;
using DSAClientCore.Interfaces;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Global;
using Intel.DSA.CommonCore.Interfaces;
using Intel.DSA.CommonCore.Models.Settings;

namespace DSAClientCore.Controllers
{
    public class HiddenUpdatesController : IHiddenUpdates
    {
        public const string HIDDEN_UPDATES = "HiddenUpdates";
        public const int INVALID_DATA_ERROR = 1;

        private readonly ISettings _settings = new SettingsController();

        /// <summary>
        /// Hides an update for a number of days, or shows it again
        /// </summary>
        /// <param name="hiddenUntil">The end of the hiding, as a date in the user's language</param>
        /// <returns>0, or INVALID_DATA_ERROR when the id, flag or duration doesn't parse</returns>
        public int SetUpdateHiddenStatus(string updateId, string hidden, string duration, UserLanguage userLanguage, out string hiddenUntil)
        {
            var errorCode = SetHiddenStatus(_settings, HIDDEN_UPDATES, updateId, hidden, duration, out var until);
            // Empty when the item was shown again or the input was rejected.
            hiddenUntil = until?.ToLocalTime().ToString("d", Localization.GetCultureInfo(userLanguage)) ?? string.Empty;
            return errorCode;
        }

        internal static int SetHiddenStatus(ISettings settings, string listName, string itemId, string hidden, string duration, out DateTime? hiddenUntil)
        {
            hiddenUntil = null;
            // All three must parse, for example itemId "12", hidden "true" in any case, and
            // duration "30"; otherwise nothing is read or saved.
            if (!int.TryParse(itemId, out var id) || !bool.TryParse(hidden, out var isHidden) || !int.TryParse(duration, out var days))
            {
                return INVALID_DATA_ERROR;
            }

            var hiddenItems = settings.GetHiddenItems(listName);
            // Dropping any old entry for this id keeps at most one entry per id, and every entry
            // whose end has passed is pruned as well.
            hiddenItems.RemoveAll(item => item.Id == id || item.HiddenUntil <= DateTime.UtcNow);
            if (isHidden)
            {
                // The end is in UTC. A duration of "0" or less gives an end at or before now, so
                // the entry is pruned on the next call.
                hiddenUntil = DateTime.UtcNow.AddDays(days);
                hiddenItems.Add(new HiddenItem { Id = id, HiddenUntil = hiddenUntil.Value });
            }
            settings.SetHiddenItems(listName, hiddenItems);
            return 0;
        }
    }
}
