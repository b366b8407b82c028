/*
 * Kinds of map view model change; Modified is the only member, with the explicit value 5.
 */
namespace PowerCalViewModels.Maps
{
    public enum MapViewModelChangedAction
    {
        Modified = 5,
    }
}
