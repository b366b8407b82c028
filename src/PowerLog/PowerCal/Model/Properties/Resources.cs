namespace PowerCal.Model.Properties
{
    /// <summary>
    /// The messages of the calibration model.
    /// </summary>
    internal static class Resources
    {
        internal static string NULL_OR_EMPTY_STRING => "The name of a calibration group can't be null or empty.";

        internal static string TOO_MANY_CHILDREN => "The calibration group hierarchy is deeper than allowed.";
    }
}
