/*
 * Turns a numeric value into one of two state strings, returning OutOfBoundsValue (at first the
 * second state) for any index outside the array.
 */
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
            return enumerationValue >= 0 && enumerationValue < PidStates.Length ? PidStates[enumerationValue] : OutOfBoundsValue;
        }

        public virtual string GetDisplayAt(double enumerationValue)
        {
            // The cast truncates toward zero, so 1.9 gives index 1 and -0.5 gives index 0 rather
            // than the out-of-bounds value.
            long index = (long)enumerationValue;
            return index >= 0 && index < PidStates.Length ? PidStates[index] : OutOfBoundsValue;
        }
    }
}
