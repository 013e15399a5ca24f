/*
 * Cleans up before the download: removes the platform product's uninstall entries whose install
 * folder is missing. Runs on the UI thread, so errors are logged, never thrown.
 */
using System;
using System.IO;
using Microsoft.Win32;
using SetupHelper.Platform;

namespace SetupHelper.Service
{
    /// <summary>
    /// Works on the 64-bit or 32-bit registry view, whichever the process sees by default, so only
    /// uninstall entries in that view are scanned.
    /// </summary>
    public static class EnvironmentChecker
    {
        private const string UninstallKeyPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";

        public static void CheckAndRemoveInvalidProductKeys()
        {
            try
            {
                // Opened writable because DeleteSubKeyTree needs write access; a machine without
                // this key gives null and the method returns without logging.
                using (var uninstallKey = Registry.LocalMachine.OpenSubKey(UninstallKeyPath, true))
                {
                    if (uninstallKey == null)
                    {
                        return;
                    }

                    // GetSubKeyNames returns an array, so deleting entries inside the loop does
                    // not disturb the iteration.
                    foreach (var subKeyName in uninstallKey.GetSubKeyNames())
                    {
                        string displayName;
                        string installLocation;
                        // An entry that cannot be opened gives a null key, and so null names,
                        // which then never match the product name.
                        using (var productKey = uninstallKey.OpenSubKey(subKeyName))
                        {
                            displayName = productKey?.GetValue("DisplayName")?.ToString();
                            installLocation = productKey?.GetValue("InstallLocation")?.ToString();
                        }

                        // Example: an entry named ApplicationPlatform.Name with InstallLocation
                        // pointing at a deleted folder, or with no InstallLocation at all, is
                        // removed; any other product is kept whatever its folder.
                        if (displayName != ApplicationPlatform.Name || (!string.IsNullOrEmpty(installLocation) && Directory.Exists(installLocation)))
                        {
                            continue;
                        }

                        uninstallKey.DeleteSubKeyTree(subKeyName);
                        Log($"Removed invalid product key {subKeyName}; install location '{installLocation}' does not exist.");
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"Error occurred while removing invalid product keys. Exception: {ex}.");
            }
        }

        private static void Log(object message)
        {
            Logger.Log(typeof(EnvironmentChecker).FullName, message);
        }
    }
}
