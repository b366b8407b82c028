using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using Newtonsoft.Json;
using PowerCal.Interfaces.Services;
using Ixravo.PowerCal.UI.SerializeHelp;
using PowerCal.UI.Controls.Interfaces;
using PowerCal.UserData;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Gauges;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.PowerCal.ViewModels.Scalars;
using Ixravo.Utils;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;

namespace PowerCal.UI.Controls.Boards
{
    public class CanvasBoardViewModel : ViewModelBase
    {
        readonly UserPreferenceStore UserPreferenceStore;
        private readonly IDialogService DialogService;
        private readonly Dictionary<IBaseItemViewModel, CanvasItemNode> CreatedNodes = new Dictionary<IBaseItemViewModel, CanvasItemNode>();
        private readonly Dictionary<Type, Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>> NodeFactories;
        private bool DeserializationIsOccuring;

        private static readonly double MAX_CANVAS_ZOOM_SCALE = 2.0;
        private static readonly double MIN_CANVAS_ZOOM_SCALE = .4;
        private static readonly double MAX_CANVAS_ZOOM_PERCENT = (100.0 * MAX_CANVAS_ZOOM_SCALE);
        private static readonly double MIN_CANVAS_ZOOM_PERCENT = (100.0 * MIN_CANVAS_ZOOM_SCALE);

        private double _ContentScale = 1;
        private double _ContentOffsetX;
        private double _ContentOffsetY;
        private double _ContentViewportWidth;
        private double _ContentViewportHeight;
        private CanvasBoardItem selectedBoardItem;

        public event EventHandler<CanvasBoardItem> ItemRemovedFromCanvas;
        public SmartObservableCollection<Tuple<IBaseItemViewModel, Point>> TuningItems { get; private set; }
        public ObservableCollection<CanvasBoardItem> BoardItems { get; private set; }
        public ICommand RemoveBoardItemCommand { get; private set; }

        public ICommand RemoveAllBoardItemsCommand { get; set; }

        public ICommand RemoveAllBoardItemsButThisCommand { get; set; }

        private Tuple<CanvasItemNode, bool> CreateSingleItemNode(Tuple<IBaseItemViewModel, Point> tuneItem)
        {
            return CreateRequestForNewBoardItem(tuneItem.Item1, tuneItem.Item2, tuneItem.Item1.Name);
        }

        private Tuple<CanvasItemNode, bool> CreateSinglePidItemNode(Tuple<IBaseItemViewModel, Point> tuneItem)
        {
            return CreateRequestForNewBoardItem(tuneItem.Item1, tuneItem.Item2, "DataStream");
        }

        private Tuple<CanvasItemNode, bool> CreateScalarNode(Tuple<IBaseItemViewModel, Point> scalarTuneItemBoardTuple)
        {
            Tuple<CanvasItemNode, bool> createdNode = null;
            var scalarTuneItem = scalarTuneItemBoardTuple.Item1 as BaseScalarTuneItemViewModel;

            var scalarCanvasBoard = this.BoardItems.FirstOrDefault(x => x.Content.GetType() == typeof(ScalarViewModel));
            ScalarViewModel scalarViewModel = scalarCanvasBoard?.Content as ScalarViewModel;
            if (scalarViewModel != null)
            {
                scalarViewModel.TuneItems.Add(scalarTuneItem);
                createdNode = CreateRequestForNewChildOfExistingBoardItem(scalarTuneItem, scalarCanvasBoard);
            }
            // we need to create the ScalarViewModel and point its tune item at these values.
            else
            {
                var initialLocation = scalarTuneItemBoardTuple.Item2;
                scalarViewModel = new ScalarViewModel(scalarTuneItem);
                // handle the case when a scalar tune item is removed from the collection.
                // If there are no more Scalar tune items it means the view should be
                // removed from the board.
                scalarViewModel.TuneItems.CollectionChanged += ScalarTuneItem_CollectionChanged;
                createdNode = CreateRequestForNewBoardItem(scalarViewModel, initialLocation, "Scalars");
                // ...so it exists in the canvas for the next time a scalar tune item is added
                createdNode.Item1.Content = scalarTuneItem;
            }
            return createdNode;
        }

        private Tuple<CanvasItemNode, bool> CreateRequestForNewBoardItem(object content, Point initialLocation, string title)
        {
            CanvasItemNode node = new CanvasItemNode() { Content = content, ParentItem = new CanvasBoardItem(initialLocation, content, title) };
            return Tuple.Create<CanvasItemNode, bool>(node, true);
        }

        private Tuple<CanvasItemNode, bool> CreateRequestForNewChildOfExistingBoardItem(object content, CanvasBoardItem existingParentItem)
        {
            CanvasItemNode node = new CanvasItemNode() { Content = content, ParentItem = existingParentItem };
            return Tuple.Create<CanvasItemNode, bool>(node, false);
        }

        // Called when a tune item is removed from the Scalar tune item collection when based on a scalar tune item.
        private void ScalarTuneItem_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
                return;

            foreach (BaseScalarTuneItemViewModel eachItem in e.OldItems)
            {
                CanvasItemNode node = CreatedNodes[eachItem];
                // If this is the last scalar tune item being removed then remove the ScalarViewModel from the board.
                if ((node.ParentItem.Content as ScalarViewModel).TuneItems.Count == 0)
                {
                    this.RemoveBoardItem(node.ParentItem);
                }
                else
                {
                    // Just remove it.
                    CreatedNodes.Remove(eachItem);
                    RemoveTuningItem(eachItem);
                }
            }
        }

        public double ContentScale
        {
            get { return _ContentScale; }
            set
            {
                _ContentScale = Math.Min(MAX_CANVAS_ZOOM_SCALE, Math.Max(MIN_CANVAS_ZOOM_SCALE, value));
                RaisePropertyChanged("ContentScale");
                RaisePropertyChanged("ContentScalePercent");
            }
        }

        public string ContentScalePercent
        {
            get
            {
                return (_ContentScale * 100).ToString() + "%";
            }
            set
            {
                Match m = Regex.Match(value, @"([0-9]+)%?");
                if (m.Success && double.TryParse(m.Groups[1].Value, out var newScale))
                {
                    // only process values within the zoom range
                    if (newScale >= MIN_CANVAS_ZOOM_PERCENT && newScale <= MAX_CANVAS_ZOOM_PERCENT)
                    {
                        ContentScale = newScale / 100;
                    }
                }
            }
        }

        public ObservableCollection<string> PercentZoomItems { get; set; } = new ObservableCollection<string>()
        {
            "40%", "50%", "70%", "100%", "150%", "200%"
        };

        public double ContentOffsetX
        {
            get => _ContentOffsetX;
            set
            {
                if (_ContentOffsetX != value)
                {
                    _ContentOffsetX = value;
                    RaisePropertyChanged("ContentOffsetX");
                }
            }
        }

        public double ContentOffsetY
        {
            get => _ContentOffsetY;
            set
            {
                if (_ContentOffsetY != value)
                {
                    _ContentOffsetY = value;
                    RaisePropertyChanged("ContentOffsetY");
                }
            }
        }

        public double ContentViewportWidth
        {
            get => _ContentViewportWidth;
            set
            {
                if (_ContentViewportWidth != value)
                {
                    _ContentViewportWidth = value;
                    RaisePropertyChanged("ContentViewportWidth");
                }
            }
        }

        public double ContentViewportHeight
        {
            get => _ContentViewportHeight;
            set
            {
                if (_ContentViewportHeight != value)
                {
                    _ContentViewportHeight = value;
                    RaisePropertyChanged("ContentViewportHeight");
                }
            }
        }

        public CanvasBoardItem SelectedBoardItem
        {
            get { return selectedBoardItem; }
            set
            {
                if (selectedBoardItem != null)
                {
                    selectedBoardItem.IsSelected = false;
                }
                selectedBoardItem = value;
                if (selectedBoardItem != null)
                {
                    selectedBoardItem.IsSelected = true;
                }
                RaisePropertyChanged("SelectedBoardItem");
            }
        }

        public CanvasBoardViewModel(IDialogService dialogService)
        {
            BoardItems = new ObservableCollection<CanvasBoardItem>();
            TuningItems = new SmartObservableCollection<Tuple<IBaseItemViewModel, Point>>();
            TuningItems.CollectionChanged += TuningItems_CollectionChanged;

            // anything that happens here should leave TuningItems empty. Items are only added from here down when TuningItems changes.
            RemoveBoardItemCommand = new RelayCommand<CanvasBoardItem>(item => RemoveBoardItem(item));
            RemoveAllBoardItemsCommand = new WindowsCommon.RelayCommand(a => RemoveAllBoardItems(), b => CanRemoveAllBoardItems());
            RemoveAllBoardItemsButThisCommand = new RelayCommand<CanvasBoardItem>(item => RemoveAllBoardItemsButThis(item), a => CanRemoveAllBoardItemsButThis());

            // maps ui elements represented as instances of these types to methods that can create our internal node representations.
            var nodeFactoryMethods = new Dictionary<Type, Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>>()
            {
                [typeof(MapTuneItemViewModel)] = new Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>(CreateSingleItemNode),
                [typeof(FunctionTuneItemViewModelEx)] = new Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>(CreateSingleItemNode),
                [typeof(ScalarTuneItemViewModel)] = new Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>(CreateScalarNode),
                [typeof(StringScalarTuneItemViewModel)] = new Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>(CreateScalarNode),
                [typeof(ScalarPidItemViewModel)] = new Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>(CreateSinglePidItemNode),
                [typeof(HistogramViewModel)] = new Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>(CreateSingleItemNode),
                [typeof(GaugeGroupViewModel)] = new Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>(CreateSingleItemNode),
                [typeof(GaugeZoneViewModel)] = new Func<Tuple<IBaseItemViewModel, Point>, Tuple<CanvasItemNode, bool>>(CreateSingleItemNode),
            };

            NodeFactories = nodeFactoryMethods;
            DialogService = dialogService;
            this.UserPreferenceStore = new UserPreferenceStore();
        }

        public void Clear()
        {
            BoardItems.Clear();
            TuningItems.CollectionChanged -= TuningItems_CollectionChanged;
            TuningItems.Clear();
            TuningItems.CollectionChanged += TuningItems_CollectionChanged;
            CreatedNodes.Clear();
            CreatedNodes.Clear();
        }

        /// <summary>
        /// Bring the item to the front of other items in the collection.
        /// </summary>
        /// <param name="item"></param>
        public void BringItemFront(CanvasBoardItem item)
        {
            if (!BoardItems.Any(bi => bi == item))
            {
                throw new ArgumentException("No board item exsists " + item.Title, "item");
            }
            // if ZIndex was never set it will be zero unless it is the only item in the collection,
            // in which case just exit.
            if (BoardItems.Count == 1)
                return;
            int maxZorder = BoardItems.Max(bi => bi.ZIndex);
            // if zOrder for the item passed in is not the max and they aren't all the same number then bring it to the front
            if (maxZorder != item.ZIndex || BoardItems.All(bi => bi.ZIndex == maxZorder))
            {
                // default algorithm: last in first out
                // item is behind so bring it to the front by giving it the biggest index
                item.ZIndex = ++maxZorder;
            }
        }

        /// <summary>
        /// Create a string serialization of the current board.
        /// </summary>
        /// <returns></returns>
        public string SerializeContents()
        {
            return JsonConvert.SerializeObject(new { ContentScalePercent, BoardItems = BoardItems.Select(i => {
                BoardItemRecord retVal = new BoardItemRecord() { CanvasBoardItem = i };
                if (i.Content is ScalarViewModel)
                {
                    var record = i.Content as ScalarViewModel;
                    retVal.ItemType = BoardItemType.ScalarContainer;
                    retVal.TuneItems.AddRange(record.TuneItems.Select(ii => new TuneItemRecord() { TuneItemViewModelType = ii.GetType(), ParameterName = ii.Name }));
                }
                else if (i.Content is BaseTuneItemViewModel)
                {
                    var record = i.Content as BaseTuneItemViewModel;
                    retVal.ItemType = (i.Content is FunctionTuneItemViewModelEx) ? BoardItemType.FunctionContainer :
                        (i.Content is MapTuneItemViewModel) ? BoardItemType.MapContainer :
                        throw new InvalidOperationException("Cannot serialize a utility view of type '" + i.Content.GetType().Name + "'");
                    TuneItemRecord tuneItemRecord = new TuneItemRecord() { TuneItemViewModelType = record.GetType(), ParameterName = record.Name };
                    var splitView = i.SplitPanelViewReference;
                    if(splitView != null)
                    {
                        retVal.DisplayState = splitView.DisplayState;
                    }
                    else
                    {
                        // Something is wrong. The view should be set and still not disposed.
                        return null;
                    }
                    retVal.TuneItems.Add(tuneItemRecord);
                }
                else
                {
                    return null;
                }
                return retVal;
            }).Where(i => i != null).ToArray() });
        }

        // recreate the multi-tuner state from the given string
        public void DeserializeCalibrationItem(string record, Calibrations.Calibration tuneCalibration, Calibrations.Calibration fixedCalibration)
        {
            this.DeserializationIsOccuring = true;
            bool isFunctionHeatMapEnabled = UserPreferenceStore.ReadOrCreateTypedPreference<bool>("me.IsFunctionsHeatMapEnabled", true).Result;
            bool isMapHeatMapEnabled = UserPreferenceStore.ReadOrCreateTypedPreference<bool>("me.IsMapsHeatMapEnabled", true).Result;

            var boardItems = JsonConvert.DeserializeObject<BoardRecord>(record);
            this.ContentScalePercent = boardItems.ContentScalePercent;
            // we need to find the actual calibration item in the calibration and link them up.
            foreach (var eachStoredRecord in boardItems.BoardItems)
            {
                if(eachStoredRecord.ItemType == BoardItemType.ScalarContainer)
                {
                    ScalarViewModel scalarItem = new ScalarViewModel()
                    {
                        TuneItems = new SmartObservableCollection<BaseScalarTuneItemViewModel>(
                            eachStoredRecord.TuneItems
                            .Where(ti => typeof(BaseScalarTuneItemViewModel).IsAssignableFrom(ti.TuneItemViewModelType))
                            .Select(ti =>
                            {
                                Calibrations.CalibrationItems.BaseCalItem calItem = tuneCalibration.CalibrationItems.FirstOrDefault(i => i.Name == ti.ParameterName);
                                Calibrations.Interfaces.ICalibrationItem fixedItem = fixedCalibration?.FindCalibrationItem(ti.ParameterName);
                                if (calItem != null)
                                {
                                    return (ScalarTuneItemViewModel)TuneItemViewModelFactory.Instance.New(calItem, fixedItem, isHeatMapEnabled: true);
                                }
                                else
                                    return null;
                            })
                            .Where(ti => ti != null))
                    };

                    if (scalarItem.TuneItems.Count > 0)
                    {
                        eachStoredRecord.CanvasBoardItem.Content = scalarItem;
                        scalarItem.TuneItems.CollectionChanged += ScalarTuneItem_CollectionChanged;
                        foreach (var scalarTuneItem in scalarItem.TuneItems)
                            this.CreatedNodes[scalarTuneItem] = CreateRequestForNewChildOfExistingBoardItem(scalarTuneItem, eachStoredRecord.CanvasBoardItem).Item1;
                    }
                }
                // we have to do it this way (as opposed to creating each instance by class): TuneItemViewModelFactory doesn't have
                // enough information to create the Function setpoint and map setpoint types. We have to delegate that
                // to it, and because of that we don't need a switch here.
                else
                {
                    var paramName = eachStoredRecord.TuneItems[0].ParameterName; // assuming TuneItems.Count > 0
                    var calItem = tuneCalibration.CalibrationItems.FirstOrDefault((i) => { return (i.Name == paramName); });
                    if (calItem != null)
                    {
                        if (!eachStoredRecord.ItemType.ToString().Contains(calItem.GetType().Name))
                            continue;
                        bool makeHeatMap = (calItem is Calibrations.CalibrationItems.Function) ? isFunctionHeatMapEnabled : isMapHeatMapEnabled;
                        Calibrations.Interfaces.ICalibrationItem fixedItem = fixedCalibration?.FindCalibrationItem(calItem.Id);
                        var tuneItemViewModel = TuneItemViewModelFactory.Instance.New(calItem, fixedItem, isHeatMapEnabled: makeHeatMap);
                        eachStoredRecord.CanvasBoardItem.Content = tuneItemViewModel;
                    }
                    eachStoredRecord.CanvasBoardItem.SplitPanelViewDisplayState = eachStoredRecord.DisplayState;
                }
                // make sure we have actual content.
                if (eachStoredRecord.CanvasBoardItem.Content != null)
                {
                    // add the new board item and then add the tuning item so the handler
                    // will link them up.
                    this.BoardItems.Add(eachStoredRecord.CanvasBoardItem);
                    var contentType = eachStoredRecord.CanvasBoardItem.Content.GetType();
                    if (contentType != typeof(ScalarViewModel))
                    {
                        var createdNode = NodeFactories[contentType](new Tuple<IBaseItemViewModel, Point>((IBaseItemViewModel)eachStoredRecord.CanvasBoardItem.Content,
                            eachStoredRecord.CanvasBoardItem.CurrentLocation));
                        this.CreatedNodes[(BaseTuneItemViewModel)eachStoredRecord.CanvasBoardItem.Content] = createdNode.Item1;
                        createdNode.Item1.ParentItem = eachStoredRecord.CanvasBoardItem;
                    }
                }
            }
            this.DeserializationIsOccuring = false;
        }

        internal void DeselectSelectedItems()
        {
            foreach (CanvasBoardItem item in BoardItems.Where(bi => bi.IsSelected))
            {
                item.IsSelected = false;
            }
        }

        private void RemoveBoardItem(CanvasBoardItem item)
        {
            if (item.IsLocked && !DialogService.ConfirmActionDialog(item.Title + " is pinned are you sure you want to remove it from the board", "Confirm Remove Item"))
                return;

            // get all the nodes that reference this board item as their parent.
            var matchingNodes = CreatedNodes.Where(kvp => kvp.Value.ParentItem == item).ToList();
            // If there are none just skip this bit and remove this item
            if (matchingNodes != null)
            {
                foreach (var node in matchingNodes)
                {
                    // remove the node...
                    CreatedNodes.Remove(node.Key);
                    // and the corresponding item in the tuning items collection.
                    RemoveTuningItem(node.Key);
                }
            }
            // signal our observers and then remove it from the actual collection.
            ItemRemovedFromCanvas?.Invoke(this, item);
            BoardItems.Remove(item);
        }

        private void TuningItems_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action != NotifyCollectionChangedAction.Add)
                return;

            foreach (Tuple<IBaseItemViewModel, Point> newItem in e.NewItems)
            {
                if (!CreatedNodes.TryGetValue(newItem.Item1, out CanvasItemNode node))
                {
                    Tuple<CanvasItemNode, bool> createRequest = NodeFactories[newItem.Item1.GetType()].Invoke(newItem);
                    // add the node to the run-time created nodes
                    CreatedNodes[newItem.Item1] = createRequest.Item1;
                    if (createRequest.Item2 == true) // indicates new board item should be created
                    {
                        this.BoardItems.Add(createRequest.Item1.ParentItem);
                        // make sure it is in front
                        BringItemFront(createRequest.Item1.ParentItem);
                    }
                    if (!DeserializationIsOccuring)
                    {
                        this.DeselectSelectedItems();
                        SelectedBoardItem = createRequest.Item1.ParentItem;
                    }
                    // if it is the scalar project there is more to do.
                    if (newItem.Item1 is BaseScalarTuneItemViewModel)
                    {
                        BringItemFront(createRequest.Item1.ParentItem);
                    }
                    // if it is a gauge view setup a handler so we can shut down when an X is clicked.
                    else if (newItem.Item1 is GaugeZoneViewModel gaugeZoneView)
                    {
                        gaugeZoneView.GaugeZoneClosed += GaugeZoneViewModel_GaugeZoneClosed;

                    }
                    // every TuneItemViewModel changes IsVisible when the MapTunerViewModel opens a tuning display and
                    // if we didn't setup handlers here the user could remove board items by clicking the output tuning buttons
                    // in the tuning param tree, so add a handler and then match up the TuneItemViewModel with the
                    // board item on the board (could have a child relationship with a scalar board item)
                    // and remove that.
                    if (newItem.Item1 is BaseTuneItemViewModel baseTuneItem)
                    {
                        baseTuneItem.PropertyChanged += TuneItemViewModel_PropertyChanged;
                    }
                }
            }
        }

        private void TuneItemViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(BaseTuneItemViewModel.IsVisible))
            {
                if (sender is BaseTuneItemViewModel bti && !bti.IsVisible && !(bti is ScalarTuneItemViewModel))
                {
                    // we need to delete any boards with content that match our (invisible) tune item viewmodel.
                    var visibleBoards = BoardItems.Where(x => true).ToArray();
                    foreach (var cbi in visibleBoards)
                    {
                        if (cbi.Content is BaseTuneItemViewModel matchingTuneItem &&
                            matchingTuneItem.TunableCalItem.Id == bti.TunableCalItem.Id)
                        {
                            cbi.IsLocked = false;
                            RemoveBoardItem(cbi);
                        }
                    }
                }
            }
        }

        private void GaugeZoneViewModel_GaugeZoneClosed(object sender, EventArgs e)
        {
            if (sender is GaugeZoneViewModel gaugeZoneView)
            {
                // cleaning up the gauge zone viewmodel just got taken care of by someone else probably,
                // so we just need to look up the board that is the parent to this zone view model and remove it from
                // the collection.
                // because another view model is calling dispose instead we will receive a notification on closing instead of
                // the dispose method on the view model being called so we need to remove the handler ourselves.
                gaugeZoneView.GaugeZoneClosed -= GaugeZoneViewModel_GaugeZoneClosed;
                var canvasBoardItem = BoardItems.FirstOrDefault(x => x.Content == gaugeZoneView);
                if (canvasBoardItem != null)
                {
                    this.RemoveBoardItemCommand.Execute(canvasBoardItem);
                }
            }
        }

        private void RemoveTuningItem(IBaseItemViewModel itemToRemove)
        {
            ((IDisposable)itemToRemove).Dispose();
            // unlink the linked ViewModels
            var matchingItem = TuningItems.FirstOrDefault(ti => ti.Item1 == itemToRemove);
            if (matchingItem?.Item1 is BaseTuneItemViewModel bti)
            {
                bti.PropertyChanged -= TuneItemViewModel_PropertyChanged;
            }
            // remove it from the tuning items so the CanvasBoardView doesn't have anything in ItemsSource.
            TuningItems.Remove(matchingItem);
        }

        public void AddItemAtFirstAvailableLocation(IBaseItemViewModel viewModel, int shiftX = 50, int shiftY = 50)
        {
            // Algorithm: Start out from the origin and look for an item with that location.
            // If there isn't contents there then place the new item there. Otherwise, shift
            // the location over by a number of pixels and try again.
            int x = 0, y = 0;
            for (; FindItemLocation(x, y); x += shiftX, y += shiftY) ;
            var newLocation = new Point(x, y);
            if (viewModel is BaseTuneItemViewModel bti)
            {
                bti.PropertyChanged += TuneItemViewModel_PropertyChanged;
            }
            TuningItems.Add(new Tuple<IBaseItemViewModel, Point>(viewModel, newLocation));
        }


        // returns true if content exists at this location
        private bool FindItemLocation(int x, int y)
        {
            var matchedBoardItem = BoardItems.FirstOrDefault(i => i.CurrentLocation.X == x && i.CurrentLocation.Y == y);
            return matchedBoardItem != null;
        }

        public void RemoveAllBoardItems()
        {
            foreach (var item in BoardItems.ToList())
            {
                item.IsLocked = false; // we don't need to ask the user here because they just gave us explicit instructions :)
                RemoveBoardItem(item);
            }
        }

        private void RemoveBoardItemsWhere(Func<CanvasBoardItem, bool> predicate)
        {
            foreach (var item in BoardItems.ToList().Where(predicate))
            {
                item.IsLocked = false;
                RemoveBoardItem(item);
            }
        }

        private bool CanRemoveAllBoardItems()
        {
            return BoardItems.Count > 0;
        }

        private bool CanRemoveAllBoardItemsButThis()
        {
            return BoardItems.Count > 1;
        }

        private void RemoveAllBoardItemsButThis(CanvasBoardItem itemToKeep)
        {
            RemoveBoardItemsWhere(x => x != itemToKeep);
        }

        public void RemoveAllPidItems()
        {
            foreach (var item in BoardItems.ToList())
            {
                if (item.Content is GaugeZoneViewModel gaugeVM)
                {
                    gaugeVM?.Dispose();
                }
                else if (item.Content is GaugeGroupViewModel gaugeVM2)
                {
                    gaugeVM2?.Dispose();
                }
                else
                {
                    item.IsLocked = false;
                    RemoveBoardItem(item);
                }
            }
        }
    }

}
