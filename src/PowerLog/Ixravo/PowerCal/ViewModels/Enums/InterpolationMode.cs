/*
 * Names three interpolation methods, Linear, BezierCurve3 and HermiteSpline, numbered 0 to 2.
 */
namespace Ixravo.PowerCal.ViewModels.Enums
{
    public enum InterpolationMode
    {
        Linear = 0,
        BezierCurve3 = 1,
        HermiteSpline = 2,
    }
}
