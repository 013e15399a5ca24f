/*
 * Finds and closes the running applications that block setup: the platform's own program, whose
 * process is named ApplicationPlatform.Name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using SetupHelper.Platform;

namespace SetupHelper.Service
{
    public static class ProcessHandler
    {
        public static IEnumerable<BlockingProcess> GetRunningProcesses()
        {
            // Yields one entry per matching process, all with the same DisplayName, so two running
            // copies give two equal names. ToList makes the caller's Count reflect a single
            // lookup.
            return Process.GetProcessesByName(ApplicationPlatform.Name)
                .Select(process => new BlockingProcess { DisplayName = ApplicationPlatform.Name })
                .ToList();
        }

        public static void KillBlockingAppsSilently()
        {
            try
            {
                // Looks the processes up again rather than reusing GetRunningProcesses, so copies
                // started since then are included.
                foreach (var process in Process.GetProcessesByName(ApplicationPlatform.Name))
                {
                    using (process)
                    {
                        Log($"Killing blocking process {process.ProcessName} ({process.Id}).");
                        process.Kill();
                        // Waiting makes the call return only after each killed process has ended.
                        process.WaitForExit();
                    }
                }
            }
            catch (Exception ex)
            {
                Log($"Error occurred while killing blocking processes. Exception: {ex}.");
            }
        }

        private static void Log(object message)
        {
            Logger.Log(typeof(ProcessHandler).FullName, message);
        }
    }

    /// <summary>
    /// Carries only the name that MainWindow passes to CloseApplications.
    /// </summary>
    public class BlockingProcess
    {
        public string DisplayName { get; set; }
    }
}
