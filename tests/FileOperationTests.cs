/*
 * Checks FileOperation's helpers for naming, placing and deleting downloaded packages on disk.
 */
using System.IO;
using EzMarket.WP7Tools.Tools;
using Xunit;

namespace EzMarket.Tests
{
    public class FileOperationTests
    {
        [Fact]
        public void ClearName_DropsWhatAFileNameCannotHold()
        {
            // Characters that Windows file names cannot hold are removed, not replaced, while
            // spaces and dots stay.
            Assert.Equal("Notes v1.0", FileOperation.ClearName("No:tes* v1.0?"));
            Assert.Equal("ab", FileOperation.ClearName("a/b\\<>|\""));
        }

        [Fact]
        public void GetCorrectFilePath_CreatesTheFolderAndNeverReturnsAnExistingFile()
        {
            string folder = Path.Combine(TestXap.NewFolder(), "games");
            string first = FileOperation.GetCorrectFilePath(Path.Combine(folder, "Racer.xap"));
            Assert.True(Directory.Exists(folder));
            // Creating the first file takes its name, so asking again for the same path gives
            // Racer (1).xap, with the number placed before the extension.
            File.WriteAllText(first, "");

            string second = FileOperation.GetCorrectFilePath(Path.Combine(folder, "Racer.xap"));

            Assert.Equal(Path.Combine(folder, "Racer (1).xap"), second);
        }

        [Fact]
        public void TryDeleteFile_TellsWhetherAFileWasDeleted()
        {
            string path = Path.Combine(TestXap.NewFolder(), "a.xap");
            File.WriteAllText(path, "");

            Assert.True(FileOperation.TryDeleteFile(path));
            Assert.False(File.Exists(path));
            // Deleting a file that is already gone returns false rather than throwing.
            Assert.False(FileOperation.TryDeleteFile(path));
        }
    }
}
