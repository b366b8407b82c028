/*
 * Keeps the strip charts' shared time axis and the DaqController's data window in step in both
 * directions. Setting XAxisVisibleRange asks the controller for that window. Changes coming back
 * from the controller are handled in DaqController_PropertyChanged: a boundary change resets the
 * axis limit and the zoom. Window changes are coalesced through LastDaqWindowUpdate and applied
 * about 30 ms later by ProcessPendingAxisUpdate. Dispose removes the subscription made in the
 * constructor.
 */
using DataLogging.Common;
using Ixravo.PowerCal.ViewModels.Interfaces;
using SciChart.Data.Model;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DataAcquisition.Common;
using Serilog;
using System.Linq.Expressions;
using System.Security.Policy;
using Newtonsoft.Json.Linq;
using Infragistics.Windows.DockManager;
using System.Security.Cryptography;
using Microsoft.Toolkit.Mvvm.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.StripChart
{
    public class StripChartMasterViewModel : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Newest controller window not yet applied to the axis; null means no delayed apply is
        /// scheduled. It is read and replaced only through Interlocked.Exchange, so a notification
        /// and the delayed apply cannot both miss the latest value.
        /// </summary>
        private TimeSpanRange LastDaqWindowUpdate;
        private bool _disposedValue;
        private TimeSpanRange _XAxisVisibleRangeLimit;
        public event PropertyChangedEventHandler PropertyChanged;
        public ContentPane CurrentStripChartPane { get; set; } = null;
        public DaqController DaqController { get; set; }
        /// <summary>
        /// A new, non-null, different value is sent to DaqController.RequestDaqWindowChange before
        /// PropertyChanged is raised, so bound charts and the data window move together. Null and
        /// equal values are ignored.
        /// </summary>
        public TimeSpanRange XAxisVisibleRange
        {
            get
            {
                return _XAxisVisibleRange;
            }
            set
            {
                if(value != null && _XAxisVisibleRange != value)
                {
                    _XAxisVisibleRange = value;
                    DaqController.RequestDaqWindowChange(value.Min, value.Max);
                    OnPropertyChanged("XAxisVisibleRange");
                }
            }
        }
        /// <summary>
        /// Outer range the axis may show, from zero to the span set by SetTimeRange. Until that is
        /// set, the getter returns a fresh range of 0 to 1 minute rather than a stored one.
        /// </summary>
        public TimeSpanRange XAxisVisibleRangeLimit
        {
            get
            {
                if (_XAxisVisibleRangeLimit != null)
                {
                    return _XAxisVisibleRangeLimit;
                }
                return new TimeSpanRange(TimeSpan.Zero, TimeSpan.FromMinutes(1));
            }
            private set
            {
                if (value != null && _XAxisVisibleRangeLimit != value)
                {
                    _XAxisVisibleRangeLimit = value;
                    OnPropertyChanged("XAxisVisibleRangeLimit");
                }
            }
        }

        /// <summary>
        /// Starts at 0 to 100 ms. This default is never sent to the controller, because only the
        /// setter calls RequestDaqWindowChange.
        /// </summary>
        private TimeSpanRange _XAxisVisibleRange = new TimeSpanRange(TimeSpan.Zero, TimeSpan.FromMilliseconds(100));
        public StripChartMasterViewModel(DaqController daqController)
        {
            DaqController = daqController;
            DaqController.PropertyChanged += DaqController_PropertyChanged;
        }

        public void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Turns absolute start and end times into a limit that begins at zero. Example: start
        /// 10:00:00 and end 10:02:30 differ by 150 s of ticks, so the limit is 0 to 2:30. An end
        /// before the start is clamped to a 0 to 0 limit. ResetZoom then requests the whole span.
        /// </summary>
        public void SetTimeRange(DateTime startTime, DateTime endTime)
        {
            long totalTicks = endTime.Ticks - startTime.Ticks;
            long minTicks = 0;
            long maxTicks = System.Math.Max(minTicks, totalTicks);
            XAxisVisibleRangeLimit = TimeSpanRangeFromTicks(minTicks, maxTicks);
            ResetZoom();
        }
        public void ReleaseCurrentStripChartPane()
        {
            CurrentStripChartPane = null;
        }
        private void DaqController_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            string propName = e.PropertyName;
            switch (propName)
            {
                // A boundary change recomputes the axis limit and zooms out to the full span.
                case nameof(DaqController.StartBoundary):
                case nameof(DaqController.EndBoundary):
                    SetTimeRange(DaqController.StartBoundary, DaqController.EndBoundary);
                    break;
                // Window changes can arrive in bursts. Each one stores the newest range, and only
                // a change that finds nothing pending schedules the apply. Example: three changes
                // within 30 ms schedule one ProcessPendingAxisUpdate, which applies only the third
                // range.
                case nameof(DaqController.WindowStart):
                case nameof(DaqController.WindowEnd):
                    var newRange = new TimeSpanRange(DaqController.WindowStart, DaqController.WindowEnd);
                    var pendingUpdate = Interlocked.Exchange(ref LastDaqWindowUpdate, newRange);
                    if (pendingUpdate == null)
                    {
                        Task.Delay(30).ContinueWith(t => ProcessPendingAxisUpdate());
                    }
                    break;
            }
        }
        public void ProcessPendingAxisUpdate()
        {
            try
            {
                // Taking and clearing the pending range in one step means any window change after
                // this point schedules a fresh apply. Assigning through the setter also sends the
                // range back to RequestDaqWindowChange.
                var pendingUpdate = Interlocked.Exchange(ref LastDaqWindowUpdate, null);
                if (pendingUpdate != null && XAxisVisibleRange != pendingUpdate)
                {
                    XAxisVisibleRange = pendingUpdate;
                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Passes the padding ratios, minimum span and cursor to the controller, which returns a
        /// window. A result of zero start and zero end means no change; any other pair becomes the
        /// visible range.
        /// </summary>
        public void AdjustDaqWindowIfNeeded(double leftPadRatio, double rightPadRatio, TimeSpan minimumWindowSpan, TimeSpan cursor)
        {
            (TimeSpan start, TimeSpan end) = DaqController.AdjustDaqWindowIfNeeded(leftPadRatio, rightPadRatio, minimumWindowSpan, cursor);
            if (start != TimeSpan.Zero || end != TimeSpan.Zero)
            {
                XAxisVisibleRange = new TimeSpanRange(start, end);
            }
        }

        public void ResetZoom()
        {
            // The axis itself is not set here; only the controller is asked for the window from
            // zero to EntireBounds.
            DaqController.RequestDaqWindowChange(TimeSpan.Zero, DaqController.EntireBounds);
        }

        private TimeSpanRange TimeSpanRangeFromTicks(long startTicks, long endTicks)
        {
            return new TimeSpanRange(TimeSpan.FromTicks(startTicks), TimeSpan.FromTicks(endTicks));
        }


        #region IDisposable Support

        /// <summary>
        /// Detaches from the controller at most once. A call with disposing false sets the flag
        /// without detaching, and any later call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposedValue)
            {
                if (disposing)
                {
                    DaqController.PropertyChanged -= DaqController_PropertyChanged;
                }
                _disposedValue = true;
            }
        }
        public void Dispose()
        {
            // Do not change this code. Put cleanup code in Dispose(bool disposing) above.
            Dispose(true);
            GC.SuppressFinalize(this);
        }


        #endregion

    }
}
