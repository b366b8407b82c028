/*
 * Lets a gauge group act as a drop target for pid items. AcceptsItem rejects anything that is not
 * a pid item, and any pid that a gauge item in the group already contains. The AddItem overloads
 * then hand the remaining pids to the group's view model, which creates one gauge item per pid.
 * The PidDropHelper built in each constructor receives this control. That helper filters drag data
 * through a drop region's AcceptsItem and passes the accepted pids to its AddItem.
 */
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ixravo.UI.Utils.DragDrop;
using Ixravo.PowerCal.ViewModels.Gauges;
using Ixravo.PowerCal.ViewModels.Interfaces;
using System.Collections.Generic;
using PowerCal.UI.Controls.Helpers;

namespace PowerCal.UI.Controls.Gauges 
{
    /// <summary>
    /// Interaction logic for GaugeGroup.xaml
    /// </summary>
    public partial class GaugeGroup : UserControl, IPowerCalDropRegionExtended
    {
        /// <summary>
        /// Typed view of the inherited DataContext; it yields null whenever the underlying data
        /// context is not a GaugeGroupViewModel. The new modifier only hides the base property for
        /// code that holds a GaugeGroup reference, so WPF bindings still use the base property.
        /// </summary>
        public new GaugeGroupViewModel DataContext { get => base.DataContext as GaugeGroupViewModel; set => base.DataContext = value; }
        private PidDropHelper pidTreeDropHelper;

        public GaugeGroup()
        {
            InitializeComponent();
            pidTreeDropHelper = new PidDropHelper(this);
        }

        /// <summary>
        /// DataContext is assigned before InitializeComponent so the elements created there inherit
        /// the view model from the start.
        /// </summary>
        public GaugeGroup(GaugeGroupViewModel dataContext)
        {
            DataContext = dataContext;
            InitializeComponent();
            pidTreeDropHelper = new PidDropHelper(this);
        }

        public bool AcceptsItem(object pItem)
        {
            if (pItem is IBasePidItemViewModel basePidItem)
            {
                // Any scans every gauge item in the group. A pid already present in one of them
                // makes this false, which keeps a pid from being added twice to the same group.
                return !(DataContext?.GaugeItems.Any(x => x.ContainsPid(basePidItem)) ?? false);
            }

            return false;
        }
        /// <summary>
        /// Takes a sequence, such as the list of accepted pids from a drop, and skips entries that
        /// are not pid items. It does not call AcceptsItem itself, and it always returns null.
        /// </summary>
        public async Task<FrameworkElement> AddItem(object pItem)
        {
            if (pItem is IEnumerable<object> itemsToAdd)
            {
                GaugeGroupViewModel group = DataContext;
                if (group != null)
                {
                    foreach (object obj in itemsToAdd)
                    {
                        if (obj is IBasePidItemViewModel selectedItem)
                        {
                            group.AddNewGaugeItemFromPid(selectedItem);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each pid is checked against the group's current items just before it is added, so only
        /// pids that pass AcceptsItem become gauges.
        /// </summary>
        public void AddItem(PowerCalDropArgs args)
        {
            if (args.DropObject is IBasePidItemViewModel pidItem)
            {
                if(AcceptsItem(pidItem))
                { 
                    DataContext.AddNewGaugeItemFromPid(pidItem);
                }
            }
        }
        public void AddItems(List<PowerCalDropArgs> args)
        {
            foreach (PowerCalDropArgs item in args)
            {
                AddItem(item);
            }
        }
    }
}
