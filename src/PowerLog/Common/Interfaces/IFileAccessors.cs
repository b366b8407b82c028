using System.IO;

namespace Common.Interfaces
{
    /// <summary>
    /// The file system calls of a repository that keeps its items in files.
    /// </summary>
    public interface IFileAccessors
    {
        string[] GetFiles(string path, string searchPattern, SearchOption searchOption);

        string ReadAllText(string path);

        void WriteAllText(string path, string contents);
    }
}
