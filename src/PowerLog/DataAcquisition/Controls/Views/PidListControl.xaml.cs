using System.Windows.Controls;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.UI.Utils.DragDrop;
using PowerCal.UI.DragDrop;

namespace DataAcquisition.Controls.Views
{
    /// <summary>
    /// The PIDs of the open log; the selected ones drag onto strip charts and gauges.
    /// </summary>
    public partial class PidListControl : UserControl
    {
        private readonly DragSource _dragSource;

        public PidListControl()
        {
            InitializeComponent();
            _dragSource = new DragSource(MainListView, new PidListItemDragDropProvider(this));
        }

        public new PidListViewModel DataContext
        {
            get => base.DataContext as PidListViewModel;
            set => base.DataContext = value;
        }
    }
}
