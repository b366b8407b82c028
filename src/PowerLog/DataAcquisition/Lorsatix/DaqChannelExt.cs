/*
 * Gets the Lorsatix provider's DAQ channel by locating that actor by name and building it.
 */
using DataAcquisition.Common;
using DataAcquisition.Interfaces;

namespace DataAcquisition.Lorsatix
{
    public static class DaqChannelExt
    {
        public static IDaqChannel LorsatixChannel(this IDataAcquisition daq)
        {
            return daq.Locate(Common.DataAcquisitionActorNames.LorsatixProvider).Build();
        }
    }
}
