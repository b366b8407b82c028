using System.IO;

namespace PowerCal.Interfaces.Services
{
    /// <summary>
    /// Fetches a stock calibration (ORI) file by name.
    /// </summary>
    public interface IOriService
    {
        Stream GetOri(string oriName);
    }
}
