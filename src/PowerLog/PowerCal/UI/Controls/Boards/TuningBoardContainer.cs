using Calibrations;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;
using Microsoft.Win32;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using PowerCal.UI.Controls.Maps;
using PowerCal.UserData;
using PowerCal.UserData.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml.Linq;
using Ixravo.Utils;
using Ixravo.UI.Utils.DragDrop;
using Color = System.Windows.Media.Color;

namespace PowerCal.UI.Controls.Boards
{
    /// <summary>
    /// Interaction logic for TuningBoardContainer.xaml
    /// </summary>
    [System.Obsolete("Tuning Board Container is not being used anymore replaced by canvas")]
    public class TuningBoardContainer : BoardContainer
    {
        private static TuneItemCache TuneItemCache = new TuneItemCache();
        public Ixravo.PowerCal.ViewModels.Scalars.ScalarViewModel ScalarVM { get; set; }
        #region Class "BoardItem"

        // A BoardItem holds the combination of a TuneItem and corresponding graphical container / control. It holds
        // both items together so that they can easily be disposed of together
        private class BoardItem
        {
            /// <summary>
            /// Get the string representation of a BaseTuneItemViewModel
            /// </summary>
            /// <param name="vm"></param>
            /// <returns>the string representation</returns>
            public static string ToString(Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel vm)
            {
                return Ixravo.Utils.TextParsing.EscapeString(vm.TunableCalItem.Name, true);
            }

            public Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel ViewModel;
            public FrameworkElement Control;

            public BoardItem(Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel vm, FrameworkElement ctrl)
            {
                ViewModel = vm;
                Control = ctrl;
            }

            public override string ToString()
            {
                return Ixravo.Utils.TextParsing.EscapeString(ViewModel.TunableCalItem.Name, true);
            }
        }

        #endregion

        private List<FrameworkElement> DxControls = new List<FrameworkElement>();


        //Command Help Fields
        Ixravo.PowerCal.ViewModels.ITuneItemViewModelFactory TuneItemViewModelFactory;
        Action<Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel> SpawnPopoutFactory;

        private readonly IUserPreferenceStore PreferenceStore = new UserPreferenceStore();

        private Dictionary<string, BoardItem> CalibrationItemsByName { get; set; } = new Dictionary<string, BoardItem>();

        public TuningBoardContainer(
            Action<Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel> popoutFactory,
            Ixravo.PowerCal.ViewModels.ITuneItemViewModelFactory itemVmFactory)
        {
            this.ScalarVM = new ScalarViewModel();

            SpawnPopoutFactory = popoutFactory;

            this.KeyDown += TuningBoardContainer_KeyDown;

            this.ScalarVM.ScalarCollectionChangedEvent += ScalarVM_ScalarCollectionChangedEvent;

            TuneItemViewModelFactory = itemVmFactory;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var wrapPanel = this.Template.FindName("wrapPanel", this) as WrapPanel;
            if (wrapPanel != null)
            {
                wrapPanel.RequestBringIntoView += WrapPanel_RequestBringIntoView;
            }
            else
            {
                throw new Exception("WrapPanel was not found!");
            }
        }

        private void WrapPanel_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Mark the event as handled to prevent the WrapPanel from bringing child elements into view
            // It was causing an unwanted auto-scroll to the bottom element in the container
            e.Handled = true;
        }

        #region BoardContainer members

        /// <summary>
        /// returns whether the container can accept the given object type
        /// or not
        /// </summary>
        /// <param name="pItem"></param>
        /// <returns></returns>
        public override bool AcceptsItem(object pItem)
        {
            if (pItem is Ixravo.PowerCal.ViewModels.BaseTuneItemViewModel) return true;
            return false;
        }

        /// <summary>
        /// Serialize the entire contents of the board to be stored to the Windows registry
        /// </summary>
        /// <returns></returns>
        public string SerializeContents()
        {
            var contents = CalibrationItemsByName.Aggregate("", (accum, item) => accum + "," + SerializeCalibrationItem(item.Value));
            return contents.Length > 0 ? contents.Substring(1) : contents;
        }

        private string SerializeCalibrationItem(BoardItem item)
        {
            return string.Format("{0}/{1}/{2}", item.ToString(), item.Control?.ActualWidth ?? 0, item.Control?.ActualHeight ?? 0);
        }

        //Deserialize an item using the tunable and fixed cals
        public void DeserializeCalibrationItem(string record, Calibration tuneCalibration, Calibration fixedCalibration)
        {
            string temp = record;
            string temp2 = "";
            List<string> recordContents = new List<string>();
            while ((temp2 = Ixravo.Utils.TextParsing.ReadToNext('/', ref temp, false, false)) != null)
                recordContents.Add(temp2);
            int contentStart = (recordContents.Count >= 4) ? 2 : 1;
            string name = Ixravo.Utils.TextParsing.UnescapeString(recordContents[0]);
            string itemType = (recordContents.Count >= 4) ? recordContents[1] : null;
            double width, height;
            double.TryParse(recordContents[contentStart], out width);
            double.TryParse(recordContents[contentStart + 1], out height);

            var isChartEnabled = PreferenceStore.ReadOrCreateTypedPreference("me.IsMapsHeatMapEnabled", true).Result;
            var isVeEnabled = PreferenceStore.ReadOrCreateTypedPreference("me.IsFunctionsHeatMapEnabled", true).Result;

            var tuneItem = tuneCalibration.CalibrationItems.First(nn => nn.Name == name);
            var fixedCalItem = fixedCalibration?.FindCalibrationItem(tuneItem.Id);

            var tuneItemVm = this.TuneItemViewModelFactory.New(
                tuneItem,
                fixedCalItem);

            if (tuneItemVm is MapTuneItemViewModel mapTuneItemViewModel)
            {
                mapTuneItemViewModel.IsHeatMapEnabled = isChartEnabled;
            }

            if (itemType != "contour3d")
                AddItem(tuneItemVm);
        }


        // Add an item to the container. This can be either a BaseTuneItemViewModel or graphical container
        // If a BaseTuneItemViewModel is given an appropriate control is constructed and returned.
        // If a graphical container is given, it is added to the container and nothing is returned
        // -> returns the FrameworkElement that is a graphical representation of the input or null if the item is a graphical FrameworkElement
        public override async Task<FrameworkElement> AddItem(object pItem)
        {
            // Are we dealing with a BaseTuneItemViewModel?
            var tuneItem = pItem as Ixravo.PowerCal.ViewModels.BaseTuneItemViewModel;
            if (tuneItem != null)
            {
                InsertItem(tuneItem, -1);

            }
            return this;
        }

        protected void InsertItem(Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel item, int index)
        {
            // Check to see if a control has already been created for this cal 
            if (CalibrationItemsByName.ContainsKey(BoardItem.ToString(item))) return;

            Action<UIElement, int> addAction = (UIElement x, int _) => {
                Items.Add(x);
                x.GotFocus += ItemGotFocus;
            };

            // Construction of an item for dropping on a particular place
            if (index != -1)
                addAction = (UIElement x, int y) => {
                    Items.Insert(y, x);
                    x.GotFocus += ItemGotFocus;
                };

            FrameworkElement ctrl = null;

            // Successfully casting for a scalar item.
            if (item is Ixravo.PowerCal.ViewModels.Scalars.ScalarTuneItemViewModel)
            {
                var scalarTuneItemVm = (Ixravo.PowerCal.ViewModels.Scalars.ScalarTuneItemViewModel)item;
                if (!ScalarVM.TuneItems.Contains(scalarTuneItemVm))
                {
                    string comment = scalarTuneItemVm.TunableCalItem.Comment;
                    scalarTuneItemVm.TunableCalItem.Description = comment;
                    scalarTuneItemVm.FixedCalItem.Description = comment;

                    //The scalar viewer holds all the scalars being displayed
                    //the first scalar being displayed to the tuner will contain
                    //the scalar view control to hold the items
                    if (this.ScalarVM.TuneItems.Count == 0)
                    {
                        ctrl = new Scalars.Views.ScalarView();
                        ctrl.DataContext = ScalarVM;
                        this.ScalarVM.TuneItems.Add(scalarTuneItemVm);
                        addAction(ctrl, index);
                    }
                    else
                    {
                        this.ScalarVM.TuneItems.Add(scalarTuneItemVm);
                    }
                }
            }
            else if (item is Ixravo.PowerCal.ViewModels.Maps.MapTuneItemViewModel)
            {
                {
                    var map = TuneItemCache.GetMap(item.TunableCalItem);
                    var styling = new Maps.Styling();
                    map.DataContext = item as Ixravo.PowerCal.ViewModels.Maps.MapTuneItemViewModel;

                    var tuneItem = (item as Ixravo.PowerCal.ViewModels.Maps.MapTuneItemViewModel).TunableCalItem as IRectangularMap;

                    addAction(map, index);
                    ctrl = map;
                    if (!PreferenceStore.ReadOrCreateTypedPreference<bool>("me.HideTuneValueOutOfRangeDialog", false).Result)
                    {
                        map.CheckValuesInRange();
                    }
                }
            }

            // Create a BoardItem to hold the container,control pair
            var board = new BoardItem(item, ctrl);
            CalibrationItemsByName.Add(board.ToString(), board);
        }

        #endregion

        private void ItemGotFocus(object sender, RoutedEventArgs e)
        {
            SelectedItem = sender;
        }

        #region Removing Controls

        /// <summary>
        /// handle key events on the 'all tuneables' board
        /// </summary>
        private void TuningBoardContainer_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                if (this.SelectedItem is FrameworkElement)
                {
                    RemoveItemControl(SelectedItem as FrameworkElement);
                    e.Handled = true; // do not process the base class's behavior!
                }
            }
        }

        /// <summary>
        /// removes a given item from this board
        /// </summary>
        /// <param name="item">item to remove</param>
        private void RemoveItemControl(FrameworkElement pControl)
        {
            Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel vm = null;
            System.IDisposable disposable = pControl as System.IDisposable;

            if (pControl != null)
            {
                // Try to get the TuneItem that this control references
                if (pControl is global::PowerCal.UI.Controls.Maps.Map)
                {
                    vm = ((global::PowerCal.UI.Controls.Maps.Map)pControl).DataContext;
                }
                else if (pControl is global::PowerCal.UI.Controls.Scalars.Views.ScalarView)
                {
                    var scalarViewModel = (ScalarViewModel)pControl.DataContext;
                    if (scalarViewModel != null)
                    {
                        foreach (ScalarTuneItemViewModel scalar in scalarViewModel.TuneItems)
                        {
                            this.CalibrationItemsByName.Remove(BoardItem.ToString(scalar));
                        }

                        scalarViewModel.TuneItems.Clear();
                    }

                    pControl.GotFocus -= ItemGotFocus;
                    this.Items.Remove(pControl);
                    pControl.DataContext = null;
                }
                else
                {
                    vm = pControl.DataContext as Ixravo.PowerCal.ViewModels.Interfaces.IBaseTuneItemViewModel;
                }


                // If it is a TuneItem remove its associated BoardItem
                if (vm != null)
                {
                    pControl.GotFocus -= ItemGotFocus;
                    this.Items.Remove(pControl);
                    SelectedItem = null;
                    CalibrationItemsByName.Remove(BoardItem.ToString(vm));
                }

                if (disposable != null)
                {
                    disposable.Dispose();
                }
            }
        }

        //Remove items that stop why an excluded filter
        private void ScalarVM_ScalarCollectionChangedEvent(object sender, ScalarViewModel.ScalarCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Remove)
            {
                foreach (ScalarTuneItemViewModel item in e.Items)
                {
                    this.CalibrationItemsByName.Remove(BoardItem.ToString(item));
                }
            }
        }
        #endregion

    }
}
