using System;
using System.Collections.Generic;

namespace BrimerelFisher.Xcalibur.AppLibrary
{
    /// <summary>
    /// Compares dotted version strings part by part as numbers; a missing or non-numeric part
    /// counts as 0.
    /// </summary>
    public class VersionComparer : IComparer<string>
    {
        /// <returns>Above 0 when <paramref name="x"/> is the newer version, below 0 when
        /// <paramref name="y"/> is, else 0.</returns>
        public int Compare(string x, string y)
        {
            var left = (x ?? string.Empty).Split('.');
            var right = (y ?? string.Empty).Split('.');
            for (var i = 0; i < Math.Max(left.Length, right.Length); i++)
            {
                var result = Part(left, i).CompareTo(Part(right, i));
                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }

        private static int Part(string[] parts, int index) =>
            index < parts.Length && int.TryParse(parts[index], out var number) ? number : 0;
    }
}
