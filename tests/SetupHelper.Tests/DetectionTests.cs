/*
 * Checks how each prerequisite is detected, and the uninstall cleanup. A dotnet shell script
 * placed first on PATH prints a fixed runtime listing, and registry values are written through
 * RegistryValue, which deletes them again on dispose. Each test undoes its changes in a finally
 * block or a using scope, so PATH and the registry are restored even when an assertion fails. The
 * cleanup test creates three uninstall entries and checks which of them survive.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SetupHelper.InstallRequirements;
using SetupHelper.Platform;
using SetupHelper.Service;
using Xunit;

namespace SetupHelper.Tests
{
    public class DetectionTests
    {
        private const string WebViewClientKey = @"SOFTWARE\Microsoft\EdgeUpdate\Clients\{F3017226-FE2A-4295-8BDF-00C3A9A7E4C5}";
        private const string UninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        /// <summary>
        /// The cases: both runtimes at 6.x under Program Files pass. A 7.x pair fails, a pair under
        /// Program Files (x86) fails, and a missing WindowsDesktop line fails.
        /// </summary>
        [Theory]
        [InlineData("6.0.15", "6.0.15", "", true)]
        [InlineData("7.0.2", "7.0.2", "", false)]
        [InlineData("6.0.15", "6.0.15", " (x86)", false)]
        [InlineData("6.0.15", null, "", false)]
        public void DotNet6NeedsBothRuntimesAtMajorSix(string coreVersion, string desktopVersion, string x86, bool expected)
        {
            // Follows the "name version [folder]" line format that dotnet --list-runtimes prints,
            // one line per runtime.
            var listing = $"Microsoft.NETCore.App {coreVersion} [C:\\Program Files{x86}\\dotnet\\shared\\Microsoft.NETCore.App]";
            if (desktopVersion != null)
            {
                listing += $"\nMicrosoft.WindowsDesktop.App {desktopVersion} [C:\\Program Files{x86}\\dotnet\\shared\\Microsoft.WindowsDesktop.App]";
            }
            var folder = TestSupport.NewFolder();
            // The quoted heredoc marker stops the shell from expanding anything in the listing.
            // The script ignores whatever arguments it is given.
            TestSupport.WriteScript(folder, "dotnet", $"cat <<'EOF'\n{listing}\nEOF");
            var path = Environment.GetEnvironmentVariable("PATH");
            // Prepending makes this script win over any real dotnet on the machine.
            Environment.SetEnvironmentVariable("PATH", folder + Path.PathSeparator + path);
            try
            {
                Assert.Equal(expected, new DotNetVersion().IsInstalled());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        /// <summary>
        /// Version v14.28.29914.00 must count as installed; v14.16.27012.06 must not.
        /// </summary>
        [Theory]
        [InlineData("v14.28.29914.00", true)]
        [InlineData("v14.16.27012.06", false)]
        public void VcRedistributableNeedsVersion1428(string version, bool expected)
        {
            // Only the Version value is removed afterwards; the x64 key created for it stays.
            using (new RegistryValue(Registry.LocalMachine, @"SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64", "Version", version))
            {
                Assert.Equal(expected, new VcRedistributable2015().IsInstalled());
            }
        }

        [Theory]
        [InlineData("120.0.2210.91", true)]
        [InlineData("0.0.0.0", false)]
        public void WebViewFollowsItsVersion(string version, bool expected)
        {
            using (new RegistryValue(Registry.LocalMachine, WebViewClientKey, "pv", version))
            {
                Assert.Equal(expected, new WebView().IsInstalled());
            }
        }

        [Fact]
        public void EnvironmentCheckerRemovesOnlyEntriesWhoseFolderIsGone()
        {
            var existingFolder = TestSupport.NewFolder();
            // This folder is never created, so it stands for a deleted install location.
            var goneFolder = Path.Combine(existingFolder, "gone");
            var keys = new[] { "SetupHelperTestsValid", "SetupHelperTestsGone", "SetupHelperTestsOther" };
            CreateUninstallEntry(keys[0], ApplicationPlatform.Name, existingFolder);
            CreateUninstallEntry(keys[1], ApplicationPlatform.Name, goneFolder);
            CreateUninstallEntry(keys[2], "Other product", goneFolder);
            try
            {
                EnvironmentChecker.CheckAndRemoveInvalidProductKeys();

                using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey))
                {
                    // Expected survival, in key order: the entry with an existing folder is kept,
                    // the product's entry with a missing folder is removed, and the other
                    // product's entry is kept.
                    Assert.Equal(new[] { true, false, true }, Array.ConvertAll(keys, k => uninstall.OpenSubKey(k) != null));
                }
            }
            finally
            {
                using (var uninstall = Registry.LocalMachine.OpenSubKey(UninstallKey, true))
                {
                    // throwOnMissingSubKey false tolerates the entry that the checker already
                    // deleted.
                    Array.ForEach(keys, k => uninstall.DeleteSubKeyTree(k, false));
                }
            }
        }

        /// <summary>
        /// Writes under the same HKLM Uninstall key that EnvironmentChecker scans.
        /// </summary>
        private static void CreateUninstallEntry(string name, string displayName, string installLocation)
        {
            using (var key = Registry.LocalMachine.CreateSubKey(UninstallKey + "\\" + name))
            {
                key.SetValue("DisplayName", displayName);
                key.SetValue("InstallLocation", installLocation);
            }
        }
    }
}
