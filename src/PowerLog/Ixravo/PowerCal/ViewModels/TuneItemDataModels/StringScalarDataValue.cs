/*
 * Presents the tune and fixed string values as plain properties that forward to their
 * StringScalarValueInfo objects. An unbound side reads as an empty string, and setting a value
 * calls SetValue, which writes the StringScalar.
 */
using Calibrations.CalibrationItems;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class StringScalarDataValue
    {
        public StringScalarValueInfo FixedValueInfo { get; set; }
        public StringScalarValueInfo TuneValueInfo { get; set; }

        public string FixedValue
        {
            get => FixedValueInfo.Value;
            set => FixedValueInfo.SetValue(value);
        }

        public string TuneValue
        {
            get => TuneValueInfo.Value;
            set => TuneValueInfo.SetValue(value);
        }

        public StringScalarDataValue(StringScalarValueInfo tuneValue, StringScalarValueInfo fixedValue)
        {
            FixedValueInfo = fixedValue;
            TuneValueInfo = tuneValue;
        }
    }
}
