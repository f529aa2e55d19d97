using System;
using System.IO;

namespace LIBISDA
{
    /// <summary>
    /// File system behind an abstract base, so that callers need not know where the files are.
    /// </summary>
    public abstract class FileSystemBase : IDisposable
    {
        public abstract bool CreateDirectory(string path);

        public abstract bool DirectoryExists(string fileName);

        public abstract bool FileExists(string fileName);

        public abstract Stream OpenRead(string fileName);

        public abstract Stream OpenWrite(string fileName, bool overwrite = false);

        public abstract void Dispose();
    }
}
