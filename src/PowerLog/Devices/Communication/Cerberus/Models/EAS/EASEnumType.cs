using System.ComponentModel;
using System.Linq;

namespace Devices.Communication.Cerberus.Models.EAS
{
    /// <summary>
    /// The EASEnumType_t specifies which type of object is to be created, but
    /// is separate from the pid number for the device.  This way if a new version
    /// comes out or there are more inputs or some other "gotcha" we can
    /// have more than one device with the same core functionality to differing end
    /// points.  This is used in conjunction with the /Pid/ class.
    /// </summary>
    public enum EASEnumType
    {
        /// <summary>
        /// Numbers are set explicitly, so adding or reordering members never renumbers existing
        /// types. Zero is the enum's default, so an uninitialised field reads as unknown.
        /// </summary>
        [Description("Unknown EAS")]
        EAS_UNKNOWN = 0,
        [Description("EAS EGT")]
        EAS_EGT = 1,
        [Description("EAS Juice Attitude Bridge")]
        EAS_JAB = 2,
        [Description("EAS Turbo Timer")]
        EAS_TT = 3,
        [Description("EAS O2")]
        EAS_O2 = 4,
        [Description("EAS Switch")]
        EAS_PS = 5,
        [Description("EAS Compressed Natural Gas")]
        EAS_CNG = 6,
        [Description("EAS 5V Accessory")]
        EAS_G5VS = 7,
        [Description("EAS TS Performance")]
        EAS_TSP = 8,
        [Description("EAS Revolver")]
        EAS_RVR = 9,
        /// <summary>
        /// Highest defined value; a cast number above it has no member name.
        /// </summary>
        [Description("EAS Shift on the Fly")]
        EAS_SOTF = 10,
    };
}
