namespace VehicleData.Models
{
    /// <summary>
    /// One converter of a parameter: the scaling of a scalar raw value, or one state (value range) of an enumerated one.
    /// </summary>
    public class ConverterInfo
    {
        /// <summary>
        /// The kinds of converter that <see cref="QuantityType"/> names (SCALAR, ENUMERATED, ASSESSMENT).
        /// </summary>
        public enum ConverterQuantityType
        {
            ConverterUnknownType,
            ConverterScalarType,
            ConverterEnumeratedType,
            ConverterAssessmentType
        }

        /// <summary>
        /// The kind of the converter: SCALAR, ENUMERATED or ASSESSMENT.
        /// </summary>
        public string QuantityType { get; set; }

        public string ParamToConverterDescription { get; set; }

        public string ConverterAlternateDescription { get; set; }

        public string ConverterDescription { get; set; }

        public string AlternateDisplay { get; set; }

        /// <summary>
        /// The text shown for a state of an enumerated parameter.
        /// </summary>
        public string Display { get; set; }

        /// <summary>
        /// The unit of the converted value (an abbreviation of the unit catalogue).
        /// </summary>
        public string Unit { get; set; }

        /// <summary>
        /// Enumerated: the raw value is shifted right by Shift, then masked with Mask.
        /// </summary>
        public long? Shift { get; set; }

        public long? Mask { get; set; }

        /// <summary>
        /// Scalar: value = raw * Multiplier / Divisor + Offset.
        /// </summary>
        public double? Offset { get; set; }

        public double? Multiplier { get; set; }

        public double? Divisor { get; set; }

        /// <summary>
        /// Enumerated: the range of decoded values this state stands for.
        /// </summary>
        public long? FromValue { get; set; }

        public long? ToValue { get; set; }

        public long? StateLow { get; set; }

        public long? StateHigh { get; set; }

        /// <returns>The converter's kind; ConverterUnknownType when it names none.</returns>
        public static ConverterQuantityType GetConverterQuantityType(ConverterInfo converterInfo)
        {
            switch (converterInfo?.QuantityType?.Trim().ToUpperInvariant())
            {
                case "SCALAR":
                    return ConverterQuantityType.ConverterScalarType;
                case "ENUMERATED":
                    return ConverterQuantityType.ConverterEnumeratedType;
                case "ASSESSMENT":
                    return ConverterQuantityType.ConverterAssessmentType;
                default:
                    return ConverterQuantityType.ConverterUnknownType;
            }
        }
    }
}
