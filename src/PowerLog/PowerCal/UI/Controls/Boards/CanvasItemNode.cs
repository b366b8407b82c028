/*
 * View model that pairs an arbitrary content object with the CanvasBoardItem it belongs to. Each
 * setter stores the value and raises the MVVM Light property-changed notification so bound views
 * refresh.
 */
using GalaSoft.MvvmLight;

namespace PowerCal.UI.Controls.Boards
{
    public class CanvasItemNode:ViewModelBase
    {
        private CanvasBoardItem parentItem;

        public CanvasBoardItem ParentItem
        {
            get => parentItem;
            set
            {
                parentItem = value;
                RaisePropertyChanged(nameof(ParentItem));
            }
        }

        private object content;

        public object Content
        {
            get => content;
            set
            {
                content = value;
                RaisePropertyChanged(nameof(Content));
            }
        }
    }
}
