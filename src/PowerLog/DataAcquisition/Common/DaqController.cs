/*
 * Keeps the time window, cursor and active data buffer for a DAQ graph, and turns user actions
 * into window and cursor updates. Window and cursor are offsets from the active buffer's start
 * time. StartBoundary, EndBoundary and EntireBounds come from that buffer, and
 * RequestDaqWindowChange and RequestDaqCursorChange clamp requests into the range from zero to
 * EntireBounds. Zoom, pan and centering compute a candidate window and pass it through
 * RequestDaqWindowChange; panning also moves the cursor, which sends the matching absolute time to
 * the buffer's observable. Opening a file or closing the source swaps the active buffer, keeps the
 * old one for later disposal and resets the window to the whole range.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading.Tasks;
using Common;
using Common.Interfaces;
using DataAcquisition.Interfaces;
using DataAcquisition.Common.Interfaces;
using DataAcquisition.Message;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace DataAcquisition.Common
{
    /// <summary>
    /// The shared creation policy gives every importer of this export in a container the same
    /// instance, so all consumers see one window and one cursor.
    /// </summary>
    [Export,PartCreationPolicy(CreationPolicy.Shared)]
    public class DaqController : ObservableObject, IDisposable
    {
        #region Private Fields 

        /// <summary>
        /// Set by Dispose(bool); from then on the guarded members throw ObjectDisposedException.
        /// </summary>
        private bool Disposed;
        private ObservableDaqBuffer _activeBuffer;
        private TimeSpan _windowStart = TimeSpan.Zero;
        /// <summary>
        /// The window starts 40 seconds wide, from zero to InitialWindowSize.
        /// </summary>
        private TimeSpan _windowEnd = InitialWindowSize;
        private TimeSpan _cursorPosition = TimeSpan.Zero;
        /// <summary>
        /// Holds buffers replaced by RequestDaqSourceChange until Clear disposes them. It can hold
        /// null from the first source change, which Clear tolerates.
        /// </summary>
        private readonly HashSet<ObservableDaqBuffer> NonActiveSources = new HashSet<ObservableDaqBuffer>();
        /// <summary>
        /// Disposed together with this controller in Dispose(bool).
        /// </summary>
        private readonly IDataAcquisition DataAcquisition;



        #endregion

        public static readonly TimeSpan InitialWindowSize = TimeSpan.FromSeconds(40);
        /// <summary>
        /// Fraction of the window width kept between the cursor and the window edge it moves toward
        /// when panning; the centered variant keeps the cursor at mid-window.
        /// </summary>
        private const double _panCursorPadding = 0.1;
        private const double _panCursorPaddingCentered = 0.5;

        #region Constructors

        [ImportingConstructor]
        public DaqController(IDataAcquisition dataAcquisition)
        {
            DataAcquisition = dataAcquisition;
        }

        #endregion

        #region Public Properties 

        public ObservableDaqBuffer ActiveBuffer 
        { 
            get => _activeBuffer; 
            private set => SetProperty(ref _activeBuffer, value);
        }

        /// <summary>
        /// The start of the current open window.
        /// This property is bound to the Daq Graph.
        /// </summary>
        public TimeSpan WindowStart
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(nameof(DaqController));
                }
                return _windowStart;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(nameof(DaqController));
                }
                SetProperty(ref _windowStart, value);
            }
        }

        /// <summary>
        /// The end of the current open window
        /// </summary>
        public TimeSpan WindowEnd
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(nameof(DaqController));
                }
                return _windowEnd;
            }
            set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(nameof(DaqController));
                }
                SetProperty(ref _windowEnd, value);
            }
        }
        /// <summary>
        /// Recomputed on each read, so it throws once disposed, just as the two properties it reads
        /// do.
        /// </summary>
        public TimeSpan WindowWidth => WindowEnd - WindowStart;
        public TimeSpan CursorPosition
        {
            get
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(nameof(DaqController));
                }
                return _cursorPosition;
            }
            private set
            {
                if (Disposed)
                {
                    throw new ObjectDisposedException(nameof(DaqController));
                }
                SetProperty(ref _cursorPosition, value);
            }
        }

        /// <summary>
        /// With no active buffer the bounds fall back to DateTime.MinValue and DateTime.MaxValue,
        /// so EntireBounds is their full difference and clamping against it barely limits anything.
        /// </summary>
        public DateTime StartBoundary => ActiveBuffer?.StartTime ?? DateTime.MinValue;
        public DateTime EndBoundary => ActiveBuffer?.EndTime ?? DateTime.MaxValue;
        public TimeSpan EntireBounds => EndBoundary - StartBoundary;

        #endregion

        #region Events

        public event EventHandler<DaqSourceChangedEventArgs> DaqSourceChanged;

        #endregion


        #region Public Methods

        /// <summary>
        /// Disposes every retained buffer and then the active one, and moves window and cursor to
        /// extreme TimeSpan values; subscribers get change notifications for ActiveBuffer and the
        /// window properties.
        /// </summary>
        public void Clear()
        {
            foreach (ObservableDaqBuffer buffer in NonActiveSources)
            {
                buffer?.Dispose();
            }
            NonActiveSources.Clear();
            if (ActiveBuffer != null)
            {
                ActiveBuffer?.Dispose();
                ActiveBuffer = null;
            }
            WindowStart = TimeSpan.MinValue;
            WindowEnd = TimeSpan.MaxValue;
            CursorPosition = TimeSpan.MinValue;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Clear runs before Disposed is set because it writes window and cursor properties whose
        /// setters throw once disposed. A second call skips the cleanup.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!Disposed)
            {
                if (disposing)
                {
                    Clear();
                    DataAcquisition.Dispose();
                }
            }
            Disposed = true;
        }

        /// <summary>
        /// Relays the active buffer's StartTime and EndTime changes as changes of the derived
        /// boundary properties, so bindings on them refresh as the data grows.
        /// </summary>
        private void ActiveBuffer_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(ObservableDaqBuffer.StartTime):
                    OnPropertyChanged(nameof(StartBoundary));
                    OnPropertyChanged(nameof(EntireBounds));
                    break;
                case nameof(ObservableDaqBuffer.EndTime):
                    OnPropertyChanged(nameof(EndBoundary));
                    OnPropertyChanged(nameof(EntireBounds));
                    break;
            }
        }


        /// <summary>
        /// Adjusts the DaqWindowStart and End times when the Daq Cursor moves outside the padding.
        /// </summary>
        /// <param name="leftPadRatio">Left side cursor padding percentage</param>
        /// <param name="rightPadRatio">Right side cursor padding percentage</param>
        /// <exception cref="ArgumentOutOfRangeException"></exception>
        public (TimeSpan start, TimeSpan end) AdjustDaqWindowIfNeeded(double leftPadRatio, double rightPadRatio, TimeSpan minimumWindowWidth, TimeSpan cursor)
        {
            // Applies the padding ratios to the current width or to minimumWindowWidth, whichever
            // is larger, and requests a new window only if the padded range reaches past the
            // current one. Example: window 10 s to 50 s, left ratio 0.1, right ratio 0, minimum 40
            // s, cursor 12 s. The width is 40 s, the padded start is 8 s and the padded end is 12
            // s. Since 8 s is before 10 s, the window becomes 8 s to 48 s and keeps its width.
            if (minimumWindowWidth < TimeSpan.Zero)
            {
                throw new ArgumentOutOfRangeException("Minimum DaqWindow size cannot be less than zero.");
            }

            // These stay zero when the window already covers the padded range, so a result of (0,
            // 0) means no move was requested.
            TimeSpan newDaqWindowStart = default(TimeSpan), newDaqWindowEnd = default(TimeSpan);

            // Force the window width to be at least the minimum width.
            long widthMultiplier = Math.Max(WindowWidth.Ticks, minimumWindowWidth.Ticks);

            // daqWindowStart cannot be less than zero, and if cursor - leftPadPixels is less than 0 so do daqWindowStart (with an overflow check).
            long daqWindowStart;
            // TimeSpan.Subtract throws OverflowException when the result is out of range; that
            // case is treated as the zero floor.
            try
            {
                daqWindowStart = Math.Max(cursor.Subtract(TimeSpan.FromTicks((long)(widthMultiplier * leftPadRatio))).Ticks, TimeSpan.Zero.Ticks);
            }
            catch (OverflowException)
            {
                daqWindowStart = TimeSpan.Zero.Ticks;
            }

            // daqWindowEnd cannot be more than EntireBounds, and if cursor + rightPadPixels is more than EntireBounds so do daqWindowEnd (with an overflow check).
            long daqWindowEnd;
            // An overflowing addition is treated as reaching the end of the data.
            try
            {
                daqWindowEnd = Math.Min(cursor.Add(TimeSpan.FromTicks((long)(widthMultiplier * rightPadRatio))).Ticks, EntireBounds.Ticks);
            }
            catch (OverflowException)
            {
                daqWindowEnd = EntireBounds.Ticks;
            }


            // Adjust the window position if needed.
            if (daqWindowStart < WindowStart.Ticks)
            {
                // Cursor moved before the starting window position.
                newDaqWindowStart = TimeSpan.FromTicks(daqWindowStart);
                // Keeps at least the working width after the new start, and widens further if the
                // padded end lies beyond it.
                newDaqWindowEnd = TimeSpan.FromTicks(Math.Max(newDaqWindowStart.Ticks + (long)widthMultiplier,  daqWindowEnd));
                RequestDaqWindowChange(newDaqWindowStart, newDaqWindowEnd);
            }
            else if (WindowEnd.Ticks < daqWindowEnd)
            {
                // Cursor has moved beyond the end of the window.
                newDaqWindowEnd = TimeSpan.FromTicks(daqWindowEnd);
                // Mirrors the case above: the start is pulled back so the window spans at least
                // the working width and ends at the new end.
                newDaqWindowStart = TimeSpan.FromTicks(Math.Min(newDaqWindowEnd.Ticks - (long)widthMultiplier, daqWindowStart));
                RequestDaqWindowChange(newDaqWindowStart, newDaqWindowEnd);
            }

            return (newDaqWindowStart, newDaqWindowEnd);
        }

        /// <summary>
        /// This sets the DaqWindow Start and End and  also changes the QueueSource and the daqObservable.
        /// </summary>
        public void RequestDaqSourceChange(ObservableDaqBuffer daqBuffer)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(nameof(DaqController));
            }
            // Reference comparison. Passing the current buffer, including null when none is
            // active, raises no event.
            if (daqBuffer == ActiveBuffer)
            {
                return; // There is nothing to do
            }
            // Changing the daqBuffer which has a corresponding observerable, we need to cleanup the previous observerable and dispatch a notice thta we have changed Q source.
            ObservableDaqBuffer oldBuffer = ActiveBuffer;
            // Assigning through the property raises its change notification before the handlers
            // are rewired.
            this.ActiveBuffer = daqBuffer;

            if (oldBuffer != null)
            {
                // Detaches the relay so a replaced buffer no longer drives the boundary
                // notifications.
                oldBuffer.PropertyChanged -= ActiveBuffer_PropertyChanged;
            }
            if (ActiveBuffer != null)
            {
                ActiveBuffer.PropertyChanged += ActiveBuffer_PropertyChanged;
            }

            // Handlers receive the new and the old buffer, and either may be null.
            DaqSourceChangedEventArgs args = new DaqSourceChangedEventArgs(ActiveBuffer, oldBuffer);
            DaqSourceChanged?.Invoke(this, args);

            // The old buffer is not disposed here; Clear disposes it later, and the HashSet
            // ignores repeats.
            NonActiveSources.Add(oldBuffer);
            // Shows the whole new source, from zero to its EntireBounds.
            RequestDaqWindowChange(TimeSpan.Zero, EntireBounds);
        }

        public void RequestDaqWindowChange(TimeSpan start, TimeSpan end)
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(nameof(DaqController));
            }
            // Clamps the request into zero to EntireBounds. Example: start -5 s and end 60 s with
            // 45 s of data give 0 s to 45 s.
            var newWindowStart = start > TimeSpan.Zero ? start : TimeSpan.Zero;
            var newWindowEnd = end < EntireBounds ? end : EntireBounds;
            
            bool somethingChanged = (newWindowStart != WindowStart || newWindowEnd != WindowEnd);
            bool inputIsValid = newWindowStart < newWindowEnd;
            // An unchanged, empty or inverted window is ignored without raising notifications.
            if (somethingChanged == false || inputIsValid == false)
            {
                return;
            }

            WindowStart = newWindowStart;
            WindowEnd = newWindowEnd;
        }
        public void RequestDaqCursorChange(TimeSpan newCursor)
        {
            // Clamped into zero to EntireBounds like the window; for example, -3 s becomes 0.
            newCursor = newCursor < TimeSpan.Zero ? TimeSpan.Zero : newCursor;
            newCursor = newCursor > EntireBounds ? EntireBounds : newCursor;

            if (CursorPosition == newCursor)
            {
                return;
            }
            CursorPosition = newCursor;

            //  Local time the records were recorded is System.DateTimeKind.Local.   The file opener sets the buffers endpoints to Local.
            //  Requesting a change in actual data gathering therefore also uses local time.
            DateTime eventTime = StartBoundary.Add(CursorPosition);
            // A message is sent only for a changed position. With no active buffer the position
            // still changes, but no message goes out.
            ActiveBuffer?.DaqObservable.SendMessage(new PlayTimeTDataMessage(eventTime));
        }

        public void CenterWindowOnCursor()
        {
            // Keeps the width, centers it on the cursor and slides it inward at either edge.
            // Example: width 40 s and cursor 10 s give -10 s to 30 s, which shifts to 0 s to 40 s.
            // With EntireBounds of 30 s the start then becomes -10 s, and RequestDaqWindowChange
            // clamps it to 0.
            var halfWindowTimeSpan = TimeSpan.FromTicks((long)(WindowWidth.Ticks / 2));

            var newWindowStart = CursorPosition.Subtract(halfWindowTimeSpan);
            var newWindowEnd = CursorPosition.Add(halfWindowTimeSpan);

            if (newWindowStart < TimeSpan.Zero)
            {
                newWindowStart = TimeSpan.Zero;
                newWindowEnd = WindowWidth;       
            }

            if (newWindowEnd > EntireBounds)
            {
                newWindowStart = EntireBounds - WindowWidth;
                newWindowEnd = EntireBounds;
            }

            RequestDaqWindowChange(newWindowStart, newWindowEnd);
        }

        public void ZoomIn(double zoomInPercentage)
        {
            // Shrinks both sides by this fraction of the width, then recenters on the cursor; for
            // example, 10 s to 50 s at 0.1 gives 14 s to 46 s. At 0.5 or more the start is no
            // longer before the end, so the change is ignored and only the recentering happens.
            var zoomIncrement = TimeSpan.FromTicks((long)(WindowWidth.Ticks * zoomInPercentage));

            var newWindowStart = WindowStart.Add(zoomIncrement);
            var newWindowEnd = WindowEnd.Subtract(zoomIncrement);

            RequestDaqWindowChange(newWindowStart, newWindowEnd);
            CenterWindowOnCursor();
        }

        public void ZoomOut(double zoomOutPercentage)
        {
            // The step is at least one millisecond so a very narrow window still grows; for
            // example, width 5 ms at 0.1 computes 0.5 ms and uses 1 ms.
            var oneMillisecondInTicks = TimeSpan.FromMilliseconds(1).Ticks;
            var computedZoomOut = WindowWidth.Ticks * zoomOutPercentage;
            var zoomDecrement = TimeSpan.FromTicks(
                (long)Math.Max(oneMillisecondInTicks, computedZoomOut)
            );

            var newWindowStart = WindowStart.Subtract(zoomDecrement);
            var newWindowEnd = WindowEnd.Add(zoomDecrement);

            RequestDaqWindowChange(newWindowStart, newWindowEnd);
            CenterWindowOnCursor();
        }

        public void PanLeft(TimeSpan panTimeSpan, bool isCursorCentered = false)
        {
            TimeSpan newCursorPosition;
            try
            {
                // An overflow while moving left becomes zero; the cursor is later clamped in the
                // same way.
                newCursorPosition = CursorPosition.Subtract(panTimeSpan);
            }
            catch (OverflowException)
            {
                newCursorPosition = TimeSpan.Zero;
            }
            var cursorPaddingRatio = isCursorCentered ? _panCursorPaddingCentered : _panCursorPadding;
            // The window is adjusted for the new cursor before the cursor moves. Passing the
            // current width as the minimum keeps the width unchanged, and a zero right ratio means
            // only the left edge can trigger a move.
            AdjustDaqWindowIfNeeded(leftPadRatio: cursorPaddingRatio, rightPadRatio: 0, minimumWindowWidth: WindowWidth, cursor: newCursorPosition);
            RequestDaqCursorChange(newCursorPosition);
        }

        public void PanRight(TimeSpan panTimeSpan, bool isCursorCentered = false)
        {
            TimeSpan newCursorPosition;
            try
            {
                newCursorPosition = CursorPosition.Add(panTimeSpan);
            }
            catch (OverflowException)
            {
                // An overflow while moving right becomes the end of the data.
                newCursorPosition = EntireBounds;
            }

            var cursorPaddingRatio = isCursorCentered ? _panCursorPaddingCentered : _panCursorPadding;
            // Same as panning left, with the padding on the right side instead.
            AdjustDaqWindowIfNeeded(leftPadRatio: 0, rightPadRatio: cursorPaddingRatio, minimumWindowWidth: WindowWidth, cursor: newCursorPosition);
            RequestDaqCursorChange(newCursorPosition);
        }

        /// <summary>
        /// Opens a historic log file and makes it the active DaqSource.
        /// </summary>
        /// <param name="logFile"></param>
        public async Task<ObservableDaqBuffer> OpenFile(string logFile)
        {
            if (Disposed)
            {

                throw new ObjectDisposedException(nameof(DaqController));
            }
            // Loading and starting the buffer's observable happen in LogFileOpener; the buffer
            // then becomes active, which resets the window to its whole range.
            ObservableDaqBuffer buffer = await LogFileOpener.OpenFile(logFile, DataAcquisition);
            RequestDaqSourceChange(buffer);
            return buffer;
        }

        public void CloseDaqSource()
        {
            if (Disposed)
            {
                throw new ObjectDisposedException(nameof(DaqController));
            }
            // Null clears the active buffer and keeps the old one for Clear to dispose.
            RequestDaqSourceChange(null);
        }
        #endregion
    }
}
