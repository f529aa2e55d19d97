/*
 * Reads and writes Windows shortcut files through COM. Two readers recover a .lnk target with its
 * working directory and arguments: one late-binds the Shell object, the other loads IShellLink
 * through IPersistFile. MakeShortcut writes a .lnk for file paths or an internet shortcut for
 * other URI schemes. MakeDesktopLink works out the entry executable, desktop folder, elevation and
 * command line before calling it.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;

namespace CYMEVEL.IO.FileSystem
{
    public static class Shortcut
    {
        /// <summary>
        /// COM class identifier handed to Type.GetTypeFromCLSID; the object created from it is used
        /// through dynamic calls to NameSpace and ParseName.
        /// </summary>
        private static readonly Guid CLSID_Shell = Guid.Parse("13709620-C279-11CE-A49E-444553540000");


        /// <summary>
        /// Results reach the caller through the return value and the two ref parameters. The refs
        /// are set only when the item is found; otherwise the method returns an empty string and
        /// the refs keep their input values.
        /// </summary>
        public static string GetShortcutTargetFile(string shortcutFilename, ref string workingDirectory, ref string arguments)
        {
            // https://stackoverflow.com/questions/347148/getting-the-target-of-a-shortcut-so-whats-the-poor-man-s-way-to-do-this
            string pathOnly = Path.GetDirectoryName(shortcutFilename);
            string filenameOnly = Path.GetFileName(shortcutFilename);

            dynamic shellCOMObject = Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_Shell));
            var folder = shellCOMObject.NameSpace(pathOnly);
            // NameSpace yields null for a missing or empty folder path, and ParseName yields null
            // when the folder holds no item of that name.
            var file = folder?.ParseName(filenameOnly);
            if (file != null)
            {
                var link = file.GetLink;
                workingDirectory = link.WorkingDirectory;
                arguments = link.Arguments;
                return link.Path;
            }
            return string.Empty;
        }

        public static string GetShortcutTargetFile2(string shortcutFilename, ref string workingDirectory, ref string arguments)
        {
            IShellLink link = null;
            try
            {  // First we'll Create an instance of the ShellLink object.  
                // Checked up front so that a missing file surfaces as FileNotFoundException
                // carrying the path, rather than as a failure from Load.
                if (!File.Exists(shortcutFilename))
                    throw new FileNotFoundException("Cannot find link file " + shortcutFilename, shortcutFilename);

                link = (IShellLink)new ShellLink();
                // Create a IShellLink object , pass filename through IPersistFile interface  
                IPersistFile pflink = (IPersistFile)link;
                // Pass your link file name to the Load method.
                if (pflink.Load(shortcutFilename, (uint)StgmConstants.STGM_READ) != 0)
                    throw new Exception("Cannot open link file " + shortcutFilename);
                // Next we can retrieve the target Path  
                StringBuilder workingDirectoryBuilder = new StringBuilder(512);
                StringBuilder argumentsBuilder = new StringBuilder(512);
                StringBuilder targetPathBuilder = new StringBuilder(512);
                IntPtr findData = IntPtr.Zero;
                link.GetArguments(argumentsBuilder, argumentsBuilder.Capacity);
                link.GetWorkingDirectory(workingDirectoryBuilder, workingDirectoryBuilder.Capacity);
                link.GetPath(targetPathBuilder, targetPathBuilder.Capacity, out findData, 0);
                // Empty results leave the ref parameters unchanged; an empty path falls through to
                // the empty-string return.
                if (workingDirectoryBuilder.Length > 0) workingDirectory = workingDirectoryBuilder.ToString();
                if (argumentsBuilder.Length > 0) arguments = argumentsBuilder.ToString();
                if (targetPathBuilder.Length > 0) return targetPathBuilder.ToString();
            }
            finally
            { // Finally release the shell link instance  
                // Runs on every exit, including the thrown exceptions, so the COM object is
                // released once it has been created.
                if (link != null) System.Runtime.InteropServices.Marshal.ReleaseComObject(link);
            }
            return string.Empty;
        }


        public static void MakeDesktopLink(bool? runAsAdmin = null, bool includeCommandLine = false, String workingDir = null, bool overwrite = false)
        {
            // This is the entry assembly's location. When it is a .dll, the next block swaps in a
            // sibling .exe of the same name (for example, App.dll becomes App.exe) or throws if no
            // such file exists.
            var exe = System.Reflection.Assembly.GetEntryAssembly().Location;
            string ext = Path.GetExtension(exe);

            var desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            var isAdmin = UacHelper.IsProcessElevated;

            if (String.Compare(ext, ".dll", true) == 0)
            {
                String possibleExe = Path.Combine(Path.GetDirectoryName(exe), Path.GetFileNameWithoutExtension(exe) + ".exe");
                if (File.Exists(possibleExe))
                {
                    exe = possibleExe;
                }
                else
                {
                    throw new ArgumentException("Cannot find executable for entry assembly");
                }
            }

            if (String.IsNullOrEmpty(workingDir))
            {
                workingDir = Path.GetDirectoryName(exe);
            }

            // A null runAsAdmin takes the current process's elevation state. A true request moves
            // the link to the all-users desktop only when the process is elevated; true from an
            // unelevated process still writes to the user's desktop.
            if (runAsAdmin == null)
            {
                runAsAdmin = isAdmin;
            }

            if (runAsAdmin.HasValue && runAsAdmin.Value)
            {
                if (isAdmin)
                    desktop = Environment.GetFolderPath(Environment.SpecialFolder.CommonDesktopDirectory);
            }

            if (runAsAdmin == null)
            {
                runAsAdmin = false;                
            }

            string argsText = null;
            if (includeCommandLine)
            {
                using(var p = System.Diagnostics.Process.GetCurrentProcess())
                {
                    // Queries WMI for this process's own Win32_Process row, read only to get its
                    // full command line.
                    string query = string.Format("Select * from Win32_Process Where ProcessId = '{0}'", p.Id);

                    using(System.Management.ManagementObjectSearcher searcher = new System.Management.ManagementObjectSearcher(query))
                    {
                        using(System.Management.ManagementObjectCollection processList = searcher.Get())
                        {
                            foreach (System.Management.ManagementObject obj in processList)
                            {
                                // Display information for each Process.
                                argsText = (obj["CommandLine"] as String);
                                // The command line is cut after the first occurrence of the
                                // extension followed by a quote and then trimmed; for example,
                                // "C:\App\App.exe" -x gives -x. If no such quoted occurrence is
                                // found, the whole command line is kept.
                                string itemCheck = ext + "\"";
                                if (argsText.Contains(itemCheck))
                                {
                                    argsText = argsText.Substring(argsText.IndexOf(itemCheck) + itemCheck.Length).Trim();
                                }
                                break;
                            }
                        }
                    }
                }                
            }

            // The link is named after the executable; for example, App.exe gives App.lnk in the
            // chosen desktop folder.
            var path = Path.Combine(desktop, Path.GetFileNameWithoutExtension(exe) + ".lnk");

            Shortcut.MakeShortcut(path, exe, runAsAdmin.Value, argsText, null, workingDir, overwrite);
        }

        public static void MakeShortcut(string lnkFile, string urlOrPath, bool runAsAdmin = false, string arguments = null, string description = null, string workingDir = null, bool overwrite = false)
        {
            // Without overwrite, an existing link is left alone and the method returns silently
            // rather than throwing.
            if (File.Exists(lnkFile) && !overwrite) return;
            try
            {
                // Parsing as a Uri picks the branch: an absolute local path like C:\Tools\a.exe
                // gets the file scheme and becomes a .lnk, while http and other schemes take the
                // internet shortcut branch.
                var uri = new Uri(urlOrPath);
                if (uri.Scheme == "file")
                {
                    string file = uri.LocalPath;
                    var link = new ShellLink() as IShellLink;
                    try
                    {
                        if (!String.IsNullOrEmpty(description))
                            link.SetDescription(description);
                        link.SetPath(file);
                        if (!String.IsNullOrEmpty(workingDir))
                            link.SetWorkingDirectory(workingDir);
                        if (!String.IsNullOrEmpty(arguments))
                            link.SetArguments(arguments);
                        var linkfile = link as IPersistFile;
                        linkfile.Save(lnkFile, false);
                        linkfile.SaveCompleted(lnkFile);
                    }
                    finally
                    {
                        // The link is released, also when Save fails, before the byte patch below
                        // reopens the file.
                        Marshal.ReleaseComObject(link);
                    }

                    //true if the application will need to be elevated, false if not
                    if (File.Exists(file) & runAsAdmin)
                    {
                        // Reached only when the target file exists and elevation was requested.
                        // The .lnk, already saved and released, is reopened and a single byte at a
                        // fixed offset is overwritten in place.
                        using (FileStream fs = new FileStream(lnkFile, FileMode.Open, FileAccess.ReadWrite))
                        {
                            fs.Seek(0x15, SeekOrigin.Begin);
                            fs.WriteByte(0x22);
                        }
                    }
                }
                else
                {
                    //File weird complicated way to write a INTERNET SHORTCUT
                    var link = new InternetShortcut();
                    var linkfile = link as IPersistFile;
                    var urlLocator = link as IUniformResourceLocator;

                    try
                    {
                        urlLocator.SetURL(urlOrPath, 2u);
                        //Make it so      
                        linkfile.Save(lnkFile,true);
                        linkfile.SaveCompleted(lnkFile);
                    }
                    finally
                    {
                        Marshal.ReleaseComObject(link);
                    }
                }
            }
            catch (Exception ex)
            {
                // Every failure, including an unparsable path or a COM error, is rethrown as a
                // general Exception with the original kept as InnerException.
                throw new Exception("General error while creating shortcut: ", ex);
            }
        }
    }

}
