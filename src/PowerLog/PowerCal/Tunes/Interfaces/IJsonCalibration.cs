using Calibrations;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;

namespace PowerCal.Tunes.Interfaces
{
    /// <summary>
    /// A CAL file that uses the JSON encoding for its serialized data store.
    /// </summary>
    public interface IJsonCalibration
    {
        /// <summary>
        /// The deserialized calibration items.
        /// </summary>
        Calibrations.Calibration Calibration { get; }

        /// <summary>
        /// The special file header associated with IXRAVO created files prefixed
        /// with the "PTQ-" string.
        /// </summary>
        CalHeader Header { get; }

        /// <summary>
        /// Sets the internal values of this file instance from a stream.
        /// </summary>
        /// <param name="pStream">The stream to read fields from</param>
        /// <returns>True if the file was loaded successfully</returns>
        bool Load(Stream pStream);
        Task<bool> LoadAsync(Stream pStream);

        /// <summary>
        /// Sets the internal values of this file instance from a file.
        /// </summary>
        /// <param name="psFileName">The relative file path to load from</param>
        /// <returns>True if the file was loaded successfully</returns>
        bool Load(string psFileName);
        Task<bool> LoadAsync(string psFileName);

        /// <summary>
        /// Serializes the contents of this file instance into an array.
        /// </summary>
        /// <remarks>This method re-checksums the entire file.</remarks>
        /// <returns>A byte sequence representing the serialized file data</returns>
        byte[] Write();
        Task<byte[]> WriteAsync();

        /// <summary>
        /// Returns the size of the output if the file was written to disk.
        /// Used by automatic save algorithms.
        /// </summary>
        /// <param name="psPath">The fully qualified or relative file path to attempt writing to.</param>
        /// <returns></returns>
        long Write(string psPath);
        Task<long> WriteAsync(string psPath);

    }
}
