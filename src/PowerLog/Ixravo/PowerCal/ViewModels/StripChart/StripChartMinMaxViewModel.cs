/*
 * Holds the editable range, tick counts and decimal places of one strip-chart axis, and reports
 * invalid input to bindings through INotifyDataErrorInfo. Each setter that changes a value calls
 * Validate for that property before raising PropertyChanged, so a bound control sees the errors
 * already in place. Validate clears and re-adds messages in errorsByPropName through ClearErrors
 * and AddError, which raise ErrorsChanged only when the stored messages actually change. Limits
 * come from the charting preferences and the MaxNumMajorTicksStripChartAxis app setting, and both
 * are read on each validation.
 */
using NorveLor.Preferences.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using System.Windows.Interop;
using System.Windows.Media.TextFormatting;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class StripChartMinMaxViewModel : INotifyPropertyChanged, INotifyDataErrorInfo
    {
        private IPreferencesCharting _preferencesCharting;
        private double _StripChartMinVal;
        public double _StripChartMaxVal;
        private int _StripChartMinorTicks;
        private int _StripChartMajorTicks;
        private int _NumDecimals;
        /// <summary>
        /// ClearErrors removes a key instead of leaving an empty list, and AddError always stores
        /// the first message for a new key. A present key therefore always holds at least one
        /// error.
        /// </summary>
        public Boolean HasErrors => errorsByPropName.Any();
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        public string Name { get; set; }

        public double StripChartMinVal
        {
            get => _StripChartMinVal;
            set
            {
                // An equal value returns early, so a repeated set neither validates nor notifies;
                // the other setters follow the same pattern.
                if (value != _StripChartMinVal)
                {
                    _StripChartMinVal = value;
                    Validate("StripChartMinVal");
                    NotifyPropertyChanged("StripChartMinVal");
                }
            }
        }
        public double StripChartMaxVal
        {
            get => _StripChartMaxVal;
            set
            {
                if (value != _StripChartMaxVal)
                {
                    _StripChartMaxVal = value;
                    Validate("StripChartMaxVal");
                    NotifyPropertyChanged("StripChartMaxVal");
                }
            }
        }
        public int StripChartMinorTicks
        {
            get => _StripChartMinorTicks;
            set
            {
                if (value != _StripChartMinorTicks)
                {
                    _StripChartMinorTicks = value;
                    Validate("StripChartMinorTicks");
                    NotifyPropertyChanged("StripChartMinorTicks");
                }
            }
        }
        public int StripChartMajorTicks
        {
            get => _StripChartMajorTicks;
            set
            {
                if (value != _StripChartMajorTicks)
                {
                    _StripChartMajorTicks = value;
                    Validate("StripChartMajorTicks");
                    NotifyPropertyChanged("StripChartMajorTicks");
                }
            }
        }
        public int NumDecimals
        {
            get => _NumDecimals;
            set
            {
                if (value != _NumDecimals)
                {
                    _NumDecimals = value;
                    Validate("NumDecimals");
                    NotifyPropertyChanged("NumDecimals");
                }
            }
        }
        /// <summary>
        /// Read live from the preferences on each get, with no change notification of its own.
        /// </summary>
        public int MaxNumDecimals
        {
            get => _preferencesCharting.MaxStripChartAxisDecimals;
        }

        /// <summary>
        /// Validate and MaxNumDecimals both read this preferences object, so it must be non-null
        /// before any property is set.
        /// </summary>
        public StripChartMinMaxViewModel(IPreferencesCharting preferencesCharting)
        {
            _preferencesCharting = preferencesCharting;
        }

        protected void NotifyPropertyChanged(String propname)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propname));
        }
        private readonly Dictionary<string, List<string>> errorsByPropName = new Dictionary<string, List<string>>();
        /// <summary>
        /// Gives null for a null name or a property with no errors; no entity-level errors are
        /// kept. Otherwise it returns the stored list itself, not a copy.
        /// </summary>
        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null)
            {
                return null;
            }
            if (!errorsByPropName.ContainsKey(propertyName))
            {
                return null;
            }
            return errorsByPropName[propertyName];
        }
        private void Validate(string propertyName)
        {
            int MaxNumberDecimals = _preferencesCharting.MaxStripChartAxisDecimals;
            // A missing setting converts to 0 through Convert.ToInt32, and a non-numeric one
            // throws FormatException. Both limits are read even for properties that do not use
            // them.
            int MaxNumberIntervals = Convert.ToInt32(ConfigurationManager.AppSettings["MaxNumMajorTicksStripChartAxis"]);
            switch (propertyName)
            {
                // Min and max are checked as a pair: both keys are cleared first, so fixing either
                // side also clears the other. Example: min 5 with max 3 puts one message on each;
                // min 3 with max 3 is accepted.
                case "StripChartMinVal":
                case "StripChartMaxVal":
                    ClearErrors("StripChartMaxVal"); 
                    ClearErrors("StripChartMinVal");
                    if (StripChartMinVal > StripChartMaxVal)
                    {
                        AddError("StripChartMinVal", "Min value must be less than max value.");
                        AddError("StripChartMaxVal", "Max value must be greater than min value.");
                        return;
                    }
                    break;
                // Both checks run independently. Example: with a configured limit of 10, setting
                // 12 ticks adds the interval message only.
                case "StripChartMajorTicks":
                    ClearErrors("StripChartMajorTicks");
                    if (StripChartMajorTicks > MaxNumberIntervals)
                    {
                        AddError("StripChartMajorTicks", $"Cannot show more than {MaxNumberIntervals} intervals.");
                    }
                    if (StripChartMajorTicks < 0)
                    {
                        AddError("StripChartMajorTicks", $"Number of major ticks cannot be less than 0.");
                    }
                    break;
                case "StripChartMinorTicks":
                    ClearErrors("StripChartMinorTicks");
                    // Minor ticks must be at least 1; no upper bound is applied.
                    if (StripChartMinorTicks < 1)
                    {
                        AddError("StripChartMinorTicks", $"Number of minor ticks cannot be less than 1.");
                    }
                    break;
                case "NumDecimals":
                    ClearErrors("NumDecimals");
                    // Only the upper bound from the preferences is checked for decimals.
                    if (NumDecimals > MaxNumberDecimals)
                    {
                        AddError("NumDecimals", $"Axis values cannot show more than {MaxNumberDecimals} decimals.\n Valid range: 0 - {MaxNumberDecimals}.");
                        return;
                    }
                    break;
                default:
                    break;
            }
        }
        private void AddError(string propertyName, string error)
        {
            // The list is created on the first error for a property. A message already stored for
            // that property is not added again and raises no event.
            if (!errorsByPropName.ContainsKey(propertyName))
            {
                errorsByPropName[propertyName] = new List<string>();
            }

            if (!errorsByPropName[propertyName].Contains(error))
            {
                errorsByPropName[propertyName].Add(error);
                OnErrorsChanged(propertyName);
            }
        }
        private void ClearErrors(string propertyName)
        {
            // Removes the whole entry and raises ErrorsChanged only if the property had errors, so
            // clearing a valid property stays silent.
            if (errorsByPropName.ContainsKey(propertyName))
            {
                errorsByPropName.Remove(propertyName);
                OnErrorsChanged(propertyName);
            }
        }
        private void OnErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
