/*
 * Converts a raw PID value into a usable value according to a ConverterInfo record. The
 * constructor keeps a reference to that record and rejects null, so every member reads the same
 * shared instance. Subclasses call CorrectErroneousDataValues in their own constructors so that
 * later arithmetic can read Shift, Mask, Offset, Multiplier and Divisor through .Value.
 * Description and QuantityType are read from the record, and GetConvertedValue is left to each
 * subclass.
 */
using System;
using VehicleData.Interfaces;
using VehicleData.Models;

namespace DataAcquisition.Lorsatix.Converter
{
    /// <summary>
    /// Base class for concrete pid converters.
    /// </summary>
    /// <typeparam name="TConverted">Type of the converted value.</typeparam>
    /// <typeparam name="TUnconverted">Type of the unconverted value.</typeparam>
    public abstract class LorsatixConverter<TConverted, TUnconverted>
    {
        protected ConverterInfo _converterInfo;
        public virtual string Description
        {
            get
            {
                // Descriptions are tried in a fixed order: the parameter-specific one, then the
                // alternate, then the generic one. A null, empty or whitespace-only value counts
                // as missing.
                if (!string.IsNullOrWhiteSpace(_converterInfo.ParamToConverterDescription))
                {
                    return _converterInfo.ParamToConverterDescription;
                }
                if (!string.IsNullOrWhiteSpace(_converterInfo.ConverterAlternateDescription))
                {
                    return _converterInfo.ConverterAlternateDescription;
                }
                if (!string.IsNullOrWhiteSpace(_converterInfo.ConverterDescription))
                {
                    return _converterInfo.ConverterDescription;
                }
                return "Unknown description value";
            }
        }


        public ConverterInfo.ConverterQuantityType QuantityType => ConverterInfo.GetConverterQuantityType(this._converterInfo);

        protected LorsatixConverter(ConverterInfo converterInfo)
        {
            _converterInfo = converterInfo ?? throw new ArgumentNullException(nameof(converterInfo));
        }

        /// <summary>
        /// Changes the passed record in place. This is the same object the base constructor stored,
        /// so the corrections are visible through _converterInfo.
        /// </summary>
        protected static void CorrectErroneousDataValues(ConverterInfo converterInfo)
        {
            if (converterInfo.Shift == null)
            {
                converterInfo.Shift = 0;
            }

            if (converterInfo.Mask == null)
            {
                converterInfo.Mask = 0;
            }

            if (converterInfo.Offset == null)
            {
                converterInfo.Offset = 0.0f;
            }

            // A missing, zero or negative multiplier or divisor becomes 1. For example, a Divisor
            // of 0 turns into 1, so the scalar formula cannot divide by zero.
            if (converterInfo.Multiplier == null || converterInfo.Multiplier <= 0.0f)
            {
                converterInfo.Multiplier = 1.0f;
            }

            if (converterInfo.Divisor == null || converterInfo.Divisor <= 0.0f)
            {
                converterInfo.Divisor = 1.0f;
            }
        }

        /// <summary>
        /// Each subclass defines its own decoding rule and what it returns when a value cannot be
        /// decoded.
        /// </summary>
        public abstract TConverted GetConvertedValue(TUnconverted encodedValue);
    }
}
