/*
 * Names four ways to match a set of booleans: any or all, true or false.
 */
namespace DataAcquisition.Controls.Converters
{
    public enum MultiBoolMatch {
        AnyAreTrue,
        AllAreTrue,
        AnyAreFalse,
        AllAreFalse
    }
}
