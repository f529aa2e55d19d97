using System;
using System.Collections.Generic;

namespace CYMEVEL.IO.FileSystem
{
    /// <summary>
    /// Extensions such as ".log", separated by ';' or ','. "*" includes every file.
    /// </summary>
    public class FileExtensionFilter
    {
        private readonly HashSet<string> extensions = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        public static FileExtensionFilter FromList(string extCollection)
        {
            var filter = new FileExtensionFilter();
            foreach (string entry in extCollection.Split(';', ','))
            {
                string ext = entry.Trim();
                // An empty entry, as after a trailing separator, names no extension.
                if (ext.Length > 0) filter.extensions.Add(ext);
            }
            return filter;
        }

        /// <summary>
        /// The extension as FileInfo.Extension gives it: with its dot, empty for none.
        /// </summary>
        public bool IsExtensionIncluded(string extension)
        {
            return extensions.Contains("*") || extensions.Contains(extension);
        }
    }
}
