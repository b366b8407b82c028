/*
 * Looks up decoded VIN details; a null result must be handled by callers.
 */
namespace DataAcquisition.Lorsatix.Vin
{
    public interface IVinDecoder
    {
        VinDecodeInfo? GetVinInfo(string vin);
    }
}
