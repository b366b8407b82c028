/*
 * Shows a templated histogram: a DataGrid of calculated values framed by selectable X- and Y-axis
 * value strips, plus a corner button. OnApplyTemplate looks up the named parts and wires them
 * together. Selecting X-axis values selects grid columns, selecting Y-axis values selects grid
 * rows, and the corner button selects every cell. On each arrange, the axis strips and the corner
 * button receive transforms bound to the scroll viewer's offsets so they stay in place while the
 * grid scrolls. Measure reserves extra height equal to the X-axis strip's height, and arrange
 * shifts the main area up by that amount when a horizontal scrollbar appears.
 * DisplayFormatConverter is pushed into every bound grid column, with the DataContext as its
 * parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Ixravo.UI.Utils;
using PowerCal.UI.Controls.Extensions;
using PowerCal.UI.Controls.Maps.Controls.Events;
using PowerCal.UI.Controls.Maps.Controls;

namespace PowerCal.UI.Controls.Histogram.Controls
{
    [TemplatePart(Name = "PART_calculatedData", Type = typeof(DataGrid))]
    [TemplatePart(Name = "PART_yAxisValues", Type = typeof(SelectorItemsControl))]
    [TemplatePart(Name = "PART_xAxisValues", Type = typeof(SelectorItemsControl))]
    [TemplatePart(Name = "PART_xyButton", Type = typeof(Button))]
    [TemplatePart(Name = "PART_scrollViewer", Type = typeof(ScrollViewer))]
    public class HistogramControl : System.Windows.Controls.Control
    {
        #region variables 

        private DataGrid part_calculatedData;
        private SelectorItemsControl part_yAxisValues;
        private SelectorItemsControl part_xAxisValues;
        private ScrollViewer part_scrollViewer;
        private Button part_xyButton;
        private FrameworkElement part_mainHistogramArea;
        /// <summary>
        /// Size captured on Loaded; NaN until then.
        /// </summary>
        double _initialWidth;
        double _initialHeight;
        /// <summary>
        /// Extra height added in MeasureOverride; it starts at 15 and becomes the X-axis strip's
        /// rounded height once the control has loaded.
        /// </summary>
        double _verticalPadding; 
        /// <summary>
        /// Always the negative of _verticalPadding; it is the upward shift applied to the main area
        /// in ArrangeOverride.
        /// </summary>
        double _verticalOffset;

        #endregion

        /// <summary>
        /// create and bind properties
        /// </summary>
        static HistogramControl()
        {
            XAxisLabelProperty = DependencyProperty.Register("XAxisLabel", typeof(string), typeof(HistogramControl));
            YAxisLabelProperty = DependencyProperty.Register("YAxisLabel", typeof(string), typeof(HistogramControl));
            ZAxisLabelProperty = DependencyProperty.Register("ZAxisLabel", typeof(string), typeof(HistogramControl));

            CalculatedDataSourceProperty = DependencyProperty.Register("CalculatedDataSource", typeof(System.Collections.IEnumerable), typeof(HistogramControl));

            XAxisValuesSourceProperty = DependencyProperty.Register("XAxisValuesSource", typeof(IEnumerable<string>), typeof(HistogramControl));

            YAxisValuesSourceProperty = DependencyProperty.Register("YAxisValuesSource", typeof(IEnumerable<string>), typeof(HistogramControl));

            HeatMapEnabledProperty = DependencyProperty.Register("HeatMapEnabled", typeof(bool), typeof(HistogramControl), new PropertyMetadata(true));

            MinimumValueProperty = DependencyProperty.Register("MinimumValue", typeof(double?), typeof(HistogramControl), new PropertyMetadata(null));
            MaximumValueProperty = DependencyProperty.Register("MaximumValue", typeof(double?), typeof(HistogramControl), new PropertyMetadata(null));
            // Makes the control look up its template from the style keyed by its own type, which
            // supplies the named parts.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HistogramControl), new FrameworkPropertyMetadata(typeof(HistogramControl)));
        }

        /// <summary>
        /// constructor
        /// </summary>
        public HistogramControl()
        {
            this.part_calculatedData = null;
            this.part_scrollViewer = null;
            this.part_xAxisValues = null;
            this.part_yAxisValues = null;
            this.part_xyButton = null;
            this.part_mainHistogramArea = null;
            this._verticalPadding = 15;
            this._verticalOffset = (-1d * _verticalPadding);

            this._initialHeight = Double.NaN;
            this._initialWidth = Double.NaN;
            this._displayFormatConverter = null;
            Loaded += HandleHistogramControl_Loaded;
        }

        /// <summary>
        /// Relies on part_xAxisValues having been found by OnApplyTemplate. Example: a strip 22.4
        /// high gives a padding of 22 and an offset of -22.
        /// </summary>
        private void HandleHistogramControl_Loaded(object sender, RoutedEventArgs e)
        {
            this._initialHeight = this.ActualHeight;
            this._initialWidth = this.ActualWidth;

            _verticalPadding = Math.Round(this.part_xAxisValues.ActualHeight);
            _verticalOffset = _verticalPadding * -1;
        }

        #region Static Members

        /// <summary>
        /// Set or retrieve the dependency property maximum value
        /// </summary>
        public double? MaximumValue { get { return GetValue(MaximumValueProperty) as double?; } set { SetValue(MaximumValueProperty, value); } }

        /// <summary>
        /// Set or retrieve the dependency property minimum value
        /// </summary>
        public double? MinimumValue { get { return GetValue(MinimumValueProperty) as double?; } set { SetValue(MinimumValueProperty, value); } }

        /// <summary>
        /// Set or retrieve the dependency property enabling or disabling the heat map
        /// </summary>
        public bool HeatMapEnabled { get { return (bool)GetValue(HeatMapEnabledProperty); } set { SetValue(HeatMapEnabledProperty, value); } }
        #endregion

        #region Dependency Properties

        public IEnumerable<string> YAxisValuesSource { get { return GetValue(YAxisValuesSourceProperty) as IEnumerable<string>; } set { SetValue(YAxisValuesSourceProperty, value); } }
        public IEnumerable<string> XAxisValuesSource { get { return GetValue(XAxisValuesSourceProperty) as IEnumerable<string>; } set { SetValue(XAxisValuesSourceProperty, value); } }

        /// <summary>
        /// Set or retrieve the dependency property CalculatedDataSource
        /// </summary>
        public IEnumerable CalculatedDataSource { get { return GetValue(CalculatedDataSourceProperty) as IEnumerable; } set { SetValue(CalculatedDataSourceProperty, value); } }

        /// <summary>
        /// Set or retrieve the dependency property ZAxisLabel
        /// </summary>
        public string ZAxisLabel { get { return GetValue(ZAxisLabelProperty) as string; } set { SetValue(ZAxisLabelProperty, value); } }

        /// <summary>
        /// Set or retrieve the dependency property YAxisLabel
        /// </summary>
        public string YAxisLabel { get { return GetValue(YAxisLabelProperty) as string; } set { SetValue(YAxisLabelProperty, value); } }

        /// <summary>
        /// Set or retrieve the dependency property XAxisLabel
        /// </summary>
        public string XAxisLabel { get { return GetValue(XAxisLabelProperty) as string; } set { SetValue(XAxisLabelProperty, value); } }
        #endregion

        #region Display Format Converter
        /// <summary>
        /// Changed only through the property setter, which also rewrites the bindings of existing
        /// columns.
        /// </summary>
        private IValueConverter _displayFormatConverter;

        public IValueConverter DisplayFormatConverter
        {
            get
            {
                return _displayFormatConverter;
            }
            set
            {
                // Assigning the same converter again does nothing, so existing columns are not
                // rebuilt.
                if (_displayFormatConverter != value)
                {
                    _displayFormatConverter = value;
                    UpdateConverter(_displayFormatConverter);
                }
            }
        }

        /// <summary>
        /// A Binding can no longer be changed once it is in use, so each bound column gets a new
        /// Binding. Only the properties listed here are copied across; any source or
        /// relative-source setting on the old binding is dropped. Does nothing before the template
        /// is applied, and columns generated later receive the converter in the
        /// AutoGeneratingColumn handler instead.
        /// </summary>
        private void UpdateConverter(IValueConverter pConverter)
        {
            if (part_calculatedData != null)
            {
                foreach (System.Windows.Controls.DataGridColumn dataGridColumn in part_calculatedData.Columns)
                {
                    if (dataGridColumn is DataGridBoundColumn)
                    {
                        DataGridBoundColumn boundColumn = (DataGridBoundColumn)dataGridColumn;
                        Binding oldBinding = (Binding)boundColumn.Binding;
                        boundColumn.Binding = new Binding
                        {
                            Path = oldBinding.Path,
                            Mode = oldBinding.Mode,
                            UpdateSourceTrigger = oldBinding.UpdateSourceTrigger,
                            StringFormat = oldBinding.StringFormat,
                            TargetNullValue = oldBinding.TargetNullValue,
                            ValidatesOnDataErrors = oldBinding.ValidatesOnDataErrors,
                            ValidatesOnExceptions = oldBinding.ValidatesOnExceptions,
                            Converter = DisplayFormatConverter,
                            ConverterParameter = DataContext
                        };
                    }
                }
            }
        }
        #endregion

        #region Wire up events

        /// <summary>
        /// Applies the control template
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            part_calculatedData = this.GetTemplateChild("PART_calculatedData") as DataGrid;
            part_xAxisValues = this.GetTemplateChild("PART_xAxisValues") as SelectorItemsControl;
            part_yAxisValues = this.GetTemplateChild("PART_yAxisValues") as SelectorItemsControl;
            part_xyButton = this.GetTemplateChild("PART_xyButton") as Button;
            part_scrollViewer = this.GetTemplateChild("PART_scrollViewer") as ScrollViewer;
            // This part name is spelled differently from the others and is not declared in a
            // TemplatePart attribute; the template must use exactly this name.
            part_mainHistogramArea = this.GetTemplateChild("Part_mainHistogramArea") as FrameworkElement;

            if (part_xyButton != null)
            {
                part_xyButton.Click += HandleXYButton_Click;
            }

            if (part_xAxisValues != null)
            {
                part_xAxisValues.SelectedIndexesChanged += HandleXAxisValues_SelectedIndexesChanged;
                part_xAxisValues.SelectionStart += HandleAxisValues_SelectionStart;
                part_xAxisValues.SelectionEnd += HandleXAxisValues_SelectionEnd;
            }

            if (part_yAxisValues != null)
            {
                part_yAxisValues.SelectedIndexesChanged += HandleYAxisValues_SelectedIndexesChanged;
                part_yAxisValues.SelectionStart += HandleAxisValues_SelectionStart;
                part_yAxisValues.SelectionEnd += HandleYAxisValues_SelectionEnd;
            }

            if (part_calculatedData != null)
            {
                part_calculatedData.AutoGeneratingColumn += HandlePart_calculatedData_AutoGeneratingColumn;
                // Handlers are attached each time the template is applied.
                part_calculatedData.RequestBringIntoView += HandlePart_calculatedData_RequestBringIntoView;


            }

        }

        private void HandlePart_calculatedData_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling to enclosing scroll viewers, so
            // selecting or focusing a cell does not scroll the surrounding area to it.
            e.Handled = true;
        }

        private void HandlePart_calculatedData_AutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (e.Column is DataGridBoundColumn)
            {
                ((Binding)((DataGridBoundColumn)e.Column).Binding).Converter =
                    DisplayFormatConverter;
                ((Binding)((DataGridBoundColumn)e.Column).Binding).ConverterParameter = DataContext;
            }
        }


        /// <summary>
        /// A missing anchor or -1 means nothing was anchored. Here the anchor goes in FocusCell's
        /// second argument, while the Y-axis handler passes it first, matching the column and row
        /// split of the selection handlers.
        /// </summary>
        void HandleXAxisValues_SelectionEnd(object sender, SelectionEventArgs e)
        {
            if (e.Anchor.HasValue && e.Anchor != -1)
            {
                part_calculatedData?.FocusCell(0, e.Anchor.Value);
            }
        }

        /// <summary>
        /// Shared by both axis strips: any new axis selection starts from an empty grid selection.
        /// </summary>
        private void HandleAxisValues_SelectionStart(object sender, RoutedEventArgs e)
        {
            part_calculatedData?.UnselectAllCells();
        }

        /// <summary>
        /// X-axis indexes map to grid columns. Removals are processed before additions, so an index
        /// that appears in both lists ends up selected. -1 entries are skipped.
        /// </summary>
        void HandleXAxisValues_SelectedIndexesChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (int index in e.RemovedItems.Cast<int>())
            {
                if (index != -1)
                {
                    part_calculatedData?.DeselectColumn(index);
                }
            }

            foreach (int index in e.AddedItems.Cast<int>())
            {
                if (index != -1)
                {
                    part_calculatedData?.SelectColumn(index);
                }
            }
        }
        void HandleYAxisValues_SelectionEnd(object sender, SelectionEventArgs e)
        {
            if (e.Anchor.HasValue && e.Anchor != -1)
            {
                part_calculatedData?.FocusCell(e.Anchor.Value, 0);
            }
        }

        /// <summary>
        /// The Y-axis counterpart of the X-axis handler: the same indexes map to grid rows, with
        /// removals processed first and -1 skipped.
        /// </summary>
        void HandleYAxisValues_SelectedIndexesChanged(object sender, SelectionChangedEventArgs e)
        {
            foreach (int index in e.RemovedItems.Cast<int>())
            {
                if (index != -1)
                {
                    part_calculatedData?.DeselectRow(index);
                }
            }

            foreach (int index in e.AddedItems.Cast<int>())
            {
                if (index != -1)
                {
                    part_calculatedData?.SelectRow(index);
                }
            }
        }


        /// <summary>
        /// The corner button selects the whole grid and moves focus to the first cell.
        /// </summary>
        private void HandleXYButton_Click(object sender, RoutedEventArgs e)
        {
            part_calculatedData?.SelectAllCells();
            part_calculatedData?.FocusCell(0, 0);
        }

        #endregion

        protected override Size MeasureOverride(Size constraint)
        {
            Size size = base.MeasureOverride(constraint);

            // Example: a base height of 300 with a padding of 22 requests 322, leaving room for
            // the main area to be shifted up.
            double finalHeight = size.Height + _verticalPadding;


            return new Size(size.Width, finalHeight);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {

            // Runs on every arrange, so the transforms are rebuilt each time. The corner button
            // stays fixed in both directions, the X-axis strip scrolls only horizontally, and the
            // Y-axis strip scrolls only vertically.
            Freeze(part_xyButton, SelectiveScrollingOrientation.None);
            Freeze(part_xAxisValues, SelectiveScrollingOrientation.Horizontal);
            Freeze(part_yAxisValues, SelectiveScrollingOrientation.Vertical);
         
            // If this returns null, horizontalScrollBarVisible below is false and the main area is
            // not shifted.
            ScrollViewer scroller = VisualTreeSearch.FindChild<ScrollViewer>(part_mainHistogramArea);

            // True when the arranged height is no larger than the height recorded on Loaded.
            // Before Loaded, _initialHeight is NaN, this is false, and no shift is applied.
            bool heightWasLargerThanInitial = _initialHeight >= arrangeBounds.Height;
            var horizontalScrollBarVisible = scroller?.ComputedHorizontalScrollBarVisibility == Visibility.Visible;

            if (horizontalScrollBarVisible && heightWasLargerThanInitial)
            {
                // Example: with a padding of 22, the main area is drawn 22 units higher, using the
                // space MeasureOverride reserved.
                part_mainHistogramArea.RenderTransform = new TranslateTransform(0, _verticalOffset);
            }
            else
            {
                part_mainHistogramArea.RenderTransform = new TranslateTransform(0, 0);
            }

            return base.ArrangeOverride(arrangeBounds);
        }
        
        /// <summary>
        /// Binding a transform axis to the scroll viewer's content offset moves the element by the
        /// same amount the content scrolls, which cancels the scroll in that direction. Example: a
        /// vertical offset of 40 moves an element bound on Y down by 40, so it appears not to move.
        /// Nothing happens while the scroll viewer part or the element is missing.
        /// </summary>
        void Freeze(UIElement element, SelectiveScrollingOrientation orientation)
        {
            if (part_scrollViewer != null && element != null) { 
                //unbind
                Transform t = element.RenderTransform;
                if (t != null) { 
                    // The previous transform's bindings are cleared before it is replaced, so it
                    // stops tracking the scroll viewer.
                    BindingOperations.ClearBinding(t, TranslateTransform.XProperty);
                    BindingOperations.ClearBinding(t, TranslateTransform.YProperty);
                }

                
                // Both means the element scrolls freely, so its transform is removed entirely.
                if (orientation == SelectiveScrollingOrientation.Both) { 
                    element.RenderTransform = null;
                    return;
                }

                TranslateTransform tranforms = new TranslateTransform();
                // Horizontal means the element scrolls only horizontally, so only Y is pinned;
                // Vertical pins only X; None pins both.
                if (orientation != SelectiveScrollingOrientation.Horizontal) { 
                    var binding = new Binding("ContentHorizontalOffset");
                    binding.Source = part_scrollViewer;
                    BindingOperations.SetBinding(tranforms, TranslateTransform.XProperty, binding);
                }
                if (orientation != SelectiveScrollingOrientation.Vertical) { 
                    var binding = new Binding("ContentVerticalOffset");
                    binding.Source = part_scrollViewer;
                    BindingOperations.SetBinding(tranforms, TranslateTransform.YProperty, binding);
                }
                element.RenderTransform = tranforms;
            }
        }

        #region Private Static Members

        #region Dependency Properties

        /// <summary>
        /// Dependency property for XAxisLabelProperty
        /// </summary>
        public static readonly DependencyProperty XAxisLabelProperty;

        /// <summary>
        /// Dependency property for YAxisLabelProperty
        /// </summary>
        public static readonly DependencyProperty YAxisLabelProperty;

        /// <summary>
        /// Dependency property for ZAxisLabelProperty
        /// </summary>
        public static readonly DependencyProperty ZAxisLabelProperty;

        /// <summary>
        /// Dependency property for CalculatedDataSourceProperty
        /// </summary>
        public static readonly DependencyProperty CalculatedDataSourceProperty;

        public static readonly DependencyProperty XAxisValuesSourceProperty;
        public static readonly DependencyProperty YAxisValuesSourceProperty;

        /// <summary>
        /// Dependency property for HeatMapEnabledProperty
        /// </summary>
        public static readonly DependencyProperty HeatMapEnabledProperty;


        /// <summary>
        /// Dependency property for MinimumValueProperty
        /// </summary>
        public static readonly DependencyProperty MinimumValueProperty;

        /// <summary>
        /// Dependency property for MaximumValueProperty
        /// </summary>
        public static readonly DependencyProperty MaximumValueProperty;
        #endregion

        #endregion

    
    }
}
