/*
 * Points Mono's file registry at a new temporary folder and offers helpers that empty it and write
 * string values. The static constructor sets that path before either helper first runs. Disabling
 * test parallelization keeps test classes from clearing or seeding each other's keys.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace BrimerelFisher.Xcalibur.AppLibManager.Tests
{
    /// <summary>
    /// The registry that the tests read and write: Mono's file registry in a temporary folder.
    /// </summary>
    internal static class TestRegistry
    {
        public const string Products = @"SOFTWARE\Brimerel\";
        public const string Wow64Products = @"SOFTWARE\WOW6432Node\Brimerel\";
        public const string Devices = @"SOFTWARE\WOW6432Node\Daltelix\Xcalibur\Devices\";

        static TestRegistry()
        {
            // Stops the run on any runtime other than Mono, where writing these keys would reach
            // the machine's real registry.
            if (Type.GetType("Mono.Runtime") == null)
            {
                throw new InvalidOperationException("The tests write the registry: they run under Mono's file registry only.");
            }

            // A new GUID folder for each process keeps runs apart. The variable must be set before
            // the registry is first opened.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Path.GetTempPath(), "AppLibManagerTests-" + Guid.NewGuid().ToString("N")));
        }

        /// <summary>
        /// Empties the registry.
        /// </summary>
        public static void Reset() => Registry.LocalMachine.DeleteSubKeyTree("SOFTWARE", false);

        public static void Write(string key, params string[] namesAndValues)
        {
            using (var registryKey = Registry.LocalMachine.CreateSubKey(key))
            {
                // Arguments come as name, value pairs, and an odd count ends in an
                // IndexOutOfRangeException. With no pairs, the call only creates the key.
                for (var i = 0; i < namesAndValues.Length; i += 2)
                {
                    registryKey.SetValue(namesAndValues[i], namesAndValues[i + 1]);
                }
            }
        }
    }
}
