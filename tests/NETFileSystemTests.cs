/*
 * Checks NETFileSystem against the FileSystemBase contract: creating a folder twice, and writing,
 * reading and overwriting a file.
 */
using System;
using System.IO;
using Xunit;

namespace CYMEVEL.IO.FileSystem.Tests
{
    public class NETFileSystemTests : TempFolderTest
    {
        [Fact]
        public void CreateDirectory_IsTrueAlsoWhenTheFolderIsThere()
        {
            using (var fs = new NETFileSystem())
            {
                string path = Path.Combine(Dir, "new");
                Assert.True(fs.CreateDirectory(path));
                // The second call finds the folder already there and must still return true.
                Assert.True(fs.CreateDirectory(path));
                Assert.True(fs.DirectoryExists(path));
            }
        }

        [Fact]
        public void OpenWrite_ThenOpenRead_GivesTheBytesBack_AndOverwritesOnlyWhenAsked()
        {
            using (var fs = new NETFileSystem())
            {
                string file = Path.Combine(Dir, "data.bin");
                using (Stream s = fs.OpenWrite(file)) s.Write(new byte[] { 1, 2, 3 }, 0, 3);

                Assert.True(fs.FileExists(file));
                using (Stream s = fs.OpenRead(file))
                {
                    var read = new byte[4];
                    // Read asks for 4 bytes, but the file holds 3, so it returns 3 and the last
                    // array byte stays 0.
                    Assert.Equal(3, s.Read(read, 0, 4));
                    Assert.Equal(new byte[] { 1, 2, 3, 0 }, read);
                }
                // overwrite defaults to false. Assert.Throws requires the type to be exactly
                // Exception, not a subclass such as IOException.
                Assert.Throws<Exception>(() => fs.OpenWrite(file));

                // With overwrite the old content is replaced rather than written over in place, so
                // one byte 9 remains and not 9, 2, 3.
                using (Stream s = fs.OpenWrite(file, true)) s.Write(new byte[] { 9 }, 0, 1);
                Assert.Equal(new byte[] { 9 }, File.ReadAllBytes(file));
            }
        }
    }
}
