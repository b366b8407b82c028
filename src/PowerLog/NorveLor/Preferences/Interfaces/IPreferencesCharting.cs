/*
 * Charting preferences that inherit the unit setting: maximum axis decimals, maximum pids per
 * strip chart, and two settable behaviour flags.
 */
using System.ComponentModel;

namespace NorveLor.Preferences.Interfaces
{
    public interface IPreferencesCharting : IPreferencesUnits, INotifyPropertyChanged
    {
        int MaxStripChartAxisDecimals { get; set; }
        int MaxStripChartPids { get; set; }
        bool IsCursorCenteredWhenPanningWithKeyboard { get; set; }
        bool IsAutoSaveOnClose { get; set; }
    }
}
