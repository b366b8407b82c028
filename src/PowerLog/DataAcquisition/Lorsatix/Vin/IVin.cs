namespace DataAcquisition.Lorsatix.Vin
{
    /// <summary>
    /// A vehicle identification number.
    /// </summary>
    public interface IVin
    {
        string Value { get; }
    }
}
