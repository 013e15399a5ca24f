/*
 * Where the platform's program lands once installed: its executable under Program Files and its
 * shortcut on the common desktop.
 */
using System;
using System.IO;
using SetupHelper.Platform;

namespace SetupHelper.InstallRequirements
{
    public static class PelvatoInstaller
    {
        public static string ExePath()
        {
            var programFiles = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
            return Path.Combine(programFiles, ApplicationPlatform.Name, ApplicationPlatform.Name + ".exe");
        }

        public static string ShortcutPath()
        {
            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            return Path.Combine(desktop, ApplicationPlatform.Name + ".lnk");
        }
    }
}
