/*
 * Runs the install step for each registered prerequisite in list order, after first calling
 * ProcessHandler.KillBlockingAppsSilently. It then asks SuccessChecker to confirm the result. Each
 * requirement gets its own SetupProgressReporter with a 1-based rank, and the executor's progress
 * callbacks are turned into a slowly rising percentage. The first invalid result is returned as
 * is, while an exception returns an invalid result with no message.
 */
using System;
using SetupHelper.InstallRequirements;
using SetupHelper.Service.Progress;

namespace SetupHelper.Service.Install
{
    public static class InstallService
    {
        public static CheckResult InstallAllRequirements(IProgress<SetupProgress> progress = null)
        {
            InstallRequirement installRequirement = null;
            try
            {
                ProcessHandler.KillBlockingAppsSilently();

                var rank = 1;
                // Every requirement in InstallerService.InstallRequirements is executed, not only
                // those that were downloaded, so the rank total here counts all of them.
                foreach (var installRequirementItem in InstallerService.InstallRequirements) 
                {
                    installRequirement = installRequirementItem;
                    var installProgressReporter = new SetupProgressReporter(rank, InstallerService.InstallRequirements.Count, progress);
                    var installRequirementResult = InstallSingleRequirement(installRequirementItem, installProgressReporter);
                    if (!installRequirementResult.IsValid)
                    {
                        Log(installRequirementResult.ErrorMessage);
                        return installRequirementResult;
                    }

                    rank++;
                }

                // Reached only when every requirement has reported success.
                var successChecker = new SuccessChecker(new PelvatoWindowsServiceWrapper());
                if (!successChecker.InstallationSuccessful())
                {
                    var checkFailEarlyResult = new CheckResult
                    {
                        IsValid = false,
                        ErrorMessage = "Installation validation check failed."
                    };
                    Log(checkFailEarlyResult.ErrorMessage);
                    return checkFailEarlyResult;
                }
                return new CheckResult {IsValid = true};
            }
            catch (Exception ex)
            {
                Log($"Error occurred while installing requirement: {installRequirement?.GetType().FullName}. Exception:{ex}.");
                // ErrorMessage stays unset on this path; the details exist only in the log.
                return new CheckResult {IsValid = false};
            }
        }

        private static CheckResult InstallSingleRequirement(InstallRequirement installRequirement, SetupProgressReporter installProgressReporter)
        {
            installProgressReporter.ReportProgress(0);
            var installProgress = 0;
            var callbackCount = 0;
            // Each callback counts calls, and once more calls than the threshold argument have
            // arrived, the count resets and progress rises by one. Example: with a threshold of
            // 10, the 11th call raises progress to 1 and the 22nd to 2. Progress stops at 98, so
            // 100 is reported only after ExecuteInstall returns a valid result; a failed install
            // leaves the last value in place.
            var installResult = installRequirement.ExecuteInstall(thresholdToIncrementProgress =>
            {
                if (++callbackCount <= thresholdToIncrementProgress)
                {
                    return;
                }
                callbackCount = 0; // Reset the count so we don't overrun maxint.
                if (installProgress >= 98)
                {
                    return;
                }
                installProgress++;
                installProgressReporter.ReportProgress(installProgress);
            });

            if (installResult.IsValid)
            {
                Log("Successfully installed " + installRequirement.GetType().FullName + ".");
                installProgressReporter.ReportProgress(100);
            }
            else
            {
                Log("Error occurred while installing " + installRequirement.GetType().FullName + ". Message: " + installResult.ErrorMessage + ".");
            }

            return installResult;
        }

        private static void Log(object message)
        {
            Logger.Log(typeof(InstallService).FullName, message);
        }
    }
}
