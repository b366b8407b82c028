namespace Ixravo.PowerCal.ViewModels
{
    /// <summary>
    /// Suffixes of the UI automation names of the editor's items.
    /// </summary>
    public static class UiAutomationStrings
    {
        public const string TreeItemGroup = "_TreeItemGroup";
    }
}
