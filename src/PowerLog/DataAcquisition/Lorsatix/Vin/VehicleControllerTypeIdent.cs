/*
 * Identifies a vehicle's controller type from its VIN. A table of regular expressions tests VIN
 * characters at fixed positions, and the first match is taken. For GM and DCX makes, the year and
 * engine character can then override that match.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DataAcquisition.Common;

namespace DataAcquisition.Lorsatix.Vin
{
    public static class VehicleControllerTypeIdent
    {
        /// <summary>
        /// Each pattern spans 17 characters. Every pattern tests index 1, index 7 (the character
        /// VinDecoder stores as Engine) and index 9 (the one it uses to look up the year). The
        /// FO_IPC patterns also test index 5. The patterns are unanchored, but a 17-character VIN
        /// can only match from its start.
        /// </summary>
        private static readonly Dictionary<string, EcuType> VinToEcu = new Dictionary<string, EcuType>
        {
            // GM
            {".{1}[G].{5}[1].{1}[1234].{7}", EcuType.LB7},
            {".{1}[G].{5}[2].{1}[456].{7}", EcuType.E60},
            {".{1}[G].{5}[2D].{1}[67].{7}", EcuType.E35},
            {".{1}[G].{5}[6].{1}[789A].{7}", EcuType.E35},
            {".{1}[G].{5}[8].{1}[BCDEFG].{7}", EcuType.E86},
            {".{1}[G].{5}[Y].{1}[HKJ].{7}", EcuType.E41},

            // CM551 (Cummins/Detroit Diesel/Mercedes) -> DCX
            {".{1}[BD].{5}[6CD].{1}[WX].{7}", EcuType.CM551},
            {".{1}[B].{5}[67CD].{1}[Y12].{7}", EcuType.CM551},

            // CM845 (Cummins/Detroit Diesel/Mercedes) -> DCX
            {".{1}[D].{5}[6C].{1}[3].{7}", EcuType.CM845},

            // CM848 (Cummins/Detroit Diesel/Mercedes) -> DCX
            {".{1}[D].{5}[6C].{1}[45].{7}", EcuType.CM848},

            // CM849 (Cummins/Detroit Diesel/Mercedes) -> DCX
            {".{1}[D].{5}[C].{1}[67].{7}", EcuType.CM849},

            // CM2100 (Cummins/Detroit Diesel/Mercedes) -> DCX
            {".{1}[D].{5}[A9L].{1}[789].{7}", EcuType.CM2100},

            // CM2200 (Cummins/Detroit Diesel/Mercedes) -> DCX
            {".{1}[CD].{5}[L].{1}[ABC].{7}", EcuType.CM2200},

            // CM2350 (Cummins/Detroit Diesel/Mercedes) -> DCX
            {".{1}[CD].{5}[L].{1}[DEFGHJK].{7}", EcuType.CM2350},

            // FO_EEC
            {".{1}[F].{5}[F].{1}[RS].{7}", EcuType.EEC88},
            {".{1}[F].{5}[F].{1}[TV].{7}", EcuType.EEC112},
            {".{1}[F].{5}[F].{1}[WXY1234].{7}", EcuType.EEC216},

            // FO_TCM
            {".{1}[F].{5}[P].{1}[34].{7}", EcuType.BLOAK448},
            {".{1}[F].{5}[P].{1}[567].{7}", EcuType.GROAK512},
            {".{1}[F].{5}[R].{1}[89A].{7}", EcuType.SIOAK2048},

            // FO_IPC
            {".{1}[F].{3}[234].{1}[T].{1}[BC].{7}", EcuType.TC1766},
            {".{1}[F].{3}[234].{1}[T].{1}[DEFG].{7}", EcuType.TC1767},
            {".{1}[F].{3}[234].{1}[T].{1}[HJK].{7}", EcuType.TC_1793},
        };

        /// <param name="vinDecodeInfo">
        ///     Vehicle VIN information
        /// </param>
        public static EcuType GetControllerTypeByVin(VinDecodeInfo vinDecodeInfo)
        {
            var result = EcuType.ECU_TYPE_UNKNOWN;
            // The first pattern that matches, in dictionary enumeration order, wins. No match
            // leaves ECU_TYPE_UNKNOWN.
            foreach (var vinMask in VinToEcu)
            {
                if (!Regex.IsMatch(vinDecodeInfo.Vin, vinMask.Key))
                    continue;

                result = vinMask.Value;
                break;
            }

            // Refinement needs both a pattern match and an OEM, so an unknown type is never
            // refined.
            if (result == EcuType.ECU_TYPE_UNKNOWN || vinDecodeInfo?.OEM == null) 
                return result;

            // Refine the controller type (check some of the ambigious cases.
            var year = vinDecodeInfo.Year;
            var engine = vinDecodeInfo.Engine;
            var wmi = vinDecodeInfo.WMI;

            // OEM like Ford, GM, Mopar
            ECU_MAKE make;
            // This case-sensitive parse matches the uppercase ECU_MAKE names such as GM and DCX
            // because VinDecoder uppercases OEM. An OEM that names no ECU_MAKE keeps the regex
            // result.
            if (!Enum.TryParse(vinDecodeInfo.OEM, out make))
                return result;

            // Example: OEM GM, year 2012 and engine '8' turn any matched type, LB7 included, into
            // E86. The E41 rule needs 2017 or later, engine 'Y' and a WMI other than 1G6.
            switch (make)
            {
                // GM/Chevy
                case ECU_MAKE.GM:
                {
                    // Some vehicles do not have split SPS & ECM. It's just E86 controller
                    if (year >= 2011 && engine == '8')
                        result = EcuType.E86;

                    else if (year >= 2017 && engine == 'Y' && wmi != "1G6")
                        result = EcuType.E41;

                    break;
                }

                // MOPAR
                case ECU_MAKE.DCX:
                    // DCX in 2006 or 2007 with engine 'C' or '6' becomes CM849. Other DCX vehicles
                    // keep the regex result.
                    if (year >= 2006 && year <= 2007) // NGC V
                    {
                        if (engine == 'C' || engine == '6') // SMOK
                            result = EcuType.CM849;
                    }   
                    break;
            }

            return result;
        }
    }
}
