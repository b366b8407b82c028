using Common;
using DataAcquisition.Common;
using DataAcquisition.Interfaces;
using DataLogging.Common;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Gauges;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.PowerCal.ViewModels.StripChart;
using NorveLor.Preferences.Interfaces;
using System;
using System.ComponentModel;
using System.Linq;
using UnitConversion.Unit;
using Xunit;

namespace PowerLog.Tests
{
    public class DataLoggingViewModelTests
    {
        // A PID item as the PID list hands it to charts and gauges (the list's own items need WPF colours).
        internal class PidItem : IBasePidItemViewModel
        {
            public PidItem(string name) => Name = name;
            public string Name { get; }
            public string Description => Name;
            public IPid Pid => null;
            public IDaqObservable DaqObservable { get; set; }
            public PidColorViewModel PidColor { get; set; }
            public int UseCount { get; set; }
            public bool IsVisible { get; set; }
            public bool IsVisibleForSearchFilter { get; set; }
            public bool IsSelected { get; set; }
            public event PropertyChangedEventHandler PropertyChanged;
            public void Dispose() { }
        }

        private class Charting : IPreferencesCharting
        {
            public int MaxStripChartAxisDecimals { get; set; } = 4;
            public int MaxStripChartPids { get; set; }
            public bool IsCursorCenteredWhenPanningWithKeyboard { get; set; }
            public bool IsAutoSaveOnClose { get; set; }
            public MeasurementSystem Units { get; set; }
            public event PropertyChangedEventHandler PropertyChanged;
        }

        [Fact]
        public void GaugeZoneAddsGroupsAndGaugesAndRestoresFromItsLayout()
        {
            var rpm = new PidItem("RPM");
            var ect = new PidItem("ECT");
            var zone = new GaugeZoneViewModel();
            var group = new GaugeGroupViewModel();
            group.AddNewGaugeItemFromPid(rpm);
            zone.AddGroup(group, true);
            var second = new GaugeGroupViewModel();
            var legacy = (ILegacyGaugeToggle)second.AddNewGaugeItemFromPid(ect, PidData.ChartTypes.LegacyDigitalGauge);
            zone.AddGroup(second, true);
            zone.Layout.Column = 2;

            Assert.Equal(new int?[] { 0, 1 }, zone.GaugeGroups.Select(g => g.Layout.Row));
            Assert.Equal((1, 1), (rpm.UseCount, ect.UseCount));
            Assert.True(legacy.IsLegacyGauge);
            legacy.ToggleLegacyGaugeCommand.Execute(null);
            Assert.False(legacy.IsLegacyGauge);

            var saved = zone.GetObjectData();
            Assert.Equal(2, saved.Column);
            Assert.Equal(new[] { 0, 1 }, saved.GaugeZoneGroups.Cast<GaugeZoneGroupData>().Select(g => g.Row));

            var closed = false;
            zone.GaugeZoneClosed += (s, e) => closed = true;
            zone.Dispose();
            Assert.True(closed);
            Assert.Equal((0, 0), (rpm.UseCount, ect.UseCount));

            // A saved zone names its PIDs; those the log no longer has are dropped.
            var groupData = new GaugeZoneGroupData { Row = 3 };
            groupData.Pids.Add(new LorsatixPidData { Name = "RPM", ChartType = PidData.ChartTypes.LegacyDigitalGauge });
            groupData.Pids.Add(new LorsatixPidData { Name = "MAP" });
            var data = new GaugeZoneData { Row = 1 };
            data.GaugeZoneGroups.Add(groupData);
            var restored = new GaugeZoneViewModel(data, pid => pid.Name == "RPM" ? rpm : null);

            var item = Assert.Single(Assert.Single(restored.GaugeGroups).GaugeItems);
            Assert.Same(rpm, item.PidItem);
            Assert.True(((ILegacyGaugeToggle)item).IsLegacyGauge);
            Assert.Equal((1, 3), (restored.Layout.Row, restored.GaugeGroups[0].Layout.Row));
        }

        [Fact]
        public void StripChartAxisEntriesAreValidated()
        {
            var minMax = new StripChartMinMaxViewModel(new Charting());
            minMax.StripChartMaxVal = 100;
            minMax.StripChartMinVal = 10;
            minMax.StripChartMinorTicks = 2;
            minMax.StripChartMajorTicks = 20;
            minMax.NumDecimals = 4;
            Assert.False(minMax.HasErrors);

            minMax.StripChartMinVal = 200;
            minMax.StripChartMajorTicks = 21;
            minMax.NumDecimals = 5;
            Assert.NotNull(minMax.GetErrors(nameof(minMax.StripChartMaxVal)));
            Assert.Equal("Cannot show more than 20 intervals.", Assert.Single(minMax.GetErrors(nameof(minMax.StripChartMajorTicks)).Cast<string>()));
            Assert.NotNull(minMax.GetErrors(nameof(minMax.NumDecimals)));

            minMax.StripChartMinVal = 0;
            Assert.Null(minMax.GetErrors(nameof(minMax.StripChartMinVal)));
        }

        [Fact]
        public void AxisDecimalsFollowTheTickInterval()
        {
            Assert.Equal(0, StripChartHelpers.CalculateUserFriendlyNumberOfDecimals(100, 0, 8, 6));
            Assert.Equal(1, StripChartHelpers.CalculateUserFriendlyNumberOfDecimals(10, 0, 4, 6));
            Assert.Equal(5, StripChartHelpers.CalculateUserFriendlyNumberOfDecimals(0.00005, 0, 5, 6));
            Assert.Equal(3, StripChartHelpers.CalculateUserFriendlyNumberOfDecimals(0.00005, 0, 5, 3));
        }

        [Fact]
        public void SplineSmoothingPassesThroughThePointsAndCurvesBetweenThem()
        {
            var t0 = new DateTime(2024, 5, 1, 12, 0, 0);
            var points = new[] { (t0, 0.0), (t0.AddSeconds(1), 1.0), (t0.AddSeconds(2), 0.0) };
            var smooth = StripChartDataSmoothing.SplineInterpolate(points, 2).ToArray();

            Assert.Equal(new[] { 0, 0.5, 1, 1.5, 2 }, smooth.Select(p => (p.Item1 - t0).TotalSeconds));
            Assert.Equal(new[] { 0, 0.6875, 1, 0.6875, 0 }, smooth.Select(p => Math.Round(p.Item2, 9)));
        }

        [Fact]
        public void WiperBarZoomsAboutAPointAndCentresTheWindow()
        {
            var controller = new DaqController(DILocator.Instance.One<IDataAcquisition>());
            var wiper = new WiperBarViewModel(controller);
            wiper.WindowStart = 0.25;
            wiper.WindowEnd = 0.75;
            Assert.Equal(0.25, (double)controller.WindowStart.Ticks / controller.EntireBounds.Ticks, 9);

            wiper.ChangeZoom(1, 0.5);
            Assert.Equal((0.3, 0.7), (Math.Round(wiper.WindowStart, 9), Math.Round(wiper.WindowEnd, 9)));

            wiper.CenterWindowAtTime(0.95);
            Assert.Equal((0.6, 1.0), (Math.Round(wiper.WindowStart, 9), Math.Round(wiper.WindowEnd, 9)));

            // Zooming in past the narrowest window leaves the window as it is.
            wiper.ChangeZoom(40, 0.8);
            Assert.Equal((0.6, 1.0), (Math.Round(wiper.WindowStart, 9), Math.Round(wiper.WindowEnd, 9)));
        }
    }
}
