namespace Ixravo.UI.Utils.WpfClipboard
{
    /// <summary>
    /// The kind of calibration item whose values were copied to the clipboard.
    /// </summary>
    public enum CopiedValueType
    {
        Map,
        Function
    }
}
