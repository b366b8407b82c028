/*
 * Builds a cell trace for a calibration map: the samples of the PID linked to the column
 * normalizer and of the PID linked to the row normalizer are read from the active data buffer
 * within a time window. They are interpolated onto one merged, deduplicated timeline, paired into
 * (x, y) points and mapped through piecewise axis scales. Changes on the data-logging source
 * (buffer, window edges, cursor) arrive through DataLogging_PropertyChanged once StartListening is
 * called, and feed either Redraw, which recomputes the points, or DrawDot, which places a marker
 * at the point matching the cursor time. Nothing is plotted until OnCoordinateSpaceDefined has
 * built both scales and the viewport has a nonzero size, because PrepareWindowAndGetPidIndices
 * rejects the window otherwise. IsAvailable, IsInErrorState and IsEnabled together decide whether
 * any points are exposed.
 */
using Calibrations.CalibrationItems;
using DataAcquisition;
using DataAcquisition.Common;
using DataAcquisition.Common.Interfaces;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using Ixravo.PowerCal.ViewModels.Enums;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.PowerCal.ViewModels.Maps;
using Ixravo.PowerCal.ViewModels.Support;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Elem = DataAcquisition.Models.DaqBuffer.Elem;

namespace Ixravo.PowerCal.ViewModels
{
    public class CellTracingViewModel : NotifyingBase, IGridAware, ICanListenForDaq, IDisposable
    {
		/// <summary>
		/// Position given to DotCurrentPosition whenever no plot point matches the cursor, in place
		/// of a real point.
		/// </summary>
		protected static readonly Point InvisibleDot = new Point(-100, -100);

		private string _sTipText;
		public string TipText
		{
			get { return _sTipText; }
			set
			{
				if (_sTipText != value)
				{
					_sTipText = value;
					OnPropertyChanged(nameof(TipText));
				}
			}
		}

		public Size Viewport { get; set; }

		private const InterpolationMode DefaultInterpolationMode = InterpolationMode.Linear;
		private InterpolationMode _LineStyle;
		public InterpolationMode LineMode
		{
			get { return _LineStyle; }
			set
			{
				if (_LineStyle != value)
				{
					_LineStyle = value;
					OnPropertyChanged(nameof(LineMode));

					// A new interpolation mode triggers a full recomputation of the points.
					Redraw();
				}
			}
		}

		/// <summary>
		/// True only for a map tune item whose Map has at least one linked PID on both its row and
		/// its column normalizer; this is the same condition that InspectTuneItem enforces by
		/// throwing.
		/// </summary>
		public static bool HasPidLinks(IBaseTuneItemViewModel itemModel)
		{
			if (itemModel is MapTuneItemViewModel mapModel)
			{
				if (mapModel.TunableCalItem is Map map)
					if (map.RowNormalizer != null && map.RowNormalizer.LinkedPids?.Count > 0)
						if (map.ColumnNormalizer != null && map.ColumnNormalizer.LinkedPids?.Count > 0)
							return true;
			}
			return false;
		}

		private bool _IsAvailable;
		public bool IsAvailable
		{
			get { return _IsAvailable; }
			set
			{
				if (_IsAvailable != value)
				{
					_IsAvailable = value;
					OnPropertyChanged(nameof(IsAvailable));
				}
			}
		}

		private bool _IsEnabled;
		public bool IsEnabled
		{
			get { return _IsEnabled; }
			set
			{
				if (_IsEnabled != value)
				{
					_IsEnabled = value;

					// Enabling runs Redraw while the flag is already true, so points are computed,
					// then keeps the flag only if Redraw found the trace available; the change
					// notification is raised either way.
					if (value)
					{
						Redraw();
						_IsEnabled = IsAvailable;
					}

					OnPropertyChanged(nameof(IsEnabled));
				}
			}
		}

		private bool _isInErrorState;
		public bool IsInErrorState
		{
			get { return _isInErrorState; }
			set
			{
				if (_isInErrorState != value)
				{
					_isInErrorState = value;
					OnPropertyChanged(nameof(IsInErrorState));
				}
			}
		}

		public List<Point> PlotPoints
		{
			get
			{
				return PlotPointsAndTimes.Item1;
			}
		}

		private List<DateTime> PlotPointTimes
		{
			get
			{
				return PlotPointsAndTimes.Item2;
			}
		}

		private (List<Point> PlotPoints, List<DateTime> Times)? _PlotPointsAndTimes;
		public (List<Point> PlotPoints, List<DateTime> Times) PlotPointsAndTimes
		{
			get
			{
				// When the trace is unavailable, in error or disabled, fresh empty lists are
				// returned and the cache is left untouched.
				if (!IsAvailable || IsInErrorState || !IsEnabled)
					return (new List<Point>(), new List<DateTime>());

				// Computed lazily on first read; after that the cache is replaced by Redraw.
				if (!_PlotPointsAndTimes.HasValue)
					PlotPointsAndTimes = GetCalculatedPlotPoints(ActiveDaqBuffer, WindowStart, WindowEnd);

				return _PlotPointsAndTimes.Value;
			}
			private set
			{
				// Compares list references, not contents; GetCalculatedPlotPoints always returns
				// new lists, so every Redraw raises a PlotPoints change.
				if (!_PlotPointsAndTimes.HasValue || value.PlotPoints != _PlotPointsAndTimes.Value.PlotPoints || value.Times != _PlotPointsAndTimes.Value.Times)
				{
					_PlotPointsAndTimes = value;
					OnPropertyChanged(nameof(PlotPoints));
				}
			}
		}

		private DateTime? _WindowStart;
		public DateTime? WindowStart
		{
			get { return _WindowStart; }
			set
			{
				if (_WindowStart != value)
				{
					_WindowStart = value;
					OnPropertyChanged(nameof(WindowStart));
				}
			}
		}

		private DateTime? _WindowEnd;
		public DateTime? WindowEnd
		{
			get { return _WindowEnd; }
			set
			{
				if (_WindowEnd != value)
				{
					_WindowEnd = value;
					OnPropertyChanged(nameof(WindowEnd));
				}
			}
		}

		private DateTime? _CursorCurrentTime = DateTime.MinValue;
		public DateTime? CursorCurrentTime
		{
			get { return _CursorCurrentTime; }
			set
			{
				if (_CursorCurrentTime != value)
				{
					_CursorCurrentTime = value;
					OnPropertyChanged(nameof(CursorCurrentTime));
				}
			}
		}

		private Point _DotCurrentPosition = InvisibleDot;
		public Point DotCurrentPosition
		{
			get { return _DotCurrentPosition; }
			set
			{
				if (_DotCurrentPosition != value)
				{
					_DotCurrentPosition = value;
					OnPropertyChanged(nameof(DotCurrentPosition));
				}
			}
		}

		public IDaqSubscribable DataLogging { get; }
		public IBaseTuneItemViewModel TuneItem { get; }

		private IScale XScale;
		private IScale YScale;
		private ObservableDaqBuffer _ActiveDaqBuffer;
		private ObservableDaqBuffer ActiveDaqBuffer
		{
			get { return _ActiveDaqBuffer; }
			set
			{
				if (value != _ActiveDaqBuffer)
				{
					// Moves the entries-changed subscription from the old buffer to the new one,
					// so only the active buffer triggers Redraw.
					if (_ActiveDaqBuffer != null)
						_ActiveDaqBuffer.EntriesCollectionChanged -= ActiveDaqBuffer_EntriesCollectionChanged;

					_ActiveDaqBuffer = value;

					if (value != null)
						value.EntriesCollectionChanged += ActiveDaqBuffer_EntriesCollectionChanged;
				}
			}
		}

		private Dictionary<int, DaqSample<double>> LastSeenSamples = new Dictionary<int, DaqSample<double>>();
		private List<IList<LinkedPidData>> PidLinks = new List<IList<LinkedPidData>>();
		private readonly TimeSpan DataUpdateInterval = TimeSpan.FromMilliseconds(DataUpdateIntervalInMs);

		public CellTracingViewModel(IBaseTuneItemViewModel parameter, IDaqSubscribable dataLogging)
        {
            DataLogging = dataLogging;
            TuneItem = parameter;

            // For a map tune item without PID links on both normalizers, InspectTuneItem throws
            // and construction fails; other tune items leave PidLinks empty.
            if (TuneItem is MapTuneItemViewModel mapViewModel)
                InspectTuneItem(mapViewModel);
        }

		protected void InspectTuneItem(MapTuneItemViewModel mapViewModel)
		{
			if (!(mapViewModel.TunableCalItem is Map map && map.RowNormalizer?.LinkedPids?.Count > 0 && map.ColumnNormalizer?.LinkedPids?.Count > 0))
				throw new InvalidOperationException("Cannot celltrace a parameter that has no PID links");

			// Slot 0 holds the column normalizer's links and supplies x, slot 1 holds the row
			// normalizer's links and supplies y; PrepareWindowAndGetPidIndices relies on this
			// order.
			PidLinks = new List<IList<LinkedPidData>> 
			{
				map.ColumnNormalizer.LinkedPids,
				map.RowNormalizer.LinkedPids
			};
		}

		private (List<Point> PlotPoints, List<DateTime> Times) GetCalculatedPlotPoints(ObservableDaqBuffer buffer, DateTime? windowStart, DateTime? windowEnd)
		{
			List<Point> result = new List<Point>();
			List<DateTime> yTimes = new List<DateTime>();

			// Also fills a null windowStart with the buffer's first sample time, so lo below
			// starts at the data rather than at DateTime.MinValue.
			if (!PrepareWindowAndGetPidIndices(buffer, ref windowStart, windowEnd, out int xpidIndex, out int ypidIndex))
				return (result, yTimes);

			DateTime lo = windowStart ?? DateTime.MinValue; // The start of our x window
			DateTime hi = windowEnd ?? DateTime.MaxValue;	// The end of our x window

			// xMatches and yMatches may not share the same number of elements, timestamps, or pretty much anything.
			// One sample is taken from the x pid (yielding us an x coordinate at some time), and one
			// is taken from the y pid (yielding us a y coordinate).
			Elem[] xMatches = buffer.GetSortedDataSnapshot(xpidIndex, lo, hi);
			Elem[] yMatches = buffer.GetSortedDataSnapshot(ypidIndex, lo, hi);

			// The merged list supplies the timeline; at each of its timestamps both PIDs are
			// interpolated, so a point exists wherever either PID has a sample.
			var timestampsSortedWithNoDuplicates = MergeSortedPidSampleListsWithDistinctTimestamps(xMatches, yMatches);
			// The search cursors only move forward, since the timeline is ascending, which keeps
			// the loop linear over the snapshots.
			int xIndex = 1;
			int yIndex = 1;

			// Each PID needs at least two samples to interpolate between index and index + 1;
			// otherwise empty lists are returned.
			if (xMatches.Length > 1 && yMatches.Length > 1)
			{
			for (int i = 0; i < timestampsSortedWithNoDuplicates.Count; i++)
			{
				DateTime t = timestampsSortedWithNoDuplicates[i].Timestamp;

				// FindLessThanNeighbor never returns more than Length - 2 and the clamp stops it
				// going below 0, so index + 1 is always in range.
				xIndex = System.Math.Max(FindLessThanNeighbor(t, xMatches, xIndex), 0);
				yIndex = System.Math.Max(FindLessThanNeighbor(t, yMatches, yIndex), 0);

				// Example: x samples at 0 ms with value 10 and at 100 ms with value 20, and t at
				// 25 ms, give a ratio of 0.25, and Lerp gives 10 * 0.75 + 20 * 0.25 = 12.5. A t
				// outside the pair gives a ratio below 0 or above 1, which extrapolates.
				double xRatio = RatioOfTimes(t, xMatches[xIndex].Timestamp, xMatches[xIndex + 1].Timestamp);
				double yRatio = RatioOfTimes(t, yMatches[yIndex].Timestamp, yMatches[yIndex + 1].Timestamp);

				// Two samples sharing a timestamp make the ratio 0/0, which is NaN; using 1 takes
				// the later sample's value instead of producing a NaN point.
				if (double.IsNaN(xRatio))
					xRatio = 1;

				if (double.IsNaN(yRatio))
					yRatio = 1;

				double xVal = Lerp(xMatches[xIndex].Value, xMatches[xIndex + 1].Value, xRatio);
				double yVal = Lerp(yMatches[yIndex].Value, yMatches[yIndex + 1].Value, yRatio);

				result.Add(new Point(xVal, yVal));
				yTimes.Add(t);
			}

			// Raw PID values become axis coordinates only here, after all points are built.
			RescalePlotPoints(result, buffer.Pids[xpidIndex], buffer.Pids[ypidIndex]);
			}
			return (result, yTimes);
		}

		// There *can* exist two identical timestamp entries, but when interpolating, we
		// get an ArithmeticException (division by zero), so remove the duplicate.
		private List<Elem> MergeSortedPidSampleListsWithDistinctTimestamps(Elem[] xMatches, Elem[] yMatches)
		{			
			var result = new List<Elem>(xMatches.Length + yMatches.Length);
			// Null at the start, so the first entry is always added.
			DateTime? lastTimeStamp = null;

			void addEntryIfDistinct(Elem entry)
			{
				// This method exists to replicate the same data in each trace, which should behave
				// 100% identically as the data calculated by the pcal2 backend (even the bugs that
				// happen because two parameters do not necessarily share the same number of timestamps -
				// the ordinary scenario these days is that scope traces are sent 60HZ while could be sent
				// at any frequency the sender desires, such as 10, 20, 30, 70, or 80ms, etc.)

				if (entry.Timestamp != lastTimeStamp)
				{
					result.Add(entry);
					lastTimeStamp = entry.Timestamp;
				}
			}

            int xIndex = 0;
            int yIndex = 0;
            // Two-way merge of ascending arrays; on equal timestamps the y entry goes first, and
            // the x entry then sits next to it and is dropped as a duplicate.
            while(xIndex < xMatches.Length && yIndex < yMatches.Length)
			{
				if (xMatches[xIndex].Timestamp < yMatches[yIndex].Timestamp)
					addEntryIfDistinct(xMatches[xIndex++]);
				else
					addEntryIfDistinct(yMatches[yIndex++]);
			}

			// Whichever array is left over is appended as is, still deduplicated against the last
			// kept timestamp.
			while (xIndex < xMatches.Length)
				addEntryIfDistinct(xMatches[xIndex++]);

			while (yIndex < yMatches.Length)
				addEntryIfDistinct(yMatches[yIndex++]);

			return result;
		}

		/// <summary>
		/// Returns where t falls between start and end as a fraction: 0 at start, 1 at end.
		/// </summary>
		private double RatioOfTimes(DateTime t, DateTime start, DateTime end)
		{
			return ((t - start).TotalMilliseconds / (end - start).TotalMilliseconds);
		}

		private double Lerp(double a, double b, double t)
		{
			return (a * (1.0F - t)) + (b * t);
		}

		/// <summary>
		/// Returns the index of the last element at or before t, found by scanning forward from
		/// startIndex to the first element later than t. If none is later, returns Length - 2 so
		/// the final pair is used; if startIndex already holds a later element, returns startIndex
		/// - 1.
		/// </summary>
		private int FindLessThanNeighbor(DateTime t, Elem[] sortedElements, int startIndex)
		{
			for (int i = startIndex; i < sortedElements.Length; i++)
			{
				if (sortedElements[i].Timestamp > t)
					return i - 1;
			}

			return sortedElements.Length - 2;
		}

        /// <summary>
        /// Returns false, leaving both indices at -1, when there is no buffer, no viewport area, no
        /// scales yet, or an empty window (end at or before start); a missing window end counts as
        /// open-ended.
        /// </summary>
        private bool PrepareWindowAndGetPidIndices(ObservableDaqBuffer buffer, ref DateTime? windowStart, DateTime? windowEnd, out int xpidIndex, out int ypidIndex)
		{
			ypidIndex = xpidIndex = -1;

            if (buffer == null)
                return false;

            // Because windowStart is passed by ref, the caller sees this filled-in start.
            if (windowStart == null && buffer.HasData)
                windowStart = buffer.GetFirstDataSample().Timestamp;

            if (Viewport.Width == 0 || Viewport.Height == 0 || (windowEnd ?? DateTime.MaxValue) <= windowStart || XScale == null || YScale == null)
                return false; // Can't accurately determine cell trace.

			// Tries the linked names in order and stops at the first one found in the buffer;
			// matching is case-insensitive on the Id of LorsatixPid entries, and other PID types
			// never match.
			for (int i = 0; xpidIndex == -1 && i < PidLinks[0].Count; i++)
			{
				var lorsatixPids = buffer.Pids.Select(p => p as LorsatixPid).ToArray();
				xpidIndex = Array.FindIndex(lorsatixPids, pid => string.Equals(pid?.Id, PidLinks[0][i].Name, StringComparison.OrdinalIgnoreCase));
			}

			for (int i = 0; ypidIndex == -1 && i < PidLinks[1].Count; i++)
			{
				var lorsatixPids = buffer.Pids.Select(p => p as LorsatixPid).ToArray();
				ypidIndex = Array.FindIndex(lorsatixPids, pid => string.Equals(pid?.Id, PidLinks[1][i].Name, StringComparison.OrdinalIgnoreCase));
			}

            return xpidIndex != -1 && ypidIndex != -1;
        }

        /// <summary>
        /// Rewrites the list in place.
        /// </summary>
        private void RescalePlotPoints(List<Point> plotPoints, IPid xPid, IPid yPid)
        {
            for (int i = 0; i < plotPoints.Count; i++)
            {
                Point oldPoint = plotPoints[i];
                plotPoints[i] = new Point(XScale.Scale(oldPoint.X), YScale.Scale(oldPoint.Y));
            }
        }

        /// <summary>
        /// Cursor and window values from DataLogging are offsets added to StartBoundary to give
        /// absolute times. A cursor move only repositions the dot, while buffer and window changes
        /// recompute the whole trace.
        /// </summary>
        private void DataLogging_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case nameof(IDaqSubscribable.ActiveBuffer):
                    ActiveDaqBuffer = DataLogging.ActiveBuffer;
					Redraw();
                    break;

                case nameof(IDaqSubscribable.CursorPosition):
                    CursorCurrentTime = DataLogging.StartBoundary + DataLogging.CursorPosition;
					DrawDot();
					break;

                case nameof(IDaqSubscribable.WindowStart):
                    WindowStart = DataLogging.StartBoundary + DataLogging.WindowStart;
					Redraw();
                    break;

                case nameof(IDaqSubscribable.WindowEnd):
                    WindowEnd = DataLogging.StartBoundary + DataLogging.WindowEnd;
					Redraw();
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Any change to the active buffer's entries recomputes the trace.
        /// </summary>
        private void ActiveDaqBuffer_EntriesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Redraw();
        }  

		public void Redraw()
		{
			// Works on a copy so the availability check does not overwrite WindowStart with the
			// first sample time.
			DateTime? windowStart = WindowStart;
			IsAvailable = PrepareWindowAndGetPidIndices(ActiveDaqBuffer, ref windowStart, WindowEnd, out _, out _);

			// IsAvailable is refreshed even when disabled, so enabling later knows whether the
			// trace can be shown.
			if (IsAvailable && !IsInErrorState && IsEnabled)
			{
				PlotPointsAndTimes = GetCalculatedPlotPoints(ActiveDaqBuffer, WindowStart, WindowEnd);
				DrawDot();
			}
		}

		public void DrawDot()
		{
			// Availability is rechecked here because a cursor move can arrive before any Redraw.
			if (!IsAvailable)
			{
				DateTime? windowStart = WindowStart;
				IsAvailable = PrepareWindowAndGetPidIndices(ActiveDaqBuffer, ref windowStart, WindowEnd, out _, out _);
			}

			if (IsAvailable)
			{
				// With no cursor time or fewer than two points, the dot keeps its last position.
				if (CursorCurrentTime != null && PlotPoints.Count > 1)
				{
					// Perform a binary search for the closest x-value given a target time
					int closestIndex = PlotPointTimes.BinarySearch(CursorCurrentTime.Value);

					if (closestIndex < 0)
					{
						closestIndex = ~closestIndex;

						// A miss yields the complement of the insertion index, the first point
						// later than the cursor. A cursor before the first time maps to Count,
						// which hides the dot; at or after the last time, the last point is used
						// only within 1000 ms, otherwise the index stays at Count. Example: with
						// times at 0, 100 and 200 ms, a cursor at 150 ms or at 700 ms gives index
						// 2, and at 1500 ms the dot is hidden.
						if (closestIndex == 0)
							closestIndex = PlotPoints.Count;
						else if (CursorCurrentTime.Value >= PlotPointTimes.Last())
						{
							if (CursorCurrentTime.Value - PlotPointTimes.Last() < TimeSpan.FromMilliseconds(1000.0))
								closestIndex = PlotPoints.Count - 1;
						}
					}

					if (closestIndex < PlotPoints.Count)
						DotCurrentPosition = PlotPoints[closestIndex];
					else
						DotCurrentPosition = InvisibleDot;
				}
			}
        }

		/// <summary>
		/// Builds the scales that PrepareWindowAndGetPidIndices requires; each axis step tuple has
		/// its two items swapped before being handed to LinearPiecewiseScale.
		/// </summary>
		public void OnCoordinateSpaceDefined(List<Tuple<double, double>> xAxisSteps, List<Tuple<double, double>> yAxisSteps)
		{
			try
			{
				XScale = new LinearPiecewiseScale(xAxisSteps.Select(ent => Tuple.Create(ent.Item2, ent.Item1)));
				YScale = new LinearPiecewiseScale(yAxisSteps.Select(ent => Tuple.Create(ent.Item2, ent.Item1)));

				Redraw();
				IsInErrorState = false;
				TipText = "Enable Cell Tracing";
			}
			catch (Exception)
			{
				// Any exception from building the scales or redrawing leaves the view model in
				// error state and disabled, with a tip giving the reason.
				IsInErrorState = true;
				TipText = "Disabled due to normalizer data error";
				IsEnabled = false;
			}
		}

		const int DataUpdateIntervalInMs = 200;
		bool _disposed = false;

		/// <summary>
		/// Until this is called no data-logging changes reach the view model; as with any C# event,
		/// subscribing twice delivers each change twice.
		/// </summary>
		public void StartListening()
        {
			DataLogging.PropertyChanged += DataLogging_PropertyChanged;
		}

		public void StopListening()
		{
			DataLogging.PropertyChanged -= DataLogging_PropertyChanged;
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Detaches the buffer and data-logging handlers once; later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (ActiveDaqBuffer != null)
						ActiveDaqBuffer.EntriesCollectionChanged -= ActiveDaqBuffer_EntriesCollectionChanged;

					StopListening();
				}
			}
			_disposed = true;
		}
	}
}
