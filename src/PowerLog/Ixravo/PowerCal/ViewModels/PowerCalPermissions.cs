/*
 * Internal permission flags stored in a uint. Each member is a distinct bit from 1 to 64, so
 * several can be combined with | and tested with &.
 */
using System;

namespace Ixravo.PowerCal.ViewModels
{
    [Flags]
    internal enum PowerCalPermissions : uint
    {
        UserDefinedTemplate = 1u,
        ViewTplData = 2u,
        EmissionsEdit = 4u,
        Beta = 8u,
        Development = 16u,
        Active = 32u,
        BypassLock = 64u,
    }
}
