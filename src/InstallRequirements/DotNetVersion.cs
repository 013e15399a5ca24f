/*
 * Decides whether the required .NET runtime is present and, if it is not, runs the bundled
 * installer silently. The InstallEnvironment.IsNet6 flag switches the installer file, the
 * command-line arguments and the detection method. For .NET 6, detection runs dotnet
 * --list-runtimes through StartWithOutputRedirect and needs both a 64-bit NETCore runtime and a
 * 64-bit WindowsDesktop runtime of major version 6. Otherwise it reads the framework Release value
 * from the registry. ExecuteInstall expects LocalFilePath to be filled first, because the
 * executable path is taken from it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    class DotNetVersion : InstallRequirement
    {
        private const string DotnetFileName = "dotnet.exe";

        /// <summary>
        /// Rebuilt on every read, so the log file sits under the current temp folder; the .NET 6
        /// package also gets /repair ahead of the quiet, no-restart and log switches.
        /// </summary>
        private static string InstallationArguments
        {
            get
            {
                var args = $" /q /norestart /log \"{Path.Combine(Path.GetTempPath(), "NetRuntimeInstall.log")}\"";

                if (InstallEnvironment.IsNet6)
                {
                    args = " /repair" + args;
                }

                return args;
            }
        }

        private static string DotnetInstallPath
        {
            get
            {
                // Removing " (x86)" turns the path that a 32-bit process gets for ProgramFiles
                // back into the 64-bit Program Files folder, so the check looks for the x64 dotnet
                // host.
                var programFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles).Replace(" (x86)", string.Empty);
                return Path.Combine(programFilesPath, "dotnet", DotnetFileName);
            }
        }

        private int AnticipatedMaxInstallTimeInSeconds { get; } = 200;

        /// <summary>
        /// Serves as both the lower bound and the required major version: any 6.x at or above 6.0.0
        /// qualifies, while 7.x does not.
        /// </summary>
        private static readonly Version DotNet6Version = new Version(6, 0, 0);

        /// <summary>
        /// Null until SetLocalFilePath or the download step fills LocalFilePath; ExecuteInstall
        /// passes whatever is here to the executor.
        /// </summary>
        private string InstallationExecutable => LocalFilePath;

        public override void Log(object message)
        {
            Service.Logger.Log<DotNetVersion>(message);
        }

        public override string RelativeFilePath => InstallEnvironment.IsNet6 ? "prereq/DotNetVersions/windowsdesktop-runtime-6.0.15-win-x64.exe" : "prereq/DotNetVersions/DotNetFX462_full_x86_x64.exe";

        /// <summary>
        /// Any exception from detection, including the one thrown when dotnet writes to stderr, is
        /// logged and reported as not installed.
        /// </summary>
        public override bool IsInstalled()
        {
            try
            {
                return IsDotNetInstalled();
            }
            catch (Exception ex)
            {
                Log($"Error during {nameof(IsInstalled)} of {nameof(DotNetVersion)}: {ex}");
                return false;
            }
        }

        /// <summary>
        /// A failure comes back as an invalid CheckResult with a fixed message; the exception
        /// detail reaches only the log.
        /// </summary>
        public override CheckResult ExecuteInstall(Action<int> reportProgress)
        {
            try
            {
                ExternalProcessExecutor.Install(InstallationExecutable, InstallationArguments, AnticipatedMaxInstallTimeInSeconds, reportProgress);
            }
            catch (Exception ex)
            {
                Log($"Error during {nameof(ExecuteInstall)} of {nameof(DotNetVersion)}: {ex}");
                return new CheckResult { IsValid = false, ErrorMessage = "Failed to install .NET version." };
            }

            return CheckResult.Success;
        }

        private bool IsDotNetInstalled()
        {
            string requirement = InstallEnvironment.IsNet6 ? ".Net 6" : ".Net 4.6.2";
            Log($"Checking if required .NET is installed. Required .NET version is {requirement}.");
            // Only one branch is evaluated; on the framework branch a null registry value counts
            // as not installed.
            var installed = InstallEnvironment.IsNet6
                ? IsDotNet6RuntimeInstalled()
                : IsDotNet4Installed(RegistryService.GetRegistryValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\NET Framework Setup\NDP\v4\Full\Release"));
            Log($"{requirement} installed={installed}");
            return installed;
        }

        private bool IsDotNet6RuntimeInstalled()
        {
            var programFilePath = DotnetInstallPath;
            var minVersion = DotNet6Version;
            // When the 64-bit host is missing, the bare name makes Process search PATH, so a
            // dotnet found elsewhere can still answer. If none is found, Process.Start throws and
            // StartWithOutputRedirect returns false.
            if (!File.Exists(programFilePath))
            {
                Log($"{nameof(DotnetFileName)} could not be found at {programFilePath}.  Using environment");
                programFilePath = "dotnet";
            }

            var startInfo = new ProcessStartInfo(programFilePath, "--list-runtimes")
            {
                UseShellExecute = false,
                WindowStyle = ProcessWindowStyle.Hidden
            };

            if (!StartWithOutputRedirect(startInfo, out var output, out var errors))
            {
                Log($"{nameof(IsDotNet6RuntimeInstalled)} failed to determine if {minVersion} is installed.");
                return false;
            }

            // Each output line holds a runtime name, a version and a bracketed install folder. The
            // two flags are set independently, and the loop stops once both are true.
            var isNetCoreRuntimeInstalled = false;
            var isDesktopRuntimeInstalled = false;
            foreach (var runtime in output)
            {
                // The end of stdout arrives as a null Data value, which is stored as null; blank
                // lines carry no runtime either.
                if (string.IsNullOrWhiteSpace(runtime))
                {
                    continue;
                }

                var netCoreRuntimeIsValid = runtime.StartsWith("Microsoft.NETCore.App", StringComparison.OrdinalIgnoreCase)
                    && !runtime.Contains("(x86)")
                    && RuntimeVersionMeetsMinVersion(runtime, minVersion);

                if (!isNetCoreRuntimeInstalled && netCoreRuntimeIsValid)
                {
                    isNetCoreRuntimeInstalled = true;
                }

                var desktopRuntimeIsValid = runtime.StartsWith("Microsoft.WindowsDesktop.App", StringComparison.OrdinalIgnoreCase)
                    && !runtime.Contains("(x86)")
                    && RuntimeVersionMeetsMinVersion(runtime, minVersion);

                if (!isDesktopRuntimeInstalled && desktopRuntimeIsValid)
                {
                    isDesktopRuntimeInstalled = true;
                }

                if (isNetCoreRuntimeInstalled && isDesktopRuntimeInstalled)
                {
                    break;
                }
            }

            // This runs after parsing, so any stderr text makes the method throw even when both
            // runtimes were found; IsInstalled turns that into false.
            if (errors.Length > 0)
            {
                throw new Exception($"Errors encountered while checking if .NET 6 Runtime is installed: {errors}");
            }

            return isNetCoreRuntimeInstalled && isDesktopRuntimeInstalled;
        }

        /// <summary>
        /// Example: "Microsoft.NETCore.App 6.0.15 [C:\...]" yields the second token 6.0.15, which
        /// has major 6 and is at least 6.0.0, so the result is true. A line with 7.0.2 fails the
        /// major check, and a prerelease token such as 6.0.0-rc.1 fails TryParse. Fewer than three
        /// tokens returns false, while extra tokens from spaces in the folder path are ignored.
        /// </summary>
        private bool RuntimeVersionMeetsMinVersion(string runtime, Version minVersion)
        {
            var splits = runtime?.Split(' ');
            if (splits == null || splits.Length < 3)
            {
                return false;
            }

            if (Version.TryParse(splits[1], out var installedVersion))
            {
                if (installedVersion.Major == minVersion.Major && installedVersion >= minVersion)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Compares the registry value as text under invariant culture and passes when its string
        /// sorts at or after "394802". For example, "461808" passes and "394271" does not; a null
        /// or empty value fails.
        /// </summary>
        private static bool IsDotNet4Installed(object dotNetRegistry)
        {
            var dotNetVersion = dotNetRegistry?.ToString();
            if (string.IsNullOrEmpty(dotNetVersion))
            {
                return false;
            }
            return string.Compare(dotNetVersion, "394802", StringComparison.InvariantCultureIgnoreCase) >= 0;
        }

        /// <summary>
        /// Runs the process to completion and returns its trimmed stdout lines and its concatenated
        /// stderr text. The out values start as empty collections, so callers get non-null values
        /// even when starting fails; any exception is logged and yields false.
        /// </summary>
        private bool StartWithOutputRedirect(ProcessStartInfo info, out IList<string> data, out StringBuilder errors)
        {
            data = new List<string>();
            errors = new StringBuilder();
            try
            {
                var tempData = new List<string>();
                var tempErrors = new StringBuilder();

                using (var process = new Process())
                {
                    process.StartInfo = info;
                    // These flags are set on the caller's ProcessStartInfo object itself;
                    // redirection needs UseShellExecute false, which the caller already sets.
                    process.StartInfo.RedirectStandardError = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    // The handlers fill local buffers, which are copied to the out parameters only
                    // after the process has exited.
                    process.OutputDataReceived += (sender, args) => tempData.Add(args.Data?.Trim());
                    process.ErrorDataReceived += (sender, args) => tempErrors.Append(args.Data?.Trim());

                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // The parameterless WaitForExit also waits for the asynchronous output and
                    // error readers to reach end of stream, so both buffers are complete when they
                    // are assigned below.
                    process.WaitForExit();

                    data = tempData;
                    errors = tempErrors;
                    return true;
                }
            }
            catch (Exception ex)
            {
                var msg = $"Error during {nameof(StartWithOutputRedirect)}: {ex}";
                Log(msg);
            }

            return false;
        }
    }
}
