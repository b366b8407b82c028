/*
 * Defines a registry of preference sources, each filed under a master key. Readers, writers and
 * combined stores are registered, removed and fetched by that key, and reads can target one named
 * source.
 */
using PowerCal.Interfaces;
using System.Threading.Tasks;

namespace PowerCal.UserData.Interfaces
{
    public interface IUserPreferenceManager : IUserPreferenceReader
    {
        void RegisterPreferenceReader(IUserPreferenceReader userPreferenceReader, string masterKey);
        void RegisterPreferenceWriter(IUserPreferenceWriter userPreferenceWriter, string masterKey);
        void RegisterPreferenceReaderWriter(IUserPreferenceStore userPreferenceStore, string masterKey);
        void UnRegisterPreferenceReader(string masterKey);
        void UnRegisterPreferenceWriter(string masterKey);
        void UnRegisterPreferenceReaderWriter(string masterKey);
        /// <summary>
        /// These overloads read from the single source under masterKey instead of searching every
        /// registered reader.
        /// </summary>
        Task<T> ReadTypedPreference<T>(string preferenceKey, string masterKey);
        Task<string> ReadPlainPreference(string preferenceKey, string masterKey);
        IUserPreferenceReader GetReader(string masterKey);
        IUserPreferenceWriter GetWriter(string masterKey);
        IUserPreferenceStore GetReaderWriter(string masterKey);
    }
}
