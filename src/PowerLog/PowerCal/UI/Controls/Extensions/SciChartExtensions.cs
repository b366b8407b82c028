/*
 * Converts a grid-based 3D surface series into a point-by-point XYZ series carrying per-point
 * metadata, and converts between Vector3 and a three-element float array.
 */
using SciChart.Charting3D;
using SciChart.Charting3D.Model;
using System;
using PowerCal.UI.Controls.Maps.SurfaceMesh;

namespace PowerCal.UI.Controls.Extensions
{
    public static class SciChartExtensions
    {
        public static XyzDataSeries3D<TX, TY, TZ> ToXyzDataSeries3D<TX, TY, TZ>(this BaseGridDataSeries3D<TX, TY, TZ> gridDataSeries) 
            where TX : IComparable 
            where TY : IComparable 
            where TZ : IComparable
        {
            var xyzDataSeries3D = new XyzDataSeries3D<TX, TY, TZ>();
            for (var x = 0; x < gridDataSeries.XSize; x++)
            {
                for (var z = 0; z < gridDataSeries.ZSize; z++)
                {
                    // X is the outer loop and Z the inner one; heights are read with the indexer
                    // ordered z then x. The metadata holds x and a mirrored z, so with ZSize 4, z
                    // 0 is stored as 3.
                    var metadata = new SurfaceMeshMetaData(x, gridDataSeries.ZSize - z - 1);
                    xyzDataSeries3D.Append(gridDataSeries.GetX(x), gridDataSeries[z, x], gridDataSeries.GetZ(z), metadata);
                }
            }
            return xyzDataSeries3D;
        }

        public static float[] ToArray(this Vector3 vector)
        {
            return new[] { vector.X, vector.Y, vector.Z };
        }

        /// <summary>
        /// Any length other than 3 throws an ArgumentException, and elements map to X, Y and Z in
        /// order.
        /// </summary>
        public static Vector3 ToVector3(this float[] array)
        {
            if (array.Length != 3)
                throw new ArgumentException("Float array must have only 3 members in order to be converted to Vector3.", nameof(array));

            return new Vector3(array[0], array[1], array[2]);
        }
    }
}
