namespace PowerCal.UI.Controls.Boards
{
    /// <summary>What a mouse drag on the canvas board does (CanvasBoardContrainer).</summary>
    public enum MouseHandlingMode
    {
        None,
        DraggingItem,
        Panning,
        Zooming,
    }
}
