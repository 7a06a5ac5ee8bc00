/*
 * Gives the version of this assembly and the build-kind checks, and adds a list-joining extension
 * for log messages.
 */
using System;
using System.Collections.Generic;
using Intel.DSA.CommonCore.Controllers;

namespace Intel.DSA.CommonCore.Helpers
{
    public static class Common
    {
        /// <summary>
        /// Read from this library's assembly metadata on each access.
        /// </summary>
        public static Version DsaVersion => typeof(Common).Assembly.GetName().Version;

        public static string DsaVersionString => DsaVersion.ToString();

        public static bool IsProdBuild()
        {
            // A new BuildKindController is created for each call.
            return new BuildKindController().IsProdBuild();
        }

        public static bool IsBetaBuild()
        {
            return new BuildKindController().IsBetaBuild();
        }

        public static bool IsDevBuild()
        {
            return new BuildKindController().IsDevBuild();
        }

        /// <summary>
        /// The items of a list on one line, for logging
        /// </summary>
        public static string FlattenList<T>(this IEnumerable<T> list)
        {
            // Each item's ToString is joined, e.g. [1, 2, 3] gives "1, 2, 3"; an empty list gives
            // "".
            return string.Join(", ", list);
        }
    }
}
