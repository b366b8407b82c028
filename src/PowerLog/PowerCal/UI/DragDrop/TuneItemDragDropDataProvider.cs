using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.UI.Utils.DragDrop;

namespace PowerCal.UI.DragDrop
{
    /// <summary>
    /// class to support DragAndDrop from Calibration Parameter Tree
    /// </summary>
    public class TuneItemDragDropDataProvider : IDataDropObjectProvider
    {

        #region constructors
        /// <summary>
        /// Starts with drops disallowed and no cached icon, so the first SetIcon call always
        /// assigns an image.
        /// </summary>
        public TuneItemDragDropDataProvider(PowerCal.UI.Controls.CalItemParameterTree pParameterTree)
        {
            _parameterTreeCtrl = pParameterTree;
            _draggingVisual = new PowerCal.UI.Controls.DraggingVisual();
            IsDropAllowed = false;
            _lastIconUri = null;
        }

        #endregion

        /// <summary>
        /// radom event from the comm channel to the support tool, don't understand why
        /// </summary>
        /// <param name="data"></param>
        /// <param name="e"></param>
        public void AppendData(ref IDataObject data, MouseEventArgs e)
        {
        }



        /// <summary>
        /// this method gets called when you are dragging and the mouse buttone is still pressed, 
        /// up to here we are still using the right mouse button
        /// 
        /// </summary>
        /// <param name="args"></param>
        public void ContinueDrag(QueryContinueDragEventArgs args)
        {
            // A drop is allowed only when the source is a drop region that accepts the first
            // selected item. An empty selection passes null to AcceptsItem.
            if (args.Source is IPowerCalDropRegion regionSource)
            {
                if (regionSource.AcceptsItem(_parameterTreeCtrl.GetSelectedItems().FirstOrDefault()))
                {
                    IsDropAllowed = true;
                }
                else
                {
                    IsDropAllowed = false;
                }
            }
            else
            {
                IsDropAllowed = false;
            }

            SetIcon(_parameterTreeCtrl.ParameterTreeView.SelectedItem);
        }


        /// <summary>
        /// called at the time of the dragenter event
        /// </summary>
        /// <param name="args"></param>
        public void DragEnter(DragEventArgs args)
        {

            // Same acceptance rule as DragOver. Effects are Copy or Move when accepted and None
            // otherwise, and the event is marked handled.
            if (args.Source is IPowerCalDropRegion regionSource)
            {
                if (regionSource.AcceptsItem(_parameterTreeCtrl.GetSelectedItems().FirstOrDefault()))
                {
                    args.Effects = DragDropEffects.Copy |
                        DragDropEffects.Move;
                    IsDropAllowed = true;
                }
                else
                {
                    args.Effects = DragDropEffects.None;
                    IsDropAllowed = false;
                }
            }
            else
            {
                args.Effects = DragDropEffects.None;
                IsDropAllowed = false;
            }
            args.Handled = true;

            SetIcon(_parameterTreeCtrl.ParameterTreeView.SelectedItem);
        }

        /// <summary>
        /// this gets called while the drag operation is in progress, it will be called with mouse move events until the operation is completed
        /// </summary>
        /// <param name="args"></param>
        public void DragOver(DragEventArgs args)
        {

            if (args.Source is IPowerCalDropRegion regionSource)
            {
                if (regionSource.AcceptsItem(_parameterTreeCtrl.GetSelectedItems().FirstOrDefault()))
                {
                    args.Effects = DragDropEffects.Copy |
                        DragDropEffects.Move;
                    IsDropAllowed = true;
                }
                else
                {
                    args.Effects = DragDropEffects.None;
                    IsDropAllowed = false;
                }
            }
            else
            {
                args.Effects = DragDropEffects.None;
                IsDropAllowed = false;
            }
            args.Handled = true;

            SetIcon(_parameterTreeCtrl.ParameterTreeView.SelectedItem);
        }


        /// <summary>
        /// the parameter that was originally dragged
        /// 
        /// </summary>
        /// <returns></returns>
        public object GetData()
        {
            // Only tune item view models are passed on; other selected items are dropped. OfType
            // is lazy, so the filter runs each time the result is enumerated.
            var source = _parameterTreeCtrl.GetSelectedItems();
            if (source == null)
                return null;
            return source.OfType<IBaseTuneItemViewModel>();
        }
        #region "mungler"

        protected static TreeViewItem ContainerFromItem(ItemContainerGenerator pContainerGenerator, object pItem)
        {
            // A hard cast here, unlike the nested levels, so a top-level container that is not a
            // TreeViewItem throws InvalidCastException.
            TreeViewItem loc_result = (TreeViewItem)pContainerGenerator.ContainerFromItem(pItem);
            if (loc_result == null)
            {
                foreach (object loc_item in pContainerGenerator.Items)
                {
                    TreeViewItem loc_containeritem = pContainerGenerator.ContainerFromItem(loc_item) as TreeViewItem;

                    if (loc_containeritem != null)
                    {
                        // if it is not in this container level, iterate to the 
                        loc_result = loc_containeritem.ItemContainerGenerator.ContainerFromItem(pItem) as TreeViewItem;

                        if (loc_result != null)
                        {
                            return loc_result;
                        }
                        else
                        {
                            loc_result = ContainerFromItem(loc_containeritem.ItemContainerGenerator, pItem);
                            if (loc_result != null)
                            {
                                return loc_result;
                            }
                        }
                    }
                }
            }
            else
            {
                return loc_result;
            }

            return null;
        }
        #endregion

        /// <summary>
        /// this is an overlay that will folow the mouse cursor as the drag and drop proceeds towards its destination window
        /// the wpf framewwork gives you a shoddy topmost window to play around with, if you are using a candidate leading edge 
        /// gui framework something like xwt,.. this is more of an overlay for the cursor imageand you put text on it and other fun features 
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public UIElement GetVisual(MouseEventArgs e)
        {
            // Pixel margin from the tree's right and bottom edges. For example, with a tree 300
            // wide, a cursor past X 288 gets no visual.
            double dragOffsetDistToWindowRightBorderMinusIconOverlayDim = 12;  // hardcoded to be offset from the cursor tip
            double treeviewwidth = _parameterTreeCtrl.ParameterTreeView.ActualWidth;
            double treeviewheight = _parameterTreeCtrl.ParameterTreeView.ActualHeight;


            // The selection may be nested, so the search walks every generated level.
            TreeViewItem treeViewItem = ContainerFromItem(_parameterTreeCtrl.ParameterTreeView.ItemContainerGenerator, _parameterTreeCtrl.ParameterTreeView.SelectedItem);

            if (treeViewItem == null) return null;

            // https://stackoverflow.com/questions/42353536/wpf-drag-items-from-itemscontrol-to-listbox
            // get control position and calculate hit test on the point that the mouse dragged from
            Point itempos = e.GetPosition(treeViewItem);
            var hoveringOverThis = VisualTreeHelper.HitTest(treeViewItem, itempos);

            if (hoveringOverThis == null)
            {
                return null;
            }

            // get the origin point for the draggging off of the parmeter tree, will allow this always
            // well we have to set this left drag down point when we do the mouse down event and then when the mouse is dragged, 
            // it was not setting back when dropped in another window, thus eventually i started allowing always when dragged over,

            Point clickPosition = e.GetPosition(_parameterTreeCtrl.ParameterTreeView);
            // either the point is above the dragondrop icon (value 24), or to the right, if either of these conditions pass false, then the icon outside of the parameter tree.
            // we want to not support allowing to drag outside, at lesat for now
            if (clickPosition.X > (treeviewwidth - dragOffsetDistToWindowRightBorderMinusIconOverlayDim)
                || clickPosition.Y > (treeviewheight - dragOffsetDistToWindowRightBorderMinusIconOverlayDim))
            {
                return null;
            }

            // Runs before the Source check, because SetIcon is what assigns the first image.
            SetIcon(_parameterTreeCtrl.ParameterTreeView.SelectedItem);

            if (_draggingVisual.DragIcon?.Source == null)
            {
                return null;
            }


            return _draggingVisual;
        }

        /// <summary>
        /// set the image that should replace the mouse curso when draggring and dropping is in progress (this is to imitate Visual Studio )
        /// </summary>
        private void SetIcon(object o)
        {
            // The icon follows the exact runtime type of the calibration item. Subclasses of
            // Scalar, Function or Map match none of them and get no uri.
            Uri uri = null;
            ICalibrationItem droppableitem = (o as IBaseTuneItemViewModel)?.TunableCalItem;
            if (IsDropAllowed)
            {
                if (droppableitem != null)
                {
                    if (droppableitem.GetType() == typeof(Scalar))
                    {
                        uri = new Uri(sUriPath + "Accordion_24x.png");
                    }
                    else if (droppableitem.GetType() == typeof(Function))
                    {
                        uri = new Uri(sUriPath + "LineChart_24x.png");
                    }
                    else if (droppableitem.GetType() == typeof(Map))
                    {
                        uri = new Uri(sUriPath + "Table_64x.png");
                    }
                }

                // tree node
                else if (o is AssetTreeItemViewModel)
                {
                    uri = new Uri(sUriPath + "FolderOpen.ico");
                }
            }

            else
            {
                // Any disallowed drop shows the blank image, whatever o is.
                uri = new Uri(sUriPath + "blank.png");
            }

            // A null uri happens when a drop is allowed but nothing matched. The image and text
            // are then left as they were.
            if (uri != null)
            {
                // A new bitmap is built only when the path changes, so repeated drag events reuse
                // the loaded image.
                if (_lastIconUri?.AbsolutePath != uri.AbsolutePath)
                {
                    _lastIconUri = uri;
                    this._draggingVisual.DragIcon.Source = new System.Windows.Media.Imaging.BitmapImage(uri);  // is proably being called before the control has its sstuff set up, this is 
                    // a bit of a guess,, it smells like it... however.. how/where is the call back to the drag end??
                }
                // The text is refreshed on every call, unlike the image. A name is shown only
                // while the drop is allowed.
                if (IsDropAllowed)
                {
                    // Assets are a little tricky here... since we are still doing the drag out of the tree, the normal name won't work for assets
                    if (droppableitem != null)
                    {
                        this._draggingVisual.Text.Text = droppableitem?.Name;
                    }
                    else
                    {
                        // Asset nodes have no calibration item, so their group name is shown
                        // instead.
                        var txt = o as AssetTreeItemViewModel;
                        this._draggingVisual.Text.Text = txt?.GroupName;
                    }

                }
                else
                    this._draggingVisual.Text.Text = null;
            }

            if (this._draggingVisual != null)
                this._draggingVisual.UpdateLayout();
        }


        public void GiveFeedback(GiveFeedbackEventArgs args)
        {
        }

        /// <summary>
        /// this gets called to turn back on the System Defaukt mouse cursors after the dragdrop is complete
        /// </summary>
        /// <returns></returns>
        public bool UnParent()
        {
            // Always throws, so callers must not rely on this member.
            throw new NotSupportedException();
        }


        /// <summary>
        /// probably won't be used to set the cursor, or at least shouldn't be
        /// find out when in fact this gets called
        /// </summary>
        /// <param name="args"></param>
        public void DragLeave(DragEventArgs args)
        {
            // args.Source is usually not a tree item, and with the flag cleared SetIcon shows the
            // blank image and clears the text.
            IsDropAllowed = false;
            // this should reset the mouse cursor image back to the default If 	_lastIconUri?.AbsolutePath is null
            SetIcon(args.Source);
        }

        #region members
        private Controls.CalItemParameterTree _parameterTreeCtrl { get; }
        private Controls.DraggingVisual _draggingVisual { get; }
        private Uri _lastIconUri;
        static string sUriPath = $"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/images/";

        private bool IsDropAllowed { get; set; }

        /// <summary>
        /// Includes Set, which ParameterDropHelper requires before it reads the dragged data.
        /// </summary>
        public DragDropProviderActions SupportedActions => DragDropProviderActions.Set | DragDropProviderActions.Copy | DragDropProviderActions.AllowDrops | DragDropProviderActions.Move;

        #endregion 

    }
}
