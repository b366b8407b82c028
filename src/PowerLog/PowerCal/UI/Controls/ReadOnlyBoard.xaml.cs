/*
 * Shows one calibration item in a grid, choosing a scalar, function or map view from the runtime
 * type of CalibrationItem. Changes to IsPreviewEnabled or CalibrationItem rebuild the grid through
 * ShowParameter. A DisplayMode change only replays the mode through the delegate saved by the last
 * rebuild. The three view controls are created once in the constructor and reused for every item.
 * Dispose passes disposal on to grid children that implement IDisposable.
 */
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.PowerCal.ViewModels.Enums;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Controls
{
    /// <summary>
    /// Interaction logic for ReadOnlyBoard.xaml
    /// </summary>
    public partial class ReadOnlyBoard : UserControl, IDisposable
    {
        /// <summary>
        /// Defaults to false, so nothing is shown until preview is turned on, even when an item is
        /// already set.
        /// </summary>
        public static readonly DependencyProperty IsPreviewEnabledProperty =
            DependencyProperty.Register("IsPreviewEnabled", typeof(bool), typeof(ReadOnlyBoard), new PropertyMetadata(false, OnIsPreviewEnabledChanged));

        public bool IsPreviewEnabled
        {
            get { return (bool)this.GetValue(IsPreviewEnabledProperty); }
            set { this.SetValue(IsPreviewEnabledProperty, value); }
        }

        /// <summary>
        /// Only the scalar, function and map tune item view model types get a view; any other value
        /// leaves the grid empty.
        /// </summary>
        public static readonly DependencyProperty CalibrationItemProperty =
            DependencyProperty.Register("CalibrationItem", typeof(IBaseTuneItemViewModel), typeof(ReadOnlyBoard), new PropertyMetadata(null, OnCalibrationItemChanged));

        public IBaseTuneItemViewModel CalibrationItem
        {
            get { return (IBaseTuneItemViewModel)this.GetValue(CalibrationItemProperty); }
            set { this.SetValue(CalibrationItemProperty, value); }
        }

        public static readonly DependencyProperty DisplayModeProperty =
            DependencyProperty.Register("DisplayMode", typeof(CalibrationDisplayMode), typeof(ReadOnlyBoard), new PropertyMetadata(default(CalibrationDisplayMode), OnDisplayModeChanged));

        public CalibrationDisplayMode DisplayMode
        {
            get { return (CalibrationDisplayMode)this.GetValue(DisplayModeProperty); }
            set { this.SetValue(DisplayModeProperty, value); }
        }

        /// <summary>
        /// Each control is created once and reused, and at most one of them is in the grid at a
        /// time.
        /// </summary>
        Maps.Map _mapControl;
        Functions.Views.FunctionViewEx _functionControl;
        Scalars.Views.ScalarView _scalarControl;

        public ReadOnlyBoard()
        {
            InitializeComponent();
            _mapControl = new Maps.Map();
            _functionControl = new Functions.Views.FunctionViewEx();
            _scalarControl = new Scalars.Views.ScalarView();
        }

        /// <summary>
        /// Set by ShowParameter to write a mode onto the item it just showed. It is not reset when
        /// the grid is cleared or the item type is unsupported, so it keeps the last assigned
        /// delegate.
        /// </summary>
        Action<CalibrationDisplayMode> updateDisplayMode;

        /// <summary>
        /// The grid is cleared before anything else, so turning preview off or setting a null item
        /// leaves it empty.
        /// </summary>
        private void ShowParameter()
        {
            readOnlyBoardGrid.Children.Clear();
            if (IsPreviewEnabled && CalibrationItem != null)
            {
                Control control = null;

                // Scalar items are wrapped in a new ScalarViewModel on every rebuild. Function and
                // map items are used directly as the DataContext.
                if (CalibrationItem is ScalarTuneItemViewModel)
                {
                    ScalarTuneItemViewModel lScalarTuneItem = (ScalarTuneItemViewModel)CalibrationItem;
                    control = _scalarControl;
                    ScalarViewModel lScalarViewModel = new ScalarViewModel();

                    control.DataContext = lScalarViewModel;
                    // The item's Comment is copied into the Description of both its tunable and
                    // fixed cal items, changing the item passed in.
                    string lComment = lScalarTuneItem.TunableCalItem.Comment;
                    lScalarTuneItem.TunableCalItem.Description = lComment;
                    lScalarTuneItem.FixedCalItem.Description = lComment;
                    lScalarViewModel.TuneItems.Add(lScalarTuneItem);
                    updateDisplayMode = (CalibrationDisplayMode displayMode) =>
                    {
                        lScalarTuneItem.CurrentDisplayMode = displayMode;

                    };
                }
                else if (CalibrationItem is FunctionTuneItemViewModelEx)
                {
                    FunctionTuneItemViewModelEx functionTuneItem = CalibrationItem as FunctionTuneItemViewModelEx;
                    control = _functionControl;

                    control.DataContext = functionTuneItem;
                    updateDisplayMode = (CalibrationDisplayMode displayMode) =>
                    {
                        functionTuneItem.CurrentDisplayMode = displayMode;

                    };
                }
                else if (CalibrationItem is MapTuneItemViewModel)
                {
                    MapTuneItemViewModel mapTuneItemViewModel = CalibrationItem as MapTuneItemViewModel;
                    control = _mapControl;

                    control.DataContext = mapTuneItemViewModel;
                    updateDisplayMode = (CalibrationDisplayMode displayMode) =>
                    {
                        mapTuneItemViewModel.CurrentDisplayMode = displayMode;

                    };
                }
                // Control is still null when no type branch matched, and then nothing is added.
                if (control != null)
                {
                    readOnlyBoardGrid.Children.Add(control);
                }

                // Applies the current DisplayMode at once so a newly shown item matches it. If no
                // branch matched, this calls whichever delegate an earlier rebuild left behind, if
                // any.
                updateDisplayMode?.Invoke(DisplayMode);
            }
        }

        /// <summary>
        /// The static property callbacks forward to the instance only when the sender is a
        /// ReadOnlyBoard.
        /// </summary>
        private static void OnIsPreviewEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ReadOnlyBoard)?.IsPreviewEnabledChanged(e);
        }

        private static void OnCalibrationItemChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ReadOnlyBoard)?.CalibrationItemChanged(e);
        }

        private static void OnDisplayModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            (o as ReadOnlyBoard)?.DisplayModeChanged(e);
        }

        private void IsPreviewEnabledChanged(DependencyPropertyChangedEventArgs e)
        {
            ShowParameter();
        }

        private void CalibrationItemChanged(DependencyPropertyChangedEventArgs e)
        {
            ShowParameter();
        }

        /// <summary>
        /// Does not rebuild the view. Before the first rebuild that matched a type, the delegate is
        /// null and a mode change has no effect.
        /// </summary>
        private void DisplayModeChanged(DependencyPropertyChangedEventArgs e)
        {
            updateDisplayMode?.Invoke(DisplayMode);
        }

        #region IDisposable Support
        private bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Only the first call does any work. Later calls see disposedValue set and return.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // After ShowParameter the grid holds at most the one view it added, so the two
                    // cached controls not shown are not disposed here.
                    foreach (var item in this.readOnlyBoardGrid.Children)
                    {
                        (item as IDisposable)?.Dispose();
                    }
                }

                disposedValue = true;
            }
        }

        // This code added to correctly implement the disposable pattern.
        public void Dispose()
        {
            // Always passes true, which disposes the grid children.
            Dispose(true);
        }
        #endregion
    }
}
