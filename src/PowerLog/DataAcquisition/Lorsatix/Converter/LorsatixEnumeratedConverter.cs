/*
 * Decodes integer PID values for enumerated or assessment converters. It shifts the raw value
 * right and masks it, then accepts the result only if it falls in the From..To range or the
 * StateLow..StateHigh range. An accepted value is wrapped with the converter's description,
 * display text and quantity type; any other value yields null. The constructor rejects every other
 * quantity type, then normalizes the record so that Mask and Shift always have values.
 */
using VehicleData.Models;

namespace DataAcquisition.Lorsatix.Converter
{
    public class LorsatixEnumeratedConverter : LorsatixConverter<LorsatixEnumeratedConverter.LorsatixEnumeratedConverterValue, int>
    {
        public string Display
        {
            get
            {
                if (!string.IsNullOrWhiteSpace(_converterInfo.AlternateDisplay))
                {
                    return _converterInfo.AlternateDisplay;
                }
                if (!string.IsNullOrWhiteSpace(_converterInfo.Display))
                {
                    return _converterInfo.Display;
                }
                return "Unknown display value";
            }
        }
        
        /// <summary>
        /// The null-forgiving .Value is reached only after the constructor's normalization. The
        /// casts to int drop any fractional part.
        /// </summary>
        protected internal int Mask => (int)_converterInfo.Mask!.Value;
        protected internal int Shift => (int)_converterInfo.Shift!.Value;

        public class LorsatixEnumeratedConverterValue
        {
            public string Description { get; }
            public string Display { get; }
            public int Value { get; }
            public ConverterInfo.ConverterQuantityType Type { get; }

            public LorsatixEnumeratedConverterValue(int value, string description, string display, ConverterInfo.ConverterQuantityType type)
            {
                this.Value = value;
                this.Description = description;
                this.Display = display;
                this.Type = type;
            }
        }

        public LorsatixEnumeratedConverter(ConverterInfo converterInfo) : base(converterInfo)
        {
            bool isEnumerated = (this.QuantityType == ConverterInfo.ConverterQuantityType.ConverterEnumeratedType);
            bool isAssessment = (this.QuantityType == ConverterInfo.ConverterQuantityType.ConverterAssessmentType);

            if (!isEnumerated && !isAssessment)
            {
                throw new System.ArgumentException("converterInfo is not an enumerated converter");
            }
            // This runs only after the type check has passed, so a rejected record is left
            // unnormalized.
            LorsatixConverter<LorsatixEnumeratedConverterValue, int>.CorrectErroneousDataValues(converterInfo);
        }

        public override LorsatixEnumeratedConverterValue GetConvertedValue(int encodedValue)
        {
            var decodedValue = this.GetDecodedValue(encodedValue);
            if (!this.IsRepresented(decodedValue))
            {
                // Values outside both accepted ranges produce null, so callers must check the
                // result before using it.
                return null;
            }
            return new LorsatixEnumeratedConverterValue(decodedValue, Description, this.Display, this.QuantityType);
        }

        private int GetDecodedValue(int encodedValue)
        {
            // Example: encoded 4660 (0x1234) with Shift 4 and Mask 15 gives 4660 >> 4 = 291, and
            // 291 & 15 = 3. A mask that was missing becomes 0, which makes every decoded value 0.
            return ((encodedValue >> this.Shift) & this.Mask);
        }

        private bool IsRepresented(int decodedValue)
        {
            // Either range alone is enough. Both checks include their end values.
            return (this.IsDecodedValueWithinRange(decodedValue) || this.IsDecodedValueInCorrectState(decodedValue));
        }

        private bool IsDecodedValueWithinRange(int decodedValue)
        {
            return ((decodedValue >= _converterInfo.FromValue) && (decodedValue <= _converterInfo.ToValue));
        }

        private bool IsDecodedValueInCorrectState(int decodedValue)
        {
            return ((decodedValue >= _converterInfo.StateLow) && (decodedValue <= _converterInfo.StateHigh));
        }
    }
}
