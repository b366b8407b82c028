using PowerCal.UI.Controls.SerializeHelp;

namespace PowerCal.UI.Controls.Interfaces
{
    /// <summary>An item view of a board whose display state is saved with the board (SplitPanelViewBase).</summary>
    public interface ISplitPanelView
    {
        SplitPanelViewDisplayState DisplayState { get; set; }

        PowerCal.UI.Controls.Enums.SecondaryDisplayMode SecondaryDisplayMode { get; set; }
    }
}
