// Stand-in for the Pritatia EFI datalog SDK's Channel<T>: one logged channel and its samples.
using System.Collections.Generic;

namespace Pritatia.Efi.Datalog.Charts.Channels
{
    public class Channel<T>
    {
        public Channel(uint id, ScalarChannelSource source)
        {
            Id = id;
            Source = source;
        }

        public uint Id { get; }

        public ScalarChannelSource Source { get; }

        public string Label { get; set; }

        public string Units { get; set; }

        public string Format { get; set; }

        public double? Min { get; set; }

        public double? Max { get; set; }

        /// <summary>The values, one for each time of the source's time series.</summary>
        public IList<T> Samples { get; } = new List<T>();
    }
}
