/*
 * Tune item metadata for a calibration column that also records which kind of function column it
 * is, set once at construction.
 */
using Calibrations.Interfaces;
using NorveLor.Preferences.Interfaces;
using Ixravo.PowerCal.ViewModels.Enums;

namespace Ixravo.PowerCal.ViewModels
{
    public class FunctionTuneItemMetaData : TuneItemMetaData
    {
        public FunctionColumn FunctionColumnType { get; }

        public FunctionTuneItemMetaData(IColumn calibrationItem, FunctionColumn functionColumnType)
            : base(calibrationItem)
        {
            FunctionColumnType = functionColumnType;
        }
    }
}
