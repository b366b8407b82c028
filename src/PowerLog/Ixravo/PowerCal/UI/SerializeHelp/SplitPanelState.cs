/*
 * Property holder for a split panel's layout: swap flag, splitter position, orientation, and the
 * maximum height and width of its data grid panel.
 */
using System.ComponentModel;

namespace Ixravo.PowerCal.UI.SerializeHelp
{
    public class SplitPanelState
    {
        public bool ArePanelsSwapped { get; set; }

        /// <summary>
        /// The attribute only informs serializers and designers; the property itself starts at 0,
        /// not NaN, unless assigned.
        /// </summary>
        [DefaultValue(double.NaN)]
        public double SplitterPosition { get; set; }

        public global::PowerCal.UI.Controls.Enums.SplitPanelOrientation Orientation { get; set; }

        public double DataGridPanelMaxHeight { get; set; }

        public double DataGridPanelMaxWidth { get; set; }
    }
}
