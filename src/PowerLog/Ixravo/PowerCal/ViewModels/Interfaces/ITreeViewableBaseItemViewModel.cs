/*
 * Tree item contract that adds two visibility flags, a general one and one for the search filter,
 * to selection and naming.
 */
namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface ITreeViewableBaseItemViewModel: IBaseItemViewModel, Interfaces.ISelectable
    {
        bool IsVisible { get; set; }
        bool IsVisibleForSearchFilter { get; set; }
    }
}
