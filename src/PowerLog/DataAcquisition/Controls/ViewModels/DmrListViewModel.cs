/*
 * Collects the DMR PIDs of every tune's calibration in a vehicle into item view models and exposes
 * them through a lazily built, name-sorted view filtered by SearchText. Setting SearchText
 * refreshes that view, and SelectedItem starts at the first collected item.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Calibrations;
using DataLogging.Common.Models.Pids;
using Ixravo.PowerCal.ViewModels.Pids;
using WindowsCommon;
using Ixravo.PowerCal.ViewModels;

namespace DataAcquisition.Controls.ViewModels
{
    public class DmrListViewModel : NotifyingBase
    {
        public string Header { get; }
        public ObservableCollection<DmrPidItemViewModel> DmrList { get; }

        private ICollectionView _filteredView;

        /// <summary>
        /// Built once on first access and then reused; a ListCollectionView over the
        /// ObservableCollection follows later additions. It sorts by the Name property, ascending.
        /// </summary>
        public ICollectionView FilteredDmr
        {
            get
            {
                if (_filteredView != null)
                    return _filteredView;

                var view = new ListCollectionView(DmrList);
                view.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));
                view.Filter = DmrViewFilter;

                _filteredView = view;
                return _filteredView;
            }
        }

        /// <summary>
        /// A case-insensitive substring match through ToUpper; a null or empty search shows every
        /// item. For example, "boost" matches "Max Boost".
        /// </summary>
        private bool DmrViewFilter(object dmr)
        {
            if (string.IsNullOrEmpty(_searchText))
                return true;
            return (dmr as DmrPidItemViewModel).Name.ToUpper().Contains(_searchText.ToUpper());
        }

        /// <summary>
        /// Visible when the list has at least one item, otherwise Collapsed.
        /// </summary>
        public Visibility DmrsPresent
        {
            get
            {
                if (DmrList.Count > 0)
                {
                    return Visibility.Visible;
                }
                else
                {
                    return Visibility.Collapsed;
                }
            }
        }



        public DmrListViewModel(string header, Vehicle vehicle)
        {
            Header = header;
            DmrList = new ObservableCollection<DmrPidItemViewModel>();

            // A null vehicle, null Tunes or no tunes leave the list empty; tunes whose calibration
            // or DmrPids is null are skipped.
            if(vehicle?.Tunes?.Any()??false)
            {
                foreach (var tune in vehicle.Tunes)
                {
                    if (tune.Calibration != null)
                    {
                        if (tune.Calibration.DmrPids != null)
                        {
                            foreach (DmrPid pid in tune.Calibration.DmrPids)
                            {
                                DmrList.Add(new DmrPidItemViewModel(pid));
                            }
                        }
                    }

                }

            }

            // Set through the field, so no change notification fires during construction; stays
            // null when the list is empty.
            _selectedItem = DmrList.FirstOrDefault();
        }

        private string _searchText;
        public string SearchText
        {
            get => _searchText;
            set
            {

                // Refreshes only when SetProperty reports a change, which re-runs DmrViewFilter
                // over every item.
                if (SetProperty(ref _searchText, value))
                {
                    FilteredDmr.Refresh();
                }
            }
        }
        private DmrPidItemViewModel _selectedItem;

        public DmrPidItemViewModel SelectedItem
        {
            get => _selectedItem;
            set
            {
                SetProperty(ref _selectedItem, value);
            }
        }



    }
}
