/*
 * Filters drag-and-drop data down to pid items the drop target accepts. TryAcceptDragItems pulls a
 * DragDataWrapper from the drag data, requires its payload to be an enumerable of pid items, and
 * keeps those for which the target's AcceptsItem returns true. Enter and over raise the Accepted
 * events only when at least one pid is accepted. The drop passes the accepted list to the region's
 * AddItem, and the leave event is raised after both leaves and drops.
 */
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using Ixravo.UI.Utils.DragDrop;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.Controls.Helpers
{
    public class PidDropHelper :DropHelper
    {
        public event DragEventHandler AcceptedDragEnter;
        public event DragEventHandler AcceptedDragLeave;
        public event DragEventHandler AcceptedDragOver;

        public PidDropHelper(UIElement wrapper) : base(wrapper)
        {
        }
        
        /// <summary>
        /// A rejected drag is left unhandled, so the enter event keeps routing to other elements.
        /// </summary>
        protected override void DropTarget_DragEnter(object sender, DragEventArgs e)
        {
            if (TryAcceptDragItems(e, out List<object> acceptedItems))
            {
                AcceptedDragEnter?.Invoke(sender, e);
                e.Handled = true;
            }
        }
        protected override void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            AcceptedDragLeave?.Invoke(sender, e);
        }

        /// <summary>
        /// AcceptedDragLeave is raised even after a drop so listeners can undo whatever they did on
        /// AcceptedDragEnter.
        /// </summary>
        protected override void DropTarget_Drop(object sender, DragEventArgs e)
        {
            bool accepted = TryAcceptDragItems(e, out List<object> acceptedItems);
            if (_dropTarget is IPowerCalDropRegion { } region && accepted)
            {
                region.AddItem(acceptedItems);
                e.Handled = true;
            }
            AcceptedDragLeave?.Invoke(sender, e);

        }

        /// <summary>
        /// An accepted drag returns early and keeps the Effects set by the base handler; any other
        /// drag is forced to None so the cursor shows that the drop is refused.
        /// </summary>
        protected override void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            base.DropTarget_DragOver(sender, e);
            
            if(TryAcceptDragItems(e, out List<object> acceptedItems))
            {
                AcceptedDragOver?.Invoke(sender, e);
                e.Handled = true;
                return;
            }
            
            e.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// _dropTarget is inherited from DropHelper. The method returns false, with acceptedItems
        /// null, when the target is not an IPowerCalDropRegion, when the drag carries no wrapper,
        /// or when the wrapper's Data is not an IEnumerable of pid items.
        /// </summary>
        private bool TryAcceptDragItems(DragEventArgs e, out List<object> acceptedItems)
        {
            acceptedItems = null;
            IDataObject dataObj = e.Data;
            if (!(_dropTarget is IPowerCalDropRegion target) || dataObj is null)
            {
                return false;
            }

            // Check for the embedded DataObject.
            DragDataWrapper wrapper = dataObj.GetData(typeof(DragDataWrapper).ToString()) as DragDataWrapper;
            if (wrapper == null)
            {
                return false;
            }

            // A single pid not wrapped in an enumerable fails this test and is rejected.
            if (!(wrapper.Data is IEnumerable<IBasePidItemViewModel> pidEnumerables))
            {
                return false;
            }

            // return a list of pids  that this drop target can accept
            acceptedItems = pidEnumerables.Where(i => target.AcceptsItem(i)).Cast<object>().ToList();

            // Example: three pids dragged onto a group that already holds one of them gives a list
            // of two and a result of true; if all three are present the list is empty and the
            // result is false.
            if (acceptedItems.Count > 0)
            {
                return true;
            }
            return false;
        }
    }
}
