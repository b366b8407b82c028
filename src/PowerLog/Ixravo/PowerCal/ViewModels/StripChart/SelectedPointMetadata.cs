using SciChart.Charting.Model.DataSeries;
using System.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    /// <summary>
    /// Binds to IPointMetadata.IsSelected, which causes the point-marker on the series to render as selected
    /// </summary>
    public class SelectedPointMetadata : IPointMetadata, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Defaults to false, so points start unselected.
        /// </summary>
        public bool IsSelected { get; set; }
    }
}
