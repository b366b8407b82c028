/*
 * PID item for packed PIDs that adds nothing to the base item.
 */
using DataAcquisition.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class PackedPidItemViewModel : BasePidItemViewModel
    {
        #region Constructors
        public PackedPidItemViewModel(IPid pid)
            : base(pid)
        { }
        #endregion
    }
}
