namespace PowerCal.UI.Controls.Enums
{
    /// <summary>What the second panel of a split-panel item view shows beside its table.</summary>
    public enum SecondaryDisplayMode
    {
        None,
        LineGraph,
        ContourMap,
        Normalizer,
    }

    public enum SplitPanelOrientation
    {
        Horizontal,
        Vertical,
    }

    /// <summary>The place of a panel in a SplitPanelControl (see SplitPanelPositionExtensions).</summary>
    public enum SplitPanelPosition
    {
        Left,
        Right,
        Top,
        Bottom,
        Unassigned,
    }
}
