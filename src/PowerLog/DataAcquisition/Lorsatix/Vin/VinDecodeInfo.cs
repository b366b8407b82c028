/*
 * Holds what decoding a VIN yields. Clone makes a field-by-field copy that shares nothing mutable,
 * since every field is a string, int or char.
 */
using System;

namespace DataAcquisition.Lorsatix.Vin
{
    public class VinDecodeInfo : ICloneable
    {
        public string Vin { get; set; }
        public string WMI { get; set; }
        public string OEM { get; set; }
        public string Make { get; set; }
        public string Model { get; set; }
        public int Year { get; set; }

        public char Engine { get; set; }

        public object Clone()
        {
            return new VinDecodeInfo()
            {
                Vin = Vin,
                WMI = WMI,
                OEM = OEM,
                Make = Make,
                Model = Model,
                Year = Year,
                Engine = Engine
            };
        }
    }
}
