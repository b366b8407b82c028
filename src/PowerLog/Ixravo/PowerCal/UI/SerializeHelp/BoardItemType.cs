namespace Ixravo.PowerCal.UI.SerializeHelp
{
    /// <summary>The kind of a saved board item (BoardItemRecord.ItemType).</summary>
    public enum BoardItemType
    {
        FunctionContainer,
        MapContainer,
        ScalarContainer,
    }
}
