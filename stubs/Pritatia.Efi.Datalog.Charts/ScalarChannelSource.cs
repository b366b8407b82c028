// Stand-in for the Pritatia EFI datalog SDK's ScalarChannelSource: a device that logged channels.
using System.Collections.Generic;
using Pritatia.Efi.Datalog.Charts.Channels;

namespace Pritatia.Efi.Datalog.Charts
{
    public class ScalarChannelSource
    {
        public ScalarChannelSource(uint id, ulong serialNumber)
        {
            Id = id;
            SerialNumber = serialNumber;
        }

        public uint Id { get; }

        public ulong SerialNumber { get; }

        public IList<Channel<float>> Channels { get; } = new List<Channel<float>>();
    }
}
