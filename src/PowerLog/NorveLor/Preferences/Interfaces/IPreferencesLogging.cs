/*
 * Logging preferences: two settable paths, one for layouts and one for logs.
 */
using System.ComponentModel;

namespace NorveLor.Preferences.Interfaces
{
    public interface IPreferencesLogging : INotifyPropertyChanged
    {
        string LayoutPath { get; set; }
        string LogPath { get; set; }
    }
}
