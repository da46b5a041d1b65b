/*
 * Pins the ordering of VersionComparer and the result of LatestVersionIndex on both arrays and
 * lists, including entries that carry a label before the version and blank entries.
 */
using System;
using System.Collections.Generic;
using BrimerelFisher.Xcalibur.AppLibrary;
using Xunit;

namespace BrimerelFisher.Xcalibur.AppLibManager.Tests
{
    public class VersionRulesTests
    {
        [Theory]
        [InlineData("2.1.0.0", "2.0.5.0", 1)]
        [InlineData("1.9", "1.10", -1)]
        [InlineData("1.4", "1.4.0.0", 0)]
        public void VersionComparerIsAboveZeroWhenTheFirstVersionIsNewer(string storeVersion, string installedVersion, int sign)
        {
            Assert.Equal(sign, Math.Sign(new VersionComparer().Compare(storeVersion, installedVersion)));
        }

        [Theory]
        [InlineData(1, "Md 3, 1.0.0.15", "Md 4, 2.0.0.1")]
        [InlineData(1, "3.0 SP1, 3.0.10", "6.3.2, 6.3.4.10", "5.0 SP1, 5.0.15.10")]
        public void LatestVersionIndexComparesTheLastWord(int expected, params string[] versions)
        {
            Assert.Equal(expected, versions.LatestVersionIndex());
            Assert.Equal(expected, new List<string>(versions).LatestVersionIndex());
        }

        [Fact]
        public void LatestVersionIndexOfAListCountsItsBlankEntries()
        {
            // The blank entry keeps its place in the list, so the newest version is at index 2,
            // not 1.
            Assert.Equal(2, new List<string> {"1.0.0.0", " ", "2.0.0.0"}.LatestVersionIndex());
        }
    }
}
