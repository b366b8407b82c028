/*
 * Holds one enumerated state as settable properties only, with no logic and no checks between
 * them.
 */
namespace DataAcquisition.Lorsatix.Pid.Metadata
{
    public class EnumState
    {
        public int Enumertion { get; set; }
        public long? StateLow { get; set; }
        public long? StateHigh { get; set; }
        public string Display { get; set; }
        public string AlternateDisplay { get; set; }
        public double? FromValue { get; set; }
        public double? ToValue { get; set; }
    }
}
