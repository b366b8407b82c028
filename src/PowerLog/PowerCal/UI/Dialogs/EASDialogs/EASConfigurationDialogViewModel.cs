/*
 * Edits one EAS PID on a working deep copy (ModifiedPid) while CurrentPid keeps the last saved
 * state. Each bound property setter writes its value into ModifiedPid and raises change
 * notifications; SetProperties pushes a PID's values through those setters, both at construction
 * and on Reset. For types that allow configurable scaling, the user chooses a map set from a list
 * that starts with a Custom entry built from the saved PID; choosing one copies its pullup,
 * mapping type and unit into the PID and refills the editable SensorMapping grid. SaveChanges
 * copies grid rows into the PID only for the Custom map set, sends the PID over the session and
 * makes the sent copy the new CurrentPid.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Devices.Communication.Cerberus.Interfaces;
using Devices.Communication.Cerberus.Models.EAS;
using Ixravo.UI.Utils.Extensions;

namespace PowerCal.UI.Dialogs.EASDialogs
{
    public class EASConfigurationDialogViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Only PID types in this set get the map set selector and scaling grid; with a single
        /// entry, only EGT sensors qualify.
        /// </summary>
        private static readonly HashSet<EASEnumType> EASTypesWithConfigurableScaling = new HashSet<EASEnumType>() { EASEnumType.EAS_EGT };

        private readonly ICerberusSession CerberusConnection;
        private readonly EASDevice ParentEASDevice;
        /// <summary>
        /// Predefined map sets offered after the Custom entry; they are never modified here.
        /// </summary>
        private readonly IEnumerable<EASMapSet> ReadOnlyMapSets;

        private EASMapSet _MapSet;
        private string _PidDisplayLabel;
        private string _Description;
        private string _DisplayUnits;
        private string _Name;
        private EASPullupType _Pullup;
        private EASMappingType _MappingType;
        private bool _ShowScalingData;
        private bool _ShowScalingMapGrid;
        private bool _IsSensorMappingReadOnly;
        private bool _UserCanEditPullupResistor;

        public ObservableCollection<EASMapSet> MapSetOptions { get; set; } = new ObservableCollection<EASMapSet>();

        public ObservableCollection<MapPoint> SensorMapping { get; set; } = new ObservableCollection<MapPoint>();

        /// <summary>
        /// Order matters: ShowScalingData must be set before SetProperties, because SetProperties
        /// builds the map set options only when scaling is shown.
        /// </summary>
        public EASConfigurationDialogViewModel(ICerberusSession cerberusConnection, EASDevice parentDevice, EASPid easPid, IEnumerable<EASMapSet> easMapSets)
        {
            DeleteMapPointCommand = new Microsoft.Toolkit.Mvvm.Input.RelayCommand<MapPoint>(RemoveSensorMappingPoint);
            this.ParentEASDevice = parentDevice;
            this.CerberusConnection = cerberusConnection;
            this.ReadOnlyMapSets = easMapSets;
            CurrentPid = easPid;
            // Edits go to a deep copy so CurrentPid stays unchanged until SaveChanges or a discard
            // resets from it.
            ModifiedPid = CurrentPid.DeepCopy();
            ShowScalingData = EASTypesWithConfigurableScaling.Contains(CurrentPid.Type);
            SetProperties(ModifiedPid);
            InitializePidDisplayLabel();
        }

        public ICommand DeleteMapPointCommand { get; private set; }

        /// <summary>
        /// Built from CurrentPid in InitializeMapSetOptions; it stays null when scaling is not
        /// shown, which the Pullup and MappingType setters check for.
        /// </summary>
        public EASMapSet CustomMapSet { get; private set; }

        public EASPid CurrentPid { get; private set; }

        public EASPid ModifiedPid { get; private set; }

        public EASMapSet MapSet
        {
            get => _MapSet;
            set
            {
                // Re-applies even when the same map set is chosen again if its stored points
                // differ from the grid rows, so the grid can be reloaded from the map set. A null
                // value compares only by reference, since null == false is false.
                if (value != _MapSet || value?.SensorMapping?.IsEquivalent(SensorMapping) == false)
                {
                    _MapSet = value;

                    if (value != null)
                    {
                        // A map set without its own id is treated as custom.
                        ModifiedPid.Mapset = value.MapSetId ?? EASPid.CustomSensorMapId;
                        // These go through the property setters, so pullup, mapping type and units
                        // are also written into ModifiedPid and into CustomMapSet.
                        Pullup = value.Pullup;
                        MappingType = value.MappingType;
                        DisplayUnits = value.Unit;
                    }

                    // The grid is editable only for the Custom map set; for example, choosing a
                    // predefined set with id 5 makes it read-only and also disables pullup editing
                    // through UpdateUserCanEditPullupResistor.
                    IsSensorMappingReadOnly = ModifiedPid.Mapset != EASPid.CustomSensorMapId;
                    UpdateSensorMappingObservableCollection();

                    NotifyPropertyChanged(nameof(ScalingLabel));
                    NotifyPropertyChanged(nameof(MapSet));
                }
            }
        }

        /// <summary>
        /// Combined label such as "EGT Channel B(1234) -- Left Bank"; it is re-notified from both
        /// PidDisplayLabel and Name.
        /// </summary>
        public string PidSelectionDisplayLabel => $"{PidDisplayLabel} -- {Name}";

        public string PidDisplayLabel
        {
            get => _PidDisplayLabel;
            set
            {
                if (value != _PidDisplayLabel)
                {
                    _PidDisplayLabel = value;
                    NotifyPropertyChanged(nameof(PidDisplayLabel));
                    NotifyPropertyChanged(nameof(PidSelectionDisplayLabel));
                }
            }
        }

        public string Description
        {
            get => _Description;
            set
            {
                if (value != _Description)
                {
                    _Description = value;
                    // Each setter like this one mirrors the value into ModifiedPid, which is what
                    // SaveChanges later uploads.
                    ModifiedPid.Strings.UserStrings.Description = value;
                    NotifyPropertyChanged(nameof(Description));
                }
            }
        }

        public string DisplayUnits
        {
            get => _DisplayUnits;
            set
            {
                if (value != _DisplayUnits)
                {
                    _DisplayUnits = value;
                    ModifiedPid.UnitType = value;
                    NotifyPropertyChanged(nameof(DisplayUnits));
                }
            }
        }

        public string Name
        {
            get => _Name;
            set
            {
                if (value != _Name)
                {
                    _Name = value;
                    ModifiedPid.Strings.UserStrings.LongName = value;
                    NotifyPropertyChanged(nameof(Name));
                    NotifyPropertyChanged(nameof(PidSelectionDisplayLabel));
                }
            }
        }

        public EASPullupType Pullup
        {
            get => _Pullup;
            set
            {
                if (value != _Pullup)
                {
                    _Pullup = value;
                    ModifiedPid.Pullup = value;
                    // Keeps the Custom entry in step with the pullup so reselecting Custom shows
                    // the edited value.
                    if (CustomMapSet != null)
                    {
                        CustomMapSet.Pullup = value;
                    }
                    NotifyPropertyChanged(nameof(Pullup));
                }
            }
        }

        public EASMappingType MappingType
        {
            get => _MappingType;
            set
            {
                if (value != _MappingType)
                {
                    _MappingType = value;
                    ModifiedPid.MappingType = value;
                    if (CustomMapSet != null)
                    {
                        CustomMapSet.MappingType = value;
                    }
                    // Pullup editing depends on the mapping type, so it is recomputed here as well
                    // as when read-only state changes.
                    UpdateUserCanEditPullupResistor();
                    NotifyPropertyChanged(nameof(ScalingLabel));
                    NotifyPropertyChanged(nameof(MappingType));
                }
            }
        }

        public bool ShowScalingData
        {
            get => _ShowScalingData;
            set
            {
                if (value != _ShowScalingData)
                {
                    _ShowScalingData = value;
                    NotifyPropertyChanged("ShowScalingData");
                }
            }
        }

        public bool ShowScalingMapGrid
        {
            get => _ShowScalingMapGrid;
            set
            {
                if (value != _ShowScalingMapGrid)
                {
                    _ShowScalingMapGrid = value;
                    NotifyPropertyChanged("ShowScalingMapGrid");
                }
            }
        }

        public string ScalingLabel
        {
            get
            {
                // Any mapping type other than resistive, or no map set at all, is labelled
                // Voltage.
                return MapSet?.MappingType == EASMappingType.EASMappingResitive ? "Resistance" : "Voltage";
            }
        }

        public bool IsSensorMappingReadOnly
        {
            get => _IsSensorMappingReadOnly;
            private set
            {
                if (value != _IsSensorMappingReadOnly)
                {
                    _IsSensorMappingReadOnly = value;
                    UpdateUserCanEditPullupResistor();
                    NotifyPropertyChanged(nameof(IsSensorMappingReadOnly));
                }
            }
        }

        public bool UserCanEditPullupResistor
        {
            get => _UserCanEditPullupResistor;
            private set
            {
                if (value != _UserCanEditPullupResistor)
                {
                    _UserCanEditPullupResistor = value;
                    NotifyPropertyChanged(nameof(UserCanEditPullupResistor));
                }
            }
        }

        /// <summary>
        /// Each assignment runs through the setters and so also writes back into the given PID; the
        /// map set selection comes last so it can override pullup, mapping type and units from the
        /// chosen set.
        /// </summary>
        private void SetProperties(EASPid easPid)
        {
            Description = easPid.Strings.UserStrings.Description;
            Name = easPid.Strings.UserStrings.LongName;
            DisplayUnits = easPid.UnitType;
            Pullup = easPid.Pullup;
            MappingType = easPid.MappingType;
            if (ShowScalingData)
            {
                InitializeMapSetOptions();
            }
        }

        private void InitializePidDisplayLabel()
        {
            // Label format is description, optional channel text, then serial in parentheses, e.g.
            // "EGT Channel B(1234)"; a null device gives empty parentheses.
            string sPidDescription = CurrentPid.Type.GetEnumDescription();
            string sChannelName = GetChannelLabel();
            PidDisplayLabel = string.Format(
                "{0}{1}({2})", sPidDescription, sChannelName, ParentEASDevice?.Serial);
        }

        /// <summary>
        /// Converts a zero-based index to spreadsheet-style letters: 0 → "A", 25 → "Z", 26 → "AA"
        /// (26 % 26 = 0 gives "A", then 26 / 26 - 1 = 0 gives "A"), 27 → "AB", 702 → "AAA".
        /// </summary>
        public static string GetChannelLetters(uint channelIdx)
        {
            uint iIndex = channelIdx;
            string channelLetters = "";
            // Prepends each letter, because the least significant letter is produced first.
            void buildChannelLetters(uint charIdx) { channelLetters = $"{(char)('A' + charIdx)}{channelLetters}"; }
            while (iIndex >= 26)
            {
                buildChannelLetters(iIndex % 26);
                // Subtracting 1 makes the numbering bijective, so "A" in a higher position means
                // 1, not 0; without it 26 would give "BA".
                iIndex = (iIndex / 26) - 1;
            }
            buildChannelLetters(iIndex);
            return channelLetters;
        }

        /// <summary>
        /// Returns text only when the device has more than one PID; the channel is the position of
        /// the PID with CurrentPid's id, so the third PID gives " Channel C".
        /// </summary>
        public string GetChannelLabel()
        {
            string sChannelName = "";
            if (ParentEASDevice?.Pids?.Count() > 1)
            {
                uint iChannel = 0;
                foreach (var pid in ParentEASDevice.Pids)
                {
                    if (pid.Id == CurrentPid.Id)
                    {
                        break;
                    }
                    iChannel++;
                }
                // If no PID matched, the counter equals the count and no channel text is added.
                if (iChannel < ParentEASDevice.Pids.Count())
                {
                    sChannelName = " Channel " + GetChannelLetters(iChannel);
                }
            }
            return sChannelName;
        }

        private void UpdateUserCanEditPullupResistor()
        {
            // Editable only for a custom, resistive mapping; read-only predefined sets and voltage
            // mappings disable it.
            UserCanEditPullupResistor = !IsSensorMappingReadOnly && MappingType == EASMappingType.EASMappingResitive;
        }

        private void InitializeMapSetOptions()
        {
            // The Custom entry reflects the saved PID, not the working copy; a missing mapping
            // becomes an empty array so the grid still appears.
            CustomMapSet = new EASMapSet
            {
                MapSetId = EASPid.CustomSensorMapId,
                Name = "Custom",
                SensorMapping = CurrentPid.SensorMapping ?? Array.Empty<MapPoint>(),
                Pullup = CurrentPid.Pullup,
                Unit = CurrentPid.UnitType,
                MappingType = CurrentPid.MappingType
            };

            // Clearing first keeps Reset from adding the options a second time.
            MapSetOptions.Clear();
            MapSetOptions.Add(CustomMapSet);
            foreach (var easMapSet in ReadOnlyMapSets)
            {
                MapSetOptions.Add(easMapSet);
            }

            SelectMapSetFromPidKey();
        }

        private void SelectMapSetFromPidKey()
        {
            // Picks the option whose id matches the working PID's map set; an id that is not among
            // the options falls back to Custom.
            MapSet = MapSetOptions.FirstOrDefault(x => x.MapSetId == ModifiedPid?.Mapset) ?? CustomMapSet;
        }

        private void UpdateSensorMappingObservableCollection()
        {
            SensorMapping.Clear();
            if (MapSet?.SensorMapping != null)
            {
                foreach (var point in MapSet.SensorMapping)
                {
                    SensorMapping.Add(point);
                }

                // The grid shows only if the map set has points and scaling is enabled for this
                // PID type.
                ShowScalingMapGrid = ShowScalingData;
            }
            else
            {
                ShowScalingMapGrid = false;
            }
        }

        private void RemoveSensorMappingPoint(MapPoint point)
        {
            SensorMapping?.Remove(point);
        }

        public MapPoint AddSensorMappingPoint(int index)
        {
            // New rows start at 0 input and 0 output; the caller decides the position and receives
            // the point so it can scroll to it.
            var point = new MapPoint { Input = 0, Output = 0 };
            SensorMapping.Insert(index, point);
            return point;
        }

        /// <summary>
        /// Throws away all edits by copying the saved PID again and reapplying it, which also
        /// rebuilds the map set options.
        /// </summary>
        public void Reset()
        {
            ModifiedPid = CurrentPid.DeepCopy();
            SetProperties(ModifiedPid);
        }

        public void SaveChanges()
        {
            // Grid rows are copied into the PID only for a custom map set; a predefined set is
            // sent by its id alone.
            if (ShowScalingData && !IsSensorMappingReadOnly)
            {
                // Each row is deep-copied so the stored mapping is not tied to objects the grid
                // can still edit.
                ModifiedPid.SensorMapping = SensorMapping.Select(x => x.DeepCopy());
                CustomMapSet.SensorMapping = ModifiedPid.SensorMapping;
            }
            CerberusConnection.UpdateEASPid(ModifiedPid);
            // After uploading, the sent values become the saved state, so a later Reset returns to
            // them.
            CurrentPid = ModifiedPid.DeepCopy();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void NotifyPropertyChanged(string name)
        {
            // The handler is read once into a local, so the null check and the call use the same
            // delegate.
            var eventHandler = PropertyChanged;
            eventHandler?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
