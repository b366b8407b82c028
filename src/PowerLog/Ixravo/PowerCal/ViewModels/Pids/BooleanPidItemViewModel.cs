/*
 * PID item for boolean PIDs that adds nothing to the base item.
 */
using DataAcquisition.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class BooleanPidItemViewModel : BasePidItemViewModel
    {
        #region Constructors
        public BooleanPidItemViewModel(IPid pid)
            : base(pid)
        {
        }
        #endregion
    }
}
