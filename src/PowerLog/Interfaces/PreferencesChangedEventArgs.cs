/*
 * Carries two preference objects to Changed handlers, so a handler can compare the settings before
 * a save or reset with those after it.
 */
using System;
using UnitConversion;

namespace NorveLor.PowerLog.Interfaces
{
    public class PreferencesChangedEventArgs : EventArgs
    {
        public PreferencesChangedEventArgs(IPreferences previous, IPreferences current)
        {
            Previous = previous;
            Current = current;
        }
        public IPreferences Previous { get; }
        public IPreferences Current { get; }

    }
}
