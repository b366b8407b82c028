/*
 * Coordinates log-file playback and live device streaming around one shared DaqController, whose
 * active buffer feeds the PID list, the wiper bar and the strip chart panes. Opening a file or
 * starting a stream ends in a controller source change, and DaqController_DaqSourceChanged then
 * sets the chart time range, rebuilds the panes from a pending layout or from the source's own
 * layout, and raises the dependent property changes. Layouts are captured from the panes, the PID
 * list and the view's docking layout through GetViewLayout, and restored through SetViewLayout, so
 * the view must handle both events before any layout is saved or applied. Command enablement
 * depends on streaming, connection, pane and selection state, and each of those changes calls
 * NotifyAllCommandsCanExecuteChanged, which moves itself onto the UI thread.
 */
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using DataAcquisition.Common;
using DataAcquisition.Common.Interfaces;
using DataAcquisition.Common.Message;
using DataAcquisition.Controls.ViewModels;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Serialization;
using DataAcquisition.Lorsatix.Vin;
using DataAcquisition.Pritatia.Pid;
using DataAcquisition.Interfaces;
using DataLogging.Common;
using DataLogging.Common.Helpers;
using DataLogging.Common.Interfaces;
using DataLogging.Common.Repositories;
using DataLogging.Lorsatix;
using Devices.Common.Interfaces;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.Models;
using NorveLor.PowerLog.Common;
using NorveLor.PowerLog.Interfaces;
using NorveLor.Utilities.FileSystem;
using Microsoft.Win32;
using Ixravo.PowerCal.ViewModels;
using Ixravo.PowerCal.ViewModels.Gauges;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Pids;
using Ixravo.PowerCal.ViewModels.StripChart;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Xml.Serialization;
using Common;
using Common.Interfaces;
using PowerCal.Interfaces.Services;
using Serilog;
using PowerCal.UI.Controls.ViewModels;
using PowerCal.UI.Controls.Events;

namespace NorveLor.PowerLog.ViewModels
{
    /// <summary>
    /// SetProperty and OnPropertyChanged come from ObservableObject and raise the change
    /// notifications that the view binds to.
    /// </summary>
    public class MainWindowViewModel : ObservableObject
    {
        #region IMainWindowViewModel

        public string Version => App.Version;

        /// <summary>
        /// True only when the controller has an active buffer holding at least one PID, and false
        /// when there is no buffer at all. Most command CanExecute checks start from this value.
        /// </summary>
        public bool IsLoggerActive =>
            ActiveBuffer?.Pids.Any() ?? false;

        /// <summary>
        /// Checks the disk on every read. While streaming or after CloseLogSession the path is null
        /// and File.Exists returns false, which steers PromptToAllowClosureOfLoggingSession towards
        /// the save-before-close prompt.
        /// </summary>
        public bool IsLogFileOpen => File.Exists(_logFilePath);

        /// <summary>
        /// Playback needs a loaded session and no connected device, so a live stream never offers
        /// playback controls.
        /// </summary>
        public bool IsLogPlayBackAvailable => IsLoggerActive && !VehicleStreamingViewModel.DeviceIsConnected;

        /// <summary>
        /// While connected this is the device's display name. Otherwise it is the file part of the
        /// open log path, and null when no path is set.
        /// </summary>
        public string LogName =>
            VehicleStreamingViewModel.DeviceIsConnected
                ? VehicleStreamingViewModel.SelectedDevice.DeviceDetails.PrettyName
                : Path.GetFileName(_logFilePath);

        /// <summary>
        /// Raised by GetCurrentLayout to fetch the view's serialized docking layout. It is invoked
        /// directly, so a handler must be attached before any layout is captured.
        /// </summary>
        public event Func<string> GetViewLayout;
        /// <summary>
        /// Raised at the end of ApplyLayout(PowerCalLogLayout) with the stored docking layout
        /// string, after the panes have been rebuilt.
        /// </summary>
        public event Action<string> SetViewLayout;

        #endregion

        #region IPowerCalDataPlayer

        /// <summary>
        /// Null when the controller has no active buffer. DaqController_DaqSourceChanged raises its
        /// change notice.
        /// </summary>
        public List<string> PidNames =>
            ActiveBuffer?.Pids.Select(x => x.Name).ToList();

        public PreferencesViewModel PreferencesViewModel
        {
            get;
        }

        /// <summary>
        /// Any property change inside the PID list is re-raised under this property's name by
        /// PidListViewModel_PropertyChanged, so bindings on the list refresh.
        /// </summary>
        public PidListViewModel PidListViewModel
        {
            get => _pidListViewModel;
            set => SetProperty(ref _pidListViewModel, value);
        }

        public ObservableCollection<StripChartPaneViewModel> ChartPaneViewModels { get; } =
            new ObservableCollection<StripChartPaneViewModel>();

        /// <summary>
        /// Null when the collection is empty or no pane is selected. UpdateSelectedStripChartPane
        /// keeps at most one pane selected through its own calls.
        /// </summary>
        public StripChartPaneViewModel CurrentStripChartPaneViewModel =>
            ChartPaneViewModels.FirstOrDefault(c => c.IsSelected);

        public WiperBarViewModel WiperBarViewModel
        {
            get
            {
                // Created on first read and then reused, bound to the same controller as
                // everything else here.
                if (_wiperBarViewModel == null)
                {
                    _wiperBarViewModel = new WiperBarViewModel(_daqController);
                }
                return _wiperBarViewModel;
            }
        }

        #endregion

        #region PowerCalDataPlayer

        public DaqDeviceSessionControlViewModel VehicleStreamingViewModel
        {
            get;
        }

        public LogPlaybackViewModel LogPlaybackViewModel
        {
            get;
        }

        /// <summary>
        /// Read straight from the controller. Its change notice comes from
        /// DaqController_DaqSourceChanged, not from the controller itself.
        /// </summary>
        public ObservableDaqBuffer ActiveBuffer => _daqController.ActiveBuffer;

        #endregion

        /// <summary>
        /// Set true by OpenFile for the duration of the load and reset in its finally block, even
        /// when opening fails.
        /// </summary>
        public bool IsOpeningLog
        {
            get => _isOpeningLog;
            set => SetProperty(ref _isOpeningLog, value);
        }

        /// <summary>
        /// Kept current by ChartPaneViewModel_PropertyChanged, which re-raises it whenever any
        /// pane's IsRendering changes.
        /// </summary>
        public bool IsRendering => ChartPaneViewModels.Any(c => c.IsRendering);

        /// <summary>
        /// Resolved at field initialization, so it already exists when the constructor body hands
        /// it to the child view models.
        /// </summary>
        private readonly DaqController _daqController = DILocator.Instance.One<DaqController>();
        private readonly IDialogService _dialogService;
        private readonly ILogger _logger;
        private readonly LogSerializerCollection _logSerializerCollection;
        private readonly FileSystemLoggingLayoutRepository _loggingLayoutService;
        private readonly IPreferences _preferences;
        private readonly StripChartMasterViewModel _chartPaneCoordinatorViewModel;
        private readonly IFileAccessors _fileAccessor = new FileAccessors();
        /// <summary>
        /// Set by OpenFile and cleared by CloseLogSession. It backs IsLogFileOpen, LogName and the
        /// auto-save path in PromptToClose.
        /// </summary>
        private string _logFilePath;
        /// <summary>
        /// A pending layout that the next source change applies in place of the source's own
        /// layout. It is set when a device connects or when a layout naming streaming PIDs is
        /// opened while connected, and cleared on disconnect. The layout-save handler also uses it
        /// to choose between updating a stored layout and creating a new one.
        /// </summary>
        private PowerCalLogLayout _daqSourceChangeLayout;
        private PidListViewModel _pidListViewModel;
        private WiperBarViewModel _wiperBarViewModel;
        private bool _isOpeningLog;
        private RelayCommand _openCommand;
        private RelayCommand _closeCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _exportCsvCommand;
        private RelayCommand _openLayoutCommand;
        private RelayCommand _saveLayoutCommand;
        private RelayCommand _addChartPaneCommand;
        private RelayCommand<StripChartPaneViewModel> _removeChartPaneCommand;
        private RelayCommand _addStripChartToCurrentPaneCommand;
        private RelayCommand _addGaugeZoneToCurrentPaneCommand;
        private RelayCommand _addHistogramCommand;
        private RelayCommand _addQuickHistogramCommand;

        public MainWindowViewModel(IDialogService dialogService, ILogger logger, IPreferences preferences)
        {
            _dialogService = dialogService;
            _logger = logger;
            // Built before VehicleStreamingViewModel below, which receives this collection.
            _logSerializerCollection = GetLogSerializationCollection();
            _preferences = preferences;
            _preferences.Changed += Preferences_Changed;
            // Preferences are assigned first because the repository starts in the current layout
            // path. Preferences_Changed moves it when that path changes.
            _loggingLayoutService = new FileSystemLoggingLayoutRepository(_fileAccessor, VinDecoder.Singleton, _preferences.LayoutPath);
            // Created before any pane exists, because AddNewChartPane makes it the parent of every
            // pane.
            _chartPaneCoordinatorViewModel = new StripChartMasterViewModel(_daqController);
            PreferencesViewModel = new PreferencesViewModel(_dialogService, _preferences);
            PidListViewModel = new PidListViewModel(_daqController, _preferences);
            PidListViewModel.PropertyChanged += PidListViewModel_PropertyChanged;
            var iDataAcquisition = DILocator.Instance.One<IDataAcquisition>();
            // SaveObservableDaqBufferToFile is passed as a callback, so the session control can
            // trigger a save that goes through this view model's dialog and serializer.
            VehicleStreamingViewModel = new DaqDeviceSessionControlViewModel(iDataAcquisition, _dialogService, _daqController, _logSerializerCollection, SaveObservableDaqBufferToFile);
            VehicleStreamingViewModel.PropertyChanged += VehicleStreamingViewModel_PropertyChanged;
            VehicleStreamingViewModel.StreamingSessionStartPreCheck += VehicleStreamingViewModel_StreamingSessionStartPreCheck;
            VehicleStreamingViewModel.StreamingSessionStarted += VehicleStreamingViewModel_StreamingSessionStarted;
            VehicleStreamingViewModel.DeviceConnected += VehicleStreamingViewModel_DeviceConnected;
            VehicleStreamingViewModel.DeviceDisconnected += VehicleStreamingViewModel_DeviceDisconnected;
            VehicleStreamingViewModel.ApplyLayoutEvent += VehicleStreamingViewModel_ApplyLayoutEvent;
            VehicleStreamingViewModel.SaveLayoutEvent += VehicleStreamingViewModel_SaveLayoutEvent;
            LogPlaybackViewModel = new LogPlaybackViewModel(_daqController);
            // Adding or removing panes changes the pane-dependent CanExecute results, so every
            // collection change refreshes the commands.
            ChartPaneViewModels.CollectionChanged += ChartPaneViewModels_CollectionChanged;
            // This subscription is the main path by which both file playback and streaming reach
            // the charts.
            _daqController.DaqSourceChanged += DaqController_DaqSourceChanged;
        }

        private void Preferences_Changed(object sender, PreferencesChangedEventArgs e)
        {
            // Only a layout path change matters here. Log dialogs read LogPath each time they
            // open.
            if (e.Previous.LayoutPath != e.Current.LayoutPath)
            {
                _loggingLayoutService.UpdateWorkingDirectory(e.Current.LayoutPath);
            }
        }

        private void PidListViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(nameof(PidListViewModel));
        }

        private void VehicleStreamingViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only these two properties feed the CanExecute checks. Every other change is logged
            // at verbose level and ignored.
            switch (e.PropertyName)
            {
                case nameof(VehicleStreamingViewModel.IsStreaming):
                case nameof(VehicleStreamingViewModel.DeviceIsConnected):
                    {
                        _logger.Debug("{ViewModelName} has updated the {PropertyName}", nameof(DaqDeviceSessionControlViewModel), e.PropertyName);
                        NotifyAllCommandsCanExecuteChanged();
                        break;
                    }
                default:
                    {
                        _logger.Verbose("{ViewModelName} ignoring property change: {ViewModelName}.{PropertyName}", nameof(MainWindowViewModel), nameof(DaqDeviceSessionControlViewModel), e.PropertyName);
                        break;
                    }
            }
        }

        private void VehicleStreamingViewModel_StreamingSessionStartPreCheck(object sender, CancelEventArgs e)
        {
            _logger.Debug("Streaming device session pre-check");

            // The stream start is cancelled when the user declines to close the current session.
            // Accepting may first save the session through the save dialog.
            var closedAcepted = PromptToAllowClosureOfLoggingSession();
            e.Cancel = !closedAcepted;
        }

        private void VehicleStreamingViewModel_StreamingSessionStarted(object sender, StreamingSessionStartedEventArgs e)
        {
            _logger.Debug("Streaming device session started");

            // The controller raises DaqSourceChanged for the new buffer, and that handler applies
            // the layout stored in _daqSourceChangeLayout when the device connected.
            _daqController.RequestDaqSourceChange(e.ObservableDaqBuffer);
        }

        /// <summary>
        /// An async void event handler. Any open log is closed without a prompt, then a layout is
        /// chosen for the connected vehicle.
        /// </summary>
        private async void VehicleStreamingViewModel_DeviceConnected(object sender, DataAcquisition.Controls.ViewModels.DeviceConnectedEventArgs e)
        {
            _logger.Debug("Streaming device connected");

            CloseLogSession();

            PowerCalLogLayout logLayout;

            try
            {
                var vin = new Vin(e.Vin, Vin.VinDecodeStandard.Standard);

                // The folder is rescanned on every connect, so layout files added since the last
                // scan can match the VIN.
                _loggingLayoutService.ScanFileSystemForLayouts();

                // When FindByVin returns null, no layout is pending and null PID names are passed
                // on below.
                logLayout = _loggingLayoutService.FindByVin(vin);
            }
            catch (Exception ex) when (ex is ArgumentNullException || ex is ArgumentException)
            {
                // Only argument exceptions from building the VIN or from the lookup fall back to
                // the standard SAE layout. Any other exception leaves the handler.
                logLayout = _loggingLayoutService.GetSaeLayout();
            }

            // Stored rather than applied, because the panes are rebuilt only when the stream
            // starts and the source changes.
            _daqSourceChangeLayout = logLayout;

            await VehicleStreamingViewModel.UpdateSelectedStreamingPidNames(logLayout?.SelectedStreamingPids);
        }

        private void VehicleStreamingViewModel_DeviceDisconnected(object sender, DataAcquisition.Controls.ViewModels.DeviceDisconnectedEventArgs e)
        {
            _logger.Debug("Streaming device disconnected");

            // A null buffer compares as null, not false, so nothing is closed. A buffer holding
            // recorded data stays loaded so it can still be saved or exported after disconnect.
            if (ActiveBuffer?.HasData == false)
            {
                CloseLogSession();
            }

            _daqSourceChangeLayout = null;
        }

        /// <summary>
        /// Lets the user pick a layout file from the layout folder and apply it right away.
        /// </summary>
        private void VehicleStreamingViewModel_ApplyLayoutEvent(object sender, ApplyLayoutEventArgs e)
        {
            var layoutFileExtension = _loggingLayoutService.FileNameExtension;
            var filter = $"Logging Layout Files (*.{layoutFileExtension})|*.{layoutFileExtension};";

            var dialog = new OpenFileDialog
            {
                Filter = filter,
                AddExtension = true,
                CheckFileExists = false,
                DefaultExt = $".{layoutFileExtension}",
                InitialDirectory = _preferences.LayoutPath,
            };

            _logger.Debug("Show open streaming layout file dialog");
            var dialogResult = dialog.ShowDialog();

            if (dialogResult != true)
            {
                _logger.Debug("User canceled streaming layout open");
                return;
            }

            var openFileName = dialog.FileName;
            _logger.Debug("Opening streaming layout file {OpenFileName}", openFileName);

            // The repository lookup is tried first. A file it has not indexed is read directly
            // from disk instead.
            var logLayout = _loggingLayoutService.FindByName(openFileName);

            if (logLayout == null)
            {
                _logger.Warning("Layout could not be located by the logging layout repository");
                logLayout = FileSystemLoggingLayoutRepository.GetLoggingLayoutDtoFromFile(openFileName, _fileAccessor).Payload;
            }

            // A null layout or one without tabs leaves the current panes as they are.
            ApplyLayout(logLayout);
        }

        private void VehicleStreamingViewModel_SaveLayoutEvent(object sender, SaveLayoutEventArgs e)
        {
            try
            {
                // When the pending layout is one the repository already holds, it is overwritten
                // in place. Otherwise the user is asked for a new file.
                var updatingCurrentLayout = _loggingLayoutService.Contains(_daqSourceChangeLayout);

                if (updatingCurrentLayout)
                {
                    UpdateCurrentLogLayout();
                    return;
                }

                SaveNewLogLayout();
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save log layout file");
                MessageBox.Show(
                    messageBoxText: "Unable to save log layout file.",
                    caption: "Saving Log Layout",
                    button: MessageBoxButton.OK,
                    icon: MessageBoxImage.Hand);
            }
        }

        private void UpdateCurrentLogLayout()
        {
            // GetCurrentLayout rewrites _daqSourceChangeLayout itself, replacing its tabs,
            // streaming PIDs and docking layout, before the repository persists it.
            var updatePowerCalLogLayout = GetCurrentLayout(_daqSourceChangeLayout);
            _loggingLayoutService.Update(updatePowerCalLogLayout);

            MessageBox.Show(
                messageBoxText: "Layout successfully saved",
                caption: "Save Layout",
                button: MessageBoxButton.OK,
                icon: MessageBoxImage.Asterisk
            );
        }

        /// <summary>
        /// Shows a save dialog in the layout folder and creates a new layout from the current
        /// panes.
        /// </summary>
        private void SaveNewLogLayout()
        {
            var layoutFileExtension = _loggingLayoutService.FileNameExtension;
            var filter = $"Logging Layout Files (*.{layoutFileExtension})|*.{layoutFileExtension};";

            var dialog = new SaveFileDialog
            {
                Filter = filter,
                AddExtension = true,
                CheckFileExists = false,
                DefaultExt = $".{layoutFileExtension}",
                OverwritePrompt = true,
                InitialDirectory = _preferences.LayoutPath,
            };

            _logger.Debug("Show streaming layout file dialog");
            var dialogResult = dialog.ShowDialog();

            if (dialogResult != true)
            {
                _logger.Debug("User canceled streaming layout save");
                return;
            }

            var fileName = dialog.FileName;
            var powerCalLogLayout = GetCurrentLayout();
            // The new layout is stored with an empty VIN list.
            var noVins = new List<IVin>();

            _loggingLayoutService.Create(fileName, powerCalLogLayout, noVins);
        }

        /// <summary>
        /// Returns true when the caller may replace the current session. With no active logger, or
        /// an active buffer without data, it returns true without asking. A session loaded from an
        /// existing file gets a Yes/No prompt, and anything else, such as an unsaved stream, gets
        /// Yes/No/Cancel with a save option.
        /// </summary>
        public bool PromptToAllowClosureOfLoggingSession()
        {
            if (!IsLoggerActive)
            {
                _logger.Debug("Prompt to close logging session skipped due to inactive logger");
                return true;
            }

            if (!ActiveBuffer.HasData)
            {
                _logger.Debug("Prompt to save logging session skipped due to no data");
                return true;
            }

            return IsLogFileOpen ? PromptToClose() : PromptToSaveAndClose();
        }

        private bool PromptToClose()
        {
            _logger.Debug("Prompting to allow closure of logging session");
            var close = MessageBox.Show(
                messageBoxText: "Would you like to close this logging session?",
                caption: "Close Session",
                button: MessageBoxButton.YesNo,
                icon: MessageBoxImage.Question,
                defaultResult: MessageBoxResult.No) == MessageBoxResult.Yes;

            // Auto-save only rewrites files ending in .log, compared case-insensitively so
            // "RUN.LOG" qualifies. SaveLogSessionToFile always writes through the .log serializer,
            // so an opened CSV file is never overwritten.
            if (close && _preferences.IsAutoSaveOnClose
                && string.Equals(Path.GetExtension(_logFilePath), ".log", StringComparison.OrdinalIgnoreCase))
            {
                SaveLogSessionToFile(_logFilePath);
            }

            return close;
        }

        private bool PromptToSaveAndClose()
        {
            _logger.Debug("Prompting to save before closure of logging session");
            var yesNoCancelResult = MessageBox.Show(
                messageBoxText: "Would you like to save before closing this logging session?",
                caption: "Close Session",
                button: MessageBoxButton.YesNoCancel,
                icon: MessageBoxImage.Question,
                defaultResult: MessageBoxResult.Cancel);

            // Yes saves to _logFilePath. A null path brings up the save dialog, and a set path
            // whose file is missing is written directly. A cancelled or failed save returns false
            // and keeps the session.
            if (yesNoCancelResult == MessageBoxResult.Yes && !SaveLogSessionToFile(_logFilePath))
            {
                return false;
            }

            // No discards the session and returns true. Cancel returns false.
            return yesNoCancelResult != MessageBoxResult.Cancel;
        }

        #region Commands

        public RelayCommand OpenCommand
        {
            get
            {
                // The async lambda makes the execute action fire and forget, so OpenFile handles
                // its own errors. The command is disabled while a device is connected.
                return _openCommand ??= new RelayCommand(async () =>
                {
                    if (!PromptToAllowClosureOfLoggingSession())
                    {
                        return;
                    }

                    await OpenFile();
                }, () =>
                    !VehicleStreamingViewModel.DeviceIsConnected
                );
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                // Closes only after PromptToAllowClosureOfLoggingSession agrees, and only when a
                // log is loaded with no device connected.
                return _closeCommand ??= new RelayCommand(() =>
                {
                    if (!PromptToAllowClosureOfLoggingSession())
                    {
                        return;
                    }

                    CloseLogSession();
                }, () =>
                    !VehicleStreamingViewModel.DeviceIsConnected && IsLoggerActive
                );
            }
        }

        public RelayCommand SaveCommand
        {
            get
            {
                return _saveCommand ??= new RelayCommand(() =>
                {
                    SaveLogSessionToFile();
                }, () =>
                {
                    // Saving is blocked while streaming. When connected, it needs a streamed
                    // buffer with data, and otherwise it needs a loaded log.
                    if (VehicleStreamingViewModel.IsStreaming)
                    {
                        return false;
                    }

                    return VehicleStreamingViewModel.DeviceIsConnected
                        ? VehicleStreamingViewModel.ObservableDaqBuffer?.HasData ?? false
                        : IsLoggerActive;
                });
            }
        }

        public RelayCommand ExportCsvCommand
        {
            get
            {
                return _exportCsvCommand ??= new RelayCommand(() =>
                {
                    ExportLogSessionToCsv();
                }, () =>
                {
                    // Uses the same enablement rule as SaveCommand, but always writes through the
                    // CSV serializer.
                    if (VehicleStreamingViewModel.IsStreaming)
                    {
                        return false;
                    }

                    return VehicleStreamingViewModel.DeviceIsConnected
                        ? VehicleStreamingViewModel.ObservableDaqBuffer?.HasData ?? false
                        : IsLoggerActive;
                });
            }
        }

        public RelayCommand OpenLayoutCommand
        {
            get
            {
                return _openLayoutCommand ??= new RelayCommand(async () =>
                {
                    await OpenLayoutFile();
                }, () =>
                {
                    // Needs no active stream, plus either a loaded log or a connected device, so a
                    // layout listing streaming PIDs can be staged before streaming starts.
                    if (VehicleStreamingViewModel.IsStreaming)
                    {
                        return false;
                    }
                    var deviceIsConnected = VehicleStreamingViewModel.DeviceIsConnected;
                    return IsLoggerActive || deviceIsConnected;
                });
            }
        }

        public RelayCommand SaveLayoutCommand
        {
            get
            {
                return _saveLayoutCommand ??= new RelayCommand(() =>
                {
                    SaveLayoutFile();
                }, () =>
                {
                    // Saving a layout only needs an active logger, regardless of streaming state.
                    return IsLoggerActive;
                });
            }
        }

        public RelayCommand AddChartPaneCommand
        {
            get
            {
                return _addChartPaneCommand ??= new RelayCommand(() =>
                {
                    // AddNewChartPane selects the new pane, so the strip chart added next lands in
                    // it.
                    AddNewChartPane();
                    AddNewStripChartToCurrentStripChartPaneViewModel();
                }, () =>
                {
                    return IsLoggerActive;
                });
            }
        }

        public RelayCommand<StripChartPaneViewModel> RemoveChartPaneCommand
        {
            get
            {
                return _removeChartPaneCommand ??= new RelayCommand<StripChartPaneViewModel>(param =>
                {
                    RemoveChartPane(param);
                }, param =>
                {
                    // RemoveChartPane ignores panes that are not in the collection, so a stale or
                    // null parameter does nothing.
                    return ChartPaneViewModels.Any();
                });
            }
        }

        public RelayCommand AddStripChartToCurrentPaneCommand
        {
            get
            {
                return _addStripChartToCurrentPaneCommand ??= new RelayCommand(() =>
                {
                    AddNewStripChartToCurrentStripChartPaneViewModel();
                }, () =>
                {
                    // Both pane-content commands act on the selected pane, so they are refreshed
                    // whenever the selection changes.
                    return CurrentStripChartPaneViewModel != null;
                });
            }
        }

        public RelayCommand AddGaugeZoneToCurrentPaneCommand
        {
            get
            {
                return _addGaugeZoneToCurrentPaneCommand ??= new RelayCommand(() =>
                {
                    AddGaugeZone(CurrentStripChartPaneViewModel);
                }, () =>
                {
                    return CurrentStripChartPaneViewModel != null;
                });
            }
        }

        public RelayCommand AddHistogramCommand
        {
            get
            {
                return _addHistogramCommand ??= new RelayCommand(() =>
                {
                }, () =>
                {
                    return false;
                });
            }
        }

        public RelayCommand AddQuickHistogramCommand
        {
            get
            {
                return _addQuickHistogramCommand ??= new RelayCommand(() =>
                {
                }, () =>
                {
                    return false;
                });
            }
        }

        #endregion

        #region Collection Changed

        private void ChartPaneViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Pane count and selection drive RemoveChartPaneCommand and the add-to-pane commands.
            NotifyAllCommandsCanExecuteChanged();
        }

        private void DaqController_DaqSourceChanged(object sender, DaqSourceChangedEventArgs e)
        {
            // A null active source means the source was removed. The previous source is logged by
            // name.
            if (e.ActiveSource == null)
            {
                _logger.Debug("The DAQ source {DaqObservableName} was removed", e.PreviousSource.DaqObservable.Name);
            }
            else
            {
                _logger.Debug("The DAQ source changed from {PreviousDaqObservableName} to {ActiveDaqObservableName}",e.PreviousSource?.DaqObservable.Name, e.ActiveSource.DaqObservable.Name);
            }

            if (IsLoggerActive)
            {
                // The time range is set only when the new source reports both a start and an end
                // time.
                if (e.ActiveSource.StartTime is { } logFileStartTime && e.ActiveSource.EndTime is { } logFileEndTime)
                {
                    _chartPaneCoordinatorViewModel.SetTimeRange(logFileStartTime, logFileEndTime);
                }

                // A pending layout takes priority and stays set, so each later source change
                // reapplies it until a disconnect clears it. Unlike the buffer overload, the
                // layout overload adds no default pane when the layout has no tabs.
                if (_daqSourceChangeLayout != null)
                {
                    ApplyLayout(_daqSourceChangeLayout);
                }
                else
                {
                    ApplyLayout(e.ActiveSource);
                }
            }
            else
            {
                // With no PIDs loaded there is nothing to chart, so every pane is dropped.
                RemoveAllChartPanes();
            }

            // These members are computed from the controller, so their notices must be raised by
            // hand after each source change.
            OnPropertyChanged(nameof(PidNames));
            OnPropertyChanged(nameof(LogName));
            OnPropertyChanged(nameof(IsLoggerActive));
            OnPropertyChanged(nameof(IsLogPlayBackAvailable));
            OnPropertyChanged(nameof(ActiveBuffer));
        }

        #endregion

        #region File

        /// <summary>
        /// A blank uri brings up the open dialog in the log folder. The current session is closed
        /// without a prompt, so callers such as OpenCommand must ask first.
        /// </summary>
        public async Task OpenFile(string uri = null)
        {
            if (string.IsNullOrWhiteSpace(uri))
            {
                var dialog = new OpenFileDialog
                {
                    Filter = "CSV/LOG/HDL files (*.csv; *.log; *.hdl)|*.csv; *.log; *.hdl;|All files (*.*)|*.*",
                    FilterIndex = 1,
                    InitialDirectory = _preferences.LogPath,
                };

                _logger.Debug("Show open log file dialog");
                var dialogResult = dialog.ShowDialog();

                if (dialogResult == false)
                {
                    _logger.Debug("User canceled log open");
                    return;
                }

                uri = dialog.FileName;
            }

            CloseLogSession();
            IsOpeningLog = true;
            try
            {
                _logger.Debug("Opening log file {OpenFileName}", uri);
                // Set before the load is awaited, so LogName and IsLogFileOpen already point at
                // the new file while it loads.
                _logFilePath = uri;
                await _daqController.OpenFile(uri);
            }
            catch (Exception ex)
            {
                // Load failures are logged and shown to the user, not rethrown, so the command's
                // fire-and-forget call never sees an exception.
                _logger.Error(ex, "Opening file {OpenFileName} failed (see exception)", uri);
                MessageBox.Show(messageBoxText: $"Opening {uri} failed (see application log for info)",
                    caption: "Log could not be opened", button: MessageBoxButton.OK, icon: MessageBoxImage.Hand);
            }
            finally
            {
                IsOpeningLog = false;
            }
        }

        /// <summary>
        /// Matches the callback signature expected by the session control. It saves the
        /// controller's active buffer through the save dialog.
        /// </summary>
        private bool SaveObservableDaqBufferToFile(ObservableDaqBuffer unused) => SaveLogSessionToFile();

        /// <summary>
        /// Returns true only after a successful write, and false on cancel or any exception, which
        /// is shown to the user. A blank uri brings up the save dialog.
        /// </summary>
        private bool SaveLogSessionToFile(string uri = null)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(uri))
                {
                    var dialog = new SaveFileDialog
                    {
                        Filter = "LOG (*.log)|*.log;",
                        InitialDirectory = _preferences.LogPath,
                        DefaultExt = ".log",
                    };

                    _logger.Debug("Show save log file dialog");
                    var dialogResult = dialog.ShowDialog(_logSerializerCollection.Serializers.Keys, ".log", _logger);

                    if (dialogResult != true)
                    {
                        _logger.Debug("User canceled log save");
                        return false;
                    }

                    uri = dialog.FileName;
                }

                // Always uses the serializer registered under ".log", whatever extension the user
                // picked. A missing key throws and is reported by the catch below.
                var serializer = _logSerializerCollection.Serializers[".log"];

                // When the serializer accepts a layout node, the current panes and docking layout
                // are embedded. ApplyLayout(ObservableDaqBuffer) restores them when the file is
                // reopened.
                if (serializer is LorsatixDataLogSerializer lorsatixSerializer)
                {
                    var powerCalLogLayout = GetCurrentLayout();
                    lorsatixSerializer.SetPowerCalLayoutNode(powerCalLogLayout);
                }

                _logger.Debug("Saving log {FilePath}", uri);
                serializer.Serialize(_daqController.ActiveBuffer, uri);
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to save log file");
                MessageBox.Show(messageBoxText: $"Unable to save log file", caption: "Save Log", button: MessageBoxButton.OK, icon: MessageBoxImage.Hand);
                return false;
            }
        }

        /// <summary>
        /// Always shows its own dialog and writes the active buffer with the CSV serializer, with
        /// no layout embedded. Errors are logged and shown, never rethrown.
        /// </summary>
        private void ExportLogSessionToCsv()
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter = "CSV (*.csv)|*.csv;",
                    InitialDirectory = _preferences.LogPath,
                    DefaultExt = ".csv",
                };

                _logger.Debug("Show export to csv dialog");
                var dialogResult = dialog.ShowDialog(_logSerializerCollection.Serializers.Keys, ".csv", _logger);

                if (dialogResult != true)
                {
                    _logger.Debug("User canceled csv export");
                    return;
                }

                var serializer = _logSerializerCollection.Serializers[".csv"];
                _logger.Debug("Exporting to csv {FilePath}", dialog.FileName);
                serializer.Serialize(_daqController.ActiveBuffer, dialog.FileName);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Unable to export the log to csv");
                MessageBox.Show(messageBoxText: $"Unable to export the log to csv", caption: "Export to csv", button: MessageBoxButton.OK,
                    icon: MessageBoxImage.Hand);
            }
        }

        /// <summary>
        /// Prompts for nothing. Callers that may lose data call
        /// PromptToAllowClosureOfLoggingSession first.
        /// </summary>
        private void CloseLogSession()
        {
            _logger.Debug("Closing log session");
            _logFilePath = null;
            _daqController.CloseDaqSource();
        }

        #endregion

        #region Charting

        private void AddNewChartPane(StripChartTabData stripChartTabData = null)
        {
            _logger.Debug("Adding new chart pane view model");
            StripChartPaneViewModel stripChartPaneViewModel;
            // Without tab data an empty pane gets the next free "Strip Chart #n" header. With tab
            // data the pane rebuilds itself using the preference limits and the PID lookup
            // callback.
            if (stripChartTabData == null)
            {
                stripChartPaneViewModel = new StripChartPaneViewModel
                {
                    Header = GetNextHeaderName(),
                };
            }
            else
            {
                stripChartPaneViewModel = new StripChartPaneViewModel(_daqController, stripChartTabData, _preferences.MaxStripChartAxisDecimals, _preferences.MaxStripChartPids, GetExistingPidItemViewModelFromPidData);
            }

            stripChartPaneViewModel.ParentViewModel = _chartPaneCoordinatorViewModel;
            stripChartPaneViewModel.PropertyChanged += ChartPaneViewModel_PropertyChanged;
            // Strip charts and gauge zones share one handler, which drops the pane once both are
            // empty.
            stripChartPaneViewModel.StripChartViewModels_CollectionChanged += ChartPaneViewModel_ChildViewModels_CollectionChanged;
            stripChartPaneViewModel.GaugeZoneViewModels_CollectionChanged += ChartPaneViewModel_ChildViewModels_CollectionChanged;

            // The pane is selected before it joins the collection, so the previously selected pane
            // is the one found and deselected. CollectionChanged then refreshes the commands with
            // the new selection already in place.
            UpdateSelectedStripChartPane(stripChartPaneViewModel);
            ChartPaneViewModels.Add(stripChartPaneViewModel);
        }

        /// <summary>
        /// Find matching existing pid view model for the pid data object
        /// </summary>
        private IBasePidItemViewModel GetExistingPidItemViewModelFromPidData(PidData pidData)
        {
            // Items whose Pid is not an IPowerCalPid become null here and fail the type checks
            // below.
            var pids = PidListViewModel.PidItems.Select(pidItem => pidItem.Pid as IPowerCalPid);

            IPowerCalPid powerCalPid;

            // A saved PID matches a live one by identity fields rather than by reference. One data
            // kind compares name, serial number, set name and address. The other compares channel
            // id, source and serial number. Any other kind yields null.
            if (pidData is LorsatixPidData lorsatixPidData)
            {
                powerCalPid = pids.FirstOrDefault(x => x is LorsatixPid pid
                    && pid.Name == lorsatixPidData.Name
                    && pid.SerialNumber == lorsatixPidData.Serial
                    && pid.SetName == lorsatixPidData.SetName
                    && pid.ParamAddr == lorsatixPidData.Address);
            }
            else if (pidData is PritatiaPidData pritatiaPidData)
            {
                powerCalPid = pids.FirstOrDefault(x => x is PritatiaPid pid
                    && pid.ChannelId == pritatiaPidData.ChannelId
                    && pid.PidSource == pritatiaPidData.Source
                    && pid.SerialNumber == pritatiaPidData.Serial);
            }
            else
            {
                return null;
            }

            var pidItemViewModel = PidListViewModel.PidItems.FirstOrDefault(pidItem => pidItem.Pid == powerCalPid);

            // With no matching list item the caller receives null for this PID.
            if (pidItemViewModel == null)
            {
                return null;
            }

            // The saved color is applied to the shared list item, so every chart showing that PID
            // is recolored. For example "#FF8000" parses to A 255, R 255, G 128, B 0.
            var colorSwatchFromRest = ColorTranslator.FromHtml(pidData.ColorHex);

            pidItemViewModel.PidColor.Color = System.Windows.Media.Color.FromArgb(
                a: colorSwatchFromRest.A, r: colorSwatchFromRest.R,
                g: colorSwatchFromRest.G, b: colorSwatchFromRest.B);

            return pidItemViewModel;
        }

        private string GetNextHeaderName()
        {
            // Headers not starting with the prefix are ignored, and a suffix that does not parse
            // counts as 0. For example "Strip Chart #1", "Strip Chart #3" and "Other" give a
            // maximum of 3 and return "Strip Chart #4". Gaps are not reused, and no matches gives
            // "#1".
            var filteredChartPanes = ChartPaneViewModels.Where(c => c.Header.StartsWith("Strip Chart #"));

            var highestNumber =
                filteredChartPanes.Count() < 1
                ? 0
                : filteredChartPanes.Max(c => int.TryParse(c.Header.Replace("Strip Chart #", string.Empty), out var result) ? result : 0);

            var nextPaneNumber = highestNumber + 1;
            var header = "Strip Chart #" + nextPaneNumber;
            _logger.Verbose("Next available chart header is {ChartHeader}", header);
            return header;
        }

        #region Chart Pane View Model

        private void ChartPaneViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Only IsRendering is forwarded, feeding the aggregate IsRendering above.
                case nameof(StripChartPaneViewModel.IsRendering):
                    {
                        OnPropertyChanged(nameof(IsRendering));
                        break;
                    }
            }
        }

        private void ChartPaneViewModel_ChildViewModels_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            var paneViewModel = sender as StripChartPaneViewModel;

            // Only a Remove action can empty the pane here. For example, a pane holding one strip
            // chart and no gauge zones is removed along with that last chart.
            var removeAction = e.Action == NotifyCollectionChangedAction.Remove;
            var anyStripChartViewModels = paneViewModel.StripChartViewModels.Any();
            var anyGaugeZoneViewModels = paneViewModel.GaugeZoneViewModels.Any();

            if (removeAction && !anyStripChartViewModels && !anyGaugeZoneViewModels)
            {
                _logger.Debug("Remove empty {StripChartPaneViewModel}", paneViewModel);
                RemoveChartPane(paneViewModel);
            }
        }

        #endregion

        private void AddNewStripChartToCurrentStripChartPaneViewModel()
        {
            _logger.Debug("Adding new {ViewModel}", nameof(StripChartViewModel));

            // A null selection makes this a logged no-op, which covers a direct call without the
            // command's CanExecute guard.
            if (CurrentStripChartPaneViewModel == null)
            {
                _logger.Debug("Cannot add a strip chart to a null instance of {ViewModel}", nameof(StripChartPaneViewModel));
                return;
            }

            var stripChartViewModel = new StripChartViewModel(_daqController, CurrentStripChartPaneViewModel, _preferences.MaxStripChartPids);
            CurrentStripChartPaneViewModel.AddStripChartViewModel(stripChartViewModel);
        }

        private void AddGaugeZone(StripChartPaneViewModel stripChartPaneViewModel)
        {
            _logger.Debug("Adding new {ViewModel}", nameof(GaugeZoneViewModel));

            if (stripChartPaneViewModel == null)
            {
                _logger.Debug("Cannot add a {ViewModel} to a null instance of {ViewModel}", nameof(GaugeZoneViewModel), nameof(StripChartPaneViewModel));
                return;
            }

            // Every new gauge zone starts with one group before it is added to the pane.
            var gaugeZoneViewModel = new GaugeZoneViewModel();
            var gaugeGroupViewModel = new GaugeGroupViewModel();

            gaugeZoneViewModel.AddGroup(gaugeGroupViewModel, true);
            stripChartPaneViewModel.AddGaugeZoneViewModel(gaugeZoneViewModel);
        }

        internal void UpdateSelectedStripChartPane(StripChartPaneViewModel stripChartPaneViewModel)
        {
            // Null and already-selected targets are no-ops. Otherwise the old selection is cleared
            // first, so at most one pane is selected.
            if (stripChartPaneViewModel == null)
            {
                _logger.Debug("Cannot update selected {ViewModel} as the target is null", nameof(StripChartPaneViewModel));
                return;
            }

            if (CurrentStripChartPaneViewModel == stripChartPaneViewModel)
            {
                _logger.Verbose("Skipping update of selected {ViewModel} as the target is already selected", nameof(StripChartPaneViewModel));
                return;
            }

            if (CurrentStripChartPaneViewModel != null)
            {
                CurrentStripChartPaneViewModel.IsSelected = false;
            }

            stripChartPaneViewModel.IsSelected = true;
            // The add-to-pane commands depend on the selection, so they are refreshed once it
            // changes.
            NotifyAllCommandsCanExecuteChanged();
        }

        private void RemoveAllChartPanes()
        {
            _logger.Debug("Removing all chart pane view models");

            // Iterates over a snapshot, because RemoveChartPane changes the collection, and
            // modifying it during enumeration would throw.
            foreach (var stripChartPaneViewModel in ChartPaneViewModels.ToList())
            {
                RemoveChartPane(stripChartPaneViewModel);
            }
        }

        private void RemoveChartPane(StripChartPaneViewModel chartPaneViewModel)
        {
            // The membership check makes repeated removal harmless, for example when a pane
            // empties itself after it was already removed.
            if (!ChartPaneViewModels.Contains(chartPaneViewModel))
            {
                _logger.Debug("Chart pane view model {ViewModel} was already removed", chartPaneViewModel);
                return;
            }

            _logger.Debug("Removing chart pane view model {ViewModel}", chartPaneViewModel);

            // The PropertyChanged handler is detached before removal, and the removal raises
            // CollectionChanged, which refreshes the commands.
            chartPaneViewModel.PropertyChanged -= ChartPaneViewModel_PropertyChanged;
            ChartPaneViewModels.Remove(chartPaneViewModel);
        }

        #endregion

        #region Private Methods

        private LogSerializerCollection GetLogSerializationCollection()
        {
            // Serializers are keyed by their own Extension. Save and export look them up by key,
            // and the keys are also passed to the save dialogs.
            var serializerCollection = new LogSerializerCollection();

            var lorsatixSerializer = new LorsatixDataLogSerializer();
            serializerCollection.Serializers.Add(lorsatixSerializer.Extension, lorsatixSerializer);
            var csvSerializer = new CsvSerializer();

            serializerCollection.Serializers.Add(csvSerializer.Extension, csvSerializer);

            return serializerCollection;
        }

        /// <summary>
        /// Reads a .pcal layout as XML straight from disk. If a device is connected and the layout
        /// lists streaming PIDs, it becomes the pending layout and its PID selection is pushed to
        /// the session, so the panes rebuild when streaming starts. Otherwise it is applied at
        /// once.
        /// </summary>
        private async Task OpenLayoutFile()
        {
            var dialog = new OpenFileDialog
            {
                Filter = "PcalLogFiles (*.pcal)|*.pcal;",
                InitialDirectory = _preferences.LayoutPath,
            };

            _logger.Debug("Show open layout file dialog");
            var dialogResult = dialog.ShowDialog();

            if (dialogResult != true)
            {
                _logger.Debug("User canceled opening layout");
                return;
            }

            var logLayoutFileName = dialog.FileName;

            try
            {
                _logger.Debug("Opening layout file {OpenFileName}", logLayoutFileName);

                var powerCalLogLayout = GetLayoutDtoFromFile(logLayoutFileName);

                var streamingPidNames = powerCalLogLayout.SelectedStreamingPids;
                // A null or empty PID list counts as not applying to streaming.
                var appliedToStreamingSession = streamingPidNames?.Any() ?? false;

                if (VehicleStreamingViewModel.DeviceIsConnected && appliedToStreamingSession)
                {
                    _daqSourceChangeLayout = powerCalLogLayout;

                    await VehicleStreamingViewModel.UpdateSelectedStreamingPidNames(streamingPidNames);
                }
                else
                {
                    ApplyLayout(powerCalLogLayout);
                }
            }
            catch (Exception ex)
            {
                // Read, deserialize and apply failures are all logged and reported in one message
                // box.
                _logger.Error(ex, "Opening log layout {0} failed (see exception)", logLayoutFileName);
                MessageBox.Show(messageBoxText: $"Applying {logLayoutFileName} failed (see application log for details)",
                    caption: "Apply Layout", button: MessageBoxButton.OK, icon: MessageBoxImage.Hand);
            }
        }

        private void SaveLayoutFile()
        {
            try
            {
                var dialog = new SaveFileDialog
                {
                    Filter = "PcalLogFiles (*.pcal)|*.pcal",
                    InitialDirectory = _preferences.LayoutPath,
                    DefaultExt = ".pcal",
                };

                _logger.Debug("Show save layout file dialog");
                // The extensions come from the dialog's own filter and are handed to the dialog
                // overload together with the default ".pcal".
                var fileExtensions = dialog.FilteredExtensions();
                var dialogResult = dialog.ShowDialog(fileExtensions, ".pcal", _logger);

                if (dialogResult != true)
                {
                    _logger.Debug("User canceled saving layout");
                    return;
                }

                _logger.Debug("Saving layout {FilePath}", dialog.FileName);

                var xmlSerializer = new XmlSerializer(typeof(PowerCalLogLayout));

                // FileMode.Create creates the file, or truncates an existing one, before the
                // layout is written as XML.
                using (Stream stream = new FileStream(dialog.FileName, FileMode.Create))
                {
                    var powerCalLogLayout = GetCurrentLayout();
                    xmlSerializer.Serialize(stream, powerCalLogLayout);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to save log file");
                MessageBox.Show( messageBoxText: "Unable to save log layout file.", caption: "Unable to Save Log layout", button: MessageBoxButton.OK, icon: MessageBoxImage.Hand);
            }
        }

        private PowerCalLogLayout GetCurrentLayout(PowerCalLogLayout updatePowerCalLogLayout = null)
        {
            // When given an existing layout, that object is changed in place and returned, so the
            // caller's reference sees the new tabs, PIDs and docking layout.
            var powerCalLogLayout = updatePowerCalLogLayout ?? new PowerCalLogLayout();
            var instanceType = updatePowerCalLogLayout == null ? "new" : "current";

            _logger.Debug("Getting current layout as a {Instance} instance", instanceType);

            // Tabs are rebuilt from scratch in current pane order, so panes closed since the last
            // save leave no stale tabs.
            powerCalLogLayout.Tabs.Clear();

            foreach (var stripChartPaneViewModel in ChartPaneViewModels)
            {
                var tabData = stripChartPaneViewModel.GetObjectData();
                powerCalLogLayout.Tabs.Add(tabData);
            }

            // Every item in the PID list is recorded as a streaming PID, and these names are
            // preselected when the layout is later opened on a connected device.
            var pidNames = PidListViewModel.PidItems.Select(n => n.Pid.Name).ToList();
            powerCalLogLayout.SelectedStreamingPids = pidNames;

            powerCalLogLayout.InfragisticXamDockManagerLayout = GetViewLayout();

            return powerCalLogLayout;
        }

        private PowerCalLogLayout GetLayoutDtoFromFile(string fileName)
        {
            var powerCalLogLayout = new PowerCalLogLayout();
            var serializer = new XmlSerializer(typeof(PowerCalLogLayout));

            // FileMode.Open throws when the file is missing. Read and deserialization errors go to
            // the caller's catch.
            using (Stream reader = new FileStream(fileName, FileMode.Open))
            {
                powerCalLogLayout = (PowerCalLogLayout)serializer.Deserialize(reader);
            }

            return powerCalLogLayout;
        }

        private void ApplyLayout(ObservableDaqBuffer active)
        {
            // Asks the source, through a message, which object backs it. With no active buffer no
            // message is sent.
            var msg = new GetDataSourceMessage();
            active?.DaqObservable.SendMessage(msg);

            // Only a file-backed source changes the panes here. One with an embedded layout
            // rebuilds them, and one without clears them. Other sources, such as a stream, keep
            // their current panes.
            if (msg?.Source is LorsatixDataLogFile lorsatixFile)
            {
                if (lorsatixFile.LogLayout == null)
                {
                    RemoveAllChartPanes();
                }
                else
                {
                    ApplyLayout(lorsatixFile.LogLayout);
                }
            }

            // Guarantees at least one pane with a strip chart. For example, a log saved without a
            // layout ends up with one "Strip Chart #1" pane, because the panes were just cleared.
            if (!ChartPaneViewModels.Any())
            {
                AddNewChartPane();
                AddNewStripChartToCurrentStripChartPaneViewModel();
            }
        }

        private void ApplyLayout(PowerCalLogLayout logLayout)
        {
            _logger.Debug("Applying log layout");

            // A null or tab-less layout changes nothing, leaving the existing panes and the
            // docking layout as they are.
            if (logLayout == null || logLayout.Tabs.Count < 1)
            {
                _logger.Debug("Log layout is null or empty");
                return;
            }

            RemoveAllChartPanes();

            // Panes are added in Index order, for example 2, 0, 1 becomes 0, 1, 2. Each new pane
            // takes the selection, so the last one added ends up selected.
            foreach (var tab in logLayout.Tabs.OrderBy(t => t.Index))
            {
                if (tab is StripChartTabData stripChartTabData)
                {
                    AddNewChartPane(stripChartTabData);
                }
                else
                {
                    _logger.Debug("Skipping unknown log layout tab type");
                }
            }

            // Runs after the panes exist, so the restored docking layout can refer to them. The
            // event is raised directly and needs a handler.
            SetViewLayout(logLayout.InfragisticXamDockManagerLayout);
        }

        private void NotifyAllCommandsCanExecuteChanged()
        {
            // When a property or collection event arrives on another thread, the call is re-made
            // synchronously on the dispatcher and this pass returns, because WPF-bound commands
            // must raise CanExecuteChanged on the UI thread.
            if (Thread.CurrentThread != Application.Current.Dispatcher.Thread)
            {
                Application.Current.Dispatcher.Invoke(() => NotifyAllCommandsCanExecuteChanged());
                _logger.Debug("{ClassName}.{MethodName} was called off the UI thread, invoking with dispatcher", nameof(MainWindowViewModel), nameof(NotifyAllCommandsCanExecuteChanged));
                return;
            }

            _logger.Debug("{ClassName}.{MethodName} was called", nameof(MainWindowViewModel), nameof(NotifyAllCommandsCanExecuteChanged));

            // Reading each property also creates any command not yet created, so all twelve are
            // refreshed even before the view first binds them.
            OpenCommand.NotifyCanExecuteChanged();
            CloseCommand.NotifyCanExecuteChanged();
            SaveCommand.NotifyCanExecuteChanged();
            ExportCsvCommand.NotifyCanExecuteChanged();
            OpenLayoutCommand.NotifyCanExecuteChanged();
            SaveLayoutCommand.NotifyCanExecuteChanged();
            AddChartPaneCommand.NotifyCanExecuteChanged();
            RemoveChartPaneCommand.NotifyCanExecuteChanged();
            AddStripChartToCurrentPaneCommand.NotifyCanExecuteChanged();
            AddGaugeZoneToCurrentPaneCommand.NotifyCanExecuteChanged();
            AddHistogramCommand.NotifyCanExecuteChanged();
            AddQuickHistogramCommand.NotifyCanExecuteChanged();
        }

        #endregion
    }
}
