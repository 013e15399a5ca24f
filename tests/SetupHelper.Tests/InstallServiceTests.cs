/*
 * Runs InstallService.InstallAllRequirements with each requirement's LocalFilePath set to a shell
 * script. Each script writes its arguments to <TypeName>.args in a per-test folder and exits with
 * 0, or with 1 for the one chosen to fail. A copy of sleep named like the platform program, and an
 * ImagePath value under the service key, control the kill and success checks. Tests assert on the
 * result, the .args files and the recorded progress.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using SetupHelper.Platform;
using SetupHelper.Service;
using SetupHelper.Service.Install;
using Xunit;

namespace SetupHelper.Tests
{
    public class InstallServiceTests
    {
        /// <summary>
        /// xUnit creates one instance per test, so each test writes its .args files into its own
        /// empty folder.
        /// </summary>
        private readonly string _folder = TestSupport.NewFolder();

        [Fact]
        public void KillsTheProgramRunsEachInstallerSilentlyAndChecksTheService()
        {
            PointInstallersAtStandIns(failing: null);
            var progress = new ProgressRecorder();
            using (var program = TestSupport.StartPlatformProgram(_folder))
            using (RegisterService())
            {
                var result = InstallService.InstallAllRequirements(progress);

                Assert.True(result.IsValid);
                // The sleeping copy would run for 60 seconds, so having exited shows the install
                // ended it.
                Assert.True(program.HasExited);
            }

            Assert.Equal(
                new[] { "/repair /q /norestart /log", "/install /quiet /norestart /log", "/silent /install" },
                InstallerService.InstallRequirements.Select(r => ReadArguments(r.GetType().Name)));
            var ranks = Enumerable.Range(1, InstallerService.InstallRequirements.Count);
            // Without Distinct, each rank must hit 100 exactly once, in order 1, 2, 3.
            Assert.Equal(ranks, progress.Reports.Where(p => p.Percentage == 100).Select(p => p.Rank));
        }

        [Fact]
        public void UnregisteredServiceFailsValidation()
        {
            // No service is registered, so SuccessChecker finds no ImagePath and validation fails
            // after every script exits 0.
            PointInstallersAtStandIns(failing: null);

            var result = InstallService.InstallAllRequirements();

            Assert.False(result.IsValid);
            Assert.Equal("Installation validation check failed.", result.ErrorMessage);
        }

        [Fact]
        public void FailingInstallerStopsWithItsMessage()
        {
            // The .NET script exits with 1, which ExternalProcessExecutor rejects.
            PointInstallersAtStandIns(failing: "DotNetVersion");
            using (RegisterService())
            {
                var result = InstallService.InstallAllRequirements();

                Assert.False(result.IsValid);
                Assert.Equal("Failed to install .NET version.", result.ErrorMessage);
            }

            // No .args files for the later requirements shows that the install stopped at the
            // first failure.
            Assert.False(File.Exists(Path.Combine(_folder, "VcRedistributable2015.args")));
            Assert.False(File.Exists(Path.Combine(_folder, "WebView.args")));
        }

        [Fact]
        public void ProcessHandlerListsThePlatformProgram()
        {
            using (var program = TestSupport.StartPlatformProgram(_folder))
            {
                try
                {
                    Assert.Contains(ApplicationPlatform.Name, ProcessHandler.GetRunningProcesses().Select(p => p.DisplayName));
                }
                finally
                {
                    // Kills the 60-second sleep whatever the assertion's outcome.
                    program.Kill();
                }
            }
        }

        [Fact]
        public void RestartRequiredFollowsPendingFileRenames()
        {
            const string sessionManager = @"SYSTEM\CurrentControlSet\Control\Session Manager";
            // Assumes the test machine has no pending file renames.
            Assert.False(InstallerService.RestartRequired);
            // A string array is stored as a multi-string value; any value at all makes
            // RestartRequired true.
            using (new RegistryValue(Registry.LocalMachine, sessionManager, "PendingFileRenameOperations", new[] { @"\??\C:\old", "" }))
            {
                Assert.True(InstallerService.RestartRequired);
            }
        }

        private void PointInstallersAtStandIns(string failing)
        {
            foreach (var requirement in InstallerService.InstallRequirements)
            {
                var name = requirement.GetType().Name;
                var exitCode = name == failing ? 1 : 0;
                var argumentsFile = Path.Combine(_folder, name + ".args");
                requirement.LocalFilePath = TestSupport.WriteScript(_folder, name + ".sh", $"echo \"$@\" > \"{argumentsFile}\"\nexit {exitCode}");
            }
        }

        private string ReadArguments(string requirementName)
        {
            var arguments = File.ReadAllText(Path.Combine(_folder, requirementName + ".args")).Trim();
            // Keeps " /log" (five characters) and drops the path that follows it. Arguments
            // without it are returned whole, as with "/silent /install".
            var log = arguments.IndexOf(" /log", StringComparison.Ordinal);
            return log < 0 ? arguments : arguments.Substring(0, log + 5);
        }

        private static IDisposable RegisterService()
        {
            var serviceKey = @"SYSTEM\CurrentControlSet\Services\" + ApplicationPlatform.Name + "Service";
            // This is the ImagePath value that PelvatoWindowsServiceWrapper.IsInstalled looks for.
            return new RegistryValue(Registry.LocalMachine, serviceKey, "ImagePath", @"C:\Program Files\service.exe");
        }
    }
}
