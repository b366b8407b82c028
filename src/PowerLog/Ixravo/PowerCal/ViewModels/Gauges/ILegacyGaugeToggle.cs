/*
 * Exposes a three-state flag, since null is allowed besides true and false, and a command that
 * toggles it.
 */
using System.Windows.Input;

namespace Ixravo.PowerCal.ViewModels.Gauges
{
    public interface ILegacyGaugeToggle
    {
        bool? IsLegacyGauge { get; }
        ICommand ToggleLegacyGaugeCommand { get; }
    }
}
