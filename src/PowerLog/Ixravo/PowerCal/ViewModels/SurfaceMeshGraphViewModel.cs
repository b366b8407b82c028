/*
 * Turns a map calibration's view model into a SciChart 3D non-uniform surface mesh and supplies
 * the axis tick and label providers that go with it. CreateMesh reads each map cell according to
 * the current display mode, picks numeric or index positions for each axis, and sets XAxisTicks,
 * ZAxisTicks and, for text axes, the label providers before filling the series. FlipXAxis and
 * FlipZAxis tell the view how to orient the axes from the map's quadrant and its normalizers. Map
 * rows become the chart's Z axis and columns its X axis, and selection and value changes are
 * relayed as events.
 */
using Index = UtilsStd.Index;
using static Calibrations.CalibrationItems.Map;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Extensions;
using Ixravo.PowerCal.ViewModels.Maps;
using Serilog;
using SciChart.Charting;
using SciChart.Charting.Numerics.TickProviders;
using SciChart.Charting.Visuals.Axes.LabelProviders;
using SciChart.Charting3D.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Security.Cryptography;

namespace Ixravo.PowerCal.ViewModels
{
    public class SurfaceMeshGraphViewModel : PowerCalViewModelBase
    {
        #region Properties and Fields

        private MapTuneItemViewModel _MapViewModel;

        public MapTuneItemViewModel MapViewModel
        {
            get { return _MapViewModel; }
            set
            {
                _MapViewModel = value;
                NotifyPropertyChanged(nameof(MapViewModel));
            }
        }

        private AxisTickProvider _XAxisTicks;
        private AxisTickProvider _ZAxisTicks;

        public AxisTickProvider XAxisTicks
        {
            get { return _XAxisTicks; }
            set
            {
                _XAxisTicks = value;
                NotifyPropertyChanged(nameof(XAxisTicks));
            }
        }

        public AxisTickProvider ZAxisTicks
        {
            get { return _ZAxisTicks; }
            set
            {
                _ZAxisTicks = value;
                NotifyPropertyChanged(nameof(ZAxisTicks));
            }
        }

        private AxisLabelProvider _XAxisLabels;
        private AxisLabelProvider _ZAxisLabels;

        public AxisLabelProvider XAxisLabels
        {
            get { return _XAxisLabels; }
            set
            {
                _XAxisLabels = value;
                NotifyPropertyChanged(nameof(XAxisLabels));
            }
        }

        public AxisLabelProvider ZAxisLabels
        {
            get { return _ZAxisLabels; }
            set
            {
                _ZAxisLabels = value;
                NotifyPropertyChanged(nameof(ZAxisLabels));
            }
        }

        public bool XAxisAreStringLabels { get; set; }
        public bool ZAxisAreStringLabels { get; set; }

        /// <summary>
        /// Uses the X normalizer function's value column format when one exists, otherwise the
        /// map's own tune value format.
        /// </summary>
        public string XAxisDisplayFormat
        {
            get
            {
                Calibrations.CalibrationItems.Function normalizer =  MapViewModel.XAxisNormalizer?.TunableCalItem;
                return normalizer != null ? normalizer.ValueColumn.DisplayFormat : MapViewModel.TuneValueMetadata.DisplayFormat;
            }
        }
        /// <summary>
        /// Same rule as XAxisDisplayFormat, but reads the Y normalizer, because map rows are drawn
        /// on the Z axis.
        /// </summary>
        public string ZAxisDisplayFormat
        {
            get
            {
                Calibrations.CalibrationItems.Function normalizer = MapViewModel.YAxisNormalizer?.TunableCalItem;
                return normalizer != null ? normalizer.ValueColumn.DisplayFormat : MapViewModel.TuneValueMetadata.DisplayFormat;
            }
        }

        /// <summary>
        /// Decides from the map's quadrant and its X normalizer's quadrant whether the X axis is
        /// drawn reversed; it is false unless one of the branches below matches.
        /// </summary>
        public bool FlipXAxis
        {
            get
            {
                var result = false;
                /* The X Axis normalizer value is typically the axis labeled across the TOP of a map.
                /* When there's no X axis normalizer we see quadrants 1 and 3 are the ones with labels across the top.*/
                if ((MapViewModel.Quadrant & (int)MapQuadrant.BOTTOM) == 0)
                {
                    // For a top-half map, the X axis flips when the map itself is TOP_LEFT and has
                    // no normalizer, or when its normalizer sits in TOP_LEFT.
                    if (MapViewModel.XAxisNormalizer == null && MapViewModel.Quadrant == (int)MapQuadrant.TOP_LEFT)
                    {
                        result = true;
                    }
                    else
                    {
                        if (MapViewModel.XAxisNormalizer?.TunableCalItem.Quadrant == (int)MapQuadrant.TOP_LEFT)
                            result = true;
                    }
                }
                else
                {
                    // For a bottom-half map, only a normalizer in BOTTOM_RIGHT flips the axis;
                    // with no normalizer the result stays false.
                    if (MapViewModel.XAxisNormalizer?.TunableCalItem.Quadrant == (int)MapQuadrant.BOTTOM_RIGHT)
                        result = true;
                }
                return result;
            }
        }

        /// <summary>
        /// Picks the Z axis orientation the same way, comparing quadrant values by order rather
        /// than by bit.
        /// </summary>
        public bool FlipZAxis
        {
            get
            {
                var result = false;
                // Top quadrants flip when there is no Y normalizer or when the normalizer is
                // TOP_LEFT.
                if (MapViewModel.Quadrant <= (int)MapQuadrant.TOP_RIGHT)
                {
                    if (MapViewModel.YAxisNormalizer == null  || 
                        MapViewModel.YAxisNormalizer.TunableCalItem.Quadrant == (int)MapQuadrant.TOP_LEFT)
                        result = true;
                }
                else
                {
                    // Otherwise the axis flips when the normalizer lies at or beyond BOTTOM_LEFT,
                    // or, with no normalizer, when the map itself does.
                    if (MapViewModel.YAxisNormalizer?.TunableCalItem.Quadrant >= (int)MapQuadrant.BOTTOM_LEFT)
                        result = true;
                    else
                    {
                        if (MapViewModel.YAxisNormalizer == null && MapViewModel.Quadrant >= (int)MapQuadrant.BOTTOM_LEFT)
                        {
                            result = true;
                        }
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Count of YAxisValues taken once in the constructor; CreateMesh and the selection row
        /// flip both use it as the number of map rows.
        /// </summary>
        public int RowCount { get; }

        #region Raising Events

        public delegate void MeshValueChangedHandler(object sender, MeshValueChangedEventArgs eventArgs);
        public delegate void SelectionInformationChangedHandler(object sender, MeshSelectionChangedEventArgs eventArgs);

        public event MeshValueChangedHandler MeshValueChanged;
        public event SelectionInformationChangedHandler SelectionInfoChanged;

        #endregion

        /// <summary>
        /// Run by OnKeyboardRefocusRequested; when it is left null, the request does nothing.
        /// </summary>
        public Action KeyboardRefocusRequestCallback { get; set; }
        #endregion

        public SurfaceMeshGraphViewModel(MapTuneItemViewModel mapTuneItem)
        {
            MapViewModel = mapTuneItem;
            XAxisAreStringLabels = false;
            ZAxisAreStringLabels = false;
            RowCount = mapTuneItem.YAxisValues.Count();
        }

        /// <summary>
        /// Create a NonUniformGridDataSeries3D<double> to be rendered in the 3D view.
        /// </summary>
        /// <returns>Returns the NonUniformGridDataSeries3D<double> or null.</returns>
        public NonUniformGridDataSeries3D<double> CreateMesh()
        {
            // Stays null on empty axes and on any exception, so callers must expect null.
            NonUniformGridDataSeries3D<double> uniformGridDataSeries3D = null;

            try
            {
                string[] colLabels, rowLabels;
                double[] colsArray, rowsArray;

                var map = (Calibrations.CalibrationItems.Map)MapViewModel.TunableCalItem;
                var model = MapViewModel;
                // Fixed display mode draws against the fixed axis breakpoints; every other mode
                // uses the current ones.
                var xAxisValues = new List<NormalizerDisplayValue>(model.CurrentDisplayMode == CalibrationDisplayMode.Fixed ? model.FixedXAxisValues : model.XAxisValues);
                var yAxisValues = new List<NormalizerDisplayValue>(model.CurrentDisplayMode == CalibrationDisplayMode.Fixed ? model.FixedYAxisValues : model.YAxisValues);

                // With no columns or no rows there is nothing to plot, so null is returned before
                // any axis properties are touched.
                if (xAxisValues.Count == 0 || yAxisValues.Count == 0)
                    return null;

                double min = double.MaxValue, max = double.MinValue;
                double[,] datapoints = new double[yAxisValues.Count, xAxisValues.Count];

                // Rows are read up to RowCount, and each cell is cast to MapValueViewModel and
                // read per display mode; a failing index or cast lands in the catch below.
                for (int y = 0; y != RowCount; ++y)
                {
                    for (int x = 0; x < xAxisValues.Count; ++x)
                    {
                        var value = 0d;
                        var mapValue = model.Values.Rows[y][x] as MapValueViewModel;
                        switch(model.CurrentDisplayMode)
                        {
                            case CalibrationDisplayMode.Tune:
                                value = mapValue.CurrentValue;
                                break;
                            case CalibrationDisplayMode.Fixed:
                                value = mapValue.FixedValue;
                                break;
                            case CalibrationDisplayMode.Diff:
                                value = mapValue.DiffValue;
                                break;
                            case CalibrationDisplayMode.PercentageChanged:
                                value = mapValue.CalculatePercentageChange();
                                break;
                        }

                        datapoints[y, x] = value;
                        min = System.Math.Min(value, min);
                        max = System.Math.Max(value, max);
                    }
                }

                // String labels and the X-axis.
                if (double.IsNaN(xAxisValues[0].Value))
                {
                    colLabels = xAxisValues.Select(cv => cv.Text).ToArray();

                    XAxisAreStringLabels = !colLabels.IsArrayConvertableToDoubles();
                    // Text axes get positions 0..n-1, e.g. labels "Low","Mid","High" map to 0,1,2;
                    // labels that IsArrayConvertableToDoubles accepts are parsed as the positions
                    // instead.
                    colsArray = XAxisAreStringLabels ? Enumerable.Range(0, xAxisValues.Count).Select(x=>(double)x).ToArray() : Array.ConvertAll(colLabels, double.Parse);
                }
                else
                {
                    // Numeric breakpoints are used directly as axis positions, with their text
                    // kept as labels.
                    colsArray = xAxisValues.Select(cv => (double)cv.Value).ToArray();
                    colLabels = xAxisValues.Select(cv => cv.Text).ToArray();
                }

                // String labels and Z-axis
                if (double.IsNaN(yAxisValues[0].Value))
                {
                    rowLabels = yAxisValues.Select(rv => rv.Text).ToArray();

                    ZAxisAreStringLabels = !rowLabels.IsArrayConvertableToDoubles();
                    rowsArray = ZAxisAreStringLabels ? Enumerable.Range(0, yAxisValues.Count).Select(x => (double)x).ToArray() : Array.ConvertAll(rowLabels, double.Parse);
                }
                else
                {
                    rowsArray = yAxisValues.Select(rv => (double)rv.Value).ToArray();
                    rowLabels = yAxisValues.Select(rv => rv.Text).ToArray();
                }

                // Sorting reorders only the position arrays used for ticks and the series;
                // datapoints keeps its original row and column order and is copied by index below.
                Array.Sort(colsArray);
                Array.Sort(rowsArray);

                // Ticks are placed exactly at each breakpoint instead of at evenly spaced values.
                XAxisTicks = new AxisTickProvider(colsArray);
                ZAxisTicks = new AxisTickProvider(rowsArray);

                if (XAxisAreStringLabels)
                {
                    // Each label is keyed by its first index, matching the 0..n-1 positions;
                    // duplicate label text repeats a key, so ToDictionary throws and the mesh
                    // comes back null.
                    XAxisLabels = new AxisLabelProvider(colLabels.ToDictionary(label => colLabels.ToList().IndexOf(label)));
                }

                if (ZAxisAreStringLabels)
                {
                    //Z axis gets flipped primarily for quadrant 1 as that's the only quadrant in which the z axis labels are on the y axis
                    if(MapViewModel.Quadrant == (int)MapQuadrant.TOP_LEFT)
                        Array.Reverse(rowLabels);

                    // The reversal above runs first, so after it position 0 carries the last row's
                    // label, matching the reversed rows written into the series.
                    ZAxisLabels = new AxisLabelProvider(rowLabels.ToDictionary(label => rowLabels.ToList().IndexOf(label)));
                }

                // The X and Z lambdas give the series its real, possibly uneven, spacing from the
                // sorted position arrays.
                uniformGridDataSeries3D = new NonUniformGridDataSeries3D<double>(colsArray.Length, rowsArray.Length, xIndex => colsArray[xIndex], zIndex => rowsArray[zIndex]);

                // yIndex chooses which map row fills each series row; the modifier is +1 for
                // top-down and -1 for bottom-up.
                int yIndex = 0, yIterationModifier = 1;

                //we invert y (z) values for quadrant 1, otherwise, the map is upside down
                if(MapViewModel.Quadrant == (int)MapQuadrant.TOP_LEFT)
                {
                    // For TOP_LEFT maps, rows are read bottom-up: with RowCount 3, series rows 0,
                    // 1 and 2 take map rows 2, 1 and 0.
                    yIndex = RowCount - 1;
                    yIterationModifier = -1;
                }

                // The series indexer takes the Z (row) index first and the X (column) index
                // second.
                for (int i = 0; i < rowsArray.Length; i++)
                {
                    for (int j = 0; j < colsArray.Length; j++)
                        uniformGridDataSeries3D[i, j] = datapoints[yIndex, j];

                    yIndex += yIterationModifier;
                }
            }
            catch (Exception ex)
            {
                // Only the message is logged; the caller receives null instead of a partial mesh.
                Log.Error("Error creating surface mesh. Exception thrown:" + ex.Message);
                uniformGridDataSeries3D = null;
            }

            return uniformGridDataSeries3D;
        }

        #region Event Notifications

        public void OnMeshValueChanged(MapValueViewModel value)
        {
            // The map column becomes the mesh X index and the map row its Z index, carrying the
            // cell's current value.
            MeshValueChanged?.Invoke(this, new MeshValueChangedEventArgs(value.Column, value.Row, value.CurrentValue));
        }

        /// <summary>
        /// Guards against re-entry: a handler of SelectionInfoChanged that calls back here while
        /// the event is being raised returns at once.
        /// </summary>
        private bool _notifyingSelectionChanged = false;
        public void OnSelectionInformationChanged(object origin, SelectionInformation selectionInfo)
        {
            if (_notifyingSelectionChanged)
                return;

            var model = MapViewModel;
            var result = selectionInfo;
           
            //the values in the selectioninformation aren't in the same order as our graphs, so we need to flip them for quadrant 4
            if (model.Quadrant == (int)MapQuadrant.BOTTOM_RIGHT)
            {
                // For BOTTOM_RIGHT maps, each selected row is mirrored: with RowCount 4, row 0
                // becomes 3 and row 3 becomes 0, while columns stay as they are.
                result = new SelectionInformation(selectionInfo.SelectedIndexes.Select(x => new Index(x.X, RowCount - 1 - x.Y)), selectionInfo.HasMultipleSelections);
            }

            _notifyingSelectionChanged = true;
            SelectionInfoChanged?.Invoke(this, new MeshSelectionChangedEventArgs(origin, result));
            _notifyingSelectionChanged = false;
        }

        public void OnKeyboardRefocusRequested()
        {
            KeyboardRefocusRequestCallback?.Invoke();
        }
        #endregion
    }


    /// <summary>
    /// Tick provider that always returns the fixed breakpoint positions it was built with, whatever
    /// the axis range.
    /// </summary>
    public class AxisTickProvider : NumericTickProvider
    {
        public double[] MajorTickMarks { get; set; }

        public AxisTickProvider(double[] ticks)
        {
            MajorTickMarks = ticks;
        }

        public override IList<double> GetMajorTicks(SciChart.Charting.Visuals.Axes.IAxisParams axis)
        {
            return MajorTickMarks;
        }
    }

    /// <summary>
    /// Label provider that shows a stored string for whole-number axis positions and an empty
    /// string for all others.
    /// </summary>
    public class AxisLabelProvider : NumericLabelProvider
    {
        // A mapping of the number on ThE axis string label, to be programmed by the one instanting it
        private readonly Dictionary<int, string> _LabelsMap;

        public AxisLabelProvider(Dictionary<int, string> labelsMap)
        {
            _LabelsMap = labelsMap;
        }

        public override string FormatLabel(IComparable dataValue)
        {
            // The value's text must parse as an int, so 2 gets a label but 2.5 gets an empty
            // string.
            var isIntValue = int.TryParse(dataValue.ToString(), out int result);
            var gridValue = (int)Convert.ChangeType(dataValue, typeof(int));

            return isIntValue && _LabelsMap.ContainsKey(result) ? _LabelsMap[result] : "";
        }

        public override string FormatCursorLabel(IComparable dataValue)
        {
            // Convert.ChangeType rounds to the nearest int here, so a cursor at 1.6 shows the
            // label for position 2.
            var result = (int)Convert.ChangeType(dataValue, typeof(int));
            return !_LabelsMap.ContainsKey(result)? "" : _LabelsMap[result];
        }
    }

    /// <summary>
    /// Carries the object that started a selection change together with the selection, whose row
    /// indices may already be quadrant-adjusted.
    /// </summary>
    public class MeshSelectionChangedEventArgs : System.EventArgs
    {
        public object Origin { get; }
        public SelectionInformation SelectionInformation { get; }
        public MeshSelectionChangedEventArgs(object origin, SelectionInformation selectionInformation)
        {
            Origin = origin;
            SelectionInformation = selectionInformation;
        }
    }

    /// <summary>
    /// X is the map column and Z the map row of the changed cell, along with its new value.
    /// </summary>
    public class MeshValueChangedEventArgs : System.EventArgs
    {
        public int X { get; }
        public int Z { get; }
        public double NewValue { get; }

        public MeshValueChangedEventArgs(int x, int z, double newValue)
        {
            X = x;
            Z = z;
            NewValue = newValue;
        }
    }
}
