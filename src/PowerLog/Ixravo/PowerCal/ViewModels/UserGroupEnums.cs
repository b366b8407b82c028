using System;

namespace Ixravo.PowerCal.ViewModels
{
    /// <summary>
    /// Defines the permissions available to the PowerCal Application
    /// </summary>
    [Flags]
    public enum PowerCalPermissions : uint
    {
        None = 0,
        /// <summary>
        /// Each member is a single distinct bit, so masks combine with | and a check needs all
        /// required bits set.
        /// </summary>
        PermUserDefined            = 1 << 0, // 1
        ViewTplData                = 1 << 1, // 2
        EmissionsEdit              = 1 << 2, // 4
        ViewBetaParameters         = 1 << 3, // 8
        ViewDevelopmentParameters  = 1 << 4, // 16
        Active                     = 1 << 5, // 32
        BypassTuneFileLocks        = 1 << 6, // 64
        ImportBinary               = 1 << 7 //128
    }
}
