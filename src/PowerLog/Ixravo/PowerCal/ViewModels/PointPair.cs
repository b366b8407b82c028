/*
 * Holds two WPF points, A and B, as a pair.
 */
using System.Windows;

namespace Ixravo.PowerCal.ViewModels
{
    public class PointPair
    {
        public Point A { get; set; }
        public Point B { get; set; }
    }
}
