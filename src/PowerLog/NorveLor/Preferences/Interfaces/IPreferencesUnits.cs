/*
 * Preference for the measurement system, with change notification.
 */
using System.ComponentModel;

namespace NorveLor.Preferences.Interfaces
{
    public interface IPreferencesUnits : INotifyPropertyChanged
    {
        UnitConversion.Unit.MeasurementSystem Units { get; set; }
    }
}
