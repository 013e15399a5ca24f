/*
 * What the tests use in place of Windows: values in Mono's file-backed registry that are removed
 * again, shell scripts as installers or as dotnet, a copy of sleep named like the platform's program,
 * and a progress sink that records every report as it comes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using SetupHelper.Platform;
using SetupHelper.Service.Progress;

namespace SetupHelper.Tests
{
    internal sealed class RegistryValue : IDisposable
    {
        private readonly RegistryKey _hive;
        private readonly string _keyPath;
        private readonly string _name;

        public RegistryValue(RegistryKey hive, string keyPath, string name, object value)
        {
            _hive = hive;
            _keyPath = keyPath;
            _name = name;
            using (var key = hive.CreateSubKey(keyPath))
            {
                key.SetValue(name, value);
            }
        }

        public void Dispose()
        {
            using (var key = _hive.OpenSubKey(_keyPath, true))
            {
                key?.DeleteValue(_name, false);
            }
        }
    }

    internal sealed class ProgressRecorder : IProgress<SetupProgress>
    {
        public List<SetupProgress> Reports { get; } = new List<SetupProgress>();

        public void Report(SetupProgress value)
        {
            lock (Reports)
            {
                Reports.Add(value);
            }
        }
    }

    internal static class TestSupport
    {
        public static string NewFolder()
        {
            var folder = Path.Combine(Path.GetTempPath(), "SetupHelperTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static string WriteScript(string folder, string name, string body)
        {
            var path = Path.Combine(folder, name);
            File.WriteAllText(path, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return path;
        }

        public static Process StartPlatformProgram(string folder)
        {
            var path = Path.Combine(folder, ApplicationPlatform.Name);
            File.Copy("/bin/sleep", path);
            Process.Start("chmod", "+x \"" + path + "\"").WaitForExit();
            return Process.Start(path, "60");
        }
    }
}
