/*
 * Plain property holder describing one board item: its item type, canvas item, split-panel display
 * state, and the tune item records it shows.
 */
using System.Collections.Generic;

namespace Ixravo.PowerCal.UI.SerializeHelp
{
    public class BoardItemRecord
    {
        public BoardItemType ItemType { get; set; }

        public global::PowerCal.UI.Controls.Boards.CanvasBoardItem CanvasBoardItem { get; set; }

        public global::PowerCal.UI.Controls.SerializeHelp.SplitPanelViewDisplayState DisplayState { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so callers can add records without first
        /// creating the list.
        /// </summary>
        public List<TuneItemRecord> TuneItems { get; set; } = new List<TuneItemRecord>();
    }
}
