/*
 * Stores DAQ samples per PID through its base buffer and also keeps each new sample in a holding
 * list that a 20 ms dispatcher timer drains. Samples that lag the newest held timestamp by more
 * than 400 ms are released to listeners as one Add collection change. AddEntry fills gaps over 20
 * ms between real samples with evenly spaced interpolated points, then stores the new sample with
 * its gap in milliseconds. Adds and trims share one semaphore, and the timer stops when the list
 * empties and restarts on the next add.
 */
using System.Collections.Specialized;
using DataAcquisition.Common.Message;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using Microsoft.Toolkit.Mvvm.ComponentModel;


namespace DataAcquisition.Common
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Threading;

    public class ObservableDaqBuffer : DaqBuffer
    {
        /// <summary>
        /// Lower bound for the trim guard in the timer tick: nothing is released until the cut-off
        /// lies at least 400 ms past this value.
        /// </summary>
        private readonly DateTime _defaultTimestamp = DateTime.MinValue;
        /// <summary>
        /// How far behind the newest held timestamp a sample may lag before the timer releases it.
        /// </summary>
        private readonly TimeSpan _bufferTimeSpan = TimeSpan.FromMilliseconds(400);
        /// <summary>
        /// Samples waiting to be released through EntriesCollectionChanged; adds and trims touch it
        /// only while holding _inputBufferSemaphore.
        /// </summary>
        private readonly List<Elem> _inputBuffer = new List<DaqBuffer.Elem>();
        /// <summary>
        /// Created in a field initializer, so it uses the dispatcher of the thread that constructs
        /// this buffer and its ticks run there.
        /// </summary>
        private readonly DispatcherTimer _dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Count of one, used as a non-reentrant lock: waiting on it again while already holding it
        /// on the same path would block forever.
        /// </summary>
        private readonly System.Threading.SemaphoreSlim _inputBufferSemaphore = new System.Threading.SemaphoreSlim(1, 1);
        /// <summary>
        /// Gap in milliseconds above which AddEntry inserts interpolated points; also the divisor
        /// that sets how many points are made.
        /// </summary>
        private const int _interpolationThresholdMilliseconds = 20;

        /// <summary>
        /// When true, each timer tick raises PropertyChanged for every statistics property below.
        /// </summary>
        public bool IsUpdateStatistics { get; set; }
        public int BufferedPids => _inputBuffer.Select(i => i.Pid).Distinct().Count();
        public int BufferedItemCount => _inputBuffer.Count;

        public IGrouping<IPid, Elem> BufferedItemMin
        {
            get
            {
                if (!_inputBuffer.Any())
                {
                    return null;
                }

                // Groups held samples by PID and keeps the group with the fewest entries; on a tie
                // the earlier group wins because the comparison is strict. BufferedItemMax below
                // does the same for the largest group.
                return _inputBuffer
                    .GroupBy(i => i.Pid)
                    .ToList()
                    .Aggregate((min, g) => g.Count() < min.Count() ? g : min);
            }
        }

        public IGrouping<IPid, Elem> BufferedItemMax
        {
            get
            {
                if (!_inputBuffer.Any())
                {
                    return null;
                }

                return _inputBuffer
                    .GroupBy(i => i.Pid)
                    .ToList()
                    .Aggregate((max, g) => g.Count() > max.Count() ? g : max);
            }
        }

        public int BufferInterpolatedCount => _inputBuffer.Count(i => i.Interpolated);

        public double BufferLatencyMin
        {
            get
            {
                if (!_inputBuffer.Any())
                {
                    return 0;
                }

                // Samples with no previous real sample or a zero gap are excluded, so duplicate
                // timestamps cannot pull the minimum to 0; returns 0 when nothing qualifies.
                IEnumerable<Elem> entries = _inputBuffer
                   .Where(i => i.MillisecondsSinceLastElem.HasValue)
                   .Where(i => i.MillisecondsSinceLastElem.Value > 0);
                if (!entries.Any())
                {
                    return 0;
                }
                return entries.Min(i => i.MillisecondsSinceLastElem.Value);
            }
        }

        public double BufferLatencyMax
        {
            get
            {
                if (!_inputBuffer.Any())
                {
                    return 0;
                }
                // Unlike the minimum and average, zero gaps count here; only samples with no
                // previous real sample are skipped.
                IEnumerable<Elem> entries = _inputBuffer
                   .Where(i => i.MillisecondsSinceLastElem.HasValue);
                if (!entries.Any())
                {
                    return 0;
                }
                return entries.Max(i => i.MillisecondsSinceLastElem.Value);
            }
        }

        public double BufferLatencyAverage
        {
            get
            {
                if (!_inputBuffer.Any())
                {
                    return 0;
                }

                IEnumerable<Elem> entries = _inputBuffer
                   .Where(i => i.MillisecondsSinceLastElem.HasValue)
                   .Where(i => i.MillisecondsSinceLastElem.Value > 0);

                if (!entries.Any())
                {
                    return 0;
                }
                return entries.Average(i => i.MillisecondsSinceLastElem.Value);
            }
        }

        public event NotifyCollectionChangedEventHandler EntriesCollectionChanged;
        public IDaqObservable DaqObservable { get; set; }

        public ObservableDaqBuffer(IDaqObservable observable, IPid[] pids, DaqBuffer toRepossess = null) : base(pids)
        {
            // When an earlier buffer is given, its Move is called with this instance before the
            // timer starts.
            toRepossess?.Move(this);
            DaqObservable = observable;


            _dispatcherTimer.Tick += DispatcherTimer_Tick;
            _dispatcherTimer.Interval = TimeSpan.FromMilliseconds(20);
            // AddToBuffer calls Start again after the tick stops the timer on an empty holding
            // list.
            _dispatcherTimer.Start();
        }

        private void DispatcherTimer_Tick(object sender, EventArgs e)
        {
            List<Elem> removedEntries = new List<Elem>();
            _inputBufferSemaphore.Wait();
            try
            {
                if (!_inputBuffer.Any())
                {
                    return;
                }

                // Cut-off is 400 ms before the newest held timestamp: with the newest at 1000 ms
                // the cut-off is 600 ms, and every held sample strictly older than that is
                // released.
                DateTime bufferThreshold = _inputBuffer
                    .Max(elem => elem.Timestamp)
                    .Subtract(_bufferTimeSpan);

                removedEntries = _inputBuffer
                    .Where(elem => bufferThreshold >= (_defaultTimestamp + _bufferTimeSpan) && elem.Timestamp < bufferThreshold)
                    .ToList();

                foreach (Elem removedEntry in removedEntries)
                {
                    _inputBuffer.Remove(removedEntry);
                }

                if (!_inputBuffer.Any())
                {
                    // Stops idle ticks; the next AddToBuffer starts the timer again.
                    _dispatcherTimer.Stop();
                }

                if (IsUpdateStatistics)
                {
                    OnPropertyChanged("BufferedItemCount");
                    OnPropertyChanged("BufferedPids");
                    OnPropertyChanged("BufferedItemMin");
                    OnPropertyChanged("BufferedItemMax");
                    OnPropertyChanged("BufferInterpolatedCount");
                    OnPropertyChanged("BufferLatencyMin");
                    OnPropertyChanged("BufferLatencyMax");
                    OnPropertyChanged("BufferLatencyAverage");
                }
            }
            finally
            {
                _inputBufferSemaphore.Release();
            }


            // The event is raised after the semaphore is released, so a handler that adds entries
            // does not block on it. The early return above leaves removedEntries empty, so nothing
            // is raised then.
            if (!removedEntries.Any())
            {
                return;
            }
            // The whole released batch goes out as one Add, in holding-list order.
            NotifyCollectionChangedEventArgs eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, removedEntries);

            EntriesCollectionChanged?.Invoke(this, eventArgs);
        }

        protected override void Dispose(bool isDisposing)
        {
            // Guards against disposing DaqObservable twice; it is disposed and cleared before the
            // base buffer.
            if (IsDisposed)
            {
                return;
            }

            DaqObservable?.Dispose();
            DaqObservable = null;
            base.Dispose(isDisposing);
        }

        public override void ClearEntries()
        {
            base.ClearEntries();

            // Reset tells listeners to drop what they received, since the base data is gone.
            NotifyCollectionChangedEventArgs eventArgs = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
            EntriesCollectionChanged?.Invoke(this, eventArgs);
        }


        public override void AddEntry(Elem entry)
        {
            // Looks back to the newest real sample for this PID, skipping interpolated ones, so
            // gaps are always measured between real samples.
            Elem previousEntry = PidData[PidIndices[entry.Pid]].LastOrDefault(e => !e.Interpolated);
            if (previousEntry != null && !previousEntry.Equals(default(Elem)))
            {
                // Interpolated points are stored before the new sample, so they precede it in the
                // base buffer and the holding list.
                AddInterpolatedElements(entry, previousEntry);
            }

            // Null when there is no previous real sample; real samples at 0 and 35 ms give 35.
            entry.MillisecondsSinceLastElem = (entry.Timestamp - previousEntry?.Timestamp)?.TotalMilliseconds;

            AddToBuffer(entry);
        }


        private void AddInterpolatedElements(Elem elem, Elem previousEntry)
        {
            TimeSpan timeBetweenSamples = elem.Timestamp - previousEntry.Timestamp ;
            bool isEligableForInterpolation = timeBetweenSamples > TimeSpan.FromMilliseconds(_interpolationThresholdMilliseconds);
            bool arePropertiesValidForInterpolation = true;
            if (!isEligableForInterpolation || !arePropertiesValidForInterpolation)
            {
                return;
            }

            List<(DateTime timestamp, double data)> sampleData = new List<(DateTime timestamp, double data)>
            {
                ( previousEntry.Timestamp, previousEntry.Value ),
                ( elem.Timestamp, elem.Value)
            };

            // A 100 ms gap gives ceil(100/20)=5 offsets and a factor of max(2, 5/2)=2, so
            // InterpolateSamples makes 4 points 25 ms apart. A 200 ms gap gives 10 offsets, factor
            // 5, and 10 points 20 ms apart.
            int interpolationOffsets = (int)Math.Ceiling(timeBetweenSamples.TotalMilliseconds / _interpolationThresholdMilliseconds);
            // sampleData always holds two points, so this halves the offsets, with a floor of 2.
            int interpolationFactor = Math.Max(2, (interpolationOffsets / sampleData.Count));
            foreach (var interpolatedSample in InterpolateSamples(sampleData, interpolationFactor))
            {
                // Each point takes the new sample's PID and is flagged interpolated, so AddEntry's
                // look-back and BufferInterpolatedCount can tell it from a real sample.
                Elem interpolatedEntry = new Elem(elem.Pid, interpolatedSample.timestamp, interpolatedSample.data, true);
                AddToBuffer(interpolatedEntry);
            }
        }

        private static IEnumerable<(DateTime timestamp, double data)> InterpolateSamples(IEnumerable<(DateTime timestamp, double data)> data, int interpolationFactor)
        {
            List<(DateTime, double)> interpolatedEntries = new List<(DateTime, double)>();

            // mirror that value and then divide in equal segments
            int numberOfSegments = interpolationFactor * 2;

            (DateTime timestamp, double data) firstEntry = data.First();
            (DateTime timestamp, double data) lastEntry = data.Last();

            // Integer tick division can make the spacing a few ticks shorter than exact.
            long timespanStep = (lastEntry.timestamp - firstEntry.timestamp).Ticks / numberOfSegments;
            double dataStep = (lastEntry.data - firstEntry.data) / numberOfSegments;

            // Points start one step after the first sample and the last lands on, or a few ticks
            // before, the second sample's timestamp with its value, so the first sample is never
            // repeated.
            for (int i = 0; i < numberOfSegments; i++)
            {
                interpolatedEntries.Add((new DateTime(firstEntry.timestamp.Ticks + timespanStep + (i * timespanStep)),
                    firstEntry.data + dataStep + (i * dataStep)));
            }


            return interpolatedEntries;
        }

        private void AddToBuffer(Elem elem)
        {
            // The base write and the holding-list add happen under one lock, so a timer trim never
            // sees the list mid-add.
            _inputBufferSemaphore.Wait();
            try
            {
                base.AddEntry(elem);
                _inputBuffer.Add(elem);
                _dispatcherTimer.Start();
            }
            finally
            {
                _inputBufferSemaphore.Release();
            }
        }
    }
}
