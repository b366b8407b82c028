/*
 * Turns one integer raw reading into a list of decoded enumerated values, one possible entry per
 * converter in the parameter info. The constructor wraps every converter and rejects a parameter
 * with none, so the list is never empty. UpdateCurrentValue stores a reading and rebuilds Values
 * through UpdateValues only when the reading changes. Name can append the first converter's
 * description, or its shift and mask, to the base name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataAcquisition.Lorsatix.Converter;
using DataLogging.Lorsatix;
using VehicleData.Models;

namespace DataAcquisition.Lorsatix.Pid
{
    public class LorsatixEnumPid : LorsatixPid
    {
        private List<LorsatixEnumeratedConverter> _lorsatixEnumeratedConverters = new List<LorsatixEnumeratedConverter>();

        private int _rawValue;

        private bool _hasRawValue;

        private bool _showAdditionalNameInfo;

        public ObservableCollection<LorsatixEnumeratedConverter.LorsatixEnumeratedConverterValue> Values { get; private set; } = new ObservableCollection<LorsatixEnumeratedConverter.LorsatixEnumeratedConverterValue>();

        public override string Name
        {
            get
            {
                if (!_showAdditionalNameInfo) { return base.Name; }
                // The constructor guarantees at least one converter, so c1 is not null here. The
                // base Uid caches a hash that includes Name, so this suffix also feeds into
                // identity.
                LorsatixEnumeratedConverter? c1 = _lorsatixEnumeratedConverters.FirstOrDefault();
                string bits = $"S:{c1?.Shift}, M:{c1?.Mask}";
                var description = c1.Description ?? bits;
                return $"{base.Name} ({description})";
            }
        }

        public LorsatixEnumPid(ParameterInfo parameterInfo, LorsatixLogParameter logParameter, bool showAdditionalNameInfo = false)
            : base(parameterInfo, logParameter)
        {
            _showAdditionalNameInfo = showAdditionalNameInfo;
            if (_parameterInfo.Converters?.Any() != true)
            {
                throw new ArgumentException("parameterInfo must have at least one Converters.");
            }

            _lorsatixEnumeratedConverters = new List<LorsatixEnumeratedConverter>(_parameterInfo.Converters
                .Select(c => new LorsatixEnumeratedConverter(c)));
        }

        public void UpdateCurrentValue(int newValue)
        {
            if (_hasRawValue && _rawValue == newValue)
            { return; }

            // The flag makes the first call always rebuild. Without it, a first reading of 0 would
            // match the default _rawValue of 0, and Values would stay empty.
            _hasRawValue = true;
            _rawValue = newValue;
            UpdateValues(_rawValue);
        }

        private void UpdateValues(int rawValue)
        {
            // Values is rebuilt from scratch on each change. A converter that returns null for the
            // reading adds no entry, so Values can hold fewer items than there are converters.
            Values.Clear();
            foreach (LorsatixEnumeratedConverter lorsatixEnumeratedConverter in _lorsatixEnumeratedConverters)
            {
                LorsatixEnumeratedConverter.LorsatixEnumeratedConverterValue? values =
                    lorsatixEnumeratedConverter.GetConvertedValue(rawValue);
                if (values is null) { continue; }
                Values.Add(values);
            }
            this.OnPropertyChanged(nameof(Values));
        }
    }
}
