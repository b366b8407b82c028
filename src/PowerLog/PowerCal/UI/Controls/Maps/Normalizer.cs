namespace PowerCal.UI.Controls.Maps
{
    /// <summary>The axis whose normalizer a NormalizerView selects.</summary>
    public enum Normalizer
    {
        X,
        Y,
    }
}
