/*
 * Converts between UserLanguage and the language setting, .NET cultures, and language and country
 * codes. Culture lookup indexes a name array by the enum's number, so the array order is tied to
 * UserLanguage. Code pairs map first through special cases for Portuguese and Chinese, then by
 * matching enum member names.
 */
using System;
using System.Globalization;
using System.Threading;
using Intel.DSA.Common.Rules.Enums;
using Intel.DSA.CommonCore.Enums;

namespace Intel.DSA.CommonCore.Global
{
    public static class Localization
    {
        // Indexed by UserLanguage; UnknownLanguage falls back to English
        private static readonly string[] _cultureNames =
        {
            "en-US", "en-US", "fr-FR", "de-DE", "es-ES", "id-ID", "pt-BR", "ja-JP", "th-TH", "vi-VN", "ko-KR", "zh-CN", "zh-TW"
        };

        public static CultureInfo GetCultureInfo(UserLanguage userLanguage)
        {
            // The enum value is used as the array index; a value beyond the 13 names throws
            // IndexOutOfRangeException.
            return CultureInfo.GetCultureInfo(_cultureNames[(int)userLanguage]);
        }

        public static void SetThreadCulture(UserLanguage userLanguage)
        {
            var culture = GetCultureInfo(userLanguage);
            Thread.CurrentThread.CurrentCulture = culture;
            // Setting both cultures makes formatting and resource lookup on this thread follow the
            // same language.
            Thread.CurrentThread.CurrentUICulture = culture;
        }

        /// <summary>
        /// The language of the page, from the language and country in its address (e.g. "pt" and "br")
        /// </summary>
        public static UserLanguage GetUserLanguageFromUriPath(string language, string country)
        {
            language = (language ?? string.Empty).ToLowerInvariant();
            country = (country ?? string.Empty).ToLowerInvariant();
            switch (language)
            {
                // Every "pt" maps to PtBr, whatever the country.
                case "pt":
                    return UserLanguage.PtBr;
                case "zh":
                    // "zh" with "tw" or "hk" gives ZhTw; any other country, or none, gives ZhCn.
                    return country == "tw" || country == "hk" ? UserLanguage.ZhTw : UserLanguage.ZhCn;
                default:
                    // Matches the code against member names ignoring case, so "fr" gives Fr and
                    // "xx" gives UnknownLanguage.
                    var name = Array.Find(Enum.GetNames(typeof(UserLanguage)),
                        n => n.Equals(language, StringComparison.OrdinalIgnoreCase));
                    return name == null ? UserLanguage.UnknownLanguage : (UserLanguage)Enum.Parse(typeof(UserLanguage), name);
            }
        }

        public static UserLanguage GetUserLanguageFromLanguageSetting(LanguageSetting languageSetting, UserLanguage systemDefaultLanguage)
        {
            // Relies on LanguageSetting members after SystemDefault having the same numbers as
            // UserLanguage.
            return languageSetting == LanguageSetting.SystemDefault ? systemDefaultLanguage : (UserLanguage)(int)languageSetting;
        }
    }
}
