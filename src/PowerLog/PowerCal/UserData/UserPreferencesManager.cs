/*
 * Keeps three maps from master key to preference source: readers, writers and combined stores,
 * with a combined store entered in all three. Unkeyed reads try every registered reader in the
 * dictionary's enumeration order. They skip readers that throw and return the first non-null
 * result, falling back to an empty string or default(T). Keyed reads consult only the reader map
 * and let a reader's exceptions propagate. Registration uses Dictionary.Add, so a master key can
 * appear once per map until it is removed.
 */
using System;
using System.Collections.Generic;
using PowerCal.Interfaces;
using PowerCal.UserData.Interfaces;
using System.Threading.Tasks;

namespace PowerCal.UserData
{
    public class UserPrefencesManager : IUserPreferenceManager
    {
        private Dictionary<string, IUserPreferenceReader> userPreferenceReaders;
        private Dictionary<string, IUserPreferenceWriter> userPreferenceWriters;

        /// <summary>
        /// Holds only sources registered as reader-writers; GetReaderWriter looks here, not in the
        /// other two maps.
        /// </summary>
        private Dictionary<string, IUserPreferenceStore> userPreferences;

        public UserPrefencesManager()
        {
            userPreferenceReaders = new Dictionary<string, IUserPreferenceReader>();
            userPreferenceWriters = new Dictionary<string, IUserPreferenceWriter>();
            userPreferences = new Dictionary<string, IUserPreferenceStore>();
        }

        public IUserPreferenceReader GetReader(string masterKey)
        {
            // Returns null rather than throwing for an unregistered key. A null masterKey throws
            // ArgumentNullException from the dictionary.
            if (userPreferenceReaders.TryGetValue(masterKey, out var result))
            {
                return result;
            }
            return null;
        }

        public IUserPreferenceStore GetReaderWriter(string masterKey)
        {
            if (userPreferences.TryGetValue(masterKey, out var result))
            {
                return result;
            }
            return null;
        }

        public IUserPreferenceWriter GetWriter(string masterKey)
        {
            if (userPreferenceWriters.TryGetValue(masterKey, out var result))
            {
                return result;
            }
            return null;
        }

        public async Task<string> ReadPlainPreference(string preferenceKey)
        {
            foreach (var preferenceReader in userPreferenceReaders.Values)
            {
                string result;
                try
                {
                    result = await preferenceReader.ReadPlainPreference(preferenceKey);
                }
                catch (Exception)
                {
                    continue;
                }
                // A reader returning null passes the search on. With no readers left, the caller
                // gets string.Empty, which cannot be told apart from a stored empty string.
                if (result != null) return result;
            }

            return string.Empty;
        }

        public async Task<string> ReadPlainPreference(string preferenceKey, string masterKey)
        {
            // A writer registered alone under this key is never consulted here.
            if (userPreferenceReaders.TryGetValue(masterKey, out var preferenceStore))
            {
                return await preferenceStore.ReadPlainPreference(preferenceKey);
            }
            return string.Empty;
        }

        public async Task<T> ReadTypedPreference<T>(string preferenceKey)
        {
            foreach (var preferenceReader in userPreferenceReaders.Values)
            {
                T result;
                try
                {
                    result = await preferenceReader.ReadTypedPreference<T>(preferenceKey);
                }
                catch (Exception)
                {
                    continue;
                }
                // For a value type such as int, result is never null, so the first reader that
                // does not throw wins, even if it returned 0.
                if (result != null) return result;
            }
            return default(T);
        }

        public async Task<T> ReadTypedPreference<T>(string preferenceKey, string masterKey)
        {
            if (userPreferenceReaders.TryGetValue(masterKey, out var preferenceStore))
            {
                return await preferenceStore.ReadTypedPreference<T>(preferenceKey);
            }
            return default(T);
        }

        public void RegisterPreferenceReader(IUserPreferenceReader userPreferenceReader, string masterKey)
        {
            userPreferenceReaders.Add(masterKey, userPreferenceReader);
        }

        public void RegisterPreferenceReaderWriter(IUserPreferenceStore userPreferenceStore, string masterKey)
        {
            // Adds to readers, writers, then stores. A duplicate key throws ArgumentException from
            // the first map that already holds it, and the maps before it keep their new entries.
            userPreferenceReaders.Add(masterKey, userPreferenceStore);
            userPreferenceWriters.Add(masterKey, userPreferenceStore);
            userPreferences.Add(masterKey, userPreferenceStore);
        }

        public void RegisterPreferenceWriter(IUserPreferenceWriter userPreferenceWritter, string masterKey)
        {
            userPreferenceWriters.Add(masterKey, userPreferenceWritter);
        }

        public void UnRegisterPreferenceReader(string masterKey)
        {
            // Removes only the reader entry. A reader-writer registered under the same key stays
            // reachable through GetWriter and GetReaderWriter.
            userPreferenceReaders.Remove(masterKey);
        }

        public void UnRegisterPreferenceReaderWriter(string masterKey)
        {
            userPreferenceReaders.Remove(masterKey);
            userPreferenceWriters.Remove(masterKey);
            userPreferences.Remove(masterKey);
        }

        public void UnRegisterPreferenceWriter(string masterKey)
        {
            userPreferenceWriters.Remove(masterKey);
        }
    }
}
