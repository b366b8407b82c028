namespace DataAcquisition
{
    using Interfaces;
    using UnitConversion.Interfaces;

    public class UnitTypeMetadata : PidMetadata
    {
        public IUnit DefaultUnitType { get; private set; }
        public string FormatString { get; private set; }

        public UnitTypeMetadata(IUnit defaultUnitType, string formatString)
        {
            FormatString = formatString;
            DefaultUnitType = defaultUnitType;
        }
    }

    public class EnumPidMetadata : PidMetadata
    {
        public string OutOfBoundsValue { get; protected set; }
        public string[] PidStates { get; protected set; }

        public EnumPidMetadata(string[] pidStates)
        {
            PidStates = pidStates;
            OutOfBoundsValue = "error";
        }

        public EnumPidMetadata() { }

        public virtual string GetDisplayAt(long enumerationValue)
        {
            return enumerationValue >= 0 && enumerationValue < PidStates.Length ? PidStates[enumerationValue] : OutOfBoundsValue;
        }

        public virtual string GetDisplayAt(double enumerationValue)
        {
            long index = (long)enumerationValue;
            return index >= 0 && index < PidStates.Length ? PidStates[index] : OutOfBoundsValue;
        }
    }
}
