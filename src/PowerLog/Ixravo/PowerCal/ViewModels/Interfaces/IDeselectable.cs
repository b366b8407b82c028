/*
 * A single call that deselects everything an implementer holds.
 */
namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface IDeselectable
    {
        void DeselectAll();
    }
}
