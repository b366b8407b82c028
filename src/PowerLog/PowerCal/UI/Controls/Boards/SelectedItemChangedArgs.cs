/*
 * Holds the previous and new canvas board items for a selection change; both are set once in the
 * constructor and are read-only afterwards.
 */
using System;
using System.Security.AccessControl;
using System.Windows;
using System.Windows.Controls;

namespace PowerCal.UI.Controls.Boards
{
    public class SelectedItemChangedArgs : EventArgs
    {
        public CanvasBoardItem OldItem { get; private set; }
        public CanvasBoardItem NewItem { get; private set; }

        public SelectedItemChangedArgs(CanvasBoardItem oldItem, CanvasBoardItem newItem)
        {
            this.OldItem = oldItem;
            this.NewItem = newItem;
        }
    }
}
