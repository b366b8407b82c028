/*
 * Pairs one PID view model with the SciChart objects that draw it (renderable series, XY data
 * series and axis) and with the Y-axis layout used to display it. The first constructor builds a
 * full chart series. The second builds a lighter instance that holds only the PID and a layout.
 * The layout can be replaced later through SetStripChartLayout, and change notification is raised.
 * GetObjectData turns the series into serializable StripChartSeriesData, including its stroke
 * colour and Y-axis settings.
 */
using DataAcquisition.Lorsatix.Pid;
using DataLogging.Common;
using DataLogging.Common.Interfaces;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;
using SciChart.Charting.Model.DataSeries;
using SciChart.Charting.Visuals.Axes;
using SciChart.Charting.Visuals.RenderableSeries;
using System;
using System.Windows.Media;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class PowerCalSeries : ObservableObject, IDataLogSerializable<StripChartSeriesData>
    {
        #region Fields

        private StripChartLayout _StripChartLayout;

        #endregion Fields

        #region Properties

        public IRenderableSeries SciChartSeries { get; }
        public IBasePidItemViewModel Pid { get; }
        public double SampleInterval { get; }
        public XyDataSeries<TimeSpan, double> XyDataSeries { get; }
        public IAxis SciChartAxis { get; }
        /// <summary>
        /// The setter goes through SetProperty, so bound views receive a change notification
        /// whenever the layout is replaced.
        /// </summary>
        public StripChartLayout StripChartLayout { get => _StripChartLayout; private set => SetProperty(ref _StripChartLayout, value); }
        public StripChartLayout DefaultStripChartLayout { get; }

        #endregion Properties

        #region SciChart

        public PowerCalSeries(IRenderableSeries sciChartSeries,
                              IBasePidItemViewModel pid,
                              double sampleInterval,
                              XyDataSeries<TimeSpan, double> xyDataSeries,
                              IAxis sciChartAxis,
                              StripChartLayout customStripChartLayout,
                              StripChartLayout defaultStripChartLayout)
        {
            SciChartSeries = sciChartSeries ?? throw new ArgumentNullException(nameof(sciChartSeries));
            Pid = pid ?? throw new ArgumentNullException(nameof(pid));
            SampleInterval = sampleInterval;
            XyDataSeries = xyDataSeries ?? throw new ArgumentNullException(nameof(xyDataSeries));
            SciChartAxis = sciChartAxis ?? throw new ArgumentNullException(nameof(sciChartAxis));
            // A null custom layout falls back to the default. If both are null, the next line
            // throws.
            StripChartLayout = customStripChartLayout ?? defaultStripChartLayout;
            // The default layout is required even when a custom layout was supplied.
            DefaultStripChartLayout = defaultStripChartLayout ?? throw new ArgumentNullException(nameof(defaultStripChartLayout));
        }

        #endregion SciChart

        #region Binary Data Extraction

        /// <summary>
        /// Only the PID and the layout are set here. SciChartSeries, XyDataSeries, SciChartAxis and
        /// DefaultStripChartLayout stay null, and SampleInterval stays 0.
        /// </summary>
        public PowerCalSeries(IBasePidItemViewModel pid, StripChartLayout customStripChartLayout)
        {
            Pid = pid ?? throw new ArgumentNullException(nameof(pid));
            StripChartLayout = customStripChartLayout ?? throw new ArgumentNullException(nameof(customStripChartLayout));
        }

        public void SetStripChartLayout(StripChartLayout stripChartLayout)
        {
            // A null layout is rejected and the current layout is kept.
            StripChartLayout = stripChartLayout ?? throw new ArgumentNullException(nameof(stripChartLayout));
        }

        public StripChartSeriesData GetObjectData()
        {
            // Any PID that is not a LorsatixPid produces null instead of series data.
            if (Pid.Pid is LorsatixPid lorsatixPid)
            {
                Color color = SciChartSeries.Stroke;
                var returnVal = new StripChartSeriesData
                {
                    Pid = new LorsatixPidData
                    {
                        Name = lorsatixPid.Name,
                        Address = lorsatixPid.ParamAddr.GetValueOrDefault(),
                        Serial = lorsatixPid.SerialNumber,
                        SetName = lorsatixPid.SetName,
                        ColorHex = System.Drawing.ColorTranslator.ToHtml(System.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B)),
                        ChartType = PidData.ChartTypes.LorsatixPid
                    }
                };
                // The Y-axis block is written only for the concrete BasePidItemViewModel type with
                // a layout present. Otherwise YAxis is left unset.
                if (Pid is BasePidItemViewModel && StripChartLayout != null)
                {
                    returnVal.YAxis = new StripChartAxisData
                    {
                        Max = StripChartLayout.YAxisMaxValue,
                        Min = StripChartLayout.YAxisMinValue,
                        MinorTick = StripChartLayout.YAxisMinorTicks,
                        MajorTick = StripChartLayout.YAxisMajorTicks,
                        NumDecimals = StripChartLayout.NumDecimals
                    };
                }
                return returnVal;
            }
            else
                return null;
        }

        #endregion Binary Data Extraction
    }
}
