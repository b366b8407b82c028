namespace DataAcquisition
{
    public class BooleanPidMetadata : PidMetadata
    {
        public string OutOfBoundsValue { get; protected set; }

        public string[] PidStates { get; protected set; } = new string[] { "false", "true" };

        public BooleanPidMetadata()
        {
            OutOfBoundsValue = PidStates[1];
        }

        public virtual string GetDisplayAt(long enumerationValue)
        {
            return PidStates[enumerationValue];
        }

        public virtual string GetDisplayAt(double enumerationValue)
        {
            return PidStates[(long)enumerationValue];
        }
    }
}
