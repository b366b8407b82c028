/*
 * Runs a WPF view model that drives one data-acquisition device session from device discovery
 * through connecting, PID selection, live streaming and stopping. CommunicationDriver fills
 * DaqDevices, ConnectToDevice starts a session on the selected protocol, and the streaming
 * commands go SetupStreaming → SelectPidsToStream → CreateObservableDaqBuffer → StartStreaming.
 * Incoming samples then arrive in HandleDaqSamplesReceived until StopStreaming, which hands the
 * buffer to the save callback after a Record action. ConnectedDaqDeviceSession, DaqChannel,
 * ObservableDaqBuffer and the remembered PID names are the shared state, and the IsStreaming,
 * IsConnecting, IsDisconnecting and IsStoppingStream flags feed every command's CanExecute.
 * Property and command notifications raised off the UI thread are queued onto the application
 * dispatcher, and events let the host veto a session start and react to connects, disconnects and
 * layout actions.
 */
using Common;
using Common.Interfaces;
using DataAcquisition;
using DataAcquisition.Common;
using DataAcquisition.Controls.Dialogs;
using DataAcquisition.Lorsatix;
using DataAcquisition.Interfaces;
using DataAcquisition.Message;
using DataAcquisition.Models;
using DataLogging.Common.Helpers;
using Devices.Common;
using Devices.Common.Interfaces.Devices;
using Devices.Communication.Lorsatix;
using Devices.Common.Interfaces.Protocol;
using PowerCal.Interfaces.Services;
using DataAcquisition.Controls.MockStreaming;
using Devices.Common.Interfaces;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using Microsoft.Toolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using WindowsCommon;
using Binding = System.Windows.Data.Binding;
using RelayCommand = Microsoft.Toolkit.Mvvm.Input.RelayCommand;

namespace DataAcquisition.Controls.ViewModels
{
    /// <summary>
    /// DaqDevices stays null after construction and is only created when RefreshDeviceListCommand
    /// first runs InitializeDaqDeviceCommunication. Dispose releases the session and shuts down the
    /// communication driver.
    /// </summary>
    public class DaqDeviceSessionControlViewModel : ObservableObject, IDisposable
    {
        #region fields

        private bool _isStreaming = false;
        private bool _isStoppingStream = false;
        /// <summary>
        /// Set by the Record and Watch commands. When true, StopStreaming passes the finished
        /// buffer to SaveLogCallBack. It also decides whether Record stays enabled while a stream
        /// is running.
        /// </summary>
        private bool _dataWasLastStreamedFromRecordAction = false;
        /// <summary>
        /// PID names are remembered across channel rebuilds and matched by name against whatever
        /// the vehicle reports as supported. DisconnectDevice clears the list, and an accepted
        /// dialog selection replaces it.
        /// </summary>
        private readonly List<string> _SelectedStreamingPidNames;
        private ObservableCollection<IDaqDeviceProtocol> _DaqDevices;
        private IDaqDeviceProtocol? _SelectedDevice;
        private bool _DeviceIsConnected = false;
        private RelayCommand? _connectCommand;
        private RelayCommand? _disconnectCommand;
        private RelayCommand? _connectOrDisconnectCommand;
        private RelayCommand? _refreshDeviceListCommand;
        private RelayCommand? _newLoggingSessionCommand;
        private RelayCommand? _watchStreamingDataCommand;
        private RelayCommand? _recordStreamingDataCommand;
        private RelayCommand? _stopStreamingDataCommand;
        private RelayCommand? _applyLayoutCommand;
        private RelayCommand? _saveLayoutCommand;
        /// <summary>
        /// These four counters mirror the session's CheckPidSupportProgress event while supported
        /// PIDs are being enumerated.
        /// </summary>
        private int _checkPidsQueried;
        private int _checkPidsToQuery;
        private int _checkPidsSupportedPidsFound;
        private double _checkPidSupportProgress;
        private bool _isRetrievingSupportedPids;
        private bool _isConnecting;
        private bool _isDisconnecting;
        /// <summary>
        /// Labels for the single connect/disconnect button. Each connect, disconnect, stream or
        /// stop phase swaps in the label for that phase, and StopStreaming and
        /// UpdateStatusAfterConnectOrDisconnect put the resting label back.
        /// </summary>
        private const string ConnectActionLabel = "Connect";
        private const string DisconnectActionLabel = "Disconnect";
        private const string ConnectingLabel = "Connecting";
        private const string DisconnectingLabel = "Disconnecting";
        private const string StreamingLabel = "Streaming";
        private const string StoppingLabel = "Stopping";
        private readonly IDialogService DialogService;
        /// <summary>
        /// Makes the second and later calls to Dispose(bool) do nothing.
        /// </summary>
        private bool IsDisposed = false;
        #endregion

        #region Public Properties

        #region private properties
        /// <summary>
        /// VIN and tool Id of the session when a buffer was last accepted. ConnectToDevice compares
        /// them with the new session to decide whether the old buffer and channel can be kept.
        /// </summary>
        private string LastStreamedVin { get; set; } = string.Empty;
        private string LastStreamedToolId { get; set; } = string.Empty;
        /// <summary>
        /// StartStreaming uses this 20-minute length for both the buffer's EndTime and the
        /// controller's initial window.
        /// </summary>
        private TimeSpan InitialDataLogTimeSpan { get; } = TimeSpan.FromMinutes(20);

        #endregion

        #region bindable properties so users can't change devices (if provided)
        /// <summary>
        /// UpdateStatusAfterConnectOrDisconnect sets this to false while a session exists, so the
        /// device picker is locked while connected.
        /// </summary>
        private bool _CanChangeDeviceSelection = true;
        public bool CanChangeDeviceSelection
        {
            get => _CanChangeDeviceSelection;
            set
            {
                if (value != _CanChangeDeviceSelection)
                {
                    _CanChangeDeviceSelection = value;
                    FireOnPropertyChanged(nameof(CanChangeDeviceSelection));
                }
            }
        }

        private string _ConnectDisconnectButtonLabel = ConnectActionLabel;
        public string ConnectDisconnectButtonLabel
        {
            get => _ConnectDisconnectButtonLabel;
            set
            {
                if (value != _ConnectDisconnectButtonLabel)
                {
                    _ConnectDisconnectButtonLabel = value;
                    FireOnPropertyChanged(nameof(ConnectDisconnectButtonLabel));
                }
            }
        }
        #endregion

        #region events

        /// <summary>
        /// Event emitted before any action that might initiate a new settings session.
        /// Event Handlers can use this to verify their environment state before this ViewModel initiates any actions.
        /// </summary>
        public event System.ComponentModel.CancelEventHandler? StreamingSessionStartPreCheck;

        /// <summary>
        /// A handler that sets e.Cancel aborts the action. ConnectToDevice and SelectPidsToStream
        /// both call this before doing any work. Copying the delegate to a local first means an
        /// unsubscribe between the null check and the call cannot null it.
        /// </summary>
        private void OnStreamingSessionStartPreCheck(System.ComponentModel.CancelEventArgs e)
        {
            var handler = StreamingSessionStartPreCheck;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Event emitted when a streaming session was established. 
        /// Event Handlers can use this to clear or set an observed window of data for the capture.
        /// </summary>
        public event StreamingSessionStartedEventHandler StreamingSessionStarted;

        /// <summary>
        /// Raised from CreateObservableDaqBuffer with the new buffer. The args expose Cancel, and a
        /// handler that sets it makes the buffer be discarded rather than adopted.
        /// </summary>
        private void OnStreamingSessionStarted(StreamingSessionStartedEventArgs e)
        {
            var handler = StreamingSessionStarted;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<DeviceConnectedEventArgs>? DeviceConnected;

        private void OnDeviceConnected(DeviceConnectedEventArgs e)
        {
            // Raised by ConnectToDevice only after UpdateStatusAfterConnectOrDisconnect reports a
            // live session, and it carries that session's VIN.
            DeviceConnected?.Invoke(this, e);
        }

        public event EventHandler<DeviceDisconnectedEventArgs>? DeviceDisconnected;

        private void OnDeviceDisconnected(DeviceDisconnectedEventArgs e)
        {
            // Raised by DisconnectDevice after the session has been disposed and nulled, whether
            // or not the dispose threw.
            DeviceDisconnected?.Invoke(this, e);
        }

        public event EventHandler<ApplyLayoutEventArgs>? ApplyLayoutEvent;

        private void OnApplyLayout(ApplyLayoutEventArgs e)
        {
            ApplyLayoutEvent?.Invoke(this, e);
        }

        public event EventHandler<SaveLayoutEventArgs>? SaveLayoutEvent;

        private void OnSaveLayout(SaveLayoutEventArgs e)
        {
            SaveLayoutEvent?.Invoke(this, e);
        }
        #endregion
        /// <summary>
        /// The buffer that receives streamed samples. It stays null until a handler-approved buffer
        /// is created, and DestroyDaqChannel disposes and clears it. It survives a disconnect, so
        /// reconnecting to the same VIN and tool can reuse it.
        /// </summary>
        public ObservableDaqBuffer? ObservableDaqBuffer { get; private set; }
        /// <summary>
        /// The early return keeps an unchanged value from re-notifying all eight commands. A real
        /// change refreshes every command because most CanExecute checks read IsStreaming.
        /// </summary>
        public bool IsStreaming
        {
            get => _isStreaming;
            private set
            {
                if (value == _isStreaming)
                {
                    return;
                }
                else
                {
                    SetProperty(ref _isStreaming, value);
                    NotifyAllButtonsCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// CreateDaqChannel builds this channel for the connected session's provider and
        /// DestroyDaqChannel nulls it. StartStreaming and StopStreaming use it with the
        /// null-forgiving operator, so they rely on a prior GetConnectedVehicleSupportedPids call
        /// having built it.
        /// </summary>
        private IDaqChannel? DaqChannel { get; set; }

        private IDaqObservable? DaqObservable { get; set; }

        private DaqController DaqController { get; }

        private IDataAcquisition Daq { get; set; }
        private object? Owner { get; }
        private LogSerializerCollection LogSerializers { get; set; }
        /// <summary>
        /// Invoked by StopStreaming with the finished buffer when the stream came from a Record
        /// action. Its bool result is not read here.
        /// </summary>
        private Func<ObservableDaqBuffer, bool> SaveLogCallBack { get; set; }
        /// <summary>
        /// SetProperty returns false when the value did not change, so only a real transition
        /// refreshes the Record and Stop commands, the two whose CanExecute read this flag.
        /// </summary>
        private bool IsStoppingStream
        {
            get => _isStoppingStream;
            set
            {
                if (!SetProperty(ref _isStoppingStream, value))
                {
                    return;
                }
                NotifyCommandCanExecuteSafe(RecordStreamingDataCommand);
                NotifyCommandCanExecuteSafe(StopStreamingDataCommand);
            }
        }

        /// <summary>
        /// Only RecordStreamingDataCommand reads this flag in its CanExecute, so only that command
        /// is refreshed when it changes.
        /// </summary>
        private bool DataWasLastStreamedFromRecordAction
        {
            get => _dataWasLastStreamedFromRecordAction;
            set
            {
                if (!SetProperty(ref _dataWasLastStreamedFromRecordAction, value))
                {
                    return;
                }
                NotifyCommandCanExecuteSafe(RecordStreamingDataCommand);
            }
        }

        #region DaqDevice management

        /// <summary>
        /// The setter moves the CollectionChanged subscription from the old collection to the new
        /// one. That way additions and removals reported by CommunicationDriver drive selection and
        /// forced disconnects. Change notification fires only when the reference actually differs.
        /// </summary>
        public ObservableCollection<IDaqDeviceProtocol> DaqDevices
        {
            get => _DaqDevices;
            private set
            {
                var oldValue = _DaqDevices;
                if (oldValue != null)
                {
                    oldValue.CollectionChanged -= DaqDevices_CollectionChanged;
                }
                _DaqDevices = value;
                if (DaqDevices != null)
                {
                    DaqDevices.CollectionChanged += DaqDevices_CollectionChanged;
                }
                if (!ReferenceEquals(DaqDevices, oldValue))
                {
                    FireOnPropertyChanged(nameof(DaqDevices));
                }
            }
        }
        /// <summary>
        /// An Add selects the first protocol among the new items, and only while nothing is
        /// selected. For example, adding a first device to an empty list selects it, but a second
        /// Add leaves the selection alone. Every other action, such as Remove, Replace or Reset,
        /// goes to the removal branch.
        /// </summary>
        private async void DaqDevices_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Add)
            {
                // An add results in the last added Protocol being selected if no selection exists.
                SelectedDevice ??= e.NewItems?.OfType<IDaqDeviceProtocol>().FirstOrDefault();
            }
            else
            {
                // A remove will:
                // 1) Disconnect from the removed device (if existent) if showing as connected.
                var isConnectedDeviceBeingRemoved = DeviceIsConnected && (e.OldItems?.OfType<IDaqDeviceProtocol>().Any(ConnectedDaqDeviceSession.ProtocolInstanceMatches) ?? false);
                // Streaming is stopped before disconnecting so the channel is no longer polling
                // when the session is disposed. The three flags are then forced false afterwards
                // so the UI returns to an idle state even if StopStreaming or DisconnectDevice
                // failed part way.
                if (isConnectedDeviceBeingRemoved)
                {
                    if (IsStreaming)
                    {
                        await StopStreaming();
                    }

                    await DisconnectDevice();
                    DialogService?.ShowErrorMessageDialog("Device connection was lost unexpectedly.", "Error");

                    IsStreaming = false;
                    DeviceIsConnected = false;
                    IsStoppingStream = false;
                }
            }

            // Makes WPF re-query CanExecute for command bindings that rely on CommandManager
            // rather than on NotifyCanExecuteChanged.
            CommandManager.InvalidateRequerySuggested();
        }


        /// <summary>
        /// Represents the currently connected communication device for a streaming (data acquisition) session.
        /// </summary>
        private IDaqDeviceSession? ConnectedDaqDeviceSession { get; set; }
        #endregion

        #region bindable properties for UI aspects
        /// <summary>
        /// Changing the selection refreshes Connect and Disconnect, because both require a non-null
        /// SelectedDevice.
        /// </summary>
        public IDaqDeviceProtocol? SelectedDevice
        {
            get => _SelectedDevice;
            set
            {
                if (value != _SelectedDevice)
                {
                    _SelectedDevice = value;
                    FireOnPropertyChanged(nameof(SelectedDevice));
                    NotifyCommandCanExecuteSafe(ConnectCommand);
                    NotifyCommandCanExecuteSafe(DisconnectCommand);
                }
            }
        }

        /// <summary>
        /// Public setter; in this file only UpdateStatusAfterConnectOrDisconnect and the
        /// device-removal handler write it. A real change refreshes all commands, since every
        /// streaming and layout command requires a connection.
        /// </summary>
        public bool DeviceIsConnected
        {
            get => _DeviceIsConnected;
            set
            {
                if (value == _DeviceIsConnected)
                {
                    return;
                }
                else
                {
                    SetProperty(ref _DeviceIsConnected, value);
                    NotifyAllButtonsCanExecuteChanged();
                }
            }
        }
        #endregion

        #region Commands
        /// <summary>
        /// Created lazily on first access, which the constructor triggers. Connect is offered only
        /// with a device selected, no session, no stream and no connect or disconnect in progress.
        /// </summary>
        public RelayCommand ConnectCommand
        {
            get
            {
                return _connectCommand ??= new RelayCommand(async () => await ConnectToDevice(), () =>
                {
                    return !DeviceIsConnected && SelectedDevice is not null && !IsStreaming && !IsConnecting && !IsDisconnecting;
                });
            }
        }
        /// <summary>
        /// Disconnect is refused while streaming, so a stream must be stopped first. Only a removed
        /// device forces the stop itself.
        /// </summary>
        public RelayCommand DisconnectCommand
        {
            get
            {
                return _disconnectCommand ??= new RelayCommand(async () => await DisconnectDevice(), () =>
                {
                    return DeviceIsConnected && SelectedDevice is not null && !IsConnecting && !IsDisconnecting && !IsStreaming;
                });
            }
        }

        /// <summary>
        /// This is the command bound to the combined button. UpdateStatusAfterConnectOrDisconnect
        /// swaps it between ConnectCommand and DisconnectCommand, and the constructor starts it on
        /// ConnectCommand.
        /// </summary>
        public RelayCommand? ConnectOrDisconnectCommand
        {
            get => _connectOrDisconnectCommand;
            private set
            {
                if (value != _connectOrDisconnectCommand)
                {
                    _connectOrDisconnectCommand = value;
                    FireOnPropertyChanged(nameof(ConnectOrDisconnectCommand));
                }
            }
        }

        /// <summary>
        /// Always enabled, but InitializeDaqDeviceCommunication does nothing once DaqDevices
        /// exists. Only the first execution builds the list and starts device discovery.
        /// </summary>
        public RelayCommand RefreshDeviceListCommand
        {
            get
            {
                return _refreshDeviceListCommand ??= new RelayCommand(InitializeDaqDeviceCommunication, () =>
                {
                    return true;
                });
            }
        }
        /// <summary>
        /// Passes true so the PID dialog is always shown, with the currently remembered PIDs
        /// preselected, instead of reusing an existing selection silently.
        /// </summary>
        public RelayCommand NewLoggingSessionCommand
        {
            get
            {
                return _newLoggingSessionCommand ??= new RelayCommand(async () => await SelectPidsToStream(true),
                    () =>
                    {
                        return DeviceIsConnected && !IsStreaming;
                    });
            }
        }
        /// <summary>
        /// Clearing the record flag first means stopping this stream will not trigger the save
        /// callback. SetupStreaming may show the PID dialog, and StartStreaming returns without
        /// streaming if no buffer with PIDs came out of it.
        /// </summary>
        public RelayCommand WatchStreamingDataCommand
        {
            get
            {
                return _watchStreamingDataCommand ??= new RelayCommand(async () =>
                {
                    DataWasLastStreamedFromRecordAction = false;
                    await SetupStreaming();
                    StartStreaming();
                },
                    () =>
                    {
                        return DeviceIsConnected && !IsStreaming;
                    });
            }
        }
        /// <summary>
        /// When a Watch stream is already running, Record only sets the flag and leaves the stream
        /// alone. That upgrades the ongoing stream so the later StopStreaming saves it.
        /// </summary>
        public RelayCommand RecordStreamingDataCommand
        {
            get
            {
                return _recordStreamingDataCommand ??= new RelayCommand(async () =>
                {
                    DataWasLastStreamedFromRecordAction = true;
                    if (!IsStreaming)
                    {
                        await SetupStreaming();
                        StartStreaming();
                    }
                },
                    () =>
                    {
                        // Enabled either when connected and idle, or while a stream that started
                        // from Watch is running and not being stopped. This lets a watch session
                        // be turned into a recording once.
                        return (DeviceIsConnected && !IsStreaming) || (DeviceIsConnected && !IsStoppingStream && !DataWasLastStreamedFromRecordAction);
                    });
            }
        }
        public RelayCommand StopStreamingDataCommand
        {
            get
            {
                return _stopStreamingDataCommand ??= new RelayCommand(async () => await StopStreaming(),
                    () =>
                    {
                        // Hidden while IsStoppingStream is true, which keeps repeated clicks from
                        // entering StopStreaming again.
                        return DeviceIsConnected && IsStreaming && !IsStoppingStream;
                    });
            }
        }

        public RelayCommand ApplyLayoutCommand
        {
            get
            {
                // The view model only raises ApplyLayoutEvent; applying the layout is left to the
                // subscribers. It is allowed while connected and not streaming.
                return _applyLayoutCommand ??= new RelayCommand(() => OnApplyLayout(new ApplyLayoutEventArgs()),
                    () => DeviceIsConnected && IsStreaming == false);
            }
        }

        public RelayCommand SaveLayoutCommand
        {
            get
            {
                // The save event carries the connected session's VIN, presumably so subscribers
                // can key the layout by vehicle; the command requires a connection.
                return _saveLayoutCommand ??= new RelayCommand(() =>
                    OnSaveLayout(new SaveLayoutEventArgs(ConnectedDaqDeviceSession.Vin)),
                () => DeviceIsConnected && IsStreaming == false);
            }
        }
        #endregion

        #region PID availability query progress updates
        /// <summary>
        /// Progress counter indicating the number of PIDs queried so far during 
        /// the process of discovering all PIDs supported for a connected vehicle.
        /// </summary>
        public int CheckPidsQueried { get => _checkPidsQueried; set => SetProperty(ref _checkPidsQueried, value); }
        /// <summary>
        /// The total number of Pids that will be queried on the connected vehicle.
        /// </summary>
        public int CheckPidsToQuery { get => _checkPidsToQuery; set => SetProperty(ref _checkPidsToQuery, value); }
        /// <summary>
        /// Count of PIDs found supported during the process of discovering all PIDs supported for a connected vehicle.
        /// </summary>
        public int CheckPidsSupportedPidsFound { get => _checkPidsSupportedPidsFound; set => SetProperty(ref _checkPidsSupportedPidsFound, value); }
        /// <summary>
        /// The percentage of queried PIDS to the total number of PIDs available to be queried based on the connected vehicle.
        /// </summary>
        public double CheckPidSupportProgress { get => _checkPidSupportProgress; set => SetProperty(ref _checkPidSupportProgress, value); }

        /// <summary>
        /// Computed property with no backing field. Each of the three setters below raises its
        /// change notification explicitly.
        /// </summary>
        public bool IsCommunicating => IsRetrievingSupportedPids || IsConnecting || IsDisconnecting;

        /// <summary>
        /// True while the view model is actively retrieving the in-band PIDs that are supported
        /// by the vehicle connected to the OBD-II device.
        /// </summary>
        public bool IsRetrievingSupportedPids
        {
            get => _isRetrievingSupportedPids;
            private set
            {
                if (value == _isRetrievingSupportedPids) return;
                SetProperty(ref _isRetrievingSupportedPids, value);
                FireOnPropertyChanged(nameof(IsCommunicating));
            }
        }

        /// <summary>
        /// True while the view model is actively performing a device connection.
        /// </summary>
        public bool IsConnecting
        {
            get => _isConnecting;
            private set
            {
                if (value == _isConnecting) return;
                SetProperty(ref _isConnecting, value);
                FireOnPropertyChanged(nameof(IsCommunicating));
                NotifyCommandCanExecuteSafe(ConnectCommand);
                NotifyCommandCanExecuteSafe(DisconnectCommand);
            }
        }

        /// <summary>
        /// True while the view model is actively performing a device disconnection.
        /// </summary>
        public bool IsDisconnecting
        {
            get => _isDisconnecting;
            private set
            {
                if (value == _isDisconnecting) return;
                SetProperty(ref _isDisconnecting, value);
                FireOnPropertyChanged(nameof(IsCommunicating));
                NotifyCommandCanExecuteSafe(ConnectCommand);
                NotifyCommandCanExecuteSafe(DisconnectCommand);
            }
        }
        #endregion
        #endregion

        #region thread-safe property update helpers
        /// <summary>
        /// Helper method to ensure code executed and properties changed in the DataContext
        /// are in sync with the user interface main thread.
        /// </summary>
        /// <param name="psPropertyName"></param>
        private void FireOnPropertyChanged(string psPropertyName)
        {
            // For an mvvm project there is an OnPropertyChange method to handle the firing of any property changed
            // events. The code would be passed a property name as a parm. If you were required to use queues or
            // call methods in such a way as to change the property in an update safe way to the UI/GUI then make
            // the corrections here. For now this version calls the OnPropertyChange directly.
            if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
            {
                // Already on the UI thread, so the notification is raised synchronously.
                OnPropertyChanged(psPropertyName);
            }
            else
            {
                // BeginInvoke queues the call and returns at once, so bound listeners see the
                // change only after the calling code has moved on.
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    OnPropertyChanged(psPropertyName);
                }));
            }
        }

        private void NotifyCommandCanExecuteSafe(RelayCommand? command)
        {
            // A null command, such as ConnectOrDisconnectCommand before assignment, is ignored.
            if (command == null)
            {
                return;
            }

            // Same dispatch rule as FireOnPropertyChanged: notify directly on the UI thread,
            // otherwise queue the notification asynchronously onto the dispatcher.
            if (Application.Current.Dispatcher.Thread == Thread.CurrentThread)
            {
                command.NotifyCanExecuteChanged();
            }
            else
            {
                Application.Current.Dispatcher.BeginInvoke(new System.Action(() =>
                {
                    command.NotifyCanExecuteChanged();
                }));
            }
        }
        #endregion

        public DaqDeviceSessionControlViewModel(IDataAcquisition daq, IDialogService dialogService, DaqController daqController, LogSerializerCollection serializers, Func<ObservableDaqBuffer, bool> saveCallBack)
        {
            Daq = daq;
            DaqController = daqController;
            DialogService = dialogService;
            LogSerializers = serializers;
            SaveLogCallBack = saveCallBack;
            // Reading ConnectCommand here creates it, so the combined button starts in its Connect
            // state. DaqDevices is left null until the refresh command runs.
            ConnectOrDisconnectCommand = ConnectCommand;
            _SelectedStreamingPidNames = new List<string>();
        }

        /// <summary>
        /// Replaces the remembered PID names, dropping duplicates in order; a null or empty list
        /// just clears them. For example, ["RPM","RPM","Speed"] becomes ["RPM","Speed"]. The
        /// channel and buffer are then destroyed, so SetupStreaming finds no buffer and calls
        /// SelectPidsToStream(false). That rebuilds the buffer straight from the new names if any
        /// are supported, or shows the dialog otherwise.
        /// </summary>
        public async Task UpdateSelectedStreamingPidNames(List<string> pidNames)
        {
            _SelectedStreamingPidNames.Clear();
            if (pidNames?.Count > 0)
            {
                foreach (var pidName in pidNames)
                {
                    if (!_SelectedStreamingPidNames.Contains(pidName))
                    {
                        _SelectedStreamingPidNames.Add(pidName);
                    }
                }
            }
            DestroyDaqChannel();
            await SetupStreaming();
        }

        // Create the observable data buffer and notify subscribers that streaming is being set up and provide
        // a mechanism for them to prevent that.
        private void CreateObservableDaqBuffer(IPid[] pids, string sessionName)
        {
            // Prepare the streaming session
            var newBuffer = new ObservableDaqBuffer(DaqObservable, pids, null)
            {
                StartTime = DateTime.Now,
                EndTime = DateTime.Now.Add(DaqController.InitialWindowSize)
            };

            // Notify subscribers that streaming setup is starting and handle any cancellation.
            var streamingSessionStartedEventArgs = new StreamingSessionStartedEventArgs(newBuffer, sessionName, ConnectedDaqDeviceSession.Vin);
            // The buffer's initial time range comes from DaqController.InitialWindowSize, but
            // StartStreaming overwrites StartTime and EndTime when the stream actually begins.
            OnStreamingSessionStarted(streamingSessionStartedEventArgs);
            // Only an accepted buffer records the session VIN and tool Id. ConnectToDevice later
            // uses them to judge whether this buffer still matches the vehicle.
            if (!streamingSessionStartedEventArgs.Cancel)
            {
                ObservableDaqBuffer = newBuffer;
                LastStreamedToolId = ConnectedDaqDeviceSession.Id;
                LastStreamedVin = ConnectedDaqDeviceSession.Vin;
            }
            else
            {
                // The rejected buffer's observable is detached before disposal, which keeps the
                // shared DaqObservable out of the disposed buffer's cleanup.
                newBuffer.DaqObservable = null;
                newBuffer.Dispose();
            }
        }

        /// <summary>
        /// Builds a fresh channel on every call, and CreateDaqChannel destroys the previous channel
        /// and buffer first. EnumeratePids runs on the thread pool and the result is whatever its
        /// callback last assigned; the exception argument is ignored. Progress arrives through the
        /// session's CheckPidSupportProgress event, which was subscribed in ConnectToDevice.
        /// </summary>
        private async Task<IEnumerable<IPid>> GetConnectedVehicleSupportedPids()
        {
            IsRetrievingSupportedPids = true;
            ResetCheckPidSupportProgress();
            CreateDaqChannel();
            try
            {
                IEnumerable<IPid>? supportedPids = null;

                await Task.Run(() => DaqChannel.EnumeratePids(delegate (IEnumerable<IPid> pids, Exception? _)
                {
                    supportedPids = pids;
                }));

                return supportedPids;
            }
            finally
            {
                // Cleared in finally so IsCommunicating drops back even if channel creation or
                // enumeration throws.
                IsRetrievingSupportedPids = false;
            }
        }
        private void UpdateStatusAfterConnectOrDisconnect()
        {
            // The whole connected or idle UI state is derived from whether a session object
            // exists, so the same method serves after both connect and disconnect.
            if (ConnectedDaqDeviceSession is not null)
            {
                DeviceIsConnected = true;
                ConnectOrDisconnectCommand = DisconnectCommand;
                ConnectDisconnectButtonLabel = DisconnectActionLabel;
                CanChangeDeviceSelection = false;
            }
            else
            {
                DeviceIsConnected = false;
                ConnectOrDisconnectCommand = ConnectCommand;

                ConnectDisconnectButtonLabel = ConnectActionLabel;
                CanChangeDeviceSelection = true;
            }
            // Tells an existing channel about the new session, or sends null after a disconnect.
            // When no channel exists yet, CreateDaqChannel sends the message itself on creation.
            DaqChannel?.SendMessage(new SetStreamingDeviceMessage(ConnectedDaqDeviceSession));
            CommandManager.InvalidateRequerySuggested();
        }

        /// <summary>
        /// Runs the pre-check, then enumerates supported PIDs, which rebuilds the channel, and
        /// intersects them with the remembered names. The dialog is built under the wait cursor,
        /// and the remembered names decide whether it is shown. useCurrentPidSelection true means
        /// the dialog always opens with those matches preselected; false means it opens empty and
        /// only when nothing matches.
        /// </summary>
        private async Task SelectPidsToStream(bool useCurrentPidSelection = false)
        {
            var cancelEventArgs = new System.ComponentModel.CancelEventArgs();
            OnStreamingSessionStartPreCheck(cancelEventArgs);

            if (cancelEventArgs.Cancel)
            {
                return;
            }
            var multiplePidSelectorDialog = default(MultiplePidSelectorDialog);
            var multiplePidSelectorDialogViewModel = default(MultiplePidSelectorDialogViewModel);
            var sessionName = "";
            List<IPid> selectedPids;
            using (new WaitCursor())
            {
                // The session name given to StreamingSessionStarted subscribers is the vehicle
                // VIN.
                sessionName = ConnectedDaqDeviceSession.Vin;

                IEnumerable<IPid> connectedVehicleSupportedPids = await GetConnectedVehicleSupportedPids();
                selectedPids = GetSelectedStreamingPids(connectedVehicleSupportedPids);
                IEnumerable<IPid> previousSelectedPids = null;

                if (useCurrentPidSelection)
                {
                    previousSelectedPids = selectedPids;
                }

                multiplePidSelectorDialogViewModel = new MultiplePidSelectorDialogViewModel(previousSelectedPids)
                {
                    PidItemsSource = connectedVehicleSupportedPids
                };
                multiplePidSelectorDialog = new MultiplePidSelectorDialog
                {
                    DataContext = multiplePidSelectorDialogViewModel,
                    Owner = System.Windows.Application.Current.MainWindow,
                    ValidateSelectedPidsCallback = ValidateSelectedPids
                };
            }


            // For example, with remembered names {RPM} and RPM among the supported PIDs, a Watch
            // or Record builds the buffer straight away with no dialog. With no remembered names,
            // the dialog is shown.
            if (!useCurrentPidSelection && selectedPids.Count > 0)
            {
                //Skip the pid selection dialog and start streaming if a valid pid selection already exists.
                CreateObservableDaqBuffer(selectedPids.ToArray(), sessionName);
            }
            else
            {
                // The dialog validates selections through ValidateSelectedPids before closing.
                // Only an accepted, non-empty selection creates a buffer and replaces the
                // remembered names; a cancel leaves both unchanged.
                multiplePidSelectorDialog.ShowDialog();
                if (multiplePidSelectorDialog.DialogResult == true && multiplePidSelectorDialogViewModel.SelectedPids.Any())
                {
                    var selections = multiplePidSelectorDialogViewModel.SelectedPids.ToArray();
                    CreateObservableDaqBuffer(selections, sessionName);
                    // The names are replaced even if a StreamingSessionStarted handler cancelled
                    // the buffer, so the next attempt reuses this selection.
                    _SelectedStreamingPidNames.Clear();
                    foreach (var pid in multiplePidSelectorDialogViewModel.SelectedPids)
                    {
                        _SelectedStreamingPidNames.Add(pid.Name);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the subset of Pids from supportedPids that have Names within _SelectedStreamingPidNames.
        /// </summary>
        /// <param name="supportedPids"></param>
        /// <returns></returns>
        private List<IPid> GetSelectedStreamingPids(IEnumerable<IPid> supportedPids)
        {
            // The result keeps the order of supportedPids, not of the remembered names. Remembered
            // names the vehicle does not report are simply dropped.
            var result = new List<IPid>();
            foreach (var pid in supportedPids)
            {
                if (_SelectedStreamingPidNames.Contains(pid.Name))
                {
                    result.Add(pid);
                }
            }
            return result;
        }

        /// <summary>
        /// Returns true if the number of Pids in selectedPids falls underneath the device's maximum number of pids that can be queried at once.
        /// </summary>
        /// <param name="selectedPids"></param>
        /// <returns></returns>
        private bool ValidateSelectedPids(IEnumerable<IPid> selectedPids)
        {
            // A selection exactly at MaxStreamingPidCount is accepted. With a maximum of 4, for
            // example, 4 PIDs pass and 5 show the limit message.
            var valid = selectedPids.Count() <= ConnectedDaqDeviceSession.MaxStreamingPidCount;
            if (!valid)
            {
                var message = $"Please select no more than {ConnectedDaqDeviceSession.MaxStreamingPidCount} PIDs.";
                DialogService?.ShowInfoMessageDialog(message, "Device PID Limit Exceeded");
            }

            return valid;
        }

        /// <summary>
        /// An existing buffer with PIDs is reused as is, so Watch or Record after a stop restreams
        /// the same PIDs without enumerating again.
        /// </summary>
        private async Task SetupStreaming()
        {
            // A disposed DataBuffer can't be reused, so drop it and let a new one be created.
            if (ObservableDaqBuffer?.IsDisposed ?? false)
            {
                ObservableDaqBuffer = null;
            }

            if (ObservableDaqBuffer is null || !(ObservableDaqBuffer.Pids?.Any() ?? false))
            {
                await SelectPidsToStream();
            }
        }

        private void StartStreaming()
        {
            // Returns when setup produced no buffer or a buffer with an empty PID set, for example
            // after the dialog was cancelled or a subscriber vetoed the buffer.
            if (ObservableDaqBuffer is not { } || !ObservableDaqBuffer.Pids?.Any() == true)
            {
                return;
            }

            // The buffer's PIDs are started on the channel before the buffer is cleared and its
            // time range reset.
            DaqChannel!.ApplyChanges(PidChangeset.Start(ObservableDaqBuffer.Pids));

            // Asynchronous database reader could take some time to finish subscriber events after clearing.
            // To avoid this, ClearEntries simply removes all references, GC will remove events.
            ObservableDaqBuffer.ClearEntries();
            // For example, a start at 10:00 gives a buffer covering 10:00 to 10:20, and the
            // controller window is set from zero to 20 minutes with the cursor spanning the whole
            // bounds.
            var start = DateTime.Now;
            ObservableDaqBuffer.StartTime = start;
            ObservableDaqBuffer.EndTime = start + InitialDataLogTimeSpan;

            DaqController.RequestDaqWindowChange(TimeSpan.Zero, InitialDataLogTimeSpan);
            DaqController.RequestDaqCursorChange(DaqController.EntireBounds);

            IsStreaming = true;
            ConnectDisconnectButtonLabel = StreamingLabel;
            // Samples from here on are delivered to HandleDaqSamplesReceived, possibly off the UI
            // thread.
            DaqChannel.Start(HandleDaqSamplesReceived);
            CommandManager.InvalidateRequerySuggested();
        }

        // Obtain new samples from DaqObserver and add them to data buffer object
        // are picked up by control and processed appropriately
        private void HandleDaqSamplesReceived(IDaqSample[] samples)
        {
            // The midpoint is StartTime plus half of the buffer's Domain. It is a local function
            // so it is re-evaluated after each EndTime extension in the loop below.
            DateTime bufferMidPoint() => ObservableDaqBuffer!.StartTime!.Value.AddTicks(ObservableDaqBuffer.Domain.Ticks / 2);

            if (ObservableDaqBuffer is null)
            {
                return;
            }
            // MinValue means that if no sample is added, the extension loop below does not run.
            var newSampleCutoff = DateTime.MinValue;
            try
            {
                // Each sample is cast to DaqSample<double>. An exception other than
                // OutOfMemoryException is swallowed, so the rest of that batch is skipped while
                // samples added before it stay in the buffer.
                foreach (DaqSample<double> sample in samples)
                {
                    ObservableDaqBuffer.AddEntry(new DaqBuffer.Elem(sample.Pid, sample.Timestamp, sample.Value, interpolated: false));
                    newSampleCutoff = sample.Timestamp > newSampleCutoff ? sample.Timestamp : newSampleCutoff;
                }
            }
            catch (OutOfMemoryException)
            {
                // StopStreaming is started without awaiting, because this callback is synchronous;
                // its re-entry guard covers repeated triggers.
                _ = StopStreaming();
                DialogService?.ShowInfoMessageDialog("Streaming was stopped because the data buffer is full.", "Data buffer full");
            }
            catch (Exception)
            {
            }

            // If last sample falls after mid point, expand buffer
            while (newSampleCutoff > bufferMidPoint())
            {
                // Each pass adds one Domain length to EndTime and pushes the buffer to the
                // controller again. It repeats until the newest timestamp no longer lies past the
                // recomputed midpoint.
                ObservableDaqBuffer.EndTime = ObservableDaqBuffer.EndTime!.Value.AddTicks(ObservableDaqBuffer.Domain.Ticks);
                DaqController.RequestDaqSourceChange(ObservableDaqBuffer);
            }

            // The absolute cursor time is StartBoundary plus the cursor offset. While it lies
            // before the buffer's end, the cursor is widened to the controller's entire bounds.
            if (DaqController.StartBoundary + DaqController.CursorPosition is var oldCursorPosition && oldCursorPosition < ObservableDaqBuffer.EndTime)
            {
                DaqController.RequestDaqCursorChange(DaqController.EntireBounds);
            }
        }


        private async Task ConnectToDevice()
        {
            var cancelEventArgs = new System.ComponentModel.CancelEventArgs();
            // Runs the same veto hook as PID selection before any device I/O.
            OnStreamingSessionStartPreCheck(cancelEventArgs);
            if (cancelEventArgs.Cancel)
            {
                return;
            }
            IsConnecting = true;
            ConnectDisconnectButtonLabel = ConnectingLabel;

            try
            {
                var daqBufferIsNoLongerValid = false;
                // StartSession runs on the thread pool, and the progress handler is attached at
                // once so the later PID enumeration reports into this view model.
                await Task.Run(() =>
                {
                    // a device session must be "started" even before we know much about the protocol
                    ConnectedDaqDeviceSession = SelectedDevice.StartSession();
                    ConnectedDaqDeviceSession.CheckPidSupportProgress += ConnectedDaqDeviceSession_CheckPidSupportProgress;

                    // The old buffer is invalid when it has no PIDs or belongs to another VIN or
                    // tool. For example, reconnecting the same tool to the same vehicle keeps the
                    // buffer, so Watch can restream its PIDs without the dialog.
                    daqBufferIsNoLongerValid = !(ObservableDaqBuffer?.Pids.Any() ?? false)
                        || (LastStreamedVin != ConnectedDaqDeviceSession.Vin
                        || LastStreamedToolId != ConnectedDaqDeviceSession.Id);
                });

                if (daqBufferIsNoLongerValid)
                {
                    // Dropping the channel also disposes the stale buffer, which forces
                    // SetupStreaming to select PIDs again.
                    DestroyDaqChannel();
                }
            }
            catch (Exception ex)
            {
                // A failed connect is reported through the dialog service and not rethrown; the
                // status update below still runs.
                DialogService?.ShowErrorMessageDialog("Could not connect to device: " + ex.Message, "Error");
            }
            finally
            {
                IsConnecting = false;
            }


            // The UI state follows whether a session object now exists, so DeviceConnected is
            // raised only when StartSession produced one.
            UpdateStatusAfterConnectOrDisconnect();
            if (DeviceIsConnected == true)
            {
                var connectedArgs = new DeviceConnectedEventArgs(ConnectedDaqDeviceSession.Vin);
                OnDeviceConnected(connectedArgs); 
            }
        }

        /// <summary>
        /// Revert state of PID supported query progress statistic fields to default values.
        /// </summary>
        private void ResetCheckPidSupportProgress()
        {
            CheckPidsQueried = 0;
            CheckPidsToQuery = 0;
            CheckPidsSupportedPidsFound = 0;
            CheckPidSupportProgress = 0;
        }

        /// <summary>
        /// The counters are set through SetProperty on the raising thread, not through the
        /// dispatcher helpers.
        /// </summary>
        private void ConnectedDaqDeviceSession_CheckPidSupportProgress(object sender, CheckPidSupportProgressEventArgs e)
        {
            CheckPidsQueried = e.PidsQueried;
            CheckPidsToQuery = e.PidsToQuery;
            CheckPidsSupportedPidsFound = e.SupportedPidsFound;
            CheckPidSupportProgress = e.PercentageComplete;
        }


        private async Task DisconnectDevice()
        {

            IsDisconnecting = true;
            ConnectDisconnectButtonLabel = DisconnectingLabel;
            try
            {
                // The handler is detached before disposal so a closing session cannot post
                // progress into this view model.
                ConnectedDaqDeviceSession.CheckPidSupportProgress -= ConnectedDaqDeviceSession_CheckPidSupportProgress;
                // The session is disposed on the thread pool to keep the UI responsive while the
                // device closes.
                await Task.Run(ConnectedDaqDeviceSession.Dispose);
            }
            catch (Exception ex)
            {
                DialogService?.ShowErrorMessageDialog("Could not disconnect from device: " + ex.Message, "Error");
            }
            finally
            {
                // release the device session for a different application to use
                ConnectedDaqDeviceSession = null;
                IsDisconnecting = false;
            }

            OnDeviceDisconnected(new DeviceDisconnectedEventArgs());
            UpdateStatusAfterConnectOrDisconnect();
            // The channel and buffer are kept for a possible same-vehicle reconnect, but the
            // remembered names are cleared. The next New Logging Session opens the dialog with
            // nothing preselected.
            _SelectedStreamingPidNames.Clear();
        }

        /// <summary>
        /// Stop writing data samples to the observable collection. If the data was last streamed from a record action,
        /// the observable collection is handed to the save callback.
        /// </summary>
        /// <returns></returns>
        private async Task StopStreaming()
        {
            // Returns at once while a stop is already in progress.
            if (IsStoppingStream == true)
            {
                return;
            }
            // Saved so a failed stop can put back the Streaming label rather than a connect or
            // disconnect label.
            var previousConnectDisconnectActionLabel = ConnectDisconnectButtonLabel;
            try
            {
                // Guard from spamming that can lead to deadlocking:
                // don't go into this method if we're already attempting to stop streaming,
                // so we disable the Stop Streaming button and don't set that prop to true again
                // until we're finished.
                IsStoppingStream = true;
                ConnectDisconnectButtonLabel = StoppingLabel;

                // The sample callback is stopped first, then StopAll is applied on the thread pool
                // so the device conversation does not block the UI thread.
                DaqChannel!.Stop();
                await Task.Run(() =>
                {
                    DaqChannel.ApplyChanges(PidChangeset.StopAll);
                });

                // Trim the buffer end time to the last sample if that sample falls within the buffer boundary.
                var t = ObservableDaqBuffer?.GetLastDataSample()?.Timestamp;
                // For example, a buffer running from 10:00 to 10:20 whose last sample is at 10:05
                // ends at 10:05. A last sample outside the start-to-end range leaves EndTime
                // unchanged.
                if (t is DateTime lastEntryTimeStamp && ObservableDaqBuffer.EndTime is var endTime && endTime > lastEntryTimeStamp && lastEntryTimeStamp >= ObservableDaqBuffer.StartTime)
                {
                    ObservableDaqBuffer.EndTime = lastEntryTimeStamp;
                }

                // Prep and exit
                DaqController.RequestDaqWindowChange(TimeSpan.Zero, DaqController.EntireBounds);
                DaqController.RequestDaqCursorChange(TimeSpan.Zero);
                // IsStreaming is cleared only after the channel has stopped. On an exception it
                // stays true, so Stop stays available for a retry.
                IsStreaming = false;

                if (DataWasLastStreamedFromRecordAction == true)
                {
                    // Runs after IsStreaming is false, so the save callback sees a finished
                    // buffer.
                    SaveLogCallBack.Invoke(ObservableDaqBuffer);
                }

            }
            catch (Exception) // We can't really do much. Just leave the streaming state untouched and present an error.
            {
                // A failed stop is shown through the dialog service and not rethrown; IsStreaming
                // stays true.
                DialogService.ShowErrorMessageDialog("Failed to stop device data stream.", "Device Communication Error");
            }
            finally
            {
                IsStoppingStream = false;

                // When the stream has ended, the label reflects whether a session still exists.
                // When it has not, the label saved before the stop is restored.
                if (!IsStreaming)
                {
                    ConnectDisconnectButtonLabel = ConnectedDaqDeviceSession is not null ? DisconnectActionLabel : ConnectActionLabel;
                }
                else
                {
                    ConnectDisconnectButtonLabel = previousConnectDisconnectActionLabel;
                }
                CommandManager.InvalidateRequerySuggested();
            }
        }

        private bool UserConfirmsStopStreamingAction()
        {
            // With no dialog service the stop counts as confirmed.
            return DialogService?.ConfirmActionDialog("Stop streaming vehicle data?", "Confirm Streaming Stop") ?? true;
        }

        /// <summary>
        /// Returns true when nothing is streaming afterwards: already idle, or stopped
        /// successfully. It returns false when the user declines, a stop is already in progress, or
        /// the stop fails. The callback runs only after this call actually ended the stream.
        /// </summary>
        public async Task<bool> PromptUserToStopStreaming(Action? onStreamingStoppped = null)
        {
            if (IsStreaming && !IsStoppingStream && UserConfirmsStopStreamingAction())
            {
                using (new WaitCursor())
                {
                    await StopStreaming();

                    if (!IsStreaming)
                        onStreamingStoppped?.Invoke();
                }
            }
            return !IsStreaming;
        }
        private void InitializeDaqDeviceCommunication()
        {
            // All setup happens only the first time, while DaqDevices is still null. Later
            // refreshes are no-ops.
            if (DaqDevices == null)
            {
                DaqDevices = new ObservableCollection<IDaqDeviceProtocol>();

                #region hack in a fake device - for testing only


                try
                {
                    // The mock protocol is added only if it exposes PIDs; any failure to create it
                    // is swallowed. Adding it raises CollectionChanged, so it becomes the
                    // selection when nothing else is selected.
                    var mock = new MockStreaming.MockLorsatixProtocol(Daq);
                    if (mock?.Pids != null)
                    {
                        Application.Current.Dispatcher.Invoke(() => DaqDevices.Add(mock));
                    }
                }
                catch (Exception e)
                {
                }
                #endregion
                // Discovery callbacks may come from driver threads, so the list is changed through
                // the synchronous Dispatcher.Invoke. Devices already listed are not added again,
                // and unknown devices are not removed.
                CommunicationDriver.Init(
                    protocol => // open (connect) protocol
                    {
                        if (protocol is IDaqDeviceProtocol device && !DaqDevices.Contains(device))
                        {
                            try
                            {
                                Application.Current.Dispatcher.Invoke(() => DaqDevices.Add(device));
                            }
                            catch (Exception e)
                            {

                            }

                        }
                    },
                    protocol => // close (disconnect) protocol
                    {
                        if (protocol is IDaqDeviceProtocol device && DaqDevices.Contains(device))
                        {
                            // Removing the connected device triggers DaqDevices_CollectionChanged,
                            // which stops streaming, disconnects and reports the lost connection.
                            Application.Current.Dispatcher.Invoke(() => DaqDevices.Remove(device));
                        }
                    },
                    null,
                    global::Common.DILocator.Instance);
            }
        }

        private void CreateDaqChannel()
        {
            DestroyDaqChannel();

            // The channel builder is looked up by the session's provider name, so a session must
            // exist before this runs.
            var channelBuilder = Daq.Locate(ConnectedDaqDeviceSession.DaqProviderName);

            DaqChannel = channelBuilder.Build();
            var message = new SetStreamingDeviceMessage(ConnectedDaqDeviceSession);
            DaqChannel.SendMessage(message);
            // The observable wraps the channel without starting it. StartStreaming starts the
            // channel with its own callback.
            DaqObservable = new DaqObservable(DaqChannel, autoStart: false);
        }

        /// <summary>
        /// Destroy the streaming channel, the last streaming sample buffer, and remove bindings to the last streaming sample buffer
        /// </summary>
        private void DestroyDaqChannel()
        {
            // Only acts when a channel exists. If no channel exists, the buffer is left untouched.
            if (DaqChannel is not null)
            {
                // The controller's source is cleared before the buffer is disposed, so the view
                // stops reading from it first.
                DaqController.RequestDaqSourceChange(null);
                ObservableDaqBuffer?.Dispose();
                ObservableDaqBuffer = null;
                DaqChannel = null;
            }
        }

        #region command availability updates

        /// <summary>
        /// Used when IsStreaming or DeviceIsConnected change, because together those gate every
        /// command below.
        /// </summary>
        private void NotifyAllButtonsCanExecuteChanged()
        {
            NotifyCommandCanExecuteSafe(ConnectCommand);
            NotifyCommandCanExecuteSafe(DisconnectCommand);
            NotifyCommandCanExecuteSafe(NewLoggingSessionCommand);
            NotifyCommandCanExecuteSafe(WatchStreamingDataCommand);
            NotifyCommandCanExecuteSafe(RecordStreamingDataCommand);
            NotifyCommandCanExecuteSafe(StopStreamingDataCommand);
            NotifyCommandCanExecuteSafe(ApplyLayoutCommand);
            NotifyCommandCanExecuteSafe(SaveLayoutCommand);
        }
        #endregion

        #region Dispose methods
        /// <summary>
        /// The session is disposed and dropped first. If the device list was ever created, the
        /// driver is shut down and the list is unhooked and cleared on the UI thread. Failures in
        /// those steps are swallowed so disposal always finishes and sets IsDisposed.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    ConnectedDaqDeviceSession?.Dispose();
                    ConnectedDaqDeviceSession = null;

                    if (DaqDevices != null)
                    {
                        try
                        {
                            CommunicationDriver.Shutdown();
                        }
                        catch (Exception e)
                        {

                        }

                        try
                        {
                            // Unsubscribing before Clear keeps the reset from reaching the removal
                            // handler, which could try to disconnect the session that was just
                            // disposed.
                            DaqDevices.CollectionChanged -= DaqDevices_CollectionChanged;
                            Application.Current.Dispatcher.Invoke(() => DaqDevices.Clear());
                        }
                        catch (Exception e)
                        {

                        }                      
                    }
                }
                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            // Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
            Dispose(disposing: true);
            // Tells the garbage collector no finalization is needed for this instance after
            // explicit disposal.
            GC.SuppressFinalize(this);
        }
        #endregion

    }
}
