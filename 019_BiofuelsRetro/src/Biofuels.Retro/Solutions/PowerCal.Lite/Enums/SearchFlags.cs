using System;

namespace Ixravo.PowerCal.ViewModels.Enums
{
    [Flags]
    public enum SearchFlags
    {
        NONE = 0,
        Name = 1,
        Description = 2,
        CurrentGroup = 4,
        AllTypes = Name | Description,
        AllLocations = CurrentGroup,
    }
}
