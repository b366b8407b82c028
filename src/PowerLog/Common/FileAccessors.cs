using Common.Interfaces;
using System.IO;

namespace Common
{
    /// <summary>
    /// The file system calls of <see cref="IFileAccessors"/> on the local disk.
    /// </summary>
    public class FileAccessors : IFileAccessors
    {
        public string[] GetFiles(string path, string searchPattern, SearchOption searchOption) => Directory.GetFiles(path, searchPattern, searchOption);

        public string ReadAllText(string path) => File.ReadAllText(path);

        public void WriteAllText(string path, string contents) => File.WriteAllText(path, contents);
    }
}
