/*
 * Contract for a gauge view model tied to one pid item. ContainsPid lets a caller ask whether a
 * given pid item belongs to the gauge.
 */
using System;
using System.ComponentModel;
using DataAcquisition.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;

namespace Ixravo.PowerCal.ViewModels.Gauges
{
    public interface IGaugeItemViewModel : IBaseItemViewModel, INotifyPropertyChanged, IDisposable
    {
        IBasePidItemViewModel PidItem { get; }

        bool ContainsPid(IBasePidItemViewModel pidItem);
    }
}
