using Common;
using DataAcquisition.Common;
using DataAcquisition.Common.Interfaces;
using DataAcquisition.Interfaces;
using Ixravo.PowerCal.ViewModels.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Windows.Input;
using System.Windows.Threading;
using WindowsCommon;

namespace Ixravo.PowerCal.ViewModels
{
    public class LogPlaybackViewModel : NotifyingBase
    {
        /// <value>
        /// Padding of whitespace to the left of the mid-point of the DaqWindow.
        /// The DaqWindow will shift when the <see cref="DaqController.CursorPosition"/> crosses these bounds.
        /// </value>
        private readonly double CursorLeftPaddingRatio = .05;

        /// <value>
        /// Padding of whitespace to the right of the mid-point of the DaqWindow.
        /// The DaqWindow will shift when the <see cref="DaqController.CursorPosition"/> crosses these bounds.
        /// </value>
        private readonly double CursorRightPaddingRatio = .45;

        /// <value>
        /// When playing a log, the Playback Window is adjusted so that the previous playback amount 
        /// Remains visible:
        /// E.g. Playing at x1, the previous second will be kept on the window.
        ///      Playing at x4, the previous 4 seconds will be kept on the window.
        ///      Playing at x.5, the previous .5 seconds will be kept.
        /// This property sets a maximum limit on this retained previous-play back time.
        /// </value>
        private readonly TimeSpan MinimumPlaybackWindowTicks = TimeSpan.FromSeconds(1);

        private ObservableDaqBuffer ActiveBuffer;

        private readonly double[] PlaybackSpeeds;

        public LogPlaybackViewModel(DaqController daqController = null)
        {
            _CurrentPlaybackSpeed = 1;
            _CanPlayback = false;

            PlaybackSpeeds = new double[] { .5, 1, 2, 3, 5 };

            // Get the index of the speed which will be used to determine the playback speed. Default is 1.
            int defaultPlaybackIndex = 1;

            SetupCommands();

            // Every set amount of time we will move our cursor to the next position. The set amount of time is affected by the playback speed.
            PlaybackTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(250 / PlaybackSpeeds[defaultPlaybackIndex]) };
            PlaybackTimer.Tick += HandleTimerTicked;

            if (daqController != null)
            {
                DaqController = daqController;
                DaqController.DaqSourceChanged += HandleDaqController_DaqSourceChanged;
            }
        }

        #region Properties

        public ICommand PlayCommand { get; private set; }
        public ICommand JumpToStartCommand { get; private set; }
        public ICommand RewindCommand { get; private set; }
        public ICommand PauseCommand { get; private set; }
        public ICommand FastForwardCommand { get; private set; }
        public ICommand JumpToEndCommand { get; private set; }

        public DaqController DaqController { get; private set; }

        private bool _CanPlayback;
        public bool CanPlayback
        {
            get => _CanPlayback;
            set
            {
                if (_CanPlayback != value)
                {
                    _CanPlayback = value;
                    OnPropertyChanged(nameof(CanPlayback));
                }
            }
        }

        private bool _IsPlaying;
        public bool IsPlaying
        {
            get => _IsPlaying;
            set
            {
                if (_IsPlaying != value)
                {
                    _IsPlaying = value;
                    OnPropertyChanged(nameof(IsPlaying));
                }
            }
        }

        private double _CurrentPlaybackSpeed;
        public double CurrentPlaybackSpeed
        {
            get => _CurrentPlaybackSpeed;
            set
            {
                _CurrentPlaybackSpeed = value;

                OnPropertyChanged(nameof(CurrentPlaybackSpeed));

                // Change playback speed
                PlaybackTimer.Interval = TimeSpan.FromMilliseconds(250 / _CurrentPlaybackSpeed);
            }
        }

        public bool IsFinishedPlaying => DaqController.CursorPosition.Equals(DaqController.EntireBounds);

        /// <summary>
        /// The times we will use to speed up or slow down our playback.
        /// Must be greater than 0.
        /// </summary>
        /// <example>
        /// If _PlaybackSpeeds = .5, .75, 1, 1.5, 2
        /// Then we will have 5 speed increment/decrement positions, and
        /// the default playback speed will be 1
        /// </example>
        public IEnumerable<double> AvailablePlaybackSpeeds => PlaybackSpeeds;

        private readonly DispatcherTimer PlaybackTimer;

        #endregion

        private void SetupCommands()
        {
            PlayCommand = new RelayCommand(PlayLogExecuted, (_) => CanPlayback && !IsPlaying);
            PauseCommand = new RelayCommand(PauseLogExecuted, (_) => CanPlayback && IsPlaying);

            JumpToStartCommand = new RelayCommand(JumpToStartExecuted, (_) => CanPlayback);
            JumpToEndCommand = new RelayCommand(JumpToEndExecuted, (_) => CanPlayback);

            FastForwardCommand = new RelayCommand(FastForwardExecuted, (_) => CanPlayback && (GetCurrentSpeedIndex() < (PlaybackSpeeds.Length - 1)));
            RewindCommand = new RelayCommand(RewindExecuted, (_) => CanPlayback && (GetCurrentSpeedIndex() > 0));
        }

        public bool IsInitialized(bool tryToInitialize)
        {
            if (tryToInitialize && DaqController == null)
            {
                DaqController = DILocator.Instance.One<DaqController>();
                DaqController.DaqSourceChanged += HandleDaqController_DaqSourceChanged;
            }

            return DaqController != null;
        }

        private void HandleDaqController_DaqSourceChanged(object sender, DaqSourceChangedEventArgs e)
        {
            StopPlayback();

            ActiveBuffer = e.ActiveSource;
            CanPlayback = !ActiveBuffer?.Vacant ?? false;
            CurrentPlaybackSpeed = 1;
        }

        /// <summary>
        /// Updates the <see cref="DaqController.CursorPosition" /> of our <see cref="DaqController" />
        /// </summary>
        /// <param name="value"></param>
        private void UpdateDaqCursor(TimeSpan value)
        {
            DaqController.AdjustDaqWindowIfNeeded(CursorLeftPaddingRatio, CursorRightPaddingRatio, MinimumPlaybackWindowTicks, value);
            DaqController.RequestDaqCursorChange(value);
        }

        /// <summary>
        /// Invoked every time <see cref="PlaybackTimer"/> interval has passed.
        /// The <see cref="DaqController.CursorPosition"/> will be updated by the offset amount.
        /// The offset amount is determined by <see cref="PlaybackTimer"/>
        /// </summary>
        private void HandleTimerTicked(object sender, System.EventArgs e)
        {
            if (IsPlaying)
            {
                var newCursorTime = DaqController.CursorPosition.Add(TimeSpan.FromMilliseconds(250));

                if (newCursorTime >= DaqController.EntireBounds)
                {
                    UpdateDaqCursor(DaqController.EntireBounds);
                    StopPlayback();
                }
                else
                {
                    UpdateDaqCursor(newCursorTime);
                }
            }
        }

        #region Command Handling

        private void PlayLogExecuted(object obj) => StartPlayback();

        private void PauseLogExecuted(object obj) => StopPlayback();

        private void JumpToStartExecuted(object obj) => JumpToStart();

        private void JumpToEndExecuted(object obj) => JumpToEnd();

        private void FastForwardExecuted(object obj) => IncreasePlaybackSpeed();

        private void RewindExecuted(object obj) => DecreasePlaybackSpeed();

        #endregion

        public void JumpToStart()
        {
            UpdateDaqCursor(TimeSpan.Zero);
        }

        public void JumpToEnd()
        {
            UpdateDaqCursor(DaqController.EntireBounds);
        }

        public void StopPlayback()
        {
            PlaybackTimer.Stop();
            IsPlaying = false;

            CommandManager.InvalidateRequerySuggested();
        }

        public void StartPlayback()
        {
            if (IsFinishedPlaying)
            {
                JumpToStart();
            }

            IsPlaying = true;
            PlaybackTimer.Start();

            /*
             White space to the left and right of the cursor position, padded for the mid-point and
             the calculated left/right borders.

                                            Playback Cursor Point 
                                                    |
                | 5% --- Left border --- Mid Point | 45% -- Right border --- | 50%
             */
        }

        public void IncreasePlaybackSpeed()
        {
            var nextIndex = GetCurrentSpeedIndex() + 1;
            CurrentPlaybackSpeed = PlaybackSpeeds[nextIndex];
        }

        public void DecreasePlaybackSpeed()
        {
            var nextIndex = GetCurrentSpeedIndex() - 1;
            CurrentPlaybackSpeed = PlaybackSpeeds[nextIndex];
        }

        private int GetCurrentSpeedIndex() => PlaybackSpeeds.ToList().IndexOf(CurrentPlaybackSpeed);
    }
}
