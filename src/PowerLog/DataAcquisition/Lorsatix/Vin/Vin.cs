using System;

namespace DataAcquisition.Lorsatix.Vin
{
    /// <summary>
    /// A vehicle identification number read from a vehicle, checked against its standard.
    /// </summary>
    public class Vin : IVin
    {
        public enum VinDecodeStandard
        {
            /// <summary>The 17-character VIN of ISO 3779.</summary>
            Standard
        }

        private const int StandardLength = 17;

        public string Value { get; }

        public Vin(string value, VinDecodeStandard standard)
        {
            if (value == null)
            {
                throw new ArgumentNullException(nameof(value));
            }

            value = value.Trim().ToUpperInvariant();
            if (standard == VinDecodeStandard.Standard && value.Length != StandardLength)
            {
                throw new ArgumentException($"'{value}' is not a {StandardLength}-character VIN.", nameof(value));
            }

            Value = value;
        }
    }
}
