/*
 * Turns a point list and an interpolation mode into a WPF Geometry by writing path markup text and
 * parsing it with Geometry.Parse. Linear mode joins the points with straight segments. Hermite
 * spline mode writes one cubic Bezier per consecutive pair, with control points taken from the
 * neighbouring points. The two tangent flags replace those curves with short tangent strokes. Any
 * exception raised while converting yields Geometry.Empty instead of propagating to the binding.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Data;
using System.Windows.Media;
using Ixravo.PowerCal.ViewModels.Enums;

namespace DataAcquisition.Controls.Converters
{
    public class PointListToPathLineConverter : IMultiValueConverter
    {
        /// <summary>
        /// When either flag is set, spline mode writes separate tangent strokes instead of curves.
        /// Both flags can be on together.
        /// </summary>
        public bool DrawInTangentsOnly { get; set; }
        public bool DrawOutTangentsOnly { get; set; }


        #region IMultiValueConverter Members

        public object Convert(object[] values, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            try
            {
                var empty = Geometry.Empty;
                // A binding that has not yet supplied both values gets an empty geometry rather
                // than an error.
                if (values == null || values.Length < 2 || values[0] == null || values[1] == null)
                    return empty;

                // A first value that is not a Point list becomes an empty list, which the check
                // below turns into an empty geometry.
                if (!(values[0] is List<System.Windows.Point> ptList))
                    ptList = new List<System.Windows.Point>();
                // A second value that is not an InterpolationMode makes this cast throw, which the
                // catch below turns into an empty geometry.
                var mode = (InterpolationMode) values[1];
                if (!ptList.Any()) return empty;

                int len = ptList.Count;
    
                var sb = new StringBuilder();

                switch(mode)
                {
                    case InterpolationMode.Linear:
                        // Invariant culture keeps '.' as the decimal separator, which path markup
                        // requires whatever the UI culture is.
                        sb.AppendFormat(CultureInfo.InvariantCulture, "M {0},{1}", ptList[0].X, ptList[0].Y);
                        for (int i = 1; i < len; ++i)
                            EmitLinearSegment(ptList, i, sb);
                        break;

                    case InterpolationMode.HermiteSpline:
                        sb.AppendFormat(CultureInfo.InvariantCulture, "M {0},{1}", ptList[0].X, ptList[0].Y);
                        for (int i = 1; i < len; ++i)
                            EmitCurvedSegment(ptList, i, sb);
                        break;

                    default:
                        // This is caught below as well, so an unhandled mode also ends as an empty
                        // geometry.
                        throw new NotImplementedException(String.Format("Cannot render point list to path in mode {0}", mode));
                }
               var geometry = Geometry.Parse(sb.ToString());
                return geometry;

            }
            catch (Exception)
            {
                return Geometry.Empty;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Reads an "x/y" parameter as the x-th of y equal slices, plus two extra elements. For
        /// example, 100 elements with "2/4" give count 25, skip 25 and limit 25+25+2=52. An empty
        /// or blank parameter keeps the whole range.
        /// </summary>
        void GetLimitSkip(int numberOfElements, string parameter, out int limit, out int skip)
        {
            limit = numberOfElements;
            skip = 0;

            if (!string.IsNullOrWhiteSpace(parameter))
            {
                int[] gulp;
                try
                {
                    gulp = parameter.Split('/').Select(int.Parse).ToArray();
                }
                catch
                {
                    // Any parse failure, such as a non-integer part, is reported with this fixed
                    // message instead of the parser's own.
                    throw new Exception("Converter parameter for PointListToPathLineConverter must be " +
                                        "in x/y ratio format!");
                }

                double count = ((double)numberOfElements) / gulp[1];
                double which = gulp[0] - 1;
                skip = (int) (which * count);
                limit = skip + (int) (count ) +2;
            }
        }

        void EmitLinearSegment(List<System.Windows.Point> iter, int index, StringBuilder output)
        {
            var pt = iter[index];
            output.AppendFormat(CultureInfo.InvariantCulture, " L {0},{1}", pt.X, pt.Y);
        }

        /// <summary>
        /// Approximates a Hermite curve from prev to current. Each tangent is the sum of two
        /// neighbouring chords (current-prev2 at prev, next-prev at current), and the control
        /// points sit a quarter of that tangent inside the segment. At the ends the missing
        /// neighbour is the endpoint itself, which shortens that tangent. For example, with
        /// (0,0),(10,0),(20,10) at index 1, pIn is (2.5,0) and pOut is (5,-2.5).
        /// </summary>
        void EmitCurvedSegment(List<System.Windows.Point> iter,int index, StringBuilder output)
        {
            var prev2 = index >= 2 ? iter[index - 2] : iter[index - 1];
            var prev = iter[index - 1];
            var current = iter[index];
            var next =  iter.Count > index+1 ? iter[index + 1] : iter[index];


            var v1 = prev - prev2;
            var v2 = current - prev;
            var v3 = next - current;

            var vIn = v1 + v2;
            var vOut = v2 + v3;

            var pIn = prev + (vIn * 0.25);
            var pOut = current - (vOut * 0.25);

            // In tangent mode each segment starts a new figure with M, so the result is a set of
            // disconnected strokes and never a curve.
            if (DrawInTangentsOnly || DrawOutTangentsOnly)
            {
                if (DrawInTangentsOnly)
                    output.AppendFormat(CultureInfo.InvariantCulture, " M {0},{1} L {2},{3}",
                        prev.X, prev.Y, pIn.X, pIn.Y);

                if (DrawOutTangentsOnly)
                    output.AppendFormat(CultureInfo.InvariantCulture, " M {0},{1} L {2},{3}",
                        current.X, current.Y, pOut.X, pOut.Y);
            }
            else
                output.AppendFormat(CultureInfo.InvariantCulture, " C {0},{1} {2},{3} {4},{5}",
                    pIn.X, pIn.Y,
                    pOut.X, pOut.Y,
                    current.X, current.Y);
        }

        #endregion
    }
}
