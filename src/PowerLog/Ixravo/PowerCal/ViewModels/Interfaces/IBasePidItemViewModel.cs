/*
 * Contract for a pid view model shown in a tree: a read-only pid plus a settable data source,
 * colour and UseCount, with selection and visibility inherited.
 */
using DataAcquisition.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface IBasePidItemViewModel : ITreeViewableBaseItemViewModel, IBaseItemViewModel
    {
        IPid Pid { get; }
        IDaqObservable DaqObservable { get; set; }
        PidColorViewModel PidColor { get; set; }
        int UseCount { get; set; }
    }
}
