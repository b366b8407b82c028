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
        // The names the parameter trees' search (013) uses; every search filters (Filter has no bit of its own).
        None = NONE,
        Parameters = Name,
        SelectedGroup = CurrentGroup,
        Filter = NONE,
    }
}
