/*
 * Chooses the parameter set names to load for a vehicle. GetVehicleSetNamesFromVin picks one
 * general set from the decoded make and year. GetVehicleControllersSetNames takes the controller
 * type found from the VIN and routes each reported control unit to a make-specific method, which
 * adds sets only when the unit's protocol matches. GetExternalSetNames returns whatever external
 * set names the parameter repository reports.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Devices.Common.Interfaces;
using VehicleData.Interfaces;
using VehicleDataInteraction;

namespace DataAcquisition.Lorsatix.Vin
{
    public static class VehicleSetNames
    {
        public static readonly string DCX_NGC_33 = "DCX_NGC_33";
        public static readonly string DCX_VAR08 = "DCX_VAR08";
        public static readonly string DCX_VAR11 = "DCX_VAR11";
        public static readonly string GM_GENERAL = "GM_GENERAL";
        public static readonly string FORD_GENERAL = "FORD_GENERAL";

        /// <summary>
        /// SAE and COMMON are the base sets that StreamingSessionOpener always requests; the others
        /// are chosen by the methods below.
        /// </summary>
        public static readonly string SAE = "SAE";
        public static readonly string COMMON = "COMMON";
        public static readonly string GM_DIESEL = "GM_DIESEL";
        public static readonly string FORD_J1850 = "FORD_J1850";
        public static readonly string FORD_CAN = "FORD_CAN";

        /// <summary>
        /// These engine-specific GM sets are added by GetGMControllerSetNames, only for ISO15765
        /// units.
        /// </summary>
        public static readonly string GM_LMM = "GM_LMM";
        public static readonly string GM_LBZ = "GM_LBZ";
        public static readonly string GM_LML = "GM_LML";
        public static readonly string GM_L5P = "GM_L5P";

        // MOPAR
        public static readonly string CM84X = "CM84X";
        /// <summary>
        /// The Cummins sets are chosen by GetDCXControllerSetNames. CM84X serves CM845, CM848 and
        /// CM849 together, and CM2350A or CM2350B is picked by model year.
        /// </summary>
        public static readonly string CM2100 = "CM2100";
        public static readonly string CM2200 = "CM2200";
        public static readonly string CM2350 = "CM2350";
        public static readonly string CM2350A = "CM2350A";
        public static readonly string CM2350B = "CM2350B";
        
        /// <summary>
        /// A null info, a null OEM, or an OEM that does not parse as ECU_MAKE yields an empty list.
        /// So does any make other than DCX, GM and FORD.
        /// </summary>
        public static List<string> GetVehicleSetNamesFromVin(VinDecodeInfo vinDecodeInfo)
        {
            var names = new List<string>();

            if (vinDecodeInfo?.OEM == null)
                return names;

            if (!Enum.TryParse(vinDecodeInfo.OEM, out ECU_MAKE make))
                return names;

            switch (make)
            {
                case ECU_MAKE.DCX:
                {
                    // Example: year 2009 gives DCX_VAR08, and 2011 or later gives DCX_VAR11. A
                    // year VinDecoder could not decode stays 0 and so falls into DCX_NGC_33.
                    if (vinDecodeInfo.Year <= 2007)
                        names.Add(DCX_NGC_33);
                    else if (vinDecodeInfo.Year < 2011)
                        names.Add(DCX_VAR08);
                    else
                        names.Add(DCX_VAR11);
                    
                    break;
                }

                case ECU_MAKE.GM:
                {
                    names.Add(GM_GENERAL);
                    break;
                }

                case ECU_MAKE.FORD:
                {
                    names.Add(FORD_GENERAL);
                    break;
                }
            }

            return names;
        }

        /// <summary>
        /// All units share the one controller type from the VIN; only each unit's protocol changes
        /// the outcome. Names are appended per unit without removing duplicates, so two ISO15765
        /// units on a CM2200 vehicle give CM2200 twice. An unknown controller type returns an empty
        /// list without looking at the units.
        /// </summary>
        public static IEnumerable<string> GetVehicleControllersSetNames(IEnumerable<IControlUnitInfo> ecus, VinDecodeInfo vinDecodeInfo)
        {
            var names = new List<string>();
            var ecuType = VehicleControllerTypeIdent.GetControllerTypeByVin(vinDecodeInfo);

            if (ecuType == EcuType.ECU_TYPE_UNKNOWN)
                return names;

            foreach (var ecu in ecus)
                names.AddRange(GetKnownControllerSetNames(ecu, ecuType, vinDecodeInfo));

            return names;
        }

        public static IEnumerable<string> GetExternalSetNames()
        {
            var setNames = new List<string>();
            // A new repository is created on each call, and its names are copied into a fresh
            // list.
            var externalSetNames = ((IParameterRepository)new ParameterRepository()).GetExternalSetNames();
            if (externalSetNames.Count() > 0)
            {
                setNames.AddRange(externalSetNames);
            }

            return setNames;
        }

        /// <summary>
        /// Routes the controller type to the DCX, GM or Ford helper. Types not listed here, such as
        /// CM551 from the VIN table, produce no names. So do listed types for which the helper has
        /// no case.
        /// </summary>
        private static List<string> GetKnownControllerSetNames(IControlUnitInfo ecu, EcuType ecuType, VinDecodeInfo vinDecodeInfo)
        {
            var setNames = new List<string>();

            switch (ecuType)
            {
                // MOPAR NGC
                case EcuType.NGC1:
                case EcuType.NGC2:
                case EcuType.NGC3_SCI:
                case EcuType.NGCLEO:
                case EcuType.NGC3_SCI_CAN:
                case EcuType.NGC3_CAN:
                case EcuType.NGCLEO_CAN:
                case EcuType.NGC4:
                case EcuType.NGC42011:
                case EcuType.GPEC:
                case EcuType.GPEC2:
                case EcuType.GPEC2A:
                case EcuType.GPEC22013:
                case EcuType.GPEC22014:
                case EcuType.GPEC22015:
                case EcuType.GPEC2A2015:
                case EcuType.GPEC2A2016:

                // CUMMINS
                case EcuType.CM845:
                case EcuType.CM848:
                case EcuType.CM849:
                case EcuType.CM2100:
                case EcuType.CM2200:
                case EcuType.CM2350:

                // MOPAR - TCM's
                case EcuType.NGC3_SCI_TCM:
                case EcuType.NGC3_SCI_CAN_TCM:
                case EcuType.NGC3_CAN_TCM:

                // MOPAR  - ZF8
                case EcuType.ZF8:
                case EcuType.ZF8A:

                    // NGC, GPEC, TCM and ZF8 types reach GetDCXControllerSetNames, but only the
                    // Cummins types there add names.
                    setNames.AddRange(GetDCXControllerSetNames(ecuType, ecu, vinDecodeInfo));
                    break;

                // GM
                case EcuType.E35:
                case EcuType.E38:
                case EcuType.E39:
                case EcuType.E39A:
                case EcuType.E40:
                case EcuType.E67:
                case EcuType.E78:
                case EcuType.E80:
                case EcuType.E86:
                case EcuType.E92:
                case EcuType.E92A:
                case EcuType.P01:
                case EcuType.P59:
                case EcuType.E60:
                case EcuType.LB7:
                case EcuType.E41:
                case EcuType.T42: // 2013+ Tahoe, Yukon, Escalade, Express, Silverado, Sierra, Canyon, Colorado
                case EcuType.T43: // 2013+ SS, LT, Volt, Corvette, Camaro, Malibu, Impala, Cruze, 149 inch+ or C/K/R45 Transit Buses
                case EcuType.T76: // Caiman Controller.  N-Train, 2010-2013 Semi / Cab & Chassis
                case EcuType.T87: // 2011-2016 Silverado/Sierra  HD 2500-3500

                    // Of these GM types, only E35, E86 and E41 get names from
                    // GetGMControllerSetNames.
                    setNames.AddRange(GetGMControllerSetNames(ecuType, ecu, vinDecodeInfo));

                    break;

                // FORD
                case EcuType.EEC88:
                case EcuType.EEC112:
                case EcuType.EEC216:
                case EcuType.BLOAK1472_SCP32:
                case EcuType.BLOAK1472:
                case EcuType.BLOAK448:
                case EcuType.CBPA:
                case EcuType.CBPC:
                case EcuType.GROAK2368:
                case EcuType.PTEC:
                case EcuType.SIOAK2048:
                case EcuType.SPOAK1024:
                case EcuType.SPOAK2048:
                case EcuType.TRICORE:
                case EcuType.EMS24XX:
                case EcuType.TC29X:
                case EcuType.TC277:
                case EcuType.TC_DIESEL_3L:
                case EcuType.TC_1793:
                case EcuType.TC1766:
                case EcuType.TC1767:
                case EcuType.TRICORE_2L:
                case EcuType.BLOAK448_TCM:
                case EcuType.SIOAK2048_TCM:
                case EcuType.UTCU3:

                    setNames.AddRange(GetFordControllerSetNames(ecuType, ecu, vinDecodeInfo));

                    break;
            }

            return setNames;
        }

        /// <summary>
        /// Protocol is trimmed and uppercased before the exact comparisons, so " iso15765 "
        /// matches. EEC88, EEC112, EEC216, BLOAK1472_SCP32 and PTEC need J1850PWM to get
        /// FORD_J1850. The rest need ISO15765 to get FORD_CAN, and any other protocol yields
        /// nothing.
        /// </summary>
        private static List<string> GetFordControllerSetNames(EcuType ecuType, IControlUnitInfo ecu, VinDecodeInfo vinDecodeInfo)
        {
            var setNames = new List<string>();

            var protocol = ecu.Protocol.Trim().ToUpper();

            switch (ecuType)
            {
                case EcuType.EEC88:
                case EcuType.EEC112:
                case EcuType.EEC216:
                case EcuType.BLOAK1472_SCP32:
                case EcuType.PTEC:
                    if ("J1850PWM" == protocol)
                        setNames.Add(FORD_J1850);
                    break;

                case EcuType.BLOAK1472:
                case EcuType.BLOAK448:
                case EcuType.CBPA:
                case EcuType.CBPC:
                case EcuType.GROAK2368:
                case EcuType.SIOAK2048:
                case EcuType.SPOAK1024:
                case EcuType.SPOAK2048:
                case EcuType.TRICORE:
                case EcuType.EMS24XX:
                case EcuType.TC29X:
                case EcuType.TC277:
                case EcuType.TC_DIESEL_3L:
                case EcuType.TC_1793:
                case EcuType.TC1766:
                case EcuType.TC1767:
                case EcuType.TRICORE_2L:
                case EcuType.BLOAK448_TCM:
                case EcuType.SIOAK2048_TCM:
                case EcuType.UTCU3:
                    if ("ISO15765" == protocol)
                        setNames.Add(FORD_CAN);
                    break;
            }

            return setNames;
        }

        /// <summary>
        /// E35, E86 and E41 always get GM_DIESEL whatever the protocol. The engine-specific set is
        /// added only on ISO15765.
        /// </summary>
        private static List<string> GetGMControllerSetNames(EcuType ecuType, IControlUnitInfo ecu, VinDecodeInfo vinDecodeInfo)
        {
            var setNames = new List<string>();

            var protocol = ecu.Protocol.Trim().ToUpper();

            if (EcuType.E35 == ecuType)
            {
                setNames.Add(GM_DIESEL);

                // Example: E35 on ISO15765 with engine '9' gives GM_DIESEL and GM_LMM. Any engine
                // other than '6' or '9' gives GM_LBZ instead.
                if ("ISO15765" == protocol)
                {
                    // LB7, LLY, LBZ
                    switch (vinDecodeInfo.Engine)
                    {
                        case '6':
                        case '9':
                            setNames.Add(GM_LMM);
                            break;

                        default:
                            setNames.Add(GM_LBZ);
                            break;
                    }
                }
            }
            else if (EcuType.E86 == ecuType)
            {
                setNames.Add(GM_DIESEL);
                if ("ISO15765" == protocol)
                {
                    // LML
                    setNames.Add(GM_LML);
                }
            }
            else if (EcuType.E41 == ecuType)
            {
                setNames.Add(GM_DIESEL);

                if ("ISO15765" == protocol)
                {
                    // L5P
                    setNames.Add(GM_L5P);
                }
            }

            return setNames;
        }

        /// <summary>
        /// Each Cummins type adds names only on its expected protocol: J1850VPW for CM845, CM848
        /// and CM849, and ISO15765 for the others. CM2100 and CM2350 also bring in CM2200.
        /// </summary>
        private static List<string> GetDCXControllerSetNames(EcuType ecuType, IControlUnitInfo ecu, VinDecodeInfo vinDecodeInfo)
        {
            var setNames = new List<string>();
            var protocol = ecu.Protocol.Trim().ToUpper();

            switch (ecuType)
            {
                case EcuType.CM845:
                case EcuType.CM848:
                case EcuType.CM849:
                    if ("J1850VPW" == protocol)
                        setNames.Add(CM84X);
                    break;

                case EcuType.CM2100:
                    if ("ISO15765" == protocol)
                    {
                        setNames.Add(CM2100);
                        setNames.Add(CM2200);
                    }
                    break;

                case EcuType.CM2200:
                    if ("ISO15765" == protocol)
                    {
                        setNames.Add(CM2200);
                    }
                    break;

                case EcuType.CM2350:
                    if ("ISO15765" == protocol)
                    {
                        setNames.Add(CM2350);
                        setNames.Add(CM2200);

                        // Model years 2013 to 2015 add CM2350A. Every other year, including 0 when
                        // the year was not decoded, adds CM2350B. For example, 2016 gives CM2350,
                        // CM2200 and CM2350B.
                        switch (vinDecodeInfo.Year)
                        {
                            case 2013:
                            case 2014:
                            case 2015:
                                setNames.Add(CM2350A);
                                break;
                            default:
                                setNames.Add(CM2350B);
                                break;
                        }
                    }
                    break;
            }

            return setNames;
        }
    }
}
