using PowerCal.UserData.Interfaces;
using System;
using System.Configuration;
using System.Security.Principal;
using System.Threading.Tasks;
using System.ComponentModel;

namespace PowerCal.UserData
{
    /// <summary>
    /// Reads and saves preferences through the application's settings.
    /// </summary>
    public class LocalUserPreferences : IUserPreferenceStore
    {
        private readonly SettingsBase userSettings;

        public IIdentity User { get; set; }

        public LocalUserPreferences(SettingsBase settings)
        {
            userSettings = settings;
        }

        public async Task<T> ReadOrCreateTypedPreference<T>(
            string preferenceKey, T defaultValue)
        {
            var returnValue = defaultValue;

            try
            {
                returnValue = (T)userSettings[preferenceKey];
            }
            catch (SettingsPropertyNotFoundException e)
            {
                await SavePreference<T>(preferenceKey, defaultValue);
            }

            return returnValue;
        }

        public async Task<string> ReadPlainPreference(string preferenceKey)
        {
            return Environment.ExpandEnvironmentVariables((string)userSettings[preferenceKey]);
        }

        public async Task<T> ReadTypedPreference<T>(string preferenceKey)
        {
            return (T)userSettings[preferenceKey];
        }

        public async Task SavePreference<T>(string preferenceKey, T data)
        {
            userSettings.Properties.Add(new SettingsProperty(preferenceKey)
            {
                DefaultValue = data
            });
            userSettings.Save();
        }
    }
}
