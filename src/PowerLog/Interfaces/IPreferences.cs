using System;
using System.ComponentModel;
using NorveLor.Preferences.Interfaces;

namespace NorveLor.PowerLog.Interfaces
{
    /// <summary>
    /// Combines unit, logging and charting preferences with change tracking, so one object can be
    /// bound, edited, saved or rolled back.
    /// </summary>
    public interface IPreferences : IPreferencesUnits, INotifyPropertyChanged, IPreferencesLogging, IPreferencesCharting
    {
        /// <summary>
        /// Indicates whether the Preferences have been edited from their original state
        /// </summary>
        bool IsDirty { get; }

        /// <summary>
        /// Unlike PropertyChanged, which only names a property, this passes both the previous and
        /// the current preferences.
        /// </summary>
        event EventHandler<PreferencesChangedEventArgs> Changed;

        /// <summary>
        /// Saves the preferences
        /// </summary>
        void Save();

        /// <summary>
        /// Reloads the original preferences from before any changes were made
        /// </summary>
        void Reload();

        /// <summary>
        /// Reloads the preferences to an uninitialized state
        /// </summary>
        void Reset();
    }
}
