using System;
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
    /// A zone of a strip-chart pane that holds gauge groups; saved in a layout as <see cref="GaugeZoneData"/>.
    /// </summary>
    public class GaugeZoneViewModel : ObservableRecipient, IBaseItemViewModel, IDataLogSerializable<GaugeZoneData>
    {
        private bool _disposed;

        public GaugeZoneViewModel()
        {
        }

        public GaugeZoneViewModel(GaugeZoneData gaugeZoneData, Func<PidData, IBasePidItemViewModel> GetExistingPidItemViewModelFromPidData)
        {
            Layout.Column = gaugeZoneData.Column;
            Layout.Row = gaugeZoneData.Row;
            Layout.DesiredHeight = gaugeZoneData.DesiredHeight;
            Layout.DesiredWidth = gaugeZoneData.DesiredWidth;

            foreach (var groupData in gaugeZoneData.GaugeZoneGroups.OfType<GaugeZoneGroupData>())
            {
                var group = new GaugeGroupViewModel();
                group.Layout.Column = groupData.Column;
                group.Layout.Row = groupData.Row;
                foreach (var pidData in groupData.Pids)
                {
                    var pidItem = GetExistingPidItemViewModelFromPidData(pidData);
                    if (pidItem != null)
                    {
                        group.AddNewGaugeItemFromPid(pidItem, pidData.ChartType);
                    }
                }
                AddGroup(group, false);
            }
        }

        /// <summary>Raised when the zone is closed (disposed), so that its container can drop it.</summary>
        public event EventHandler GaugeZoneClosed;

        public ObservableCollection<GaugeGroupViewModel> GaugeGroups { get; } = new ObservableCollection<GaugeGroupViewModel>();
        public StripChartObjectLayout Layout { get; } = new StripChartObjectLayout();
        public string Name => "Gauges";
        public string Description => string.Join("; ", GaugeGroups.Select(g => g.Name));

        /// <summary>Adds a group; with <paramref name="placeInNextRow"/> a group without a place goes below the others.</summary>
        public void AddGroup(GaugeGroupViewModel gaugeGroup, bool placeInNextRow)
        {
            if (placeInNextRow && gaugeGroup.Layout.Row == null)
            {
                gaugeGroup.Layout.Row = GaugeGroups.Count == 0 ? 0 : GaugeGroups.Max(g => g.Layout.Row ?? 0) + 1;
                gaugeGroup.Layout.Column = 0;
            }
            GaugeGroups.Add(gaugeGroup);
        }

        public GaugeZoneData GetObjectData()
        {
            var gaugeZoneData = new GaugeZoneData
            {
                Column = Layout.Column ?? 0,
                Row = Layout.Row ?? 0,
                DesiredHeight = Layout.DesiredHeight,
                DesiredWidth = Layout.DesiredWidth
            };
            gaugeZoneData.GaugeZoneGroups.AddRange(GaugeGroups.Select(g => g.GetObjectData()));
            return gaugeZoneData;
        }

        public void Dispose()
        {
            if (_disposed)
            {
                return;
            }
            _disposed = true;
            foreach (var gaugeGroup in GaugeGroups)
            {
                gaugeGroup.Dispose();
            }
            GaugeZoneClosed?.Invoke(this, System.EventArgs.Empty);
        }
    }
}
