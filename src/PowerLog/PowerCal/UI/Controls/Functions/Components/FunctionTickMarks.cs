/*
 * Supplies tick positions and value conversions for the function chart's axes. FunctionTickMarks
 * places major ticks at the function's key or value column entries, taken from a bindable
 * DataContext, and draws no minor ticks. AxisScaleConverter maps a data value to its scaled
 * position on a bound axis. MinorIntervalCalculator multiplies the bound value by a factor given
 * as the converter parameter.
 */
using Calibrations.CalibrationItems;
using Infragistics.Controls.Charts;
using Ixravo.PowerCal.ViewModels.Functions;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PowerCal.UI.Controls.Functions.Components
{
    public class FunctionTickMarks : TickmarkValues
    {
        public bool IsXAxis { get; set; }

        /// <summary>
        /// Backed by a dependency property so that it can take part in data binding.
        /// </summary>
        public object DataContext
        {
            get => GetValue(DataContextProperty);
            set => SetValue(DataContextProperty, value);
        }

        public static readonly DependencyProperty DataContextProperty =
            DependencyProperty.Register("DataContext", typeof(object), typeof(FunctionTickMarks), new PropertyMetadata(null, null));

        /// <summary>
        /// With IsXAxis set, ticks come from KeyColumn, otherwise from ValueColumn. Each value is
        /// cast lazily with Cast&lt;double&gt;, so a non-double entry fails during enumeration
        /// rather than here. If DataContext is not a FunctionTuneItemViewModelEx, the result is an
        /// empty sequence.
        /// </summary>
        public override IEnumerable<double> MajorValues()
        {
            FunctionTuneItemViewModelEx dataContext = DataContext as FunctionTuneItemViewModelEx;
            if (DataContext is not null)
                System.Console.WriteLine("blah");

            double[] nulcHack = new double[0];
            if (dataContext != null)
            {
                Function fx = dataContext.TunableCalItem;
                return IsXAxis ? fx.KeyColumn.Values.Cast<double>() : fx.ValueColumn.Values.Cast<double>();
            }

            return nulcHack;
        }

        public override IEnumerable<double> MinorValues()
        {
            return new double[0];
        }
    }

    internal class AxisScaleConverter : DependencyObject, System.Windows.Data.IValueConverter
    {
        public static readonly DependencyProperty AxisProperty =
            DependencyProperty.Register("Axis", typeof(StraightNumericAxisBase), typeof(AxisScaleConverter), new PropertyMetadata(null, null));

        public StraightNumericAxisBase Axis
        {
            get => (StraightNumericAxisBase)GetValue(AxisProperty);
            set => SetValue(AxisProperty, value);
        }

        /// <summary>
        /// Returns null while Axis is unset. The value must be a boxed double. Converting back is
        /// not supported.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return Axis?.ScaleValue((double)value);
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }

    internal class MinorIntervalCalculator : System.Windows.Data.IValueConverter
    {
        /// <summary>
        /// The parameter string is parsed with the current culture and multiplied by the value, so
        /// a parameter of "0.5" with a value of 10 gives 5. The value must be a boxed double and
        /// the parameter a string.
        /// </summary>
        public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return double.Parse((string)parameter) * (double)value;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new System.NotSupportedException();
        }
    }
}
