/*
 * Detects the 64-bit Visual C++ runtime and quietly installs the bundled package when the runtime
 * is absent or older than 14.28. Detection reads the version from the registry first. Only if that
 * gives no acceptable version does it read the file version of vcruntime140.dll in the system
 * directory. Both routes judge the version through IsValidVcRedistVersion.
 */
using System;
using System.Diagnostics;
using System.IO;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    class VcRedistributable2015 : InstallRequirement
    {
        private static readonly Version _minVcRedistVersion = new Version(14, 28);
        private const int _anticipatedMaxInstallTimeInSeconds = 60;
        /// <summary>
        /// Expression-bodied, so the log path under the current temp folder is rebuilt on every
        /// read.
        /// </summary>
        private static string _installationArguments =>
            $" /install /quiet /norestart /log \"{Path.Combine(Path.GetTempPath(), "VcRedist2015Install.log")}\"";

        private string InstallationExecutable => LocalFilePath;

        public override string RelativeFilePath => "prereq/vcredist_2015/vc_redist.x64.exe";

        public override void Log(object message)
        {
            Service.Logger.Log<VcRedistributable2015>(message);
        }

        public override bool IsInstalled()
        {
            try
            {
                Log($"Checking if {nameof(VcRedistributable2015)} is installed.");
                var registry = RegistryService.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\14.0\VC\Runtimes\x64\Version");
                // A registry value such as "v14.28.29914.00" loses its 'v' and parses as
                // 14.28.29914.0, which meets the minimum; every 'v' in the text is removed, not
                // only a leading one.
                var foundValidInstall = IsValidVcRedistVersion(registry?.ToString()?.Replace("v", ""));

                // As a fallback, try the file version check (for non-admin OR possibly a 32-CLR/64-OS install)
                if (!foundValidInstall)
                {
                    // The fallback has its own try, so a failure there is logged and leaves the
                    // result false instead of reaching the outer handler.
                    try
                    {
                        var filePath = Path.Combine(Environment.SystemDirectory, "vcruntime140.dll");
                        // A missing DLL leaves foundValidInstall false without logging a reason.
                        if (File.Exists(filePath))
                        {
                            var info = FileVersionInfo.GetVersionInfo(filePath);
                            var fileVersion = info?.FileVersion;
                            foundValidInstall = IsValidVcRedistVersion(fileVersion);
                        }
                    }
                    catch (Exception ex)
                    {
                        Log($"Unable to perform fallback check for {nameof(VcRedistributable2015)}{Environment.NewLine}" +
                            $"{ex.Message}{Environment.NewLine}" +
                            $"{ex.StackTrace}");
                    }
                }

                Log($"{nameof(VcRedistributable2015)} installed = {foundValidInstall}");
                return foundValidInstall;
            }
            catch (Exception ex)
            {
                Log($"Error during {nameof(IsInstalled)} of {nameof(VcRedistributable2015)}: {ex}");
                return false;
            }
        }

        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            try
            {
                ExternalProcessExecutor.Install(InstallationExecutable, _installationArguments, _anticipatedMaxInstallTimeInSeconds, reportProgress);
            }
            catch (Exception ex)
            {
                Log($"Error during {nameof(ExecuteInstall)} of {nameof(VcRedistributable2015)}: {ex}");
                return new CheckResult {IsValid = false, ErrorMessage = "Failed to install Visual C++ Redistributable."};
            }

            return CheckResult.Success;
        }

        /// <summary>
        /// Null, blank or unparsable text is rejected; otherwise System.Version ordering applies,
        /// so "14.28" and anything above it pass while "14.27.99999" fails.
        /// </summary>
        private bool IsValidVcRedistVersion(string version)
        {
            if (string.IsNullOrWhiteSpace(version))
            {
                return false;
            }

            if (!Version.TryParse(version, out Version parsedVersion))
            {
                return false;
            }

            Log($"{nameof(VcRedistributable2015)} version {parsedVersion} is installed.");
            return parsedVersion >= _minVcRedistVersion;
        }
    }
}
