/*
 * Clamps a point into a rectangle shrunk by borderSafety on every side. For example, with a rect
 * spanning 0..100 and a safety of 5, X 120 becomes 95 and X -3 becomes 5.
 */
using System;
using System.Linq;
using System.Windows;

namespace Ixravo.UI.Utils
{
    public static class ShapeArithmetic
    {
        #region Public

        public static Point BroughtIntoRect(Point pt, Rect rect, int borderSafety = 0)
        {
            double xConstrained = System.Math.Max(rect.Left + borderSafety, System.Math.Min(rect.Right - borderSafety, pt.X));
            double yConstrained = System.Math.Max(rect.Top + borderSafety, System.Math.Min(rect.Bottom - borderSafety, pt.Y));

            return new Point(xConstrained, yConstrained);
        }

        #endregion
    }
}
