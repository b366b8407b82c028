/*
 * Records, per pid, the value changes of every refreshed double sample that passes through, and
 * replays them on request. A PlayTimeTDataMessage turns on squelching, so later live batches are
 * still recorded but replaced by an empty array. It also raises DataAvailable with each pid's
 * value interpolated at the requested time. An UnsquelchProviderMessage lets live batches through
 * again. While DataAvailable runs, PassLatch makes TransformSamples return its input untouched, so
 * replayed samples are neither recorded nor squelched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DataAcquisition.Interfaces;
using System.ComponentModel.Composition;
using DataAcquisition.Message;

namespace DataAcquisition.DaqTransformers.Replayer
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IDaqInjectableComponent))]
    internal class ReplayerDaqTransformer :
        IDaqProvider, IDaqInjectableComponent, IDisposable, IDaqTransformer, IDaqMessageHandler, IDaqParameterizedActor
    {
        public event ChannelDaqDelegate DataAvailable;
        protected PidChangeset ActivePids = new PidChangeset { PidsToStart = new List<IPid>() };
        public string Name => "Replayer";

        private bool IsSquelching = false;
        private bool PassLatch = false;
        private Dictionary<IPid, SampleCache> Cache = new Dictionary<IPid, SampleCache>();

        internal ReplayerDaqTransformer() { }

        public void ApplyChanges(IDaqChannel channel, PidChangeset changeset)
        {
            // Except yields the distinct pids not being stopped, and the started ones are appended
            // after them, so a pid started again while active appears twice.
            ActivePids = new PidChangeset
            {
                PidsToStart = ActivePids.PidsToStart
                    .Except(changeset.PidsToStop)
                    .Concat(changeset.PidsToStart).ToList()
            };
        }

        public void Dispose()
        {
            Cache.Clear();
        }

        public void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration)
        {
            onEnumeration(pids, null);
        }

        public void Start()
        {
        }

        public PidChangeset TransformPids(PidChangeset changeset)
        {
            return changeset;
        }

        private readonly object TimestampLock = new object();
        public CachedSample[] TransformSamples(CachedSample[] samples)
        {
            if (PassLatch || samples.Length == 0)
                return samples;

            // Only refreshed samples are recorded. If none are refreshed, the batch is returned as
            // is, even while squelching.
            var set = samples.Where(sm => sm.Refreshed == true).ToList();
            if (set.Count == 0)
                return samples;

            for (int i = 0; i < set.Count; i++)
            {
                SampleCache sampleCache;
                if (!Cache.TryGetValue(set[i].Pid, out sampleCache))
                    Cache[set[i].Pid] = sampleCache = new SampleCache();

                // Each pid gets its own cache the first time it is seen, and a sample is stored
                // only if its value changed.
                sampleCache.TryAddSample(set[i].Source as DaqSample<double>);
            }

            // The batch has already been recorded above; squelching only hides it from later
            // stages.
            if (IsSquelching == true)
                return new CachedSample[0];
            else return samples;
        }

        public void OnMessage(IDaqActorMessage message)
        {
            if (message is PlayTimeTDataMessage ptt)
                OnMessage(ptt);
            if (message is UnsquelchProviderMessage ups)
                Unsquelch();
        }

        private void Unsquelch()
        {
            IsSquelching = false;
        }

        private void OnMessage(PlayTimeTDataMessage playTimeT)
        {
            // Squelching starts before the replay is sent and stays on until an
            // UnsquelchProviderMessage arrives.
            IsSquelching = true;
            var list = new List<CachedSample>();
            foreach (var c in Cache)
            {
                double value;
                if (c.Value.TryGetApproximateValueAtTime(playTimeT.Timestamp, out value))
                {
                    list.Add(new CachedSample(new DaqSample<double>(c.Key, playTimeT.Timestamp, value), false));
                }
            }

            NotifyDataAvailable(list.ToArray());
        }

        private void NotifyDataAvailable(CachedSample[] samples)
        {
            PassLatch = true;
            DataAvailable?.Invoke(samples);
            PassLatch = false;
        }

        public IDaqActor CreateWithArguments(object arguments)
        {
            // The arguments are ignored; each call returns a fresh replayer with an empty cache
            // and squelching off.
            return new ReplayerDaqTransformer();
        }
    }

    /// <summary>
    /// Holds one pid's samples in arrival order, keeping a sample only when its value differs from
    /// the last one kept.
    /// </summary>
    internal class SampleCache
    {
        private List<DaqSample<double>> SampleChanges = new List<DaqSample<double>>();
        private List<DateTime> TimestampIndex= new List<DateTime>();
        private readonly object TimestampIndexLock = new object();
        private volatile float LastValueAdded;

        public bool TryAddSample(DaqSample<double> newSample)
        {
            // For incoming values 5, 5, 7, 7, 5, only the first 5, the first 7 and the last 5 are
            // stored, so the stored timestamps mark changes.
            bool addSample = SampleChanges.Count==0;
            if (!addSample && SampleChanges.Last().Value != newSample.Value)
                addSample = true;

            if(addSample)
            {
                lock (TimestampIndexLock)
                {
                    SampleChanges.Add(newSample);
                }
            }
            return addSample;
        }

        /// <summary>
        /// Get the value at the time specified or an approximation if the time 
        /// falls between two samples.  
        /// </summary>
        /// <param name="time">Timestamps contain millisecond resolution. Be aware that there may be rounding issues in either sample window and may return incorrect values</param>
        public bool TryGetApproximateValueAtTime(DateTime time, out double value)
        {
            // key1 and key2 are the stored samples on either side of the time. Only one of them is
            // set when the time is before the first or after the last sample, or when a single
            // sample is stored.
            BinarySearchForTimeT(TimestampIndexLock, SampleChanges, time,  out int key1, out int key2);
            if(key1!=-1 && key2!=-1)
            {
                // Linear interpolation: samples at 0 s with 10 and at 4 s with 20, queried at 1 s,
                // give a ratio of 0.25 and a value of 12.5.
                var windowTimespan = (SampleChanges[key2].Timestamp - SampleChanges[key1].Timestamp).TotalSeconds;
                var windowRatio = (time - SampleChanges[key1].Timestamp).TotalSeconds / windowTimespan;
                var valueLower = SampleChanges[key1].Value;
                var valueHigher = SampleChanges[key2].Value;
                value = valueLower * (1.0 - windowRatio) + valueHigher * windowRatio;
            }
            else if(key1 != -1)
            {
                value = SampleChanges[key1].Value;
            }
            else if(key2!=-1)
            {
                value = SampleChanges[key2].Value;
            }
            else
            {
                value = 0.0;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Assumes timestamps ascend in list order, because the search relies on the samples being
        /// appended in time order.
        /// </summary>
        private static void BinarySearchForTimeT(object timestampLock, List<DaqSample<double>> timestampIndex, DateTime seekTo, out int key1, out int key2)
        {
            key1 = key2 = -1;
            lock (timestampLock)
            {
                if (timestampIndex.Count == 0)
                    return;

                int current = 0;
                int floorPoint = timestampIndex.Count - 1;

                // Narrows current toward the first sample later than seekTo. With timestamps 0, 4
                // and 8 s and seekTo at 5 s, it ends with current at 2, giving key1 1 and key2 2.
                while (current < floorPoint)
                {
                    var next = current + (floorPoint - current) / 2;
                    var comparison = timestampIndex[next];
                    if (seekTo.CompareTo(comparison.Timestamp) < 0)
                        floorPoint = next - 1;
                    else
                        current = next + 1;
                }

                // seekTo is before the first sample, so only key1 is set, at index 0, and the
                // first value is returned.
                if (floorPoint < 0)
                {
                    key1 = 0;
                    return;
                }

                if (current >= timestampIndex.Count)
                {
                    key2 = timestampIndex.Count - 1;
                    return;
                }

                // seekTo is before current's timestamp, so the neighbours are current-1 and
                // current, or only current when it is the first sample.
                if (seekTo < timestampIndex[current].Timestamp)
                {
                    if (current - 1 < 0)
                    {
                        key1 = current;
                        return;
                    }

                    key1 = current - 1;
                    key2 = current;
                    return;
                }

                // seekTo is at or after the last sample, so only key2 is set and the last value is
                // returned.
                if (current + 1 >= timestampIndex.Count)
                {
                    key2 = current;
                    return;
                }

                key1 = current;
                key2 = current + 1;
            }
        }
    }
}
