using System.Collections.ObjectModel;
using System.Linq;
using DataLogging.Common;
using DataLogging.Common.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.StripChart;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.Gauges
{
    /// <summary>
    /// A group of gauges, one per PID, placed together in a gauge zone or on a board.
    /// </summary>
    public class GaugeGroupViewModel : ObservableRecipient, IBaseItemViewModel, IDataLogSerializable<GaugeZoneGroupData>
    {
        public ObservableCollection<IGaugeItemViewModel> GaugeItems { get; } = new ObservableCollection<IGaugeItemViewModel>();
        public StripChartObjectLayout Layout { get; } = new StripChartObjectLayout();
        public string Name => string.Join(", ", GaugeItems.Select(g => g.Name));
        public string Description => Name;

        public IGaugeItemViewModel AddNewGaugeItemFromPid(IBasePidItemViewModel pidItem, PidData.ChartTypes chartType = PidData.ChartTypes.DigitalGauge)
        {
            var gaugeItem = new DigitalGaugeItemViewModel(pidItem, chartType);
            GaugeItems.Add(gaugeItem);
            OnPropertyChanged(nameof(Name));
            return gaugeItem;
        }

        public GaugeZoneGroupData GetObjectData()
        {
            var groupData = new GaugeZoneGroupData { Column = Layout.Column ?? 0, Row = Layout.Row ?? 0 };
            groupData.Pids.AddRange(GaugeItems.OfType<BaseGaugeItemViewModel>().Select(g => g.GetObjectData()).Where(p => p != null));
            return groupData;
        }

        public void Dispose()
        {
            foreach (var gaugeItem in GaugeItems)
            {
                gaugeItem.Dispose();
            }
            GaugeItems.Clear();
        }
    }
}
