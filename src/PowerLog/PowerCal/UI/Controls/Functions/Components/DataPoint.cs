/*
 * Holds one plotted point as a pair of cell view models plus a flag marking it as part of the
 * fixed reference line, and counts two points as equal when they share the same cell instances and
 * flag.
 */
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.Controls.Functions.Components
{
    public class DataPoint
    {
        #region Constructors
        public DataPoint(ICellValueViewModel x, ICellValueViewModel y, bool pbIsFixedPoint)
        {
            this.X = x;
            this.Y = y;
            this.IsFixedPoint = pbIsFixedPoint;
        }
        #endregion

        #region Properties

        public ICellValueViewModel X { get; }
        public ICellValueViewModel Y { get; }
        public bool IsFixedPoint { get; }
        #endregion

        #region Methods

        public override bool Equals(object obj)
        {
            var lVm = obj as DataPoint;
            // X and Y are typed as an interface, so == here compares references rather than cell
            // contents.
            return lVm != null && this.X == lVm.X && this.Y == lVm.Y && this.IsFixedPoint == lVm.IsFixedPoint;
        }
        #endregion
    }
}
