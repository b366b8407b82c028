/*
 * Holds an item's grid cell and desired size as observable properties. SetProperty raises
 * PropertyChanged only when the new value differs from the stored one.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class StripChartObjectLayout : ObservableRecipient
    {
        public int? _column;
        private int? _row;
        /// <summary>
        /// NaN marks a size not yet set. SetProperty compares through
        /// EqualityComparer&lt;double&gt;.Default, which treats NaN as equal to NaN, so assigning
        /// NaN again raises nothing.
        /// </summary>
        private double _desiredWidth = double.NaN;
        private double _desiredHeight = double.NaN;
        public int? Column
        {
            get
            {
                return _column;
            }
            set
            {
                // this will trigger PropertyChanged
                SetProperty(ref _column, value);
            }
        }

        public int? Row
        {
            get => _row;
            set
            {
                // this will trigger PropertyChanged
                SetProperty(ref _row, value);
            }
        }


        public double DesiredWidth
        {
            get => _desiredWidth;
            set
            {
                SetProperty(ref _desiredWidth, value);
            }
        }
        public double DesiredHeight
        {
            get => _desiredHeight;
            set { SetProperty(ref _desiredHeight, value); }
        }

    }
}
