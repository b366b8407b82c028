using System.Collections.Generic;
using Ixravo.PowerCal.UI.SerializeHelp;
using PowerCal.UI.Controls.Enums;

namespace PowerCal.UI.Controls.SerializeHelp
{
    /// <summary>
    /// The saved look of a split-panel item view on a board (SplitPanelViewBase.DisplayState, BoardItemRecord): what
    /// its second panel shows, the split itself and the graph's points.
    /// </summary>
    public class SplitPanelViewDisplayState
    {
        public SecondaryDisplayMode SecondaryDisplayMode { get; set; }
        public SplitPanelState SplitPanelState { get; set; }
        public List<float[]> GraphViewState { get; set; }
    }
}
