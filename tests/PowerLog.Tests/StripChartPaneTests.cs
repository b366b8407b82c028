using Common;
using DataAcquisition.Common;
using DataAcquisition.Interfaces;
using DataLogging.Common;
using Ixravo.PowerCal.ViewModels.Gauges;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.PowerCal.ViewModels.StripChart;
using SciChart.Data.Model;
using System;
using System.Linq;
using Xunit;

namespace PowerLog.Tests
{
    public class StripChartPaneTests
    {
        private static DaqController Controller() => new DaqController(DILocator.Instance.One<IDataAcquisition>());

        [Fact]
        public void StripChartAddsAndRemovesPidSeries()
        {
            var chart = new StripChartViewModel(Controller(), new StripChartPaneViewModel(), 8);
            var pids = Enumerable.Range(0, 3).Select(_ => new DataLoggingViewModelTests.PidItem("RPM")).ToArray();
            var series = pids.Select(p => new PowerCalSeries(p, new StripChartLayout())).ToArray();
            foreach (var s in series)
            {
                chart.AddPidSeries(s);
            }
            pids[1].IsSelected = true;
            Assert.Same(series[1], chart.SelectedPidSeries);

            chart.Remove(series[0]);
            Assert.Equal(0, pids[0].UseCount);
            chart.RemoveAllButSelected(series[1]);
            Assert.Equal(new[] { 0, 1, 0 }, pids.Select(p => p.UseCount));
            chart.RemoveAllPidSeries();
            Assert.Empty(chart.PowerCalSeries);
            Assert.Equal(0, pids[1].UseCount);
        }

        [Fact]
        public void PaneAddsRemovesAndRestoresItsChartsAndGaugeZones()
        {
            var controller = Controller();
            var pane = new StripChartPaneViewModel { Header = "Engine" };
            pane.GetParentInfo += (s, e) => e.Name = "Dock";
            var first = new StripChartViewModel(controller, pane, 8);
            var second = new StripChartViewModel(controller, pane, 8);
            pane.AddStripChartViewModel(first);
            pane.AddStripChartViewModel(second);
            var pid = new DataLoggingViewModelTests.PidItem("RPM");
            var zone = new GaugeZoneViewModel();
            var group = new GaugeGroupViewModel();
            group.AddNewGaugeItemFromPid(pid);
            zone.AddGroup(group, true);
            pane.AddGaugeZoneViewModel(zone);

            pane.RemoveAllButThisStripChartCommand.Execute(second);
            Assert.Same(second, Assert.Single(pane.StripChartViewModels));

            var saved = pane.GetObjectData();
            Assert.Equal(("Engine", "Dock"), (saved.Header, saved.ParentName));
            Assert.Equal(new[] { typeof(StripChartData), typeof(GaugeZoneData) }, saved.ObjectCollection.Select(o => o.GetType()));

            pane.RemoveGaugeZoneCommand.Execute(zone);
            Assert.Empty(pane.GaugeZoneViewModels);
            Assert.Equal(0, pid.UseCount);

            ((GaugeZoneGroupData)((GaugeZoneData)saved.ObjectCollection[1]).GaugeZoneGroups[0]).Pids.Add(new LorsatixPidData { Name = "RPM" });
            var restored = new StripChartPaneViewModel(controller, saved, 4, 8, p => pid);
            Assert.Equal(saved.Name, restored.ContentPaneName);
            Assert.Single(restored.StripChartViewModels);
            Assert.Same(pid, Assert.Single(Assert.Single(Assert.Single(restored.GaugeZoneViewModels).GaugeGroups).GaugeItems).PidItem);
        }
    }
}
