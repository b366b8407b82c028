/*
 * Defines one public constant string, a key named for hiding a dialog about out-of-range tune
 * values.
 */
using Calibrations;
using Ixravo.PowerCal.ViewModels.Functions;
using SciChart.Charting.Model.DataSeries;

namespace PowerCal.UI.Controls.Maps
{
    public class MapPrefs
    {
        public const string HideTuneValueOutOfRangeDialog = "me.HideTuneValueOutOfRangeDialog";
    }
}
