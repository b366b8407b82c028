/*
 * Scalar PID item that keeps its current, minimum and maximum values in the PID's own unit and
 * converts them on each read to the measurement system set in the units preferences, or to metric
 * when there are none. The list view model pushes raw values through the Update methods, which
 * raise notifications only on a real change. A change of the Units preference re-raises Unit, Min,
 * Max and CurrentValue so bindings read the newly converted values. DisplayFormat picks the number
 * of decimals from the converted range.
 */
using DataAcquisition.Lorsatix.Pid;
using NorveLor.Preferences.Interfaces;
using Serilog;
using System;
using System.ComponentModel;
using UnitConversion;
using UnitConversion.Conversion;
using UnitConversion.DataInteraction;
using UnitConversion.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class ScalarPidItemViewModel : BasePidItemViewModel
    {
        private readonly string _defaultUnitAbbreviation;
        private readonly IPreferencesUnits _preferencesUnits;

        public ScalarPidItemViewModel(LorsatixScalarPid pid, IPreferencesUnits preferencesUnits = null) : base(pid)
        {
            // The PID's unit is the source unit for every conversion below.
            _defaultUnitAbbreviation = pid?.Unit;
            _preferencesUnits = preferencesUnits;
            if (_preferencesUnits != null)
            {
                _preferencesUnits.PropertyChanged += PreferencesUnits_PropertyChanged;
            }
        }

        private void PreferencesUnits_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Reacts only to a change of the Units preference.
            if (e.PropertyName == nameof(_preferencesUnits.Units))
            {
                NotifyPropertyChanged(nameof(Unit));
                NotifyPropertyChanged(nameof(Min));
                NotifyPropertyChanged(nameof(Max));
                NotifyPropertyChanged(nameof(CurrentValue));
            }
        }


        public string Acronym => (Pid as LorsatixPid)?.Acronym;
        private const UnitConversion.Unit.MeasurementSystem _defaultUnits = UnitConversion.Unit.MeasurementSystem.Metric;
        /// <summary>
        /// One converter shared by all instances.
        /// </summary>
        protected static readonly UnitConversionCore _unitConversionCore = new UnitConversionCore(new CachedUnitConversionDataContext());

        public string Unit => _unitConversionCore.ConvertUnitAbbreviation(_preferencesUnits?.Units ?? _defaultUnits, _defaultUnitAbbreviation);

        /// <summary>
        /// Raw values start as NaN until the first update.
        /// </summary>
        double _min = Double.NaN;
        public double Min => _unitConversionCore.ConvertValueToDesiredMeasurementSystemUnit(_preferencesUnits?.Units ?? _defaultUnits, _min, _defaultUnitAbbreviation);

        double _max = Double.NaN;
        public double Max => _unitConversionCore.ConvertValueToDesiredMeasurementSystemUnit(_preferencesUnits?.Units ?? _defaultUnits, _max, _defaultUnitAbbreviation);

        double _currentValue = Double.NaN;
        public double CurrentValue => _unitConversionCore.ConvertValueToDesiredMeasurementSystemUnit(_preferencesUnits?.Units ?? _defaultUnits, _currentValue, _defaultUnitAbbreviation);

        /// <summary>
        /// Worked ranges from the converted Min and Max: 10 and 250 give a span of 240, so "0.0"; a
        /// span of 5 gives "0.00"; a span of 0.5 or 1 gives "0.000". When Min or Max is NaN, every
        /// comparison is false and "0.0000" is kept.
        /// </summary>
        public string DisplayFormat
        {
            get
            {
                var id = "0.0000";
                var dif = System.Math.Abs(Max - Min);
                if (dif >= 100)
                {
                    id = "0.0";
                }
                else if (dif > 1)
                {
                    id = "0.00";
                }
                else if (dif <= 1)
                {
                    id = "0.000";
                }
                return id;
            }
        }

        internal void UpdateMinValue(double min)
        {
            // NaN never equals itself, so passing NaN always raises notifications; DisplayFormat
            // is raised too because it depends on the range.
            if (_min == min)
            {
                return;
            }

            _min = min;
            NotifyPropertyChanged(nameof(Min));
            NotifyPropertyChanged(nameof(DisplayFormat));
        }

        internal void UpdateMaxValue(double max)
        {
            if (_max == max)
            {
                return;
            }

            _max = max;
            NotifyPropertyChanged(nameof(Max));
            NotifyPropertyChanged(nameof(DisplayFormat));
        }

        public void UpdateCurrentValue(double newValue)
        {
            // Same check as the min and max updates: an equal value raises nothing, while NaN
            // always does.
            if (_currentValue == newValue)
            {
                return;
            }

            _currentValue = newValue;
            NotifyPropertyChanged(nameof(CurrentValue));
        }
    }
}
