/*
 * Stores each preference as a named value in one registry subkey under the current user: strings
 * as written, other types as JSON. Every read or save opens the subkey with CreateSubKey, so even
 * a read creates it if it is absent, and the handle is disposed before returning. Typed reads turn
 * a missing value into KeyNotFoundException and unparsable JSON into InvalidOperationException.
 * ReadOrCreateTypedPreference uses the missing-key case to save and return its default. All
 * methods run synchronously and hand back completed tasks.
 */
using System;
using System.Collections.Generic;
using System.Security.Principal;
using System.Threading.Tasks;
using Microsoft.Win32;
using Newtonsoft.Json;
using PowerCal.UserData.Interfaces;

namespace PowerCal.UserData
{
    /// <summary>
    /// Preference store that keeps data in the current user's registry key "Software\Ixravo\PowerCal\User_Preferences", creating the key when needed.
    /// </summary>
    public class UserPreferenceStore : IUserPreferenceStore
    {
        private const string SoftwareKey = @"Software";
        private const string IxravoKey = @"Ixravo";
        private const string PowerCalKey = @"PowerCal";
        private const string PreferencesKey = @"User_Preferences";

        public IIdentity User { get; set; }

        public Task<string> ReadPlainPreference(string preferenceKey)
        {
            var softwarePath = SoftwareKey + @"\" + IxravoKey + @"\" + PowerCalKey + @"\" + PreferencesKey;
            var softwareRegHandle = Registry.CurrentUser.CreateSubKey(softwarePath);

            if (softwareRegHandle == null) {
                throw new InvalidOperationException("Failed to create PowerCal preferences subkey " + softwarePath);
            }

            // GetValue yields null for a missing name, and the null-conditional keeps that null
            // instead of throwing.
            string serializedData = (string)softwareRegHandle.GetValue(preferenceKey)?.ToString();
            softwareRegHandle.Dispose();
            return Task.FromResult(serializedData);
        }

        public Task<T> ReadTypedPreference<T>(string preferenceKey)
        {
            string serializedData = null;

            try
            {
                serializedData = ReadPlainPreference(preferenceKey).Result;
                // JsonConvert throws ArgumentNullException on null input, so a missing value lands
                // in the catch with serializedData still null.
                return Task.FromResult(JsonConvert.DeserializeObject<T>(serializedData));
            }
            catch (Exception e)
            {
                // Any failure before a value was read, including a failed subkey, is reported as a
                // missing key. Once text has been read, the failure is reported as a type
                // mismatch.
                if (serializedData == null)
                {
                    throw new KeyNotFoundException(
                        $"Preference '{preferenceKey}' does not exist", e);
                }
                else
                {
                    throw new InvalidOperationException(
                        $"Preference '{preferenceKey}' wasn't able to be read as type {typeof(T).Name}", e);
                }
            }
        }

        public Task<T> ReadOrCreateTypedPreference<T>(string preferenceKey, T defaultValue)
        {
            try
            {
                // ReadTypedPreference is not async, so its KeyNotFoundException is thrown straight
                // into this catch rather than stored in the task. Other exceptions propagate to
                // the caller.
                return ReadTypedPreference<T>(preferenceKey);
            }
            catch (KeyNotFoundException)
            {
                SavePreference(preferenceKey, defaultValue);
                return Task.FromResult(defaultValue);
            }
        }

        /// <remarks>Return value is garbage, only present to make the method signature compatible</remarks>
        public Task SavePreference<T>(string preferenceKey, T data)
        {
            string serializedData = null;
            try
            {
                if (typeof(T) == typeof(string))
                {
                    // Strings are stored as raw text, so abc stays abc instead of taking the
                    // quoted JSON form.
                    serializedData = (string)(object)data;
                }
                else
                {
                    serializedData = JsonConvert.SerializeObject(data);
                }
            }
            catch (Exception e)
            {
                throw new Exception($"Could not serialize preference with key '{preferenceKey}'", e);
            }

            var softwarePath = SoftwareKey + @"\" + IxravoKey + @"\" + PowerCalKey + @"\" + PreferencesKey;
            var softwareRegHandle = Registry.CurrentUser.CreateSubKey(softwarePath);

            if (softwareRegHandle == null) {
                throw new InvalidOperationException("Failed to create PowerCal preferences subkey " + softwarePath);
            }

            softwareRegHandle.SetValue(preferenceKey, serializedData);
            softwareRegHandle.Dispose();
            return Task.FromResult(int.MaxValue);
        }
    }
}
