using DataAcquisition.Interfaces;

namespace DataAcquisition.Common.Interfaces
{
    public interface IPowerCalPid : IPid
    {
        /// <summary>
        /// The unique PID id of the product.
        /// </summary>
        uint Uid { get; }

        /// <summary>
        /// The units that this PID uses when converting raw data to real data.
        /// </summary>
        string Unit { get; }

        /// <summary>
        /// This value, if it exists, indicates the serial number of the device being measured by this PID of PowerCal.
        /// </summary>
        long? SerialNumber { get; set; }

        /// <summary>
        /// Unlike Uid and Unit, this is settable, so the display format can change after the PID
        /// exists.
        /// </summary>
        string DisplayFormat { get; set; }
    }
}
