namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    /// <summary>
    /// Exposes one settable flag telling whether the item is selected.
    /// </summary>
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
