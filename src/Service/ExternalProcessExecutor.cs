/*
 * Runs an installer silently, without the shell, and waits for it. Each poll while it runs reports
 * how many polls make one percent of the anticipated install time. Exit codes 0 and 3010 (success,
 * restart needed) pass; any other throws.
 */
using System;
using System.Diagnostics;

namespace SetupHelper.Service
{
    public static class ExternalProcessExecutor
    {
        private const int PollIntervalInMilliseconds = 100;

        public static void Install(string executable, string arguments, int anticipatedMaxInstallTimeInSeconds, Action<int> reportProgress)
        {
            var pollsPerPercent = anticipatedMaxInstallTimeInSeconds * 1000 / PollIntervalInMilliseconds / 100;
            Log($"Starting {executable} with arguments [{arguments}].");

            var startInfo = new ProcessStartInfo(executable, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using (var process = Process.Start(startInfo))
            {
                while (!process.WaitForExit(PollIntervalInMilliseconds))
                {
                    reportProgress(pollsPerPercent);
                }

                if (process.ExitCode != 0 && process.ExitCode != 3010)
                {
                    throw new InvalidOperationException($"Installer {executable} failed with exit code {process.ExitCode}.");
                }

                Log($"{executable} finished with exit code {process.ExitCode}.");
            }
        }

        private static void Log(object message)
        {
            Logger.Log(typeof(ExternalProcessExecutor).FullName, message);
        }
    }
}
