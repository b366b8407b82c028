using Devices.Common.Interfaces.Devices;
using System;
using System.ComponentModel;

namespace Devices.Communication.Cerberus.Models.EAS
{
    /// <summary>
    /// The EASPullupType defines what kind of pull up the GPEAS Module uses.
    /// There's no assumptions made about what's connected to the other end of the
    /// pullup, so it's always 5V nominally.
    ///
    /// EASPullupNone specifies there's no pullup at all.
    ///
    /// EASPullup1K specifies there's a 1K pullup.
    ///
    /// EASPullup10K specifies there's a 10K pullup.  This is generally used for
    /// reading a switch and such.
    /// </summary>
    public enum EASPullupType
    {
        /// <summary>
        /// Values are implicit: None is 0, 1K is 1 and 10K is 2. Reordering these members changes
        /// their numbers, and None is what an uninitialised field holds.
        /// </summary>
        [Description("None")]
        EASPullupNone,
        [Description("1K Ohms")]
        EASPullup1K,
        [Description("10K Ohms")]
        EASPullup10K
    };

    /// <summary>
    /// The EAS input mapping type
    /// </summary>
    public enum EASMappingType
    {
        /// <summary>
        /// Mapping Type Voltage
        /// </summary>
        [Description("Voltage")]
        EASMappingVoltage,
        /// <summary>
        /// Mapping Type Resitive
        /// </summary>
        [Description("Resistance")]
        EASMappingResitive,
    };
}
