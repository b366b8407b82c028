using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Infragistics.Controls.Charts;
using PowerCal.UI.Controls.Functions.Components;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels;
using System.Windows.Media.Effects;

namespace PowerCal.UI.Controls.Functions.Views
{
    /// <summary>
    /// Interaction logic for FunctionGraph.xaml
    /// </summary>
    public partial class FunctionGraph : UserControl
    {
        // Zoom state saved for later restoration.
        Rect SavedZoomState;

        public FunctionGraph()
        {
            InitializeComponent();
        }

        void HandleDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            FunctionTuneItemViewModelEx oldItemViewModel = e.OldValue as FunctionTuneItemViewModelEx;
            if (oldItemViewModel != null)
            {
                oldItemViewModel.PropertyChanged -= TuneItemViewModel_PropertyChanged;
                oldItemViewModel.TuneValueChanged -= TuneValue_PropertyChanged;
            }

            FunctionTuneItemViewModelEx pFunctionTuneViewModel = e.NewValue as FunctionTuneItemViewModelEx;
            if (pFunctionTuneViewModel != null)
            {
                #region Reset data chart contents and content specific axis settings
                // Remove existing series from axises, series from the chart and axises from the chart
                // to prepare for the new data chart load.
                keyzo.DeregisterSeries(fixedLine);
                valzo.DeregisterSeries(fixedLine);
                keyzo.DeregisterSeries(tuneLine);
                valzo.DeregisterSeries(tuneLine);
                tuneLine.XAxis = null;
                tuneLine.YAxis = null;
                fixedLine.XAxis = null;
                fixedLine.YAxis = null;
                dataChart.Series.Clear();
                dataChart.Axes.Clear();

                // Create and assign new axis 
                ResetAxises();

                // Set minimum and maximum values on the axises
                ResetAxisMinMax(pFunctionTuneViewModel);

                // Regenerate XamDataChart using template, forcing content templates to be reloaded.
                // This is necessary since the template identify has not changed and thereby the template
                // is reloaded with the old template content.
                var tempChart = dataChart;
                root.dataChart = new XamDataChart()
                {
                    Resources = tempChart.Resources,
                    Name = tempChart.Name,
                    HorizontalZoomable = tempChart.HorizontalZoomable,
                    VerticalZoomable = tempChart.VerticalZoomable
                };
                tempChart.Resources = null;
                interactor.Content = dataChart;
                #endregion

                // Set output series properties
                tuneLine.XAxis = valzo;
                tuneLine.YAxis = keyzo;
                fixedLine.XAxis = valzo;
                fixedLine.YAxis = keyzo;

                // Re-add axises to the new XamDataChart
                dataChart.Axes.Add(keyzo);
                dataChart.Axes.Add(valzo);

                // Add dss to XamDataChart series collection. For some reason, this automatically seems to register them
                // on the axises...
                dataChart.Series.Add(fixedLine);
                dataChart.Series.Add(tuneLine);

                // Manually register series on axises.
                keyzo.RegisterSeries(fixedLine);
                valzo.RegisterSeries(fixedLine);
                keyzo.RegisterSeries(tuneLine);
                valzo.RegisterSeries(tuneLine);

                // Bind to view model change event. Changed to local event subscription
                // to only get events for cells actually present in table.
                pFunctionTuneViewModel.PropertyChanged += TuneItemViewModel_PropertyChanged;
                pFunctionTuneViewModel.TuneValueChanged += TuneValue_PropertyChanged;
            }
        }

        private void TuneValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            tuneLine.RenderSeries(false);
        }

        private void TuneItemViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            FunctionTuneItemViewModelEx tuneItemViewModel = sender as FunctionTuneItemViewModelEx;
            switch (e.PropertyName)
            {
                case nameof(FunctionTuneItemViewModelEx.KeyColumnMin):
                case nameof(FunctionTuneItemViewModelEx.KeyColumnMax):
                case nameof(FunctionTuneItemViewModelEx.FixedKeyColumnMin):
                case nameof(FunctionTuneItemViewModelEx.FixedKeyColumnMax):
                    ResetKeyAxisMinMax(tuneItemViewModel);
                    break;
                case nameof(FunctionTuneItemViewModelEx.ValueColumnMin):
                case nameof(FunctionTuneItemViewModelEx.ValueColumnMax):
                case nameof(FunctionTuneItemViewModelEx.FixedValueColumnMin):
                case nameof(FunctionTuneItemViewModelEx.FixedValueColumnMax):
                    ResetValueAxisMinMax(tuneItemViewModel);
                    break;
            }
        }

        // Add dynamically generated axises according to the data source.
        private void ResetAxises()
        {
            var minorCnv = (IValueConverter)dataChart.FindResource("minorCnv");
            var context = this.FindResource("CompanionContext");

            #region Key Axis
            var pFuncCalKeyAxis = new NumericYAxis()
            {
                Name = keyzo.Name,
                MinorStroke = dataChart.FindResource("axisStroke") as Brush,
                TickStroke = dataChart.FindResource("tickStroke") as Brush,
                TickLength = 10,
            };

            // Ensure that the axis has the full table's label
            pFuncCalKeyAxis.SetBinding(NumericYAxis.TitleProperty,
                new Binding("TunableCalItem.KeyColumn.Header"));

            // Ensure that the axis has proper minor interval and update the range to reflect it.
            pFuncCalKeyAxis.SetBinding(NumericYAxis.MinorIntervalProperty,
                new Binding("ActualInterval")
                {
                    ElementName = pFuncCalKeyAxis.Name,
                    Converter = minorCnv,
                    ConverterParameter = ".25",
                });

            pFuncCalKeyAxis.SetBinding(NumericYAxis.LabelProperty,
                new Binding("KeyDisplayFormat")
                {
                    Source = context
                });
            #endregion
            #region Value Axis
            var pFuncCalValAxis = new NumericXAxis()
            {
                Name = valzo.Name,
                MinorStroke = dataChart.FindResource("axisStroke") as Brush,
                TickStroke = dataChart.FindResource("tickStroke") as Brush,
                TickLength = 10,
            };

            // Ensure that the axis has the full table's label
            pFuncCalValAxis.SetBinding(NumericXAxis.TitleProperty,
                new Binding("TunableCalItem.ValueColumn.Header"));

            // Ensure that the axis has proper minor interval and update the range to reflect it.
            pFuncCalValAxis.SetBinding(NumericXAxis.MinorIntervalProperty,
                new Binding("ActualInterval")
                {
                    ElementName = pFuncCalValAxis.Name,
                    Converter = minorCnv,
                    ConverterParameter = ".25",
                });

            pFuncCalValAxis.SetBinding(NumericXAxis.LabelProperty,
                new Binding("ValueDisplayFormat")
                {
                    Source = context,
                });
            #endregion

            // The converters will be added in the template. Set their axis scale.
            var xcnv = dataChart.FindResource("axisCnvX") as AxisScaleConverter;
            var ycnv = dataChart.FindResource("axisCnvY") as AxisScaleConverter;

            if (xcnv != null) xcnv.Axis = pFuncCalKeyAxis;
            if (ycnv != null) ycnv.Axis = pFuncCalValAxis;

            keyzo = pFuncCalKeyAxis;
            valzo = pFuncCalValAxis;
        }

        // Finds the min/max values on the content and sets it on the 
        // current axises. The value column write can be set to ignore
        // stuff outside its range, so ensure the extrema of the chart
        // contain the current write extents...
        private void ResetAxisMinMax(FunctionTuneItemViewModelEx pViewModel)
        {
            ResetKeyAxisMinMax(pViewModel);
            ResetValueAxisMinMax(pViewModel);
        }

        private void ResetValueAxisMinMax(FunctionTuneItemViewModelEx pViewModel)
        {
            if (pViewModel != null)
            {
                // Find the value extents
                double lColMin = Math.Min(pViewModel.ValueColumnMin, pViewModel.FixedValueColumnMin);
                double lColMax = Math.Max(pViewModel.ValueColumnMax, pViewModel.FixedValueColumnMax);

                var lRange = lColMin != lColMax ? lColMax - lColMin : lColMin; // compute range
                var lOffset = Math.Abs(lRange / pViewModel.FunctionValues.Rows.Count) / 2; // buffer by about one point
                lColMin -= lOffset;
                lColMax += lOffset;

                // Set new range if needed
                if (lColMin != valzo.MinimumValue ||
                    lColMax != valzo.MaximumValue)
                {
                    valzo.MinimumValue = lColMin;
                    valzo.MaximumValue = lColMax;
                    valzo.ResetCachedEnhancedInterval();
                    valzo.UpdateRange(true);
                }
            }
        }

        private void ResetKeyAxisMinMax(FunctionTuneItemViewModelEx pViewModel)
        {
            if (pViewModel != null)
            {
                // Find the key extents
                double lCrossRefMin = Math.Min(pViewModel.KeyColumnMin, pViewModel.FixedKeyColumnMin);
                double lCrossRefMax = Math.Max(pViewModel.KeyColumnMax, pViewModel.FixedKeyColumnMax);

                var lRange = lCrossRefMin != lCrossRefMax ? lCrossRefMax - lCrossRefMin : lCrossRefMin; // compute range
                var lOffset = Math.Abs(lRange / pViewModel.FunctionValues.Rows.Count) / 2;  // buffer by about one point
                lCrossRefMin -= lOffset;
                lCrossRefMax += lOffset;

                // Set new range if needed
                if (lCrossRefMin != keyzo.MinimumValue ||
                    lCrossRefMax != keyzo.MaximumValue)
                {
                    keyzo.MinimumValue = lCrossRefMin;
                    keyzo.MaximumValue = lCrossRefMax;
                    keyzo.ResetCachedEnhancedInterval();
                    keyzo.UpdateRange(true);
                }
            }
        }

        private void Dadgrid_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true; // prevents the display of the edit menu - no-op for now
        }

        #region PUBLIC API's

        public void SaveCurrentZoomState()
        {
            SavedZoomState = GetZoomState();
        }

        public void ApplySavedZoomState()
        {
            if (SavedZoomState != new Rect() && dataChart != null)
            {
                dataChart.WindowRect = SavedZoomState;
            }
        }

        public Rect GetZoomState()
        {
            return dataChart?.WindowRect ?? new Rect();
        }

        public void SetZoomState(Rect value)
        {
            SavedZoomState = value;
            ApplySavedZoomState();
        }
        #endregion
    }

}
