/*
 * Holds the prerequisites that setup still has to install, built once on first use, and tells
 * whether Windows waits for a restart after the installers ran.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SetupHelper.InstallRequirements;

namespace SetupHelper.Service
{
    public static class InstallerService
    {
        /// <summary>
        /// Lazy's default mode runs FindInstallRequirements once even if several threads ask first,
        /// and every caller gets the same mutable list and objects.
        /// </summary>
        private static readonly Lazy<List<InstallRequirement>> _installRequirements = new Lazy<List<InstallRequirement>>(FindInstallRequirements);

        public static List<InstallRequirement> InstallRequirements => _installRequirements.Value;

        /// <summary>
        /// Re-read on every access, not cached; any value under this name counts, even an empty
        /// list.
        /// </summary>
        public static bool RestartRequired =>
            RegistryService.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\Session Manager\PendingFileRenameOperations") != null;

        private static List<InstallRequirement> FindInstallRequirements()
        {
            // Keeps the order .NET, VC++ runtime, WebView2. ForceReinstall keeps a requirement
            // even when it is installed. Example: if only WebView2 is present and not forced, the
            // list is DotNetVersion, VcRedistributable2015.
            var requirements = new List<InstallRequirement>
            {
                new DotNetVersion(),
                new VcRedistributable2015(),
                new WebView(),
            }.Where(x => x.ForceReinstall || !x.IsInstalled()).ToList();

            foreach (var requirement in requirements)
            {
                // Only kept requirements get a local file path.
                requirement.SetLocalFilePath();
            }

            // An empty list logs "Install requirements: ."
            Logger.Log(typeof(InstallerService).FullName, $"Install requirements: {string.Join(", ", requirements.Select(x => x.GetType().Name))}.");
            return requirements;
        }
    }
}
