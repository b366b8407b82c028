/*
 * Actor message holding a flag that reports whether data streaming is active.
 */
using DataAcquisition.Interfaces;
using Devices.Common.Interfaces.Devices;

namespace DataAcquisition.Message
{
    public class GetStreamingStatusMessage : IDaqActorMessage
    {
        public bool DataStreamingIsActive { get; set; }
    }
}
