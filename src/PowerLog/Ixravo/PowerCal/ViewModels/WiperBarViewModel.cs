/*
 * Presents a DaqController's time window and cursor as fractions from 0 to 1 of the controller's
 * entire bounds, for a wiper bar. Getters divide the controller's TimeSpan ticks by EntireBounds
 * ticks, and setters multiply back and write to the controller. The view model calls no
 * notification from these setters; values reach the view through the controller's PropertyChanged
 * events, which are forwarded only between StartListening and StopListening. Zoom and centering
 * compute a new window in fraction space and clamp it inside 0 to 1.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using Microsoft.Toolkit.Mvvm.ComponentModel;
using DataAcquisition.Common;
using DataAcquisition.Common.Interfaces;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;

namespace Ixravo.PowerCal.ViewModels
{
    public class WiperBarViewModel : ObservableObject
    {
        public WiperBarViewModel(DaqController daqController)
        {
            // Data starts as an empty buffer with no PIDs. It is replaced only when the controller
            // reports an ActiveBuffer change.
            Data = new DaqBuffer(new IPid[0]);            
            DaqController = daqController;
        }

        public double WindowStart
        {
            // For example, EntireBounds of 100 s and WindowStart of 25 s gives 0.25. With
            // EntireBounds of zero ticks the division is floating point, so it gives NaN or
            // infinity instead of throwing.
            get => (double)DaqController.WindowStart.Ticks / DaqController.EntireBounds.Ticks;
            set
            {
                // Returns early when the value is unchanged, so a binding writing back the value
                // it just read does not assign the controller again.
                if (WindowStart.Equals(value)) return;
                // The cast to long truncates, so a value of 0.5 with 100 s bounds sets the start
                // to 50 s, rounded down to a whole tick.
                var newWindowStart = (long)(value * DaqController.EntireBounds.Ticks);
                DaqController.WindowStart = TimeSpan.FromTicks(newWindowStart);
            }
        }

        public double WindowEnd
        {
            get => (double)DaqController.WindowEnd.Ticks / DaqController.EntireBounds.Ticks;
            set
            {
                if (WindowEnd.Equals(value)) return;
                var newWindowEnd= (long)(value * DaqController.EntireBounds.Ticks);
                DaqController.WindowEnd = TimeSpan.FromTicks(newWindowEnd);
            }
        }

        public bool IsWindowChanging
        {
            get => _isWindowChanging;
            set => SetProperty(ref _isWindowChanging, value);
        }

        public DaqBuffer Data
        {
            get => _data;
            set => SetProperty(ref _data, value);
        }

        public void ChangeZoom(int steps, double centerPoint)
        {
            var windowSize = WindowEnd - WindowStart;
            // Positive steps shrink the window and negative steps enlarge it: a size of 0.4
            // becomes 0.32 after one step in, or 0.5 after one step out.
            windowSize = System.Math.Pow(ZOOM_BASE_FACTOR, -steps) * windowSize;

            // Zoom requests that would make the window smaller than 0.001 of the entire range are
            // ignored, and the window stays as it was.
            if (windowSize < MINIMUM_ZOOM_DELTA)
            {
                return;
            }

            TryCenterTimeWindow(windowSize, centerPoint);
        }

        private void TryCenterTimeWindow(double windowDelta, double setPoint)
        {
            var delta = windowDelta / 2;
            var windowStart = setPoint - delta;
            // A start below 0 moves the whole window right by the overshoot, keeping its size.
            // Example: size 0.2 centered at 0.05 starts at -0.05, so it becomes 0 to 0.2.
            var preCorrectedWindowStart = System.Math.Min(0, windowStart);

            windowStart -= preCorrectedWindowStart;
            var windowEnd = setPoint + delta - preCorrectedWindowStart;

            // An end past 1 moves the window left by the overshoot. Example: size 0.2 centered at
            // 0.95 ends at 1.05, so it becomes 0.8 to 1.
            var postCorrectedWindowEnd = System.Math.Min(0, 1 - windowEnd);
            windowEnd += postCorrectedWindowEnd;
            windowStart += postCorrectedWindowEnd;

            // If the window is wider than the whole range, both shifts push the start below 0, so
            // the start is clamped to 0; size 1.5 centered at 0.5 ends up as 0 to 1.
            WindowStart = System.Math.Max(0, windowStart);
            WindowEnd = windowEnd;
        }


        public void CenterWindowAtTime(double setPoint)
        {
            var windowSize = WindowEnd - WindowStart;
            TryCenterTimeWindow(windowSize, setPoint);
        }

        public double NormalizedCursor
        {
            get => (double)DaqController.CursorPosition.Ticks / DaqController.EntireBounds.Ticks;
            set
            {
                if (value == NormalizedCursor) 
                    return;
                
                var newPosition = TimeSpan.FromTicks((long)(value * DaqController.EntireBounds.Ticks));
                // The cursor is changed through the controller's request method; NormalizedCursor
                // changes only after the controller reports a new CursorPosition.
                DaqController.RequestDaqCursorChange(newPosition);
            }
        }


        /// <summary>
        /// Calls should be paired with StopListening, because each call adds the handlers again,
        /// and two calls in a row would handle each event twice. Data change is raised at once so a
        /// bound view refreshes.
        /// </summary>
        public void StartListening()
        {
            if (DaqController != null)
            {
                DaqController.PropertyChanged += DaqController_PropertyChanged;
                DaqController.DaqSourceChanged += DaqController_DaqSourceChanged;
            }
            OnPropertyChanged(nameof(Data));
        }

        public void StopListening()
        {
            if (DaqController != null)
            {
                DaqController.PropertyChanged -= DaqController_PropertyChanged;
                DaqController.DaqSourceChanged -= DaqController_DaqSourceChanged;
            }
        }

        private void DaqController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(DaqController.ActiveBuffer):
                    Data = DaqController.ActiveBuffer;
                    break;

                case nameof(DaqController.StartBoundary):
                case nameof(DaqController.EndBoundary):
                case nameof(DaqController.EntireBounds):
                case nameof(DaqController.CursorPosition):
                    // A change to any of the bounds also changes the cursor fraction, even when
                    // the cursor time itself stays the same.
                    OnPropertyChanged(nameof(NormalizedCursor));
                    break;

                case nameof(DaqController.WindowStart):
                case nameof(DaqController.WindowEnd):
                    // IsWindowChanging is true only while the WindowStart and WindowEnd
                    // notifications from a controller change are being raised.
                    IsWindowChanging = true;
                    OnPropertyChanged(nameof(WindowStart));
                    OnPropertyChanged(nameof(WindowEnd));
                    IsWindowChanging = false;
                    break;
            }

        }

        private void DaqController_DaqSourceChanged(object sender, DaqSourceChangedEventArgs e)
        {
            // Moves the collection-change subscription from the previous source to the new one, so
            // only the active source's entry changes refresh Data.
            if (e.PreviousSource != null) e.PreviousSource.EntriesCollectionChanged -= ActiveObservableDaqBuffer_EntriesCollectionChanged;
            if (e.ActiveSource != null) e.ActiveSource.EntriesCollectionChanged += ActiveObservableDaqBuffer_EntriesCollectionChanged;
        }

        private void ActiveObservableDaqBuffer_EntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Raises a change for Data even though the reference is the same, so bindings re-read
            // the buffer after its entries change.
            OnPropertyChanged(nameof(Data));
        }

        public DaqController DaqController { get; }
        private readonly double ZOOM_BASE_FACTOR = 1.25;
        private readonly double MINIMUM_ZOOM_DELTA = 0.001;
        private bool _isWindowChanging;
        private DaqBuffer _data;
    }
}
