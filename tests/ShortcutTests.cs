/*
 * Checks that Shortcut makes .lnk and .url files and reads a link back. It also checks the
 * exceptions for a relative target, a missing link and a file that is not a link. Each test works
 * in its own temporary folder.
 */
using System;
using System.IO;
using Xunit;

namespace CYMEVEL.IO.FileSystem.Tests
{
    public class ShortcutTests : TempFolderTest
    {
        [Fact]
        public void MakeShortcut_RunAsAdmin_ReadsBackThroughGetShortcutTargetFile2()
        {
            string target = Write("tool.exe");
            string lnk = Path.Combine(Dir, "tool.lnk");

            // The third argument, true, is the run-as-administrator choice that the test name
            // refers to.
            Shortcut.MakeShortcut(lnk, target, true, "-x 1", "A tool", Dir);
            // Reading one byte of the saved file at a fixed offset shows that the choice reached
            // the file on disk, not only the COM object.
            Assert.Equal(0x22, File.ReadAllBytes(lnk)[0x15]);

            string workingDirectory = null, arguments = null;
            // The target comes back as the return value, while the working folder and the
            // arguments are filled in through the ref parameters.
            Assert.Equal(target, Shortcut.GetShortcutTargetFile2(lnk, ref workingDirectory, ref arguments));
            Assert.Equal(Dir, workingDirectory);
            Assert.Equal("-x 1", arguments);
        }

        [Fact]
        public void MakeShortcut_WithoutOverwrite_LeavesAnExistingFile()
        {
            string lnk = Write("old.lnk", "old");

            // overwrite is left at its default, so the existing file must keep its text "old".
            Shortcut.MakeShortcut(lnk, Write("tool.exe"));

            Assert.Equal("old", File.ReadAllText(lnk));
        }

        [Fact]
        public void MakeShortcut_WithAUrl_WritesAnInternetShortcut()
        {
            string url = Path.Combine(Dir, "site.url");

            // A target with a scheme gives a text .url file that holds a URL= line.
            Shortcut.MakeShortcut(url, "https://example.com/page");

            Assert.Contains("URL=https://example.com/page", File.ReadAllText(url));
        }

        [Fact]
        public void MakeShortcut_WithARelativePath_ThrowsWrapped()
        {
            // A relative target fails as a URI. The UriFormatException is expected wrapped in a
            // plain Exception whose message starts with a fixed text.
            var e = Assert.Throws<Exception>(() => Shortcut.MakeShortcut(Path.Combine(Dir, "x.lnk"), "relative.txt"));

            Assert.StartsWith("General error while creating shortcut", e.Message);
            Assert.IsType<UriFormatException>(e.InnerException);
        }

        [Fact]
        public void GetShortcutTargetFile2_OnAMissingFileOrANonLink_Throws()
        {
            string workingDirectory = null, arguments = null;
            // A missing link throws FileNotFoundException directly. A text file named .lnk passes
            // that check and is expected to fail when it is opened as a link.
            Assert.Throws<FileNotFoundException>(() => Shortcut.GetShortcutTargetFile2(Path.Combine(Dir, "none.lnk"), ref workingDirectory, ref arguments));
            var e = Assert.Throws<Exception>(() => Shortcut.GetShortcutTargetFile2(Write("text.lnk", "text"), ref workingDirectory, ref arguments));
            Assert.StartsWith("Cannot open link file", e.Message);
        }
    }
}
