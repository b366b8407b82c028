/*
 * Compares two sequences of map points by value. Two nulls count as equal, and one null as
 * different. Otherwise the points must match pairwise, in the same order, on both Input and
 * Output.
 */
using System.Collections.Generic;
using System.Linq;

namespace Devices.Communication.Cerberus.Models.EAS
{
    public static class EASPidModelExtensions
    {
        public class MapPointEquivalenceComparer : IEqualityComparer<MapPoint>
        {
            public bool Equals(MapPoint x, MapPoint y)
            {
                return x.Input == y.Input && x.Output == y.Output;
            }

            public int GetHashCode(MapPoint obj)
            {
                return obj.GetHashCode();
            }
        }

        public static bool IsEquivalent(this IEnumerable<MapPoint> points, IEnumerable<MapPoint> otherPoints)
        {
            bool result;
            if (points == null && otherPoints == null)
            {
                result = true;
            }
            else if (points == null || otherPoints == null)
            {
                result = false;
            }
            else
            {
                // SequenceEqual also needs equal lengths, and order matters: [(0,1),(5,2)] against
                // [(5,2),(0,1)] is false. SequenceEqual only calls Equals on the comparer, never
                // GetHashCode.
                result = otherPoints.SequenceEqual(points, new MapPointEquivalenceComparer());
            }
            return result;
        }
    }
}
