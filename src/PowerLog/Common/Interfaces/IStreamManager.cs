using System.IO;

namespace Common.Interfaces
{
    /// <summary>
    /// Opens the program's named data streams (files that ship with the program).
    /// </summary>
    public interface IStreamManager
    {
        /// <returns>The stream, or null if there is none of that name.</returns>
        Stream OpenReadStream(string name);
    }
}
