/*
 * Formats a numeric scalar for display and parses edits back. Convert takes the actual value,
 * fixed value, display mode and a .NET format string, then shows the fixed value, the difference,
 * the percentage change or the actual value according to the mode. Format strings containing "X"
 * are treated as hexadecimal. Convert stores the fixed value and the format on the instance and
 * ConvertBack reads them, so Convert must have run before ConvertBack is called.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Ixravo.PowerCal.ViewModels.Enums;

namespace PowerCal.UI.Controls.Scalars.Converters
{
    public class ValueDisplayFormatConverter : IMultiValueConverter
    {
        /// <summary>
        /// Set by Convert and read by ConvertBack and the helpers; an instance shared by several
        /// bindings holds the values of the last item converted.
        /// </summary>
        private double FixedValue { get; set; }
        private string DisplayFormat { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values.Any(x => x == DependencyProperty.UnsetValue))
            {
                return null;
            }

            double actualValue = (double)values[0];
            FixedValue = (double)values[1];
            var displayMode = (CalibrationDisplayMode)values[2];
            DisplayFormat = (string)values[3];

            // Hex formats need an integer, so the value is rounded first; Math.Round rounds halves
            // to even, so 2.5 becomes 2.
            if (DisplayFormat.Contains("X"))
            {
                actualValue = Math.Round(actualValue);
            }

            string val;

            switch (displayMode)
            {
                case CalibrationDisplayMode.Fixed:
                    val = this.FormatValue(FixedValue);
                    break;
                // E.g. actual 12 and fixed 10 show 2, printed as "2.0" with format "F1".
                case CalibrationDisplayMode.Diff:
                    val = this.FormatValue(actualValue - FixedValue);
                    break;
                case CalibrationDisplayMode.PercentageChanged:
                    val = this.FormatValue(this.CalculatePercentageChange(actualValue));
                    break;
                default:
                    val = this.FormatValue(actualValue);
                    break;
            }

            return val;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            object[] result = null;

            // Hex input is parsed in base 16, e.g. "1A" gives 26; text that is not hex or is too
            // large for a uint returns null instead of throwing.
            if (DisplayFormat.Contains("X"))
            {
                uint userValue;
                try
                {
                    userValue = System.Convert.ToUInt32(value.ToString(), 16);
                }
                catch (FormatException)
                {
                    return null;
                }
                catch (OverflowException)
                {
                    return null;
                }
                // Rounds the stored fixed value to an integer so that both sides format the same
                // way.
                var fixedValue = System.Convert.ToUInt32(FixedValue);

                result = new object[1];

                // If the typed value prints the same as the fixed value, the fixed value is
                // returned, so typing back the displayed number causes no change.
                if (userValue.ToString(DisplayFormat) == fixedValue.ToString(DisplayFormat))
                {
                    result[0] = System.Convert.ToDouble(fixedValue);
                }
                else
                {
                    result[0] = System.Convert.ToDouble(userValue);
                }
            }
            else
            {
                // TryParse uses the current culture, not the culture argument; text that does not
                // parse leaves the result null.
                if (double.TryParse(value.ToString(), out double userValue))
                {
                    result = new object[1];

                    // E.g. fixed 1.2345 shows as "1.23" with "F2"; typing 1.23 prints the same, so
                    // 1.2345 is kept rather than 1.23.
                    if (userValue.ToString(DisplayFormat) == FixedValue.ToString(DisplayFormat))
                    {
                        result[0] = FixedValue;
                    }
                    else
                    {
                        result[0] = userValue;
                    }
                }
            }

            return result;
        }

        private string FormatValue(double value)
        {
            if (DisplayFormat.Contains("X"))
            {
                // ToInt64 rounds halves to even and throws outside the long range; negative values
                // print as two's complement, so -1 with "X" gives sixteen F digits.
                return System.Convert.ToInt64(value).ToString(DisplayFormat);
            }

            return value.ToString(DisplayFormat);
        }

        private double CalculatePercentageChange(double tunedValue)
        {
            double difference = tunedValue - FixedValue;

            // A zero fixed value gives 0 rather than infinity; e.g. tuned 110 with fixed 100 gives
            // 10.
            if (FixedValue != 0)
            {
                return difference / this.FixedValue * 100;
            }

            return 0;
        }
    }
}
