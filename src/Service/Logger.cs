/*
 * Appends timestamped lines, each with its source, to the one log file of the setup in the temp
 * folder. A lock keeps lines whole when the download or install task and the UI thread log at once.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace SetupHelper.Service
{
    public static class Logger
    {
        private static readonly object _lock = new object();

        private static readonly string _logFilePath = Path.Combine(Path.GetTempPath(), "SetupHelper.log");

        public static void Log<T>(object message)
        {
            Log(typeof(T).FullName, message);
        }

        public static void Log(string source, object message)
        {
            lock (_lock)
            {
                File.AppendAllText(_logFilePath, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{source}] {message}{Environment.NewLine}");
            }
        }

        public static void ViewLogFile()
        {
            Process.Start(_logFilePath);
        }
    }
}
