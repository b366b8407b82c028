namespace DataAcquisition.Lorsatix
{
    /// <summary>
    /// Each value is fixed explicitly, so reordering entries does not renumber them. Real ECUs run
    /// without gaps from 0, and EcuListLength, one past the last, counts them. A new ECU needs the
    /// next number and EcuListLength raised by one. NullEcu at -1 falls outside that range.
    /// </summary>
    public enum EngineControlUnit : int
    {
        /// <summary>
        /// Represents an unknown engine control unit type.
        /// </summary>
        NullEcu = -1,

        // "GM CAN, StartDex: 0x07C0, STOP: 7DF, 11-bit, 500k, 6 Banks (E40)"
        GM_CAN_E40 = 0,

        // "GM CAN, StartDex: 0x1E0, STOP: 1FF, 11-bit, 500k, 6 Banks (E60)"
        GM_CAN_E60 = 1,

        // "GM CAN, StartDex: 0x7E0, STOP: 7DF, 11-bit, 500k, 6 Banks (E38)"
        GM_CAN_E38 = 2,

        // "GM Class2, StartDex: 0x400, STOP: 4FF, 11-bit, 500k, 5 Banks (P01"
        GM_Class2_P01 = 3,

        // "GM CAN, StartDex: 0x1E0, STOP: 7DF, 11-bit, 500k, 6 Banks (LD2, Gas)"
        GM_CAN_Gas_LD2 = 4,

        // "GM CAN, StartDex: 0x7E0, STOP: 7DF, 11-bit, 500k, 6 Banks (LD2, Diesel)"
        GM_CAN_Diesel_LD2 = 5,

        // "DCX CAN, StartDex: 0x07e0, STOP: 7DF, 11-bit, 500k, 8 Banks"
        DCX_CAN = 6,

        // "Dodge/Cummins, StartDex: 0x720, STOP: 723, 11-bit, 250k, 16 Banks"
        DCX_Cummins = 7,

        // "Dodge/Cummins CAN, StartDex: 0x750, STOP: 753, 11-bit, 500k, 16 Banks"
        DCX_Cummins_CAN = 8,

        // "Dodge LD2, StartDex: 0x07e0, STOP: 7DF, 11-bit, 500k, 6 Banks, Gas"
        DCX_Gas_LD2 = 9,

        // "Dodge LD2, StartDex: 0x07e0, STOP: 7DF, 11-bit, 500k, 6 Banks, Diesel"
        DCX_Diesel_LD2 = 10,

        // "Ford Gas CAN, StartDex: 0x7E0, STOP: 7DF, 11-bit, 500k, 6 Banks (Automobile)"
        Ford_CAN_Auto_Gas = 11,

        // "Ford Diesel CAN, StartDex: 0x07E0, STOP: 07DF, 11-bit, 500k, 6 Banks (Automobile)"
        Ford_CAN_Auto_Diesel = 12,

        // "Ford Gas CAN, StartDex: 0x07E0, STOP: 07DF, 11-bit, 500k, 6 Banks (Light Truck)"
        Ford_CAN_Truck_Gas = 13,

        // "Ford Diesel CAN, StartDex: 0x07E0, STOP: 07DF, 11-bit, 500k, 6 Banks (Light Truck)"
        Ford_CAN_Truck_Diesel = 14,

        // "Ford LD2 Gas, StartDex: 0x07e0, STOP: 7DF, 11-bit, 500k, 6 Banks"
        Ford_CAN_Gas_LD2 = 15,

        // "Ford LD2 Diesel, StartDex: 0x07e0, STOP: 7DF, 11-bit, 500k, 6 Banks"
        Ford_CAN_Diesel_LD2 = 16,

        // "Ford UBP Gas, StartDex 1C0, Stop 1DF, 8Bit, variable speed, 6 Banks (Automobile)"
        Ford_QBIC_Auto_Gas = 17,

        // "Ford UBP Diesel, StartDex 1A0, Stop 1DF, 8Bit, variable speed, 6 Banks (Automobile)"
        Ford_QBIC_Auto_Diesel = 18,

        // "Ford UBP Gas, StartDex 1E0, Stop 1DF, 8Bit, variable speed, 6 Banks (Light Truck)"
        Ford_QBIC_Truck_Gas = 19,

        // "Ford UBP Diesel, StartDex 1A0, Stop 1DF, 8Bit, variable speed, 6 Banks (Light Truck)"
        Ford_QBIC_Truck_Diesel = 20,

        /// <summary>
        /// Represents the length of the Ecu list.
        /// </summary>
        EcuListLength = 21
    }
}
