/*
 * Enumerated PID item whose typed Pid property hides the base one and returns the same object as a
 * LorsatixEnumPid, or null if the stored PID is of another type.
 */
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class EnumeratedPidItemViewModel : BasePidItemViewModel
    {
        #region Properties
        public LorsatixEnumPid Pid
        {
            get { return base.Pid as LorsatixEnumPid; }
        }
        #endregion

        #region Constructors
        public EnumeratedPidItemViewModel(LorsatixEnumPid pid)
            : base(pid)
        {
        }
        #endregion
    }
}
