using System.Windows.Controls;
using System.Windows.Input;

namespace PowerCal.UI.Controls
{
    /// <summary>
    /// The item of MultiSelectListView: pressing an item that is already selected keeps the whole selection (so
    /// it can be dragged); the item alone is selected when the button is released without a drag.
    /// </summary>
    public class ListViewItemEx : ListViewItem
    {
        private bool selectOnRelease;

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            selectOnRelease = IsSelected && Keyboard.Modifiers == ModifierKeys.None;
            if (!selectOnRelease)
                base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (selectOnRelease)
            {
                selectOnRelease = false;
                base.OnMouseLeftButtonDown(e);
            }
            base.OnMouseLeftButtonUp(e);
        }
    }
}
