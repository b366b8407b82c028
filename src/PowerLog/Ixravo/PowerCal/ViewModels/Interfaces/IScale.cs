namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    /// <summary>
    /// Maps one double to another through Scale.
    /// </summary>
    public interface IScale
    {
        double Scale(double v);
    }
}
