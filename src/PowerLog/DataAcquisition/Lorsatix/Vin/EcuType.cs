/*
 * ECU hardware types, numbered by position from ECU_TYPE_UNKNOWN = 0 upward, because no other
 * member is given an explicit value. ECU_TYPE_TOTAL therefore equals the number of members listed
 * before it. Adding an entry anywhere but just before ECU_TYPE_TOTAL renumbers every member after
 * it, so any integer saved under the earlier order would then map to a different name. New entries
 * are safest placed directly above ECU_TYPE_TOTAL.
 */
namespace DataAcquisition.Lorsatix.Vin
{
    public enum EcuType
    {
        ECU_TYPE_UNKNOWN = 0,
        E35,
        E37,
        E38,
        E39,
        E39A,
        E40,
        E67,
        E69,
        E78,
        E80,
        E86,
        E92,
        E92A,

        P01,

        P59,
        E60,
        LB7,
        
        E41,
        T42,
        T43,
        T76,
        T87,

        NGC1,
        NGC2,
        NGC3_SCI,
        NGCLEO,
        NGC3_SCI_CAN,
        NGC3_CAN,
        NGCLEO_CAN,
        NGC4,
        NGC42011,

        GPEC,
        GPEC2,
        GPEC2A,
        GPEC22013,
        GPEC22014,
        GPEC22015,
        GPEC2A2015,
        GPEC2A2016,

        CM551,

        CM845,

        CM848,
        CM849,
        CM2100,
        CM2200,
        CM2350,

        EDC17,

        NGC3_SCI_TCM,
        NGC3_SCI_CAN_TCM,
        NGC3_CAN_TCM,

        EGS52,
        EGS53,

        ZF8,
        ZF8A,

        EEC88,
        EEC112,

        EEC216,

        BLOAK1472_SCP32,
        BLOAK1472,

        BLOAK448,
        BLOAK960,
        Bosch_Diesel,

        CBPA,
        CBPA_A2,
        CBPC,

        GROAK_CPB,
        GROAK1536,
        GROAK1728,
        GROAK1984,
        GROAK2368,
        GROAK512,

        PTEC,

        S64B,

        SIOAK1024B,
        SIOAK1024M,
        SIOAK2048,
        SIOAK2048S,

        SPOAK1024,
        SPOAK2048,
        TRICORE,

        EMS24XX,

        TC29X,
        TC277,
        TC_DIESEL_3L,
        TC_1793,
        TC1766,
        TC1767,
        TRICORE_2L,

        BLOAK448_TCM,
        SIOAK2048_TCM,

        UTCU3,
        UTCU2,

        DensoHC16,

        YAMAHA_M32R,

        ECU_TYPE_TOTAL
    }
}
