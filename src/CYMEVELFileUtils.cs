/*
 * Recursively walks a directory tree and deletes or counts each file whose extension passes the
 * filter built from extCollection. Both methods repeat the same enumerate-then-filter loop and
 * differ only in the action taken on a match.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.IO;

namespace CYMEVEL.IO.FileSystem
{
    public class CYMEVELFileUtils
    {
        public static void CleanupLogFiles(String inputDir, String extCollection = ".log")
        {
            DirectoryInfo info = new DirectoryInfo(inputDir);

            var includes = FileExtensionFilter.FromList(extCollection);
            
            foreach (FileInfo file in info.EnumerateFiles("*.*", System.IO.SearchOption.AllDirectories))
            {
                if (includes.IsExtensionIncluded(file.Extension))
                {
                    // Files are deleted while the lazy enumeration is still running. A failure on
                    // one file throws out of the loop, so later files are left untouched.
                    File.Delete(file.FullName);
                }
            }
        }

        public static long CountFiles(String inputDir, String extCollection = "*")
        {
            long count = 0;
            DirectoryInfo info = new DirectoryInfo(inputDir);

            var includes = FileExtensionFilter.FromList(extCollection);
            
            foreach (FileInfo file in info.EnumerateFiles("*.*", System.IO.SearchOption.AllDirectories))
            {
                if (includes.IsExtensionIncluded(file.Extension))
                {
                    count++;
                }
            }
            return count;
        }
    }
}
