/*
 * Keeps the editable preferences in memory, loads them from and saves them to the application
 * settings store, and tracks edits against a snapshot. The logger constructor loads the stored
 * values, which also takes the snapshot. IsDirty compares that snapshot with the live values, Save
 * persists and re-snapshots, Reload copies the snapshot back, and Reset restores the store's
 * defaults and loads again. Save and Reset raise Changed with a before and after pair, and every
 * setter goes through SetProperty, which raises PropertyChanged only when the value really
 * changes.
 */
using System;
using System.IO;
using NorveLor.PowerLog.Interfaces;
using Unit = UnitConversion.Unit;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Serilog;

namespace NorveLor.PowerLog.Models
{
    public class PreferencesModel : ObservableObject, IPreferences, IEquatable<PreferencesModel>
    {
        private readonly ILogger _logger;

        #region Constructors
        public PreferencesModel(ILogger logger)
        {
            _logger = logger;

            LoadPreferences();
            // The logging handler is attached only after LoadPreferences, so the first assignments
            // from the store are not logged as edits.
            PropertyChanged += PreferencesModel_PropertyChanged;
        }
        /// <summary>
        /// Copies the seven preference values into a standalone snapshot; it reads the public
        /// getters, so the copy holds already expanded paths, and it loads nothing from the store.
        /// </summary>
        public PreferencesModel(PreferencesModel originalPreferences)
        {
            LogPath = originalPreferences.LogPath;
            LayoutPath = originalPreferences.LayoutPath;
            Units = originalPreferences.Units;
            MaxStripChartPids = originalPreferences.MaxStripChartPids;
            MaxStripChartAxisDecimals = originalPreferences.MaxStripChartAxisDecimals;
            IsCursorCenteredWhenPanningWithKeyboard = originalPreferences.IsCursorCenteredWhenPanningWithKeyboard;
            IsAutoSaveOnClose = originalPreferences.IsAutoSaveOnClose;
        }
        #endregion

        #region Properties
        /// <summary>
        /// Baseline for IsDirty and Reload; replaced by every load and every Save.
        /// </summary>
        private PreferencesModel _originalPreferences;
        public bool IsDirty
        {
            // Compares by value through Equals, so undoing an edit by hand makes IsDirty false
            // again.
            get { return !_originalPreferences.Equals(this); }
        }

        #region Preferences

        private string _logPath;
        public string LogPath
        {
            // The field keeps environment variables unexpanded and only the getter expands them,
            // so Equals, Save and the snapshot all work with the expanded form.
            get { return Environment.ExpandEnvironmentVariables(_logPath); }
            set { SetProperty(ref _logPath, value); }
        }

        private string _layoutPath;
        public string LayoutPath
        {
            get { return Environment.ExpandEnvironmentVariables(_layoutPath); }
            set { SetProperty(ref _layoutPath, value); }
        }

        private Unit.MeasurementSystem _units;
        public Unit.MeasurementSystem Units
        {
            get { return _units; }
            set { SetProperty(ref _units, value); }
        }

        private int _maxStripChartPids;
        public int MaxStripChartPids
        {
            get { return _maxStripChartPids; }
            set { SetProperty(ref _maxStripChartPids, value); }
        }

        private int _maxStripChartAxisDecimals;
        public int MaxStripChartAxisDecimals
        {
            get { return _maxStripChartAxisDecimals; }
            set { SetProperty(ref _maxStripChartAxisDecimals, value); }
        }

        private bool _isCursorCenteredWhenPanningWithKeyboard;

        /// <summary>
        /// Indicates whether the zoom window should be centered at the cursor position before panning with the keyboard
        /// </summary>
        public bool IsCursorCenteredWhenPanningWithKeyboard
        {
            get { return _isCursorCenteredWhenPanningWithKeyboard; }
            set { SetProperty(ref _isCursorCenteredWhenPanningWithKeyboard, value); }
        }

        private bool _isAutoSaveOnClose;
        public bool IsAutoSaveOnClose
        {
            get { return _isAutoSaveOnClose; }
            set { SetProperty(ref _isAutoSaveOnClose, value); }
        }
        #endregion
        #endregion

        #region Methods

        public event EventHandler<PreferencesChangedEventArgs> Changed;

        /// <summary>
        /// Saves the preferences
        /// </summary>
        public void Save()
        {
            _logger.Debug("Saving preferences to {PreferencesLocation}", "Default");

            Properties.Settings.Default.LogPath = LogPath;
            Properties.Settings.Default.LayoutPath = LayoutPath;
            Properties.Settings.Default.Units = Units;
            Properties.Settings.Default.MaxStripChartPids = MaxStripChartPids;
            Properties.Settings.Default.MaxStripChartAxisDecimals = MaxStripChartAxisDecimals;
            Properties.Settings.Default.IsCursorCenteredWhenPanningWithKeyboard = IsCursorCenteredWhenPanningWithKeyboard;
            Properties.Settings.Default.IsAutoSaveOnClose = IsAutoSaveOnClose;
            // Until this call the assigned values live only in the in-memory settings object.
            Properties.Settings.Default.Save();

            // Previous is the old snapshot and Current is this live object, not a copy, so a
            // handler that keeps Current also sees later edits.
            var eventArgs = new PreferencesChangedEventArgs(_originalPreferences, this);
            Changed?.Invoke(this, eventArgs);

            // Replaced only after handlers have run, so during Changed IsDirty still compares
            // against the values from before the save.
            _originalPreferences = new PreferencesModel(this); //Preferences backup for reload if needed
            // IsDirty is computed rather than stored, so its change notice has to be raised by
            // hand once the new snapshot makes it false.
            OnPropertyChanged(nameof(IsDirty));
        }

        /// <summary>
        /// Reloads the original preferences from before any changes were made
        /// </summary>
        public void Reload()
        {
            _logger.Debug("Reloading preferences to original values");

            // Each setter raises PropertyChanged only for values that differ from the snapshot;
            // Changed is not raised and the store is left untouched.
            LogPath = _originalPreferences.LogPath;
            LayoutPath = _originalPreferences.LayoutPath;
            Units = _originalPreferences.Units;
            MaxStripChartPids = _originalPreferences.MaxStripChartPids;
            MaxStripChartAxisDecimals = _originalPreferences.MaxStripChartAxisDecimals;
            IsCursorCenteredWhenPanningWithKeyboard = _originalPreferences.IsCursorCenteredWhenPanningWithKeyboard;
            IsAutoSaveOnClose = _originalPreferences.IsAutoSaveOnClose;
        }

        /// <summary>
        /// Reloads the preferences to an uninitialized state
        /// </summary>
        public void Reset()
        {
            _logger.Debug("Reseting preferences from {PreferencesLocation}", "Default");

            // Copied before the store is reset, because LoadPreferences overwrites both the live
            // values and the snapshot.
            var original = new PreferencesModel(this);

            // Restores the store's values to their defaults, so the load that follows reads
            // defaults rather than the saved choices.
            Properties.Settings.Default.Reset();
            LoadPreferences();

            var eventArgs = new PreferencesChangedEventArgs(original, this);
            Changed?.Invoke(this, eventArgs);
        }
        #endregion

        #region Event Handler Methods
        private void LoadPreferences()
        {
            _logger.Debug("Loading preferences from {PreferencesLocation}", "Default");

            LogPath = Properties.Settings.Default.LogPath;
            LayoutPath = Properties.Settings.Default.LayoutPath;
            Units = Properties.Settings.Default.Units;
            MaxStripChartPids = Properties.Settings.Default.MaxStripChartPids;
            MaxStripChartAxisDecimals = Properties.Settings.Default.MaxStripChartAxisDecimals;
            IsCursorCenteredWhenPanningWithKeyboard = Properties.Settings.Default.IsCursorCenteredWhenPanningWithKeyboard;
            IsAutoSaveOnClose = Properties.Settings.Default.IsAutoSaveOnClose;

            // Replaces the literal <Personal> token with the Personal folder path, so
            // <Personal>\Logs becomes that folder's path followed by \Logs; a path without the
            // token is unchanged.
            LogPath = LogPath.Replace("<Personal>", Environment.GetFolderPath(Environment.SpecialFolder.Personal));
            LayoutPath = LayoutPath.Replace("<Personal>", Environment.GetFolderPath(Environment.SpecialFolder.Personal));

            // CreateDirectory also creates missing parent folders and does nothing when the folder
            // already exists.
            Directory.CreateDirectory(LogPath);
            Directory.CreateDirectory(LayoutPath);
             
            _logger.Verbose("Creating instance of original preferences");
            // Taken last so that it matches the values just loaded, which leaves IsDirty false
            // right after a load.
            _originalPreferences = new PreferencesModel(this); //Preferences backup for reload if needed
        }

        private void PreferencesModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            _logger.Debug("The {Preference} preference was changed", e.PropertyName);
        }
        #endregion

        public override bool Equals(object obj)
        {
            // The as cast turns anything that is not a PreferencesModel into null, which the typed
            // overload reports as unequal.
            return Equals(obj as PreferencesModel);
        }

        public bool Equals(PreferencesModel other)
        {
            if (other == null)
                return false;
            // The string comparisons are ordinal and case sensitive, so two paths that differ only
            // in letter case count as a change.
            if (LogPath.Equals(other.LogPath) && LayoutPath.Equals(other.LayoutPath) &&
                Units.Equals(other.Units) &&
                MaxStripChartPids.Equals(other.MaxStripChartPids) &&
                MaxStripChartAxisDecimals.Equals(other.MaxStripChartAxisDecimals) &&
                IsCursorCenteredWhenPanningWithKeyboard.Equals(other.IsCursorCenteredWhenPanningWithKeyboard) &&
                IsAutoSaveOnClose.Equals(other.IsAutoSaveOnClose))
                return true;
            return false;
        }

        public override int GetHashCode()
        {
            // Combines the same seven values that Equals compares, so equal instances give equal
            // hash codes.
            return HashCode.Combine(
                LogPath.GetHashCode(),
                LayoutPath.GetHashCode(),
                Units.GetHashCode(),
                MaxStripChartPids.GetHashCode(),
                MaxStripChartAxisDecimals.GetHashCode(),
                IsCursorCenteredWhenPanningWithKeyboard.GetHashCode(),
                IsAutoSaveOnClose.GetHashCode());
        }
    }
}
