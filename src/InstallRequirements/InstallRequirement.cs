/*
 * Base type for each prerequisite the installer handles: subclasses supply the package path,
 * detection and install step, while the base finds a bundled copy of the package next to the
 * running program.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    public abstract class InstallRequirement
    {
        public abstract void Log(object message);

        public string FileName => Path.GetFileName(RelativeFilePath);

        public abstract string RelativeFilePath { get; }

        /// <summary>
        /// The setter discards its value, so the property reads false unless a subclass overrides
        /// it.
        /// </summary>
        public virtual bool ForceReinstall
        {
            get => false;
            set { }
        }

        /// <summary>
        /// Set by SetLocalFilePath when a bundled copy exists, and later replaced by the download
        /// step with a path in the temp folder.
        /// </summary>
        public string LocalFilePath { get; set; }

        public void SetLocalFilePath()
        {
            // Relative paths resolve against the folder of the entry executable; if no file exists
            // there, LocalFilePath keeps its earlier value.
            var dependencyFullPath = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), RelativeFilePath);

            Log($"Checking if dependency full path '{dependencyFullPath}' exists.");

            if (File.Exists(dependencyFullPath))
            {
                Log("Dependency full path exists.");
                LocalFilePath = dependencyFullPath;
            }
            else
            {
                Log($"Dependency full path DOESN'T exist.");
            }
        }

        public abstract bool IsInstalled();

        public abstract CheckResult ExecuteInstall(Action<int> reportProgress);

        public virtual bool RequiresDownload => true;
    }
}
