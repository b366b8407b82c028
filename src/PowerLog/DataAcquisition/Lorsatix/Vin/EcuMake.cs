/*
 * ECU manufacturers; ECU_MAKE_TOTAL equals six, the number of members before it.
 */
namespace DataAcquisition.Lorsatix.Vin
{
    public enum ECU_MAKE
    {
        ECU_MAKE_UNKNOWN = 0,
        GM,
        DCX,
        FORD,
        SUBARU,
        YAMAHA,

        ECU_MAKE_TOTAL
    }
}
