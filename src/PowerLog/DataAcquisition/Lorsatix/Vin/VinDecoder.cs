/*
 * Decodes a VIN into a VinDecodeInfo from fixed character positions and VIN repository lookups,
 * through one lazily created shared instance.
 */
using System;
using VehicleDataInteraction;
namespace DataAcquisition.Lorsatix.Vin
{
    public class VinDecoder : IVinDecoder
    {
        /// <summary>
        /// This is the minimum accepted length, so that index 9, the last character read, exists.
        /// </summary>
        private const short VinLength = 10;
        private static IVinDecoder _singleton;

        public static IVinDecoder Singleton
        {
            get
            {
                if (_singleton == null)
                {
                    _singleton = new VinDecoder();
                }

                return _singleton;
            }
        }

        private VinDecoder()
        {
        }

        public VinDecodeInfo GetVinInfo(string vin)
        {
            // Input is trimmed and uppercased, so case and surrounding spaces do not change the
            // lookups.
            vin = vin?.Trim().ToUpper();

            if (vin == null || vin.Length < VinLength)
                return null;

            var result = new VinDecodeInfo {Vin = vin, WMI = vin.Substring(0, 3), Engine = vin[7]};

            var repo = new VehicleDataInteraction.VinRepository();

            var wmiInfo = repo.GetWMIInfo(result.WMI);
            var yearInfo = repo.GetYearFromDigit(vin[9]);

            // A missing year leaves Year at 0. A missing WMI match leaves OEM null, so later
            // make-specific set-name choice and controller refinement are skipped.
            if (yearInfo != null)
                result.Year = yearInfo.YEAR;

            if (wmiInfo != null)
            {
                result.OEM = wmiInfo.OEM.ToUpper(); // OEM is expressed as an ECU_MAKE enum
                result.Make = wmiInfo.MAKE;
            }

            return result;
        }
    }
}
