/*
 * Hosts a zone of gauges over a GaugeZoneViewModel and accepts drops of PID items, turning them
 * into new gauge groups. A PidDropHelper is created with this control in each constructor. Drops
 * arrive through the AddItem overloads or AddItems, which build a GaugeGroupViewModel of digital
 * gauges and pass it to the view model's AddGroup. Layout and Dispose pass straight through to the
 * view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using PowerCal.UI.Controls.Helpers;
using PowerCal.UI.Controls;
using Ixravo.UI.Utils.DragDrop;
using Ixravo.PowerCal.ViewModels.StripChart;
using Ixravo.PowerCal.ViewModels.Gauges;
using static DataLogging.Common.PidData;
using PowerCal.UI.Controls.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;

namespace PowerCal.UI.Controls.Gauges
{
    /// <summary>
    /// Interaction logic for GaugeZone.xaml
    /// </summary>
    public partial class GaugeZone : UserControl, IPowerCalDropRegionExtended, IPowerCalDropRegion, IStripChartPaneObject, IDisposable
    {
        PidDropHelper pidTreeDropHelper;

        public GaugeZone()
        {
            InitializeComponent();

            pidTreeDropHelper = new PidDropHelper(this);
        }

        public GaugeZone(GaugeZoneViewModel dataContext)
        { 
            // The view model is set before InitializeComponent, so the XAML content is built with
            // its data context already in place.
            this.DataContext = dataContext;

            InitializeComponent();

            pidTreeDropHelper = new PidDropHelper(this);
        }

        /// <summary>
        /// Hides the base property with a typed one; the getter gives null when the context is not
        /// a GaugeZoneViewModel, and Layout and Dispose need it to be set.
        /// </summary>
        public new GaugeZoneViewModel DataContext
        {
            get { return base.DataContext as GaugeZoneViewModel; }
            set { base.DataContext = value; }
        }

        public StripChartObjectLayout Layout
        {
            get { return DataContext.Layout; }
        }

        public void Dispose()
        {
            DataContext.Dispose();
        }

        #region IPowerCalDropRegion Members

        Dispatcher IPowerCalDropRegion.Dispatcher
        {
            get { return this.Dispatcher; }
        }

        /// <summary>
        /// Only tests the type; AddItem(object) does not call this and checks each element itself.
        /// </summary>
        public bool AcceptsItem(object pItem)
        {
            return pItem is IBasePidItemViewModel;
        }

        //Handle drags from the pid tree
        // pItem is a List of IBasePidViewModel
        public async System.Threading.Tasks.Task<FrameworkElement> AddItem(object pItem)
        {
            // The tree drop passes a list; anything that is not an IEnumerable<object> is ignored,
            // and every PID element in it goes into one shared group.
            var lPidArray = pItem as IEnumerable<object>;

            if (lPidArray != null && this.DataContext != null)
            {
                GaugeGroupViewModel lGaugeGroupVM = new GaugeGroupViewModel();
                foreach (var vi in lPidArray)
                {
                    var viewModel = vi as IBasePidItemViewModel;
                    if (viewModel != null)
                    {
                        lGaugeGroupVM.AddNewGaugeItemFromPid(viewModel, ChartTypes.DigitalGauge);
                    }
                }

                // An empty group is not added, so a drop with no PID items changes nothing.
                if (lGaugeGroupVM.GaugeItems.Count > 0)
                    DataContext.AddGroup(lGaugeGroupVM, true);
            }

            // The task always completes with null, and with no await inside, the work runs
            // synchronously before the caller resumes.
            return default;
        }

        /// <summary>
        /// Inspects the drop objects and adds what it can one at a time
        /// </summary>
        /// <param name="args"></param>
        public void AddItem(PowerCalDropArgs args)
        {
            // Each call builds its own one-gauge group, so repeated single drops add separate
            // groups.
            var viewModel = args.DropObject as IBasePidItemViewModel;
            if (viewModel != null && AcceptsItem(viewModel))
            {
                GaugeGroupViewModel lGaugeGroupVM = new GaugeGroupViewModel();
                lGaugeGroupVM.AddNewGaugeItemFromPid(viewModel, ChartTypes.DigitalGauge);
                DataContext.AddGroup(lGaugeGroupVM, true);
            }
        }

        /// <summary>
        /// Gathers every PID in the batch into one group, so dropping three PIDs yields a single
        /// group of three digital gauges; non-PID drop objects are skipped.
        /// </summary>
        public void AddItems(List<PowerCalDropArgs> args)
        {
            GaugeGroupViewModel lGaugeGroupVM = new GaugeGroupViewModel();

            foreach (var lArg in args)
            {
                var viewModel = lArg.DropObject as IBasePidItemViewModel;
                if (viewModel != null)
                {
                    lGaugeGroupVM.AddNewGaugeItemFromPid(viewModel, ChartTypes.DigitalGauge);
                }
            }

            if (lGaugeGroupVM.GaugeItems.Count > 0)
                DataContext.AddGroup(lGaugeGroupVM, true);
        }

        #endregion

    }
}
