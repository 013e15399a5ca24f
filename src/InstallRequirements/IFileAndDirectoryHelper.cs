/*
 * File and folder operations of setup; FileAndDirectoryHelper does them on the real file system.
 */
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    public interface IFileAndDirectoryHelper
    {
        bool FileExists(string filePath);

        CheckResult CreateDirectory(string directoryToCreate);

        CheckResult CopyFiles(string[] filesToCopy, string sourceDirectory, string destinationDirectory);
    }
}
