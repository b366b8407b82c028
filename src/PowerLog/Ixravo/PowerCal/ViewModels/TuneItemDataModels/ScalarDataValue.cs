/*
 * Presents the tune and fixed scalar values as plain doubles by forwarding to their
 * ScalarValueInfo objects. Setting either one calls SetValue, which writes the Scalar and raises
 * both change events.
 */
using Calibrations.CalibrationItems;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class ScalarDataValue
    {
        public ScalarValueInfo FixedValueInfo { get; set; }
        public ScalarValueInfo TuneValueInfo { get; set; }

        public double FixedValue
        {
            get => FixedValueInfo.Value;
            set => FixedValueInfo.SetValue(value);
        }

        public double TuneValue
        {
            get => TuneValueInfo.Value;
            set => TuneValueInfo.SetValue(value);
        }

        public ScalarDataValue(ScalarValueInfo tuneValue, ScalarValueInfo fixedValue)
        {
            FixedValueInfo = fixedValue;
            TuneValueInfo = tuneValue;
        }
    }
}
