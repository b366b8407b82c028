/*
 * Actor message carrying pid loader details as an untyped object.
 */
using DataAcquisition.Interfaces;
using Devices.Common.Interfaces.Devices;

namespace DataAcquisition.Message
{
    public class PidLoaderDetailsMessage : IDaqActorMessage
    {
        public object PidLoaderDetails { get; set; }
    }
}
