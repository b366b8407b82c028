/*
 * Models one tune's calibration items for the save and load dialog, with a tune-level save type
 * kept in step with the items' own save types. Setting the tune-level value writes it to each item
 * that lists that type. Any item change recomputes the tune-level value as the shared type, or as
 * null when the items disagree. A boolean guard stops those writes from triggering the
 * recomputation midway. Each item wraps a fresh view model over the source item's data, starts
 * selected with FileSaveOnly, and may be limited to a given list of allowed save type names.
 */
using PowerCal.Model.Enums;
using PowerCal.UI.Dialogs.SelectableItemsCollection;
using Ixravo.PowerCal.ViewModels.Functions;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Scalars;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PowerCal.UI.Dialogs.SaveCalFile.ViewModels
{
    public class TuneViewModel : SelectableItemsObservableCollection<CalibrationItemViewModel>
    {
        private string _Tune;
        private CalibrationItemViewModel _SelectedCalibrationItem;
        private ModificationSaveType? _GlobalModificationSaveType;

        public string Tune
        {
            get { return _Tune; }
            set { _Tune = value; OnPropertyChanged(nameof(Tune)); }
        }

        public CalibrationItemViewModel SelectedCalibrationItem
        {
            get { return _SelectedCalibrationItem; }
            set { _SelectedCalibrationItem = value; OnPropertyChanged(nameof(SelectedCalibrationItem)); }
        }

        /// <summary>
        /// Null means the items do not all share one save type; a non-null value is pushed down to
        /// the items before observers are notified.
        /// </summary>
        public ModificationSaveType? GlobalModificationSaveType
        {
            get { return _GlobalModificationSaveType; }
            set
            {
                _GlobalModificationSaveType = value;
                if (_GlobalModificationSaveType.HasValue)
                {
                    SetModificationSaveType(_GlobalModificationSaveType.Value);
                }
                OnPropertyChanged(nameof(GlobalModificationSaveType));
            }
        }

        /// <summary>
        /// Set while SetModificationSaveType writes to items, so that the per-item change
        /// notifications do not recompute and overwrite the tune-level value halfway through the
        /// loop.
        /// </summary>
        private bool ignoreSaveTypeChangeNotifications = false;

        public TuneViewModel(string tune, IEnumerable<CalibrationItemViewModel> calibrationItemViewModels) : base(calibrationItemViewModels)
        {
            Tune = tune;
            // Registers the recompute callback with the base collection under the item property
            // name ModificationSaveType, then derives the starting tune-level value from the
            // items.
            AddObserver(nameof(CalibrationItemViewModel.ModificationSaveType), ModificationSaveTypeChanged);
            UpdateGlobalModificationSaveType();
        }

        private void SetModificationSaveType(ModificationSaveType saveType)
        {
            ignoreSaveTypeChangeNotifications = true;
            if (GlobalModificationSaveType != null)
            {
                foreach (var item in Items)
                {
                    // Matching is by enum name against the item's allowed list, so an item whose
                    // list lacks that name keeps its current type.
                    if (item.ModificationSaveTypes.Contains(saveType.ToString()))
                    {
                        item.ModificationSaveType = saveType;
                    }
                }
            }
            ignoreSaveTypeChangeNotifications = false;
        }

        private void ModificationSaveTypeChanged(PropertyChangedEventArgs e)
        {
            UpdateGlobalModificationSaveType();
        }

        private void UpdateGlobalModificationSaveType()
        {
            if (!ignoreSaveTypeChangeNotifications)
            {
                // With no items, the tune-level value is left unchanged.
                if (!Items.Any())
                    return;

                var firstSaveType = Items.First().ModificationSaveType;

                // Example: two items that are both FileSaveOnly give FileSaveOnly, and the setter
                // writes it back to them under the guard; if one item has a different type, the
                // result is null.
                if (Items.All(t => t.ModificationSaveType == firstSaveType))
                {
                    GlobalModificationSaveType = firstSaveType;
                }
                else
                {
                    GlobalModificationSaveType = null;
                }
            }
        }
    }

    public class CalibrationItemViewModel : INotifyPropertyChanged, Ixravo.PowerCal.ViewModels.Interfaces.ISelectable
    {
        private bool _IsSelected;

        public bool IsSelected
        {
            get { return _IsSelected; }
            set { _IsSelected = value; OnPropertyChanged(nameof(IsSelected)); }
        }

        public string Name { get { return CalibrationItem.Name; } }
        /// <summary>
        /// Derived from the exact runtime class of the wrapped item through GetCalibrationType.
        /// </summary>
        public CalibrationItemType Type { get { return GetCalibrationType(CalibrationItem.GetType()); } }

        public ObservableCollection<string> ModificationSaveTypes { get; private set; }
        private ModificationSaveType _ModificationSaveType;

        public ModificationSaveType ModificationSaveType
        {
            get { return _ModificationSaveType; }
            set
            { _ModificationSaveType = value; OnPropertyChanged(nameof(ModificationSaveType)); }
        }

        private bool _supportsModificationTypes;
        public bool SupportsModificationTypes
        {
            get { return _supportsModificationTypes; }
            set
            {
                // Notifies only on an actual change of value.
                if (_supportsModificationTypes != value)
                {
                    _supportsModificationTypes = value;
                    OnPropertyChanged(nameof(SupportsModificationTypes));
                }
            }
        }

        public IBaseTuneItemViewModel CalibrationItem { get; }

        public CalibrationItemViewModel(IBaseTuneItemViewModel calibrationItem)
        {
            // For the three known kinds, a new view model is built over the same Data object, with
            // a map's axis normalizers rebuilt the same way when present; any other kind is stored
            // as given.
            if (calibrationItem is FunctionTuneItemViewModelEx fn)
            {
                CalibrationItem = new FunctionTuneItemViewModelEx(fn.Data);
            }
            else if (calibrationItem is MapTuneItemViewModel m)
            {
                FunctionTuneItemViewModelEx xOne = null;
                if (m.XAxisNormalizer != null)
                {
                    xOne = new FunctionTuneItemViewModelEx(m.XAxisNormalizer.Data);
                }

                FunctionTuneItemViewModelEx yOne = null;
                if (m.YAxisNormalizer != null)
                {
                    yOne = new FunctionTuneItemViewModelEx(m.YAxisNormalizer.Data);
                }

                CalibrationItem = new MapTuneItemViewModel(m.Data, xOne, yOne);
            }
            else if (calibrationItem is ScalarTuneItemViewModel s)
            {
                CalibrationItem = new ScalarTuneItemViewModel(s.Data);
            }
            else
            {
                CalibrationItem = calibrationItem;
            }

            // Defaults: selected, FileSaveOnly, user-editable, with every ModificationSaveType
            // name offered as a choice.
            IsSelected = true;
            ModificationSaveType = ModificationSaveType.FileSaveOnly;
            SupportsModificationTypes = true;

            ModificationSaveTypes = new ObservableCollection<string>(Enum.GetNames(typeof(ModificationSaveType)));
        }

        /// <summary>
        /// The chained constructor runs first; its defaults are then replaced by the given names
        /// and forced type, and SupportsModificationTypes becomes false.
        /// </summary>
        public CalibrationItemViewModel(IBaseTuneItemViewModel calibrationItem, string[] availableSaveTypes, ModificationSaveType forcedSaveType) : this(calibrationItem)
        {
            ModificationSaveTypes = new ObservableCollection<string>(availableSaveTypes);
            ModificationSaveType = forcedSaveType;
            SupportsModificationTypes = false;
        }

        /// <summary>
        /// Only the offered names change; the save type stays FileSaveOnly from the chained
        /// constructor, and editing stays enabled.
        /// </summary>
        public CalibrationItemViewModel(IBaseTuneItemViewModel calibrationItem, string[] availableSaveTypes) : this(calibrationItem)
        {
            ModificationSaveTypes = new ObservableCollection<string>(availableSaveTypes);
        }

        /// <summary>
        /// Uses exact type comparison, so subclasses and any unrecognised kind report Map; items
        /// that the constructor builds for the three known kinds have those exact types.
        /// </summary>
        private CalibrationItemType GetCalibrationType(Type type)
        {
            if (type == typeof(ScalarTuneItemViewModel))
            {
                return CalibrationItemType.Scalar;
            }
            else if (type == typeof(FunctionTuneItemViewModelEx))
            {
                return CalibrationItemType.Function;
            }

            return CalibrationItemType.Map;
        }

        #region INotifyPropertyChanged members
        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
