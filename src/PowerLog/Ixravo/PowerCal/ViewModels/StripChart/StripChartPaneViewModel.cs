/*
 * Models one strip-chart tab made of StripChartViewModel and GaugeZoneViewModel children. They are
 * built from StripChartTabData in the constructor and written back by GetObjectData. The children
 * live in private lists exposed only as read-only wrappers, so every change goes through the Add
 * and Remove methods. Those methods raise PropertyChanged for the collection property and the
 * matching collection-changed event for listeners. The pane owns its children: removing one
 * disposes it, and Dispose disposes all that remain. The remove commands are built lazily, and
 * their CanExecute rules read the current lists.
 */
using DataLogging.Common;
using DataLogging.Common.Interfaces;
using System;
using Ixravo.PowerCal.ViewModels.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using Serilog;
using System.Collections.Specialized;
using System.Linq;
using DataAcquisition.Common;
using Ixravo.PowerCal.ViewModels.Gauges;
using System.Collections.ObjectModel;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class StripChartPaneViewModel : ObservableObject, ISelectable, IDataLogSerializable<StripChartTabData>, IDisposable
    {
        #region private variables
        private string _header = "Unknown header";

        private bool _isSelected;
        private int _index;
        private string _parentName;
        private string _contentPaneName;
        private List<StripChartViewModel> _stripChartViewModels = new List<StripChartViewModel>();
        private List<GaugeZoneViewModel> _gaugeZoneViewModels = new List<GaugeZoneViewModel>();
        public RelayCommand<StripChartViewModel> _closeStripChartCommand;
        public RelayCommand<StripChartViewModel> _closeAllButThisStripChartCommand;
        public RelayCommand _closeAllStripChartCommand;
        public RelayCommand<GaugeZoneViewModel> _closeGaugeZoneCommand;
        private bool _disposedValue;


        #endregion

        #region public properties

        /// <summary>
        /// Gauge zones are not counted. Bindings stay current because
        /// StripChartViewModel_PropertyChanged re-raises each chart's IsRendering change.
        /// </summary>
        public bool IsRendering => StripChartViewModels.Any(s => s.IsRendering);

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // SetProperty returns true only on a real change, so repeated assignments of the
                // same value are not logged.
                if (SetProperty(ref _isSelected, value))
                {
                    var state = value ? "selected" : "unselected";
                    Log.Debug("{StripChartPaneViewModel} was " + state, this);
                }
            }
        }

        public int Index
        {
            get => _index;
            set => SetProperty(ref _index, value);
        }

        public string Header
        {
            get => _header;
            set => SetProperty(ref _header, value);
        }

        public string ParentName
        {
            get => _parentName;
            private set => SetProperty(ref _parentName, value);
        }

        /// <summary>
        /// View Controls - only triggers on accesed by property, not read in constructor
        /// ContentPane.Name must be unique
        /// </summary>
        public string ContentPaneName
        {

            get
            {
                // A blank or whitespace name is replaced by a generated one on first read. It is
                // stored directly in the field, without raising PropertyChanged.
                if (string.IsNullOrWhiteSpace(_contentPaneName))
                {
                    _contentPaneName = GetUniqueChartName();
                }
                return _contentPaneName;
            }
            private set => SetProperty(ref _contentPaneName, value);

        }

        public ReadOnlyCollection<StripChartViewModel> StripChartViewModels
        {
            get
            {
                // Each read returns a new read-only wrapper over the live list, so callers see
                // later adds and removes but cannot make them.
                return _stripChartViewModels.AsReadOnly();
            }
        }
        public ReadOnlyCollection<GaugeZoneViewModel> GaugeZoneViewModels
        {
            get

            {
                return _gaugeZoneViewModels.AsReadOnly();
            }
        }

        public StripChartMasterViewModel ParentViewModel { get; set; }

        /// <summary>
        /// Used for commands. Not memory friendly
        /// </summary>
        public RelayCommand<StripChartViewModel> RemoveStripChartCommand
        {
            get
            {
                // Created on first read and cached in the field, so the view always gets the same
                // instance. It can execute only for a chart that belongs to this pane.
                return _closeStripChartCommand ??= new RelayCommand<StripChartViewModel>((param) =>
                {
                    RemoveStripChartViewModel(param);
                },
                (param) =>
                {
                    return StripChartViewModels.Any((s) => s == param);
                });
            }
        }

        public RelayCommand<StripChartViewModel> RemoveAllButThisStripChartCommand
        {
            get
            {
                // Enabled while some chart other than the parameter exists. Example: with charts A
                // and B, passing A is allowed; with only A, it is not.
                return _closeAllButThisStripChartCommand ??= new RelayCommand<StripChartViewModel>((param) =>
                {
                    RemoveAllButThisStripChartViewModels(param);
                },
                (param) =>
                {
                    return StripChartViewModels.Where((s) => s != param).Count() > 0;
                });
            }
        }

        public RelayCommand RemoveAllStripChartCommand
        {
            get
            {
                // Needs two or more charts, so a lone chart cannot be cleared through this
                // command.
                return _closeAllStripChartCommand ??= new RelayCommand(() =>
                {
                    RemoveAllStripChartViewModels();
                },
                () =>
                {
                    return StripChartViewModels.Count > 1;
                });
            }
        }
        public RelayCommand<GaugeZoneViewModel> RemoveGaugeZoneCommand
        {
            get
            {
                // Enabled only for a zone held by this pane.
                return _closeGaugeZoneCommand ??= new RelayCommand<GaugeZoneViewModel>((param) =>
                {
                    RemoveGaugeZoneViewModel(param);
                },
                (param) =>
                {
                    return GaugeZoneViewModels.Any((s) => s == param);
                });
            }
        }

        #endregion

        #region Events

        /// <summary>
        /// GetObjectData invokes this directly and reads the Name a handler writes into the
        /// arguments, so a handler must be attached before serializing.
        /// </summary>
        public event EventHandler<ParentInfoEventArgs> GetParentInfo;
        /// <summary>
        /// Raised after each add or remove, since the exposed lists do not report changes
        /// themselves.
        /// </summary>
        public event EventHandler<NotifyCollectionChangedEventArgs> StripChartViewModels_CollectionChanged;
        public event EventHandler<NotifyCollectionChangedEventArgs> GaugeZoneViewModels_CollectionChanged;
        #endregion

        #region Constructors
        /// <summary>
        /// Leaves both lists empty and ParentName and ParentViewModel null.
        /// </summary>
        public StripChartPaneViewModel()
        {

        }

        /// <summary>
        /// Values are assigned through the property setters, so a pane saved as active already logs
        /// its selection here. Each object in ObjectCollection becomes a chart or a zone according
        /// to its runtime type, and other types are skipped. Saved order is kept within each kind.
        /// </summary>
        public StripChartPaneViewModel(DaqController daqController, StripChartTabData stripChartTabData, int maxNumDecimalsStripChartAxis, int maxNumberPidsPerStripChart, Func<PidData, IBasePidItemViewModel> GetExistingPidItemViewModelFromPidData)
        {
            IsSelected = stripChartTabData.IsActive;
            Index = stripChartTabData.Index;
            Header = stripChartTabData.Header;
            ContentPaneName = stripChartTabData.Name;
            ParentName = stripChartTabData.ParentName;

            foreach (var item in stripChartTabData.ObjectCollection)
            {
                if (item is StripChartData)
                {
                    var stripChartData = item as StripChartData;
                    var newStripChartVM = new StripChartViewModel(daqController, this, stripChartData, maxNumDecimalsStripChartAxis, maxNumberPidsPerStripChart, GetExistingPidItemViewModelFromPidData);
                    AddStripChartViewModel(newStripChartVM);
                }
                else if (item is GaugeZoneData)
                {
                    var gaugeGroupData = item as GaugeZoneData;
                    var newGaugeGroupVM = new GaugeZoneViewModel(gaugeGroupData, GetExistingPidItemViewModelFromPidData);
                    AddGaugeZoneViewModel(newGaugeGroupVM);
                }
            }
        }

        private string GetUniqueChartName()
        {
            // An underscore followed by the GUID, with hyphens turned into underscores, meets
            // WPF's Name rules, which forbid hyphens and a leading digit.
            return "_" + Guid.NewGuid().ToString().Replace("-", "_");
        }
        #endregion 

        #region Crud operations - StripChart
        public void AddStripChartViewModel(StripChartViewModel addStripChartViewModel)
        {
            // Subscribing before adding means the child's IsRendering changes reach this pane as
            // soon as it is listed. The Add event carries no index, although the item is appended
            // at the end.
            addStripChartViewModel.PropertyChanged += StripChartViewModel_PropertyChanged;
            _stripChartViewModels.Add(addStripChartViewModel);
            OnPropertyChanged("StripChartViewModels");
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addStripChartViewModel);
            StripChartViewModels_CollectionChanged?.Invoke(this, e);
        }

        private void StripChartViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(IsRendering))
            {
                OnPropertyChanged(nameof(IsRendering));
            }
        }

        public void RemoveStripChartViewModel(StripChartViewModel removeStripChartViewModel)
        {
            // The index is taken before removal because the Remove event must report the position
            // the item held. The child is detached and disposed before it leaves the list, so
            // listeners receive an item that is already disposed.
            int index = _stripChartViewModels.IndexOf(removeStripChartViewModel);
            removeStripChartViewModel.PropertyChanged -= StripChartViewModel_PropertyChanged;
            removeStripChartViewModel.Dispose();
            _stripChartViewModels.Remove(removeStripChartViewModel);

            OnPropertyChanged("StripChartViewModels");
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removeStripChartViewModel, index);
            StripChartViewModels_CollectionChanged?.Invoke(this, e);
        }

        private void RemoveAllButThisStripChartViewModels(StripChartViewModel stripChartViewModel)
        {
            // ToList takes a snapshot first. Each removal changes _stripChartViewModels, and
            // enumerating the list directly while it changes would throw
            // InvalidOperationException.
            foreach (var removeStripChartVM in _stripChartViewModels.Where(s => s != stripChartViewModel).ToList())
            {
                RemoveStripChartViewModel(removeStripChartVM);
            }
        }

        private void RemoveAllStripChartViewModels()
        {
            foreach (var removeStripChartVM in _stripChartViewModels.ToList())
            {
                RemoveStripChartViewModel(removeStripChartVM);
            }
        }
        #endregion

        #region Crud operations - GaugeGroup

        public void AddGaugeZoneViewModel(GaugeZoneViewModel addGaugeGroupViewModel)
        {
            // Unlike strip charts, zones are not watched for property changes, so they never
            // affect IsRendering.
            _gaugeZoneViewModels.Add(addGaugeGroupViewModel);
            OnPropertyChanged("GaugeZoneViewModels");
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, addGaugeGroupViewModel);
            GaugeZoneViewModels_CollectionChanged?.Invoke(this, e);
        }

        public void RemoveGaugeZoneViewModel(GaugeZoneViewModel removeGaugeZoneViewModel)
        {
            // Follows the same order as RemoveStripChartViewModel: capture the index, dispose the
            // zone, then remove it and report the removal.
            int index = _gaugeZoneViewModels.IndexOf(removeGaugeZoneViewModel);
            removeGaugeZoneViewModel.Dispose();
            _gaugeZoneViewModels.Remove(removeGaugeZoneViewModel);

            OnPropertyChanged("GaugeZoneViewModels");
            var e = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove, removeGaugeZoneViewModel, index);
            GaugeZoneViewModels_CollectionChanged?.Invoke(this, e);
        }
        private void RemoveAllButThisGaugeZoneViewModels(GaugeZoneViewModel gaugeZoneViewModel)
        {
            // The snapshot is taken for the same reason as when removing strip charts.
            foreach (var removeGaugeGroupVM in _gaugeZoneViewModels.Where(s => s != gaugeZoneViewModel).ToList())
            {
                RemoveGaugeZoneViewModel(removeGaugeGroupVM);
            }
        }

        private void RemoveAllGaugeZoneViewModels()
        {
            foreach (var removeGaugeGroupVM in _gaugeZoneViewModels.ToList())
            {
                RemoveGaugeZoneViewModel(removeGaugeGroupVM);
            }
        }
        #endregion
        #region Serialization/Deserialization

        /// <summary>
        /// ParentName in the result comes from the GetParentInfo handler, not from the stored
        /// ParentName property. All charts are written before all zones, so a saved order that
        /// mixed the two comes back grouped by kind after a reload.
        /// </summary>
        public StripChartTabData GetObjectData()
        {
            ParentInfoEventArgs e = new();
            GetParentInfo.Invoke(this, e);

            StripChartTabData stripChartTabData = new StripChartTabData
            {
                IsActive = IsSelected,
                Index = Index,
                Header = Header,
                Name = ContentPaneName,
                ParentName = e.Name,
            };

            foreach (var stripChartVM in StripChartViewModels)
            {
                StripChartData stripChartData = stripChartVM.GetObjectData();
                stripChartTabData.ObjectCollection.Add(stripChartData);
            }

            foreach (var gaugeGroupVM in GaugeZoneViewModels)
            {
                GaugeZoneData gaugeGroupData = gaugeGroupVM.GetObjectData();
                stripChartTabData.ObjectCollection.Add(gaugeGroupData);
            }

            return stripChartTabData;
        }
        #endregion

        #region IDisposable Support

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) below.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes every child still held, on the first call only. The lists themselves are left
        /// unchanged.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    foreach (var stripChartVM in StripChartViewModels)
                    {
                        stripChartVM.Dispose();
                    }

                    foreach (var gaugeGroupVM in GaugeZoneViewModels)
                    {
                        gaugeGroupVM.Dispose();
                    }
                }
                _disposedValue = true;
            }
        }


        #endregion
    }
}
