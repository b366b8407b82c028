/*
 * Internal contract for a strip chart pane object that exposes its layout.
 */
using Ixravo.PowerCal.ViewModels.StripChart;

namespace PowerCal.UI.Controls.Interfaces
{
    internal interface IStripChartPaneObject
    {
        StripChartObjectLayout Layout { get; }
    }
}
