/*
 * Base for gauge view models that each show one pid item: the constructor stores the item and
 * raises its UseCount, and Dispose lowers it again, so the count tracks how many live gauges hold
 * that pid. Subclasses supply the saved form through GetObjectData, and Name and Description are
 * read straight from the held item.
 */
using DataAcquisition.Common.Interfaces;
using DataAcquisition.Lorsatix;
using DataAcquisition.Interfaces;
using DataLogging.Common;
using DataLogging.Common.Interfaces;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Ixravo.PowerCal.ViewModels.Interfaces;
using System.ComponentModel;
using System.Linq.Expressions;
using Ixravo.PowerCal.ViewModels.Pids;
using UnitConversion.Interfaces;

namespace Ixravo.PowerCal.ViewModels.Gauges
{
    public abstract class BaseGaugeItemViewModel : ObservableRecipient, IGaugeItemViewModel
    {
        private IBasePidItemViewModel _pidItem;

        public abstract LorsatixPidData GetObjectData();
        public IBasePidItemViewModel PidItem { get => _pidItem; private set => SetProperty(ref _pidItem, value); }
        public string? Name => PidItem?.Name;
        public string? Description => PidItem?.Description;

        public BaseGaugeItemViewModel(IBasePidItemViewModel basePidItemViewModel)
        {
            PidItem = basePidItemViewModel;
            basePidItemViewModel.UseCount++;
        }

        public virtual void Dispose()
        {
            if (PidItem != null)
            {
                PidItem.UseCount--;
            }
        }
        /// <summary>
        /// Both operands are interface-typed, so this is a reference comparison: only the same
        /// instance given to the constructor matches.
        /// </summary>
        public bool ContainsPid(IBasePidItemViewModel pidItem) => PidItem == pidItem;

    }
}
