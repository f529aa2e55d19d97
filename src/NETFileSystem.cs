/*
 * Implements FileSystemBase over the local file system by delegating directly to System.IO's File
 * and Directory. It holds no state, so Dispose does nothing.
 */
using Microsoft.Win32.SafeHandles;
using SMBLibrary;
using System;
using System.IO;
using LIBISDA;
using log4net;

namespace CYMEVEL.IO.FileSystem
{
    public class NETFileSystem : FileSystemBase
    {
        public override bool CreateDirectory(string path)
        {
            bool result = false;
            try
            {
                // Directory.CreateDirectory also creates any missing parent folders. Any exception
                // is swallowed and surfaces only as a false return, so callers get no reason for
                // the failure.
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
                result = true;
            }
            catch (Exception) { }
            return result;
        }

        public override bool DirectoryExists(string fileName)
        {
            return Directory.Exists(fileName);
        }

        public override void Dispose()
        {
        }

        public override bool FileExists(string fileName)
        {
            return File.Exists(fileName);
        }

        public override Stream OpenRead(string fileName)
        {
            return File.OpenRead(fileName);
        }

        /// <summary>
        /// Without overwrite, throws if the file exists. With overwrite, an existing file is
        /// truncated first.
        /// </summary>
        public override Stream OpenWrite(string fileName, bool overwrite = false)
        {
            if (!overwrite)
            {
                if (File.Exists(fileName)) throw new Exception("File " + fileName + " already exists");
            }
            // FileMode.Create truncates an existing file to zero length, so the existence check
            // above is what makes overwrite false refuse an existing file.
            return File.Open(fileName, FileMode.Create, FileAccess.Write);
        }
    }
}
