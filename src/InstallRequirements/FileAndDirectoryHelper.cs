/*
 * Wraps directory creation and file copying for the installer, turning every exception into a
 * CheckResult with a user-facing message instead of throwing. Access-denied errors get a message
 * pointing to permissions. Every other exception gets one pointing to the helpdesk named by
 * ApplicationPlatform.Name. Message and stack trace go only to the log.
 */
using System;
using System.IO;
using SetupHelper.Platform;
using SetupHelper.Service;

namespace SetupHelper.InstallRequirements
{
    public class FileAndDirectoryHelper : IFileAndDirectoryHelper
    {
        public bool FileExists(string filePath)
        {
            return File.Exists(filePath);
        }

        /// <summary>
        /// An existing directory counts as success without being touched; Directory.CreateDirectory
        /// also creates any missing parent folders.
        /// </summary>
        public CheckResult CreateDirectory(string directoryToCreate)
        {
            if (Directory.Exists(directoryToCreate))
            {
                return CheckResult.Success;
            }

            try
            {
                Directory.CreateDirectory(directoryToCreate);
            }
            catch (UnauthorizedAccessException u)
            {
                // This catch sits before the general handler so that permission problems get their
                // own advice.
                Logger.Log<FileAndDirectoryHelper>($"Error creating folder: [{directoryToCreate}]. UnauthorizedAccessException message: [{u.Message}], stacktrace: [{u.StackTrace}]");
                return new CheckResult()
                {
                    IsValid = false,
                    ErrorMessage =
                        $"Unauthorized Access Error when creating folder: [{directoryToCreate}].{Environment.NewLine}Please contact IT support to add appropriate permissions before re-trying install."
                };
            }
            catch (Exception e)
            {
                Logger.Log<FileAndDirectoryHelper>($"Error when creating folder: [{directoryToCreate}]. Exception message: [{e.Message}], stacktrace: [{e.StackTrace}]");
                return new CheckResult()
                {
                    IsValid = false,
                    ErrorMessage =
                        $"Error creating folder: [{directoryToCreate}].{Environment.NewLine}Please contact {ApplicationPlatform.Name} Support Helpdesk."
                };
            }

            return CheckResult.Success;
        }

        /// <summary>
        /// Works in two modes. With an empty sourceDirectory, each entry is a full source path and
        /// only its file name is kept for the destination. Otherwise each entry is relative to both
        /// folders, e.g. "a\b.dll" copies sourceDirectory\a\b.dll to destinationDirectory\a\b.dll.
        /// Existing targets are overwritten, and the first failure stops the loop, leaving earlier
        /// copies in place. A null array throws inside the try and comes back as the general error
        /// result.
        /// </summary>
        public CheckResult CopyFiles(string[] filesToCopy, string sourceDirectory, string destinationDirectory)
        {
            try
            {
                foreach (var file in filesToCopy)
                {
                    string sourcePath;
                    string fileName;
                    string destPath;

                    if (string.IsNullOrEmpty(sourceDirectory))
                    {
                        sourcePath = file; // in this case we consider 'file' to be full path to source file
                        fileName = Path.GetFileName(file); // store the filename
                        // An entry that ends in a separator has no file name and is skipped
                        // without a log entry.
                        if (string.IsNullOrEmpty(fileName)) continue; // cannot do anything if source file has no name

                        destPath = Path.Combine(destinationDirectory, fileName); // form destination file path
                    }
                    else
                    {
                        sourcePath = Path.Combine(sourceDirectory, file);
                        // The destination subfolder is not created here in relative mode, so it
                        // must already exist or File.Copy throws.
                        destPath = Path.Combine(destinationDirectory, file);
                    }

                    File.Copy(sourcePath, destPath, true);
                }

            }
            catch (UnauthorizedAccessException u)
            {
                Logger.Log<FileAndDirectoryHelper>($"Error copying files to folder: [{destinationDirectory}]. UnauthorizedAccessException message: [{u.Message}], stacktrace: [{u.StackTrace}]");
                return new CheckResult()
                {
                    IsValid = false,
                    ErrorMessage =
                        $"Unauthorized Access Error when copying files to folder: [{destinationDirectory}].{Environment.NewLine}Please contact IT support to add appropriate permissions before re-trying install."
                };
            }
            catch (Exception e)
            {
                Logger.Log<FileAndDirectoryHelper>($"Error when copying files to folder: [{destinationDirectory}]. Exception message: [{e.Message}], stacktrace: [{e.StackTrace}]");
                return new CheckResult()
                {
                    IsValid = false,
                    ErrorMessage = $"Error copying files to folder: [{destinationDirectory}].{Environment.NewLine}Please contact {ApplicationPlatform.Name} Support Helpdesk."
                };
            }

            return CheckResult.Success;
        }
    }
}
