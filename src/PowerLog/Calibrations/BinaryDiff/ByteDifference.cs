/*
 * Holds one address with two optional bytes, one per compared source; being nullable, either side
 * can be absent at that address.
 */
namespace Calibrations.BinaryDiff
{
    public struct ByteDifference
    {
        public long Address { get; }
        public byte? Value { get; }
        public byte? ComparisonValue { get; }
        
        public ByteDifference(long address, byte? value, byte? comparisonValue)
        {
            Address = address;
            Value = value;
            ComparisonValue = comparisonValue;
        }
    }
}
