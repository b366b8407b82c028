/*
 * Maps preference keys onto a SettingsBase instance. Reads go through its indexer, and saves
 * define any unknown key at runtime as a user-scoped setting before assigning and persisting it.
 * ReadOrCreateTypedPreference relies on the indexer throwing for an undefined key, so the first
 * call for a new key both stores and returns the default. Every method finishes synchronously
 * despite returning a task.
 */
using PowerCal.UserData.Interfaces;
using System;
using System.Linq;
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
                // An undefined key throws SettingsPropertyNotFoundException. A stored value of
                // another type throws InvalidCastException, which is not caught here.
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
            // Expands %NAME% variables, so a stored "%TEMP%\logs" comes back as the full temp path
            // followed by \logs.
            return Environment.ExpandEnvironmentVariables((string)userSettings[preferenceKey]);
        }

        public async Task<T> ReadTypedPreference<T>(string preferenceKey)
        {
            return (T)userSettings[preferenceKey];
        }

        public async Task SavePreference<T>(string preferenceKey, T data)
        {
            // Unknown keys get a runtime property definition that uses the first registered
            // provider, plus a value holder. This lets the indexer assignment below find the key
            // instead of throwing SettingsPropertyNotFoundException.
            if (userSettings.Properties[preferenceKey] == null)
            {
                var property = new SettingsProperty(preferenceKey)
                {
                    DefaultValue = data,
                    PropertyType = typeof(T),
                    Provider = userSettings.Providers.Cast<SettingsProvider>().FirstOrDefault()
                };
                property.Attributes.Add(typeof(UserScopedSettingAttribute), new UserScopedSettingAttribute());
                userSettings.Properties.Add(property);
                userSettings.PropertyValues.Add(new SettingsPropertyValue(property));
            }
            userSettings[preferenceKey] = data;
            userSettings.Save();
        }
    }
}
