using System;
using System.Collections.Generic;
using System.Linq;

namespace BrimerelFisher.Xcalibur.AppLibManager
{
    public static class MultiVersionExtensions
    {
        /// <summary>
        ///     Find version in descending order
        /// </summary>
        /// <param name="versionString">
        ///     Sample: "Md 3, 1.0.0.15", "5.0 SP1, 5.0.10", "5.0 SP1, 5.0.15.10", "3.0 SP1, 3.0.10",
        ///     "3.0 SP1, 3.0.15.10", "6.3.2, 6.3.4.10", etc.
        /// </param>
        /// <returns> Version Index</returns>
        public static int LatestVersionIndex(this string[] versionString)
        {
            if (versionString.Length <= 1)
            {
                return 0;
            }

            var splitter = new[] {" "};
            string[] finalVersionStrings = new string[versionString.Length];
            for (int i = 0; i < versionString.Length; i++)
            {
                string[] removedSpaces = versionString[i].Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                string last = removedSpaces.Last();
                finalVersionStrings[i] = last;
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
                if (!string.IsNullOrWhiteSpace(versionString[i]))
                {
                    string[] removedSpaces = versionString[i].Split(splitter, StringSplitOptions.RemoveEmptyEntries);
                    string last = removedSpaces.Last();
                    finalVersionStrings.Add(last);
                }
                else
                {
                    finalVersionStrings.Add(null);
                }
            }
            return GetLatestVersionIndex(finalVersionStrings);
        }

        private static int GetLatestVersionIndex(IList<string> strings)
        {
            if (strings.Count <= 0)
            {
                return 0;
            }

            var version1 = new string[strings.Count];
            var version2 = new string[strings.Count];
            var split = new[] {"."};
            for (int i = 0; i < strings.Count; i++)
            {
                var versionArray = strings[i]?.Split(split, StringSplitOptions.RemoveEmptyEntries);
                version1[i] = versionArray?[0];
                version2[i] = versionArray?[1];
            }

            var biggestVersion1 = -1;
            var biggestVersion2 = -1;
            var index = 0;
            for (var i = 0; i < version1.Length; i++)
            {
                if (version1[i] == null)
                {
                    continue;
                }

                var v1 = Convert.ToInt16(version1[i]);
                var v2 = Convert.ToInt16(version2[i]);
                if (v1 > biggestVersion1)
                {
                    index = i;
                    biggestVersion1 = v1;
                    biggestVersion2 = v2;
                }
                else if (v1 == biggestVersion1 && v2 > biggestVersion2)
                {
                    index = i;
                    biggestVersion2 = v2;
                }
            }

            return index;
        }
    }
}
