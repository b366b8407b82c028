/*
 * Holds one strip chart's Y axis range, minor and major tick counts and number of decimals,
 * raising PropertyChanged only when a value actually changes. Clone copies the five values into a
 * new layout, so the copy can be edited without touching the original and without carrying over
 * its subscribers.
 */
using System;
using System.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class StripChartLayout : INotifyPropertyChanged, ICloneable
    {
        #region Fields        
        private double _YAxisMinValue;
        private double _YAxisMaxValue;
        private int _YAxisMinorTicks;
        private int _YAxisMajorTicks;
        private int _NumDecimals;
        #endregion

        #region Properties
        public double YAxisMinValue
        {
            get
            {
                return _YAxisMinValue;
            }
            set
            {
                // Compared with !=, so assigning NaN always raises a change, while assigning the
                // same number raises none.
                if (value != _YAxisMinValue)
                {
                    _YAxisMinValue = value;
                    NotifyPropertyChanged("YAxisMinValue");
                }
            }
        }

        public double YAxisMaxValue
        {
            get
            {
                return _YAxisMaxValue;
            }
            set
            {
                if (value != _YAxisMaxValue)
                {
                    _YAxisMaxValue = value;
                    NotifyPropertyChanged("YAxisMaxValue");
                }
            }
        }

        /// <summary>
        /// Tick and decimal counts default to 0 and are not range-checked.
        /// </summary>
        public int YAxisMinorTicks
        {
            get
            {
                return _YAxisMinorTicks;
            }
            set
            {
                if (value != _YAxisMinorTicks)
                {
                    _YAxisMinorTicks = value;
                    NotifyPropertyChanged("YAxisMinorTicks");
                }
            }
        }

        public int YAxisMajorTicks
        {
            get
            {
                return _YAxisMajorTicks;
            }
            set
            {
                if (value != _YAxisMajorTicks)
                {
                    _YAxisMajorTicks = value;
                    NotifyPropertyChanged("YAxisMajorTicks");
                }
            }
        }

        public int NumDecimals
        {
            get
            {
                return _NumDecimals;
            }
            set
            {
                if (value != _NumDecimals)
                {
                    _NumDecimals = value;
                    NotifyPropertyChanged("NumDecimals");
                }
            }
        }        
        #endregion

        #region Notify Property Changed
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        protected void NotifyPropertyChanged(String propname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
        }
        #endregion

        #region Clone
        public object Clone()
        {
            // The values go through the setters of a fresh object that has no subscribers, so no
            // events fire; every field is a value type, so the copy shares nothing with the
            // original.
            return new StripChartLayout()
            {
                NumDecimals = NumDecimals,
                YAxisMajorTicks = YAxisMajorTicks,
                YAxisMinorTicks = YAxisMinorTicks,
                YAxisMaxValue = YAxisMaxValue,
                YAxisMinValue = YAxisMinValue
            };
        }
        #endregion
    }
}
