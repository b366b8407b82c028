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
            double xConstrained = Math.Max(rect.Left + borderSafety, Math.Min(rect.Right - borderSafety, pt.X));
            double yConstrained = Math.Max(rect.Top + borderSafety, Math.Min(rect.Bottom - borderSafety, pt.Y));

            return new Point(xConstrained, yConstrained);
        }

        #endregion
    }
}
