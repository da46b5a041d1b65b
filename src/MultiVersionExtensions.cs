/*
 * Picks the index of the newest version string in a list. Each string is reduced to its last
 * space-separated word, and that word's first two dot-separated parts are compared as numbers,
 * major before minor. Null or blank entries are skipped, later parts are ignored, and on a tie the
 * earlier index wins.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    public static class MultiVersionExtensions
    {
        /// <summary>
        ///     Finds the index of the latest version
        /// </summary>
        /// <param name="versionString">
        ///     Sample: "Md 3, 1.0.0.15", "5.0 SP1, 5.0.10", "5.0 SP1, 5.0.15.10", "3.0 SP1, 3.0.10",
        ///     "3.0 SP1, 3.0.15.10", "6.3.2, 6.3.4.10", etc.
        /// </param>
        /// <returns> Version Index</returns>
        public static int LatestVersionIndex(this string[] versionString)
        {
            // With zero or one string the answer is index 0 without any parsing.
            if (versionString.Length <= 1)
            {
                return 0;
            }

            var splitter = new[] {" "};
            string[] finalVersionStrings = new string[versionString.Length];
            for (int i = 0; i < versionString.Length; i++)
            {
                // For "5.0 SP1, 5.0.10" the last word is "5.0.10", so the leading product label is
                // ignored.
                string[] words = versionString[i].Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                finalVersionStrings[i] = words.Last();
            }

            return GetLatestVersionIndex(finalVersionStrings);
        }

        public static int LatestVersionIndex(this List<string> versionString)
        {
            if (versionString.Count <= 1)
            {
                return 0;
            }

            var splitter = new[] { " " };
            List<string> finalVersionStrings =new List<string>();
            for (int i = 0; i < versionString.Count; i++)
            {
                // Null or blank strings become null placeholders, so the indexes stay aligned with
                // the input list.
                if (!string.IsNullOrWhiteSpace(versionString[i]))
                {
                    string[] words = versionString[i].Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    finalVersionStrings.Add(words.Last());
                }
                else
                {
                    finalVersionStrings.Add(null);
                }
            }
            return GetLatestVersionIndex(finalVersionStrings);
        }

        private static int GetLatestVersionIndex(IList<string> versions)
        {
            if (versions.Count <= 0)
            {
                return 0;
            }

            var majorVersions = new string[versions.Count];
            var minorVersions = new string[versions.Count];
            var split = new[] {"."};
            for (int i = 0; i < versions.Count; i++)
            {
                var versionArray = versions[i]?.Split(split, StringSplitOptions.RemoveEmptyEntries);
                majorVersions[i] = versionArray?[0];
                minorVersions[i] = versionArray?[1];
            }

            var biggestMajor = -1;
            var biggestMinor = -1;
            var index = 0;
            for (var i = 0; i < majorVersions.Length; i++)
            {
                // Null placeholders never win. If every entry is null, index 0 is returned.
                if (majorVersions[i] == null)
                {
                    continue;
                }

                var major = Convert.ToInt16(majorVersions[i]);
                var minor = Convert.ToInt16(minorVersions[i]);
                if (major > biggestMajor)
                {
                    index = i;
                    biggestMajor = major;
                    biggestMinor = minor;
                }
                else if (major == biggestMajor && minor > biggestMinor)
                {
                    index = i;
                    biggestMinor = minor;
                }
            }

            return index;
        }
    }
}
