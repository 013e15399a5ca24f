/*
 * Runs FileAndDirectoryHelper on fresh temp folders. It creates a not-yet-existing subfolder, then
 * copies one file by name relative to a source folder and another by full path with a null source
 * folder. A failed copy must report the destination folder and the helpdesk name in its message.
 */
using System.IO;
using SetupHelper.InstallRequirements;
using SetupHelper.Platform;
using Xunit;

namespace SetupHelper.Tests
{
    public class FileAndDirectoryHelperTests
    {
        private readonly IFileAndDirectoryHelper _helper = new FileAndDirectoryHelper();

        [Fact]
        public void CreatesFolderAndCopiesFilesByNameAndByFullPath()
        {
            var source = TestSupport.NewFolder();
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "b.txt"), "b");
            var destination = Path.Combine(TestSupport.NewFolder(), "new");

            Assert.True(_helper.CreateDirectory(destination).IsValid);
            Assert.True(_helper.CopyFiles(new[] { "a.txt" }, source, destination).IsValid);
            // A null source folder with a full path must also work.
            Assert.True(_helper.CopyFiles(new[] { Path.Combine(source, "b.txt") }, null, destination).IsValid);

            Assert.Equal("a", File.ReadAllText(Path.Combine(destination, "a.txt")));
            Assert.True(_helper.FileExists(Path.Combine(destination, "b.txt")));
        }

        [Fact]
        public void FailedCopyNamesFolderAndHelpdesk()
        {
            var destination = TestSupport.NewFolder();

            // missing.txt is absent from the new, empty source folder, so this copy fails.
            var result = _helper.CopyFiles(new[] { "missing.txt" }, TestSupport.NewFolder(), destination);

            Assert.False(result.IsValid);
            Assert.Contains(destination, result.ErrorMessage);
            Assert.Contains($"{ApplicationPlatform.Name} Support Helpdesk", result.ErrorMessage);
        }
    }
}
