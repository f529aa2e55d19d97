/*
 * Checks counting and deleting files by extension over a tree of five files on two levels.
 */
using System.IO;
using Xunit;

namespace CYMEVEL.IO.FileSystem.Tests
{
    public class CYMEVELFileUtilsTests : TempFolderTest
    {
        /// <summary>
        /// The names mix case and one file has no extension, so matching is tested without regard
        /// to case and with an empty extension.
        /// </summary>
        public CYMEVELFileUtilsTests()
        {
            Write("a.log");
            Write("b.txt");
            Write(Path.Combine("sub", "c.LOG"));
            Write(Path.Combine("sub", "d.tmp"));
            Write(Path.Combine("sub", "e"));
        }

        [Fact]
        public void CountFiles_CountsEveryFileOrTheListedExtensions()
        {
            Assert.Equal(5, CYMEVELFileUtils.CountFiles(Dir));
            // ".log; .TMP;" matches a.log, c.LOG and d.tmp, giving 3. The spaces and the trailing
            // separator are ignored.
            Assert.Equal(3, CYMEVELFileUtils.CountFiles(Dir, ".log; .TMP;"));
        }

        [Fact]
        public void CleanupLogFiles_DeletesListedExtensionsInEveryFolder()
        {
            CYMEVELFileUtils.CleanupLogFiles(Dir);

            Assert.False(File.Exists(Path.Combine(Dir, "a.log")));
            Assert.False(File.Exists(Path.Combine(Dir, "sub", "c.LOG")));
            // With both log files gone, the three left are b.txt, d.tmp and e.
            Assert.Equal(3, CYMEVELFileUtils.CountFiles(Dir));
        }
    }
}
