/*
 * Turns mouse input on a XamDataChart, held as this control's Content, into hover highlighting and
 * point dragging for a tunable function. Assigning Content rewires the chart's mouse handlers and
 * switches off its built-in interaction. A left press on a series starts a drag: the point is
 * recorded, an undo transaction opens and the mouse is captured. Moves while the button is held
 * write the cursor's chart coordinates into that point, subject to the CanWrite checks. Other
 * moves search for the closest point within a 12-pixel reach. Mouse-up, or a move with the button
 * released, ends the transaction and clears the drag. Hover and drag state reach the view through
 * the companion view model found in the chart's resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infragistics.Controls.Charts;
using Ixravo.PowerCal.ViewModels.Functions;
using PowerCal.UI.Controls.Functions.ViewModels;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.Controls.Functions.Components
{
    internal class FunctionGraphInteractor : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        private XamDataChart _dataChart;
        private FunctionGraphCompanionViewModel _CompanionContext;

        /// <summary>
        /// Holds at most one point, the one being dragged. Its count is what defines IsDragging.
        /// </summary>
        private List<DataPoint> Dragging = new List<DataPoint>();
        private Point DragBegin;
        /// <summary>
        /// Set to -1 once a drag stops, so GetCurrentChartElement then falls back to the first
        /// series.
        /// </summary>
        private int SeriesIndexBeingDragged = 0;
        private Popup Popup;
        private TextBlock PopupText;

        private double[] XAxisCache = null;
        private bool IsMouseCaptured;

        /// <summary>
        /// Axes[1] supplies the X value and Axes[0] the Y value, and both must be NumericAxisBase.
        /// The input must be relative to the element returned by GetCurrentChartElement for the
        /// result to match the plotted data.
        /// </summary>
        public static Point ConvertScreenCoordToChartCoord(XamDataChart chart, Point viewportCoordinate)
        {
            return new Point(((NumericAxisBase)chart.Axes[1]).UnscaleValue(viewportCoordinate.X), ((NumericAxisBase)chart.Axes[0]).UnscaleValue(viewportCoordinate.Y));
        }

        public bool IsDragging
        {
            get { return Dragging.Count > 0; }
        }

        public XamDataChart DataChart
        {
            get => _dataChart;
            set
            {
                // Handlers are removed from the old chart before the new one is stored, so a
                // replaced chart no longer drives this control.
                if (_dataChart != null)
                {
                    _dataChart.SeriesMouseLeftButtonDown -= DataChart_SeriesMouseLeftButtonDown;
                    _dataChart.PreviewMouseMove -= DataChart_PreviewMouseMove;
                    _dataChart.MouseUp -= DataChart_MouseUp;
                }

                _dataChart = value;

                if (_dataChart != null)
                {
                    _dataChart.DefaultInteraction = InteractionState.None;

                    _dataChart.SeriesMouseLeftButtonDown += DataChart_SeriesMouseLeftButtonDown;
                    _dataChart.PreviewMouseMove += DataChart_PreviewMouseMove;
                    _dataChart.MouseUp += DataChart_MouseUp;
                }
            }
        }

        /// <summary>
        /// Looked up from the chart's resources on first use and cached, which requires DataChart
        /// to be set already. On that first lookup the redraw callback is also handed over.
        /// </summary>
        private FunctionGraphCompanionViewModel CompanionContext
        {
            get
            {
                if (_CompanionContext == null)
                {
                    _CompanionContext = DataChart.FindResource("CompanionContext") as FunctionGraphCompanionViewModel;
                    _CompanionContext.RedrawSeriesInvoker = RedrawSeries;
                }

                return _CompanionContext;
            }
        }

        public FunctionTuneItemViewModelEx DataContext
        {
            get
            {
                return base.DataContext as FunctionTuneItemViewModelEx;
            }
            set
            {
                base.DataContext = value;
            }
        }

        public FunctionGraphInteractor()
        {
            this.Loaded += FunctionGraphDragWorker_Loaded;
        }

        private void RedrawSeries()
        {
            foreach (Series j in DataChart.Series)
            {
                j.RenderSeries(false);
            }
        }

        private void FunctionGraphDragWorker_Loaded(object sender, RoutedEventArgs e)
        {
            this.Loaded -= FunctionGraphDragWorker_Loaded;
            GeneratePopup();
        }

        private void DataChart_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (IsDragging)
            {
                StopDragging();
            }

            if (IsMouseCaptured)
            {
                DataChart.ReleaseMouseCapture();
                IsMouseCaptured = false;
            }
        }

        private void DataChart_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // The cursor position is published on every move, whether or not a drag is in
            // progress.
            CompanionContext.MouseCursor = e.GetPosition(GetCurrentChartElement(DataChart));

            // Ends a drag if the button was released without this control receiving MouseUp.
            if (!e.LeftButton.HasFlag(MouseButtonState.Pressed) && IsDragging)
            {
                StopDragging();
            }

            if (IsDragging && e.LeftButton == MouseButtonState.Pressed)
            {
                Point ptMouseScreenCoord = e.GetPosition(GetCurrentChartElement(DataChart));
                Point ptMouseChartCoord = ConvertScreenCoordToChartCoord(DataChart, ptMouseScreenCoord);

                // The redraw callback is detached while X and Y are written and restored in
                // finally, even if a write throws. A single explicit redraw follows instead.
                CompanionContext.RedrawSeriesInvoker = null;

                try
                {
                    if (CanWriteXColumn())
                        Dragging[0].X.Value = ptMouseChartCoord.X;
                    if (CanWriteYColumn())
                        Dragging[0].Y.Value = ptMouseChartCoord.Y;
                }
                finally
                {
                    CompanionContext.RedrawSeriesInvoker = RedrawSeries;
                }

                CompanionContext.DragText = string.Format("{0},{1}", Dragging[0].X.Value, Dragging[0].Y.Value);

                RedrawSeries();
            }
            else
            {
                FunctionTuneItemViewModelEx dataContext = DataContext;
                Point ptMouseScreenCoord = e.GetPosition(GetCurrentChartElement(DataChart));
                Point ptMouseChartCoord = ConvertScreenCoordToChartCoord(DataChart, ptMouseScreenCoord);
                // The reach is a (-12, -12) pixel offset converted into chart units, and epsSqr is
                // its squared length. For example, if one pixel is 0.5 units on X and 0.1 on Y,
                // the result is about 36 + 1.44 = 37.44. Comparing squared distances avoids taking
                // square roots.
                Vector vecEps = ConvertScreenCoordToChartCoord(DataChart, new Point(ptMouseScreenCoord.X - 12, ptMouseScreenCoord.Y - 12)) - ptMouseChartCoord;
                double epsSqr = (vecEps.X * vecEps.X) + (vecEps.Y * vecEps.Y);
                double dist = double.MaxValue;
                DataPoint nearest = null;

                for (int i = 0; i < dataContext.TunableCalItem.Count; i++)
                {
                    // The Y value comes from DummyColumn when it exists, otherwise from the key
                    // cell of row i. The X value always comes from ValueColumn[i].
                    ICellValueViewModel iv = (dataContext.DummyColumn == null) ? (ICellValueViewModel)dataContext.FunctionValues.Rows[i][dataContext.KeysColumnIndex] : dataContext.DummyColumn[i];
                    Point pt = new Point((double)dataContext.TunableCalItem.ValueColumn[i], (double)iv.TuneValue.Value);
                    double currentDist = SqrDist(ptMouseChartCoord, pt);

                    // Both conditions must hold, so the closest point wins, but only if it lies
                    // inside the reach. When nothing is close enough, nearest stays null.
                    if ((currentDist < dist) && (currentDist <= epsSqr))
                    {
                        nearest = new DataPoint((ICellValueViewModel)dataContext.FunctionValues.Rows[i][dataContext.ValuesColumnIndex], iv, false);
                        dist = currentDist;
                    }
                }

                // NearestCursor is assigned only when the found point differs from the current
                // one, which includes changes to or from null.
                if ((nearest != CompanionContext.NearestCursor) || ((nearest != null) && !nearest.Equals(CompanionContext.NearestCursor)))
                {
                    CompanionContext.NearestCursor = nearest;
                }
            }
        }

        private void GeneratePopup()
        {
            Grid popupParentGrid = new Grid();
            Popup = new Popup();
            PopupText = new TextBlock();
            Popup.Child = PopupText;
            popupParentGrid.Children.Add(Popup);
        }

        /// <summary>
        /// The undo transaction opened here is closed by StopDragging. IsMouseCaptured records
        /// whether capture succeeded, so MouseUp only releases a capture that was actually taken.
        /// </summary>
        private void StartDragging(int candSeriesIndex, DataPoint nearest, Point cursorPosition)
        {
            Dragging.Clear();
            SeriesIndexBeingDragged = candSeriesIndex;
            Dragging.Add(nearest);
            CompanionContext.NearestCursor = nearest;
            DataContext.StartUndoTransaction();
            // Records the point's starting X and Y values.
            DragBegin = new Point((double)nearest.X.Value, (double)nearest.Y.Value);
            IsMouseCaptured = DataChart.CaptureMouse();
            NotifyPropertyChanged("IsDragging");
            this.Focus();
        }

        private void StopDragging()
        {
            // Ending the transaction before clearing the drag closes the one started in
            // StartDragging.
            DataContext.EndUndoTransaction();
            Dragging.Clear();
            SeriesIndexBeingDragged = -1;
            NotifyPropertyChanged("IsDragging");
        }

        protected void NotifyPropertyChanged(string prop)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(prop));
        }

        /// <summary>
        /// Y writes go to the key column. They require Tune mode, a modifiable function and a key
        /// column that exists and is modifiable; a null KeyColumn yields false.
        /// </summary>
        private bool CanWriteYColumn()
        {
            return
                (DataContext.CurrentDisplayMode == Ixravo.PowerCal.ViewModels.Enums.CalibrationDisplayMode.Tune) &&
                DataContext.TunableCalItem.CanBeModified() &&
                (DataContext.TunableCalItem.KeyColumn?.CanBeModified() ?? false);
        }

        /// <summary>
        /// X writes go to the value column and need Tune mode plus both the function and
        /// ValueColumn to be modifiable.
        /// </summary>
        private bool CanWriteXColumn()
        {
            return
                (DataContext.CurrentDisplayMode == Ixravo.PowerCal.ViewModels.Enums.CalibrationDisplayMode.Tune) &&
                DataContext.TunableCalItem.CanBeModified() &&
                DataContext.TunableCalItem.ValueColumn.CanBeModified();
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        private void DataChart_SeriesMouseLeftButtonDown(object sender, DataChartMouseButtonEventArgs e)
        {
            XamDataChart c = e.Chart as XamDataChart;
            FunctionTuneItemViewModelEx functionTuneItemViewModelEx = c?.DataContext as FunctionTuneItemViewModelEx;
            if (functionTuneItemViewModelEx != null)
            {
                int candSeriesIndex = -1;
                // Picks the first series that is a FullyNumericLineSeriesEx and not a reference
                // line. Any other series type counts as a reference line through "?? true" and is
                // skipped. If none qualifies, the press is ignored.
                for (int i = 0; i < c.Series.Count; i++)
                {
                    FullyNumericLineSeriesEx lineSeries = c.Series[i] as FullyNumericLineSeriesEx;
                    if ((lineSeries?.IsReferenceLine ?? true) == false)
                    {
                        candSeriesIndex = i;
                        break;
                    }
                }

                if (candSeriesIndex == -1)
                {
                    return;
                }

                Point ptMouseScreenCoord = e.GetPosition(GetCurrentChartElement(c));
                DataPoint dataPoint = e?.Item as DataPoint;
                if (dataPoint != null)
                {
                    // Takes a snapshot of the value column's values at the moment the drag begins.
                    XAxisCache = functionTuneItemViewModelEx.TunableCalItem.ValueColumn.Values.Cast<Ixravo.Utils.Interfaces.INotifiablePrimitive<double>>().Select(x => x.Value).ToArray();

                    StartDragging(candSeriesIndex, dataPoint, ptMouseScreenCoord);
                }
            }
        }

        /// <summary>
        /// Positions are measured against the dragged series, otherwise against the first series,
        /// and against the chart itself only when it has no series.
        /// </summary>
        private UIElement GetCurrentChartElement(XamDataChart pChart)
        {
            if ((SeriesIndexBeingDragged != -1) && (pChart.Series.Count > SeriesIndexBeingDragged))
            {
                return pChart.Series[SeriesIndexBeingDragged];
            }
            else if (pChart.Series.Count > 0)
            {
                return pChart.Series[0];
            }
            else
            {
                return pChart;
            }
        }

        private Point ConvertChartCoordToScreenCoord(XamDataChart chart, Point chartCoordinate)
        {
            return new Point(chart.Axes[0].ScaleValue(chartCoordinate.X), chart.Axes[1].ScaleValue(chartCoordinate.Y));
        }

        /// <summary>
        /// Returns the squared Euclidean distance, for example (0,0) to (3,4) gives 25. It is
        /// compared against epsSqr.
        /// </summary>
        private double SqrDist(Point a, Point b)
        {
            double dx = b.X - a.X;
            double dy = b.Y - a.Y;
            return Math.Abs((dx * dx) + (dy * dy));
        }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            // Content that is not a XamDataChart sets DataChart to null, which only detaches the
            // handlers.
            DataChart = newContent as XamDataChart;
        }
    }
}
