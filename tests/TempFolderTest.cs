using System;
using System.IO;

namespace CYMEVEL.IO.FileSystem.Tests
{
    /// <summary>
    /// Gives each test a new folder of its own and removes it afterwards.
    /// </summary>
    public abstract class TempFolderTest : IDisposable
    {
        protected readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;

        protected string Write(string name, string text = "")
        {
            string path = Path.Combine(Dir, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }
}
