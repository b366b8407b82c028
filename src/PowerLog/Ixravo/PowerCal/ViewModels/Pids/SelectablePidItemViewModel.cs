/*
 * Base PID item whose dirty, changed-from-fixed and error flags are fixed at false; IsExpandedNode
 * stores tree expansion state without raising a change notification.
 */
using System.ComponentModel;
using DataAcquisition.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Pids
{
    public class SelectablePidItemViewModel : BasePidItemViewModel, INotifyPropertyChanged
    {
        #region IPidItemViewModel
        public bool IsDirty
        {
            get { return false; }
        }

        public bool IsChangedFromFixed
        {
            get { return false; }
        }

        public bool HasFixedCalItemErrors
        {
            get { return false; }
        }
        #endregion IPidItemViewModel

        #region Constructors
        public SelectablePidItemViewModel(IPid pid)
            : base(pid)
        {
        }
        #endregion

        public bool IsExpandedNode { get; set; }
    }
}
