using System.Collections.Generic;
using System.Threading.Tasks;

namespace PowerCal.Tunes.Interfaces
{
    /// <summary>
    /// Lowest level file format abstraction, all file system based CAL and TUNE files
    /// support at least this level of functionality.
    /// </summary>
    public interface ICalFile
    {
        /// <summary>
        /// Returns any contained calbration and tune items.
        /// </summary>
        IEnumerable<ITuneItemModifier> Items { get; }

        /// <summary>
        /// Loads the tune file items.
        /// </summary>
        /// <param name="fileName">The full path to the tune file</param>
        /// <returns>True if the file was loaded sucessfully</returns>
        bool Load(string fileName);

        /// <summary>
        /// Asynchronous form of Load taking the same full path to the tune file; the task's result
        /// reports whether the file loaded successfully.
        /// </summary>
        Task<bool> LoadAsync(string fileName);

    }
}
