using System.Collections.Generic;
using DataAcquisition.Lorsatix;

namespace DataLogging.Lorsatix
{
    /// <summary>
    /// Identifies the vehicle of a Lorsatix log from the tool's part number and the model year:
    /// the tool's engine control unit family and the PID definition sets that go with it.
    /// </summary>
    public static class VehicleIdent
    {
        // Tool part numbers and the engine control unit family each tool is made for ("7191", TPIP, fits any vehicle).
        private static readonly Dictionary<string, EngineControlUnit> Parts = new Dictionary<string, EngineControlUnit>
        {
            { "7191", EngineControlUnit.NullEcu },
            { "7141", EngineControlUnit.GM_CAN_E38 },
            { "7143", EngineControlUnit.GM_CAN_Diesel_LD2 },
            { "7151", EngineControlUnit.DCX_CAN },
            { "7153", EngineControlUnit.DCX_Cummins_CAN },
            { "7161", EngineControlUnit.Ford_CAN_Truck_Gas },
            { "7163", EngineControlUnit.Ford_CAN_Truck_Diesel },
        };

        /// <returns>The tool of that part number, or null if the part is not known.</returns>
        public static PartInfo LookupPartInfo(string part)
        {
            if (part == null)
            {
                return null;
            }

            return Parts.TryGetValue(part.Trim(), out var ecu) ? new PartInfo(ecu) : null;
        }

        /// <summary>
        /// The PID definition sets of a vehicle, by index: 0 the SAE set, 1 the OEM's general set,
        /// 2 the controller family's set, 3 the engine's set.
        /// </summary>
        /// <returns>The set name, or null when the vehicle has no set at that index.</returns>
        public static string GetSetName(int index, EngineControlUnit ecu, double year)
        {
            switch (index)
            {
                case 0:
                    return "SAE";
                case 1:
                    return GeneralSetName(ecu, year);
                case 2:
                    return ControllerSetName(ecu, year);
                case 3:
                    return EngineSetName(ecu, year);
                default:
                    return null;
            }
        }

        private static string GeneralSetName(EngineControlUnit ecu, double year)
        {
            if (IsGm(ecu))
            {
                return "GM_GENERAL";
            }
            if (IsDcx(ecu))
            {
                return year <= 2007 ? "DCX_NGC_33" : year < 2011 ? "DCX_VAR08" : "DCX_VAR11";
            }
            if (IsFord(ecu))
            {
                return "FORD_GENERAL";
            }
            return null;
        }

        private static string ControllerSetName(EngineControlUnit ecu, double year)
        {
            switch (ecu)
            {
                case EngineControlUnit.GM_CAN_E60:
                case EngineControlUnit.GM_CAN_Diesel_LD2:
                    return "GM_DIESEL";
                case EngineControlUnit.DCX_Cummins:
                    return "CM84X";
                case EngineControlUnit.DCX_Cummins_CAN:
                case EngineControlUnit.DCX_Diesel_LD2:
                    return year < 2013 ? "CM2100" : "CM2350";
                case EngineControlUnit.Ford_CAN_Auto_Gas:
                case EngineControlUnit.Ford_CAN_Auto_Diesel:
                case EngineControlUnit.Ford_CAN_Truck_Gas:
                case EngineControlUnit.Ford_CAN_Truck_Diesel:
                case EngineControlUnit.Ford_CAN_Gas_LD2:
                case EngineControlUnit.Ford_CAN_Diesel_LD2:
                    return "FORD_CAN";
                case EngineControlUnit.Ford_QBIC_Auto_Gas:
                case EngineControlUnit.Ford_QBIC_Auto_Diesel:
                case EngineControlUnit.Ford_QBIC_Truck_Gas:
                case EngineControlUnit.Ford_QBIC_Truck_Diesel:
                    return "FORD_J1850";
                default:
                    return null;
            }
        }

        private static string EngineSetName(EngineControlUnit ecu, double year)
        {
            switch (ecu)
            {
                case EngineControlUnit.GM_CAN_E60:
                case EngineControlUnit.GM_CAN_Diesel_LD2:
                    return year <= 2007 ? "GM_LBZ" : year < 2011 ? "GM_LMM" : year < 2017 ? "GM_LML" : "GM_L5P";
                case EngineControlUnit.DCX_Cummins_CAN:
                case EngineControlUnit.DCX_Diesel_LD2:
                    return year < 2013 ? "CM2200" : year <= 2015 ? "CM2350A" : "CM2350B";
                default:
                    return null;
            }
        }

        private static bool IsGm(EngineControlUnit ecu)
        {
            return ecu >= EngineControlUnit.GM_CAN_E40 && ecu <= EngineControlUnit.GM_CAN_Diesel_LD2;
        }

        private static bool IsDcx(EngineControlUnit ecu)
        {
            return ecu >= EngineControlUnit.DCX_CAN && ecu <= EngineControlUnit.DCX_Diesel_LD2;
        }

        private static bool IsFord(EngineControlUnit ecu)
        {
            return ecu >= EngineControlUnit.Ford_CAN_Auto_Gas && ecu <= EngineControlUnit.Ford_QBIC_Truck_Diesel;
        }
    }

    /// <summary>
    /// What <see cref="VehicleIdent.LookupPartInfo"/> knows of a tool part number.
    /// </summary>
    public class PartInfo
    {
        public PartInfo(EngineControlUnit ecu)
        {
            eEcu = ecu;
        }

        /// <summary>
        /// The engine control unit family the tool is made for.
        /// </summary>
        public EngineControlUnit eEcu { get; }

        /// <summary>
        /// The bus the tool talks to the vehicle on: LD2 for the LD2 control units.
        /// </summary>
        public Enums.TransportBus eTransportBus => eEcu.ToString().EndsWith("_LD2") ? Enums.TransportBus.LORSATIX_TRANSPORT_BUS_LD2 : Enums.TransportBus.LORSATIX_TRANSPORT_BUS_STANDARD;
    }
}
