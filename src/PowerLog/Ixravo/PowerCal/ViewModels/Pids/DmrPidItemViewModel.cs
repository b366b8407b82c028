/*
 * PID item for a DmrPid; its Pid property hides the base one and casts the stored PID back to
 * DmrPid, which the constructor accepts exclusively.
 */
using DataLogging.Common.Models.Pids;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class DmrPidItemViewModel : BasePidItemViewModel
    {
        #region Properties
        public DmrPid Pid
        {
            get { return (DmrPid)base.Pid; }
        }
        #endregion

        #region Constructors
        public DmrPidItemViewModel(DmrPid pid)
            : base(pid)
        {
        }
        #endregion
    }
}
