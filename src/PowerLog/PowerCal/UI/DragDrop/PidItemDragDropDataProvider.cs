using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.UI.Utils.DragDrop;
using PowerCal.UI.Controls;

namespace PowerCal.UI.DragDrop
{
    /// <summary>
    /// still not fully implemented, I had a method that works with the dragondrop helper, but that method doens't work when you drop it in another window,
    /// this newer code doesn't work at all.. the cursor placement or something is a little off
    /// i tried unsing the drag window thingee, doesn't work when you drop it in another window, the window placement is not the window you are going to be dropping into
    /// but at lease the dragondrop helper drags it to another window.. has to be a first time call issue or something
    /// </summary>
    public class PidItemDragDropDataProvider : IDataDropObjectProvider
    {
        #region constructors
        /// <summary>
        /// Starts with drops disallowed and no cached icon, so the first SetIcon call always loads
        /// an image.
        /// </summary>
        public PidItemDragDropDataProvider(PidItemTree pidTree)
        {
            PidTree = pidTree;
            DraggingVisual = new PowerCal.UI.Controls.DraggingVisual();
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
            // selected item. The other selected items are not checked, and an empty selection
            // passes null to AcceptsItem.
            if(args.Source is IPowerCalDropRegion regionSource)
            {
                if(regionSource.AcceptsItem(PidTree.GetSelectedItems().FirstOrDefault() ))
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
            
            SetIcon(PidTree.ParameterTreeView.SelectedItem);
        }


        /// <summary>
        /// the parameter that was originally dragged
        /// not really used, but will be needed for right mouse button click
        /// </summary>
        /// <returns></returns>
        public object GetData()
        {
            // Each selected item is given the tree's DaqObservable before the list leaves. The
            // drop target sees that value on the items themselves.
            var retlist = PidTree.GetSelectedItems();
            foreach (var item in retlist)
            {
                item.DaqObservable = PidTree.DaqObservable;

            }
            return retlist;
        }


        /// <summary>
        /// this is an overlay that will folow the mouse cursor as the drag and drop proceeds towards its destination window
        /// the wpf framew ork gives you a shoddy topmost window to play around with, if you are using a candidate leading edge gui framework
        /// thre should be a better way to do this however.. maybe a wrapper window.. I DONT KNOW
        /// </summary>
        /// <param name="e"></param>
        /// <returns></returns>
        public UIElement GetVisual(MouseEventArgs e)
        {
            // Pixel margin kept from the tree's right and bottom edges. For example, with a tree
            // 300 wide and 200 high, a cursor past X 288 or Y 188 gets no visual.
            double dragOffsetDistToWindowRightBorderMinusIconOverlayDim = 12;  // hardcoded to be offset from the cursor tip
            double treeviewwidth = PidTree.ParameterTreeView.ActualWidth;
            double treeviewheight = PidTree.ParameterTreeView.ActualHeight;


            // The selected item may sit several levels deep, so every generated level is searched,
            // not just the root.
            TreeViewItem treeViewItem = ContainerFromItem(PidTree.ParameterTreeView.ItemContainerGenerator, PidTree.ParameterTreeView.SelectedItem);
            
            // Null when no generated container holds the selection, for example when it sits under
            // a node that has no containers.
            if (treeViewItem == null) return null;

            // https://stackoverflow.com/questions/42353536/wpf-drag-items-from-itemscontrol-to-listbox
            // get control position and calculate hit test on the point that the mouse dragged from
            Point itempos = e.GetPosition(treeViewItem);
            // Hit test at the cursor, relative to the item. It is null when the point misses the
            // item's visuals, and then no visual is shown.
            var hoveringOverThis = VisualTreeHelper.HitTest(treeViewItem, itempos);

            if (hoveringOverThis == null)   
            {
                return null;
            }

            // get the origin point for the draggging off of the parmeter tree, will allow this always
            // well we have to set this left drag down point when we do the mouse down event and then when the mouse is dragged, 
            // it was not setting back when dropped in another window, thus eventually i started allowing always when dragged over,

            Point clickPosition = e.GetPosition(PidTree.ParameterTreeView);
            // either the point is above the dragondrop icon (value 24), or to the right, if either of these conditions pass false, then the icon outside of the parameter tree.
            // we want to not support allowing to drag outside, at lesat for now
            if (clickPosition.X > (treeviewwidth - dragOffsetDistToWindowRightBorderMinusIconOverlayDim)
                || clickPosition.Y > (treeviewheight - dragOffsetDistToWindowRightBorderMinusIconOverlayDim))
            {
                return null;
            }

            // Called before the Source check below, because SetIcon is what loads the image the
            // first time.
            SetIcon(PidTree.ParameterTreeView.SelectedItem);

            if (DraggingVisual.DragIcon?.Source == null)
            {
                return null;
            }


            return DraggingVisual;
        }

        public void GiveFeedback(GiveFeedbackEventArgs args)
        {
            // Default cursors are switched off only while a drop is allowed with Copy or Move.
            // Every other case keeps the system cursors.
            if (IsDropAllowed && (args.Effects.HasFlag(DragDropEffects.Copy) ||
                args.Effects.HasFlag(DragDropEffects.Move)))
            {
                args.UseDefaultCursors = false;
            }
            else
            {
                args.UseDefaultCursors = true;
            }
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


        #region "mungler"

        /// <summary>
        /// Depth-first search that returns the first container found. It only descends into
        /// containers that have been generated, and returns null when nothing matches.
        /// </summary>
        protected static TreeViewItem ContainerFromItem(ItemContainerGenerator pContainerGenerator, object pItem)
        {
            TreeViewItem returnobj = pContainerGenerator.ContainerFromItem(pItem) as TreeViewItem;

            if (returnobj == null)
            {
                foreach (var iterator in pContainerGenerator.Items)
                {
                    TreeViewItem containeritem = pContainerGenerator.ContainerFromItem(iterator) as TreeViewItem;

                    if (containeritem != null)
                    {
                        // if it is not in this container level, iterate to the 
                        returnobj = containeritem.ItemContainerGenerator.ContainerFromItem(pItem) as TreeViewItem;

                        if (returnobj != null)
                        {
                            return returnobj;
                        }
                        else
                        {
                            returnobj = ContainerFromItem(containeritem.ItemContainerGenerator, pItem);
                            if (returnobj != null)
                            {
                                return returnobj;
                            }
                        }
                    }
                }
            }
            else
            {
                return returnobj;
            }

            return null;
        }

        #endregion

        /// <summary>
        /// this gets called while the drag operation is in progress, it will be called with mouse move events until the operation is completed
        /// </summary>
        /// <param name="args"></param>
        public void DragOver(DragEventArgs args)
        {
            // Copy or Move when the region accepts the first selected item, otherwise None.
            // Handled stops the event from bubbling further.
            if(args.Source is IPowerCalDropRegion regionSource)
            {
                if (regionSource.AcceptsItem(PidTree.GetSelectedItems().FirstOrDefault() ))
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
            
            SetIcon(PidTree.ParameterTreeView.SelectedItem);
        }


        /// <summary>
        /// set the image that should replace the mouse curso when draggring and dropping is in progress (this is to imitate Visual Studio )
        /// 
        /// </summary>
        private void SetIcon( object o)
        {
            // The path is always blank.png whatever o is. The image is therefore loaded once per
            // provider, and the text is cleared only on that first load when drops are disallowed.
            Uri uri = null;
            uri = new Uri(sUriPath + "blank.png");

            if (uri != null)
            {
                // don't excspect the logic below ti be hitting, but ...
                if (_lastIconUri?.AbsolutePath != uri.AbsolutePath)
                {
                    _lastIconUri = uri;
                    this.DraggingVisual.DragIcon.Source = new System.Windows.Media.Imaging.BitmapImage(uri);  // is proably being called before the control has its sstuff set up, this is 
                    // a bit of a guess,, it smells like it... however.. how/where is the call back to the drag end??
                    if (!IsDropAllowed)
                        this.DraggingVisual.Text.Text = null;
                }
            }

            if (this.DraggingVisual != null)
                this.DraggingVisual.UpdateLayout();
        }
        #region event consumers
        public void DragEnter(DragEventArgs args)
        {
            if (args.Source is IPowerCalDropRegion regionSource)
            {
                if (regionSource.AcceptsItem(PidTree.GetSelectedItems().FirstOrDefault()))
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
            
            SetIcon(PidTree.ParameterTreeView.SelectedItem);
        }


        /// <summary>
        /// probably won't be used to set the cursor, or at least shouldn't be
        /// find out when in fact this gets called
        /// </summary>
        /// <param name="args"></param>
        public void DragLeave(DragEventArgs args)
        {
            // Cleared before SetIcon so the icon logic sees a disallowed drop.
            IsDropAllowed = false;
            // this should reset the mouse cursor image back to the default If 	_lastIconUri?.AbsolutePath is null
            SetIcon(args.Source);
        }



        #endregion
        private PowerCal.UI.Controls.PidItemTree PidTree { get; }
        private PowerCal.UI.Controls.DraggingVisual DraggingVisual { get; }
        /// <summary>
        /// Pack URI built from this assembly's name, so the images resolve from its images folder.
        /// </summary>
        static string sUriPath = $"pack://application:,,,/{Assembly.GetExecutingAssembly().GetName().Name};component/images/";

        private bool IsDropAllowed;

        /// <summary>
        /// Includes Set, which ParameterDropHelper requires before it reads the dragged data.
        /// </summary>
        public DragDropProviderActions SupportedActions => DragDropProviderActions.Set | DragDropProviderActions.Copy | DragDropProviderActions.AllowDrops | DragDropProviderActions.Move;

        private Uri _lastIconUri;
    }
 
}
