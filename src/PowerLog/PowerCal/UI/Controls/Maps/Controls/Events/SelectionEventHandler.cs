namespace PowerCal.UI.Controls.Maps.Controls.Events
{
    /// <summary>Handler of SelectorItemsControl.SelectionEnd.</summary>
    public delegate void SelectionEventHandler(object sender, SelectionEventArgs e);
}
