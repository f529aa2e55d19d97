/*
 * Checks that Win32DirInfo lists the files and directories of one folder sorted without regard to
 * case, with directories first in the combined list. It also checks that an empty folder, or a
 * pattern with no match, gives an empty array.
 */
using System.IO;
using System.Linq;
using Xunit;

namespace CYMEVEL.IO.FileSystem.Tests
{
    public class Win32DirInfoTests : TempFolderTest
    {
        [Fact]
        public void ListsFilesAndDirectories_DirectoriesFirst()
        {
            // The names differ in case, so an ordinal sort would wrongly put B.txt before a.log
            // and Zdir before ydir.
            Write("B.txt", "12345");
            Write("a.log", "1");
            Directory.CreateDirectory(Path.Combine(Dir, "Zdir"));
            Directory.CreateDirectory(Path.Combine(Dir, "ydir"));

            Win32FileInfo[] files = Win32DirInfo.GetFiles(Dir);
            Assert.Equal(new[] { "a.log", "B.txt" }, files.Select(f => f.Name));
            // The expected sizes are the lengths of the written text: 1 and 5 bytes.
            Assert.Equal(new long[] { 1, 5 }, files.Select(f => f.Length));
            // FullName is expected to be the folder and the found name joined with a backslash.
            Assert.Equal(Dir + @"\B.txt", files[1].FullName);

            Assert.Equal(new[] { "ydir", "Zdir" }, Win32DirInfo.GetDirectories(Dir).Select(f => f.Name));

            Win32FileInfo[] items = new Win32DirInfo(Dir).GetItems();
            Assert.Equal(new[] { "ydir", "Zdir", "a.log", "B.txt" }, items.Select(f => f.Name));
            // The combined list keeps each entry's kind, so a directory comes back as a
            // Win32DirInfo.
            Assert.IsType<Win32DirInfo>(items[0]);
        }

        [Fact]
        public void GetFiles_OnAnEmptyFolderOrWithNoMatch_GivesNone()
        {
            Assert.Empty(Win32DirInfo.GetFiles(Dir));
            // A pattern that matches nothing is expected to give an empty array, not null or an
            // exception.
            Assert.Empty(Win32DirInfo.GetFiles(Dir, "*.none"));
        }
    }
}
