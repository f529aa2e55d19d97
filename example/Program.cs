/*
 * Takes one existing folder as its only argument, prints how many files its tree holds, and lists
 * the folder's direct entries with a size or a directory mark. It then makes a .lnk beside the
 * first file that is not itself a link, reads back its target, working folder and arguments, and
 * puts a link on the desktop.
 */
using System;
using System.IO;
using System.Linq;

namespace CYMEVEL.IO.FileSystem.Example
{
    /// <summary>
    /// Shows the library at work on the folder it is given.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Any other number of arguments, or a folder that does not exist, ends the program
            // with exit code 1 before anything is written.
            if (args.Length != 1 || !Directory.Exists(args[0]))
            {
                Console.Error.WriteLine("Usage: CYMEVEL.IO.FileSystem.Example.exe FOLDER");
                return 1;
            }
            // The full path makes the shortcut target and working folder absolute, because the
            // tests show that a relative target makes MakeShortcut throw.
            string folder = Path.GetFullPath(args[0]);

            Console.WriteLine("Files in the tree: " + CYMEVELFileUtils.CountFiles(folder));
            foreach (Win32FileInfo item in new Win32DirInfo(folder).GetItems())
            {
                Console.WriteLine("  " + (item is Win32DirInfo ? "<dir>" : item.Length + " bytes") + "  " + item.Name);
            }

            // Links are skipped so that a rerun does not link to the link made last time.
            // FirstOrDefault gives null when the folder holds no other file.
            string target = Directory.EnumerateFiles(folder).FirstOrDefault(f => Path.GetExtension(f) != ".lnk");
            if (target != null)
            {
                string lnk = target + ".lnk";
                // overwrite: true lets a rerun replace the link from the run before; without it an
                // existing file is left as it is.
                Shortcut.MakeShortcut(lnk, target, arguments: "--example", workingDir: folder, overwrite: true);
                string workingDirectory = null, arguments = null;
                Console.WriteLine("Shortcut " + lnk + " -> " + Shortcut.GetShortcutTargetFile2(lnk, ref workingDirectory, ref arguments)
                    + " (in " + workingDirectory + ", with " + arguments + ")");
            }

            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            // This does nothing if the folder is already there. It makes sure MakeDesktopLink has
            // a folder to save into.
            Directory.CreateDirectory(desktop);
            Shortcut.MakeDesktopLink(runAsAdmin: false);
            Console.WriteLine("Desktop link: " + Path.Combine(desktop, "CYMEVEL.IO.FileSystem.Example.lnk"));
            return 0;
        }
    }
}
