using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Ixravo.UI.Utils.DragDrop;
using PowerCal.UI.Controls;
using DataAcquisition.Controls.Views;

namespace PowerCal.UI.DragDrop
{
    /// <summary>
    /// This is the drag source for the selected items of a PidListControl. It provides the dragged
    /// data, the dragging visual and the drop effects. Whether a drop is allowed is decided by the
    /// IPowerCalDropRegion under the mouse.
    /// </summary>
    public class PidListItemDragDropProvider : IDataDropObjectProvider
    {
        #region Definition

        #region Constants

        // Resources relative Path to Images.
        private static string sUriPath = string.Format("pack://application:,,,/{0};component/images/", Assembly.GetExecutingAssembly().GetName().Name);

        #endregion		// Constants

        #region Fields

        // Need reference to the Pid list control, because the actual Drag and Drop is initiated from there.
        private PidListControl PidItemsControl;

        // The Widget that handles the dragging rendering, it animates the mouse.
        private DraggingVisual DraggingVisual;

        // Indicates whether the current position allows drop.
        private bool IsDropAllowed = false;

        // Keep track of the icon for the item beeing dragged.
        private System.Uri _lastIconUri = null;

        #endregion		// Fields

        #region Constructor

        public PidListItemDragDropProvider(PidListControl itemsControl)
        {
            PidItemsControl = itemsControl;
            DraggingVisual = new DraggingVisual();
        }
        #endregion		// Constructor

        #region Drag DataProvider

        public DragDropProviderActions SupportedActions
        {
            get
            {
                return DragDropProviderActions.AppendData
                        | DragDropProviderActions.GetData
                        | DragDropProviderActions.GetVisual;
            }
        }

        // Sets The Icon for this, based on the selected Item.
        private void SetIcon(object o)
        {
            System.Uri iconUri = null;
            // Special Icon for this DraggingVisual.
            var si = o as Ixravo.PowerCal.ViewModels.Interfaces.IBasePidItemViewModel;
            // ImageSource is reset on every call to a 1x1 Pbgra32 bitmap. Because of this,
            // GetVisual's null check on it passes once SetIcon has run. VisualText becomes null
            // when the item is not an IBasePidItemViewModel.
            DraggingVisual.ImageSource = new WriteableBitmap(1, 1, 90, 90, PixelFormats.Pbgra32, BitmapPalettes.WebPaletteTransparent);
            DraggingVisual.VisualText = si?.Name;
            iconUri = null;

            // Only update Icon, when new Icon URI is set.
            if (iconUri != null)
            {
                if (_lastIconUri?.AbsolutePath != iconUri.AbsolutePath)
                {
                    _lastIconUri = iconUri;
                    DraggingVisual.ImageSource = new BitmapImage(iconUri);

                    // Clear the Description if no drop is allowed.
                    if (!IsDropAllowed)
                    {
                        DraggingVisual.VisualText = null;
                    }
                }
            }
            DraggingVisual?.UpdateLayout();
        }


        // Append Data not supported, we don't want to change data-object.
        public void AppendData(ref IDataObject data, MouseEventArgs e) { }

        // During Dragging, Update the cursor/mouse hints.
        public void ContinueDrag(QueryContinueDragEventArgs args)
        {
            // Only the first selected item is offered to the region. An empty selection always
            // means no drop.
            if (args.Source is IPowerCalDropRegion dv && PidItemsControl.MainListView.SelectedItems.Count > 0 && dv.AcceptsItem(PidItemsControl.MainListView.SelectedItems[0]))
            {
                IsDropAllowed = true;
            }
            else
            {
                IsDropAllowed = false;
            }
            SetIcon(PidItemsControl.MainListView.SelectedItem);
        }

        // Mouse entered a DropRegion (shift from one View to another)
        public void DragEnter(DragEventArgs args)
        {
            if (args.Source is IPowerCalDropRegion dv && PidItemsControl.MainListView.SelectedItems.Count > 0 && dv.AcceptsItem(PidItemsControl.MainListView.SelectedItems[0]))
            {
                // Setting Handled stops the event routing further, so these effects are the ones
                // the drag source sees.
                args.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                IsDropAllowed = true;
            }
            else
            {
                args.Effects = DragDropEffects.None;
                IsDropAllowed = false;
            }
            args.Handled = true;

            SetIcon(PidItemsControl.MainListView.SelectedItem);
        }

        // Mouse leave the DropRegion
        public void DragLeave(DragEventArgs args)
        {
            IsDropAllowed = false;

            SetIcon(args.Source);
        }

        // If mouse is over a View that can handle this drag, then set Effect indicating it's ok to drop.
        public void DragOver(DragEventArgs args)
        {
            if (args.Source is IPowerCalDropRegion dv && PidItemsControl.MainListView.SelectedItems.Count > 0 && dv.AcceptsItem(PidItemsControl.MainListView.SelectedItems[0]))
            {
                args.Effects = DragDropEffects.Copy | DragDropEffects.Move;
                IsDropAllowed = true;
            }
            else
            {
                args.Effects = DragDropEffects.None;
                IsDropAllowed = false;
            }
            args.Handled = true;

            SetIcon(PidItemsControl.MainListView.SelectedItem);
        }

        // Return the actual data to be dragged.
        public object GetData()
        {
            // Cast throws if any selected item is not an IBasePidItemViewModel. The returned query
            // is lazy and re-reads SelectedItems when enumerated. The loop has already set
            // DaqObservable on those same item instances.
            var selectedTypedItems = PidItemsControl.MainListView.SelectedItems.Cast<Ixravo.PowerCal.ViewModels.Interfaces.IBasePidItemViewModel>();
            foreach (var ti in selectedTypedItems)
            {
                ti.DaqObservable = PidItemsControl.DataContext.DaqObservable;
            }
            return selectedTypedItems;
        }

        // Return the "Mouse","cursor" that user is dragging around.
        public UIElement GetVisual(MouseEventArgs e)
        {
            // A drag is refused when the pointer is within this margin of the list view's right or
            // bottom edge. For example, in a list 300 wide, an X over 288 returns null.
            const double CursorMargins = 12;

            var w = PidItemsControl.MainListView.ActualWidth;
            var h = PidItemsControl.MainListView.ActualHeight;

            HitTestResult hitTestResult = null;
            // The visual is produced only when the pointer is over one of the selected items. A
            // selected item without a generated container, such as one virtualized out of view,
            // aborts the drag.
            foreach (object o in PidItemsControl.MainListView.SelectedItems)
            {
                if (!(PidItemsControl.MainListView.ItemContainerGenerator.ContainerFromItem(o) is ListViewItem listItem))
                    return null;

                var ptListItem = e.GetPosition(listItem);
                hitTestResult = VisualTreeHelper.HitTest(listItem, ptListItem);

                if (hitTestResult != null)
                    break;
            }

            if (hitTestResult == null)
                return null;

            var ptListView = e.GetPosition(PidItemsControl.MainListView);
            var maxX = w - CursorMargins;
            var maxY = h - CursorMargins;
            if (ptListView.X > maxX || ptListView.Y > maxY)
                return null;

            SetIcon(PidItemsControl.MainListView.SelectedItem);

            if (DraggingVisual.ImageSource == null)
                return null;

            return DraggingVisual;
        }

        // Only called when the Effect is set to something != none. Used to indicate if drop is allowed, and
        // if dragged Visual (the mouse) is shown.
        public void GiveFeedback(GiveFeedbackEventArgs args)
        {
            // The custom dragging visual replaces the default cursors only while a drop is allowed
            // and Copy or Move is offered.
            if (IsDropAllowed && (args.Effects & (DragDropEffects.Copy | DragDropEffects.Move)) != 0)
            {
                args.UseDefaultCursors = false;
            }
            else
            {
                args.UseDefaultCursors = true;
            }
        }

        #endregion     // Drag DataProvider

        #endregion     // Definition
    }
}
