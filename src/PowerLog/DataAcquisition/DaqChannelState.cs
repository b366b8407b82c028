 /// <summary>
/// An encapsulation class for the DaqObservable stateful and synchronized logic
/// </summary>
namespace DataAcquisition
{
    using DataAcquisition.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Linq;

    /// <summary>
    /// Changesets and frames are expected on different threads. Only the hand-off of
    /// AppliedChangesCache is guarded, by lock(this).
    /// </summary>
    internal class DaqChannelState
    {
        #region P R O T E C T E D   P R O P E R T I E S
        /// <summary>
        /// Cache last read values
        /// </summary>
        /// <remarks>
        /// Daq Frames coming from the joint polling data store
        /// come on a need to know basis, so there's no guarantee that the
        /// sample will be refreshed each frame. Any observers waiting on a
        /// sample that has not been refreshed should not be called until
        /// they receive a refreshed update
        /// </remarks>
        public CachedSample[] Cache { get; protected set; }

        /// <summary>
        /// Updated Cache which represents PIDS which have been added or removed to/from the filter
        /// but the cache has not been updated yet. The cached pids and the filtered pids are synched inside
        /// the logic that iterates over the emited daq frame
        /// </summary>
        protected CachedSample[] AppliedChangesCache { get; set; }

        /// <summary>
        /// Dictionary for recording daq knownState for any PID this daq observable has been subscribed to
        /// </summary>
        protected Dictionary<IPid, PidDaqState> PidDaqStateLookup;

        /// <summary>
        /// I am avoiding locking the AppliedChangesCache itself because there could be a case where
        /// a synchronized access block swaps the references while the consumer thread is in a lock
        /// inside an if block. Apparently checking if a variable is null does not count as a hold onto
        /// that reference which compels the compiler to disregard the synchronization on that object in 
        /// the consuming thread
        /// </summary>
        protected bool StopAllFlag;
        #endregion
        public DaqChannelState()
        {
            PidDaqStateLookup = new Dictionary<IPid, PidDaqState>();
            Cache = new CachedSample[0];
            AppliedChangesCache = null;
            StopAllFlag = false;
        }

        /// <summary>
        /// Session state is updated by start, stop messages in the pid changeset
        /// and then applied to the cache to modify the underlying filter
        /// </summary>
        /// <param name="changeset">Pid changeset to evaluate</param>
        public virtual PidChangeset ProcessAggregateChangeset(PidChangeset changeset)
        {
            // The flag is cleared before StopAll runs, so the next call works normally. The
            // incoming changeset is ignored while the flag is set.
            if (StopAllFlag)
            {
                StopAllFlag = false;
                return this.StopAll();
            }

            var appliedChangesets = new PidChangeset();
            // Starts are counted before stops. A new PID both started and stopped in one changeset
            // goes 0 to 1 to 0, so it appears in both lists.
            appliedChangesets.PidsToStart = this.ProcessPidsToStart(changeset.PidsToStart).ToList();
            appliedChangesets.PidsToStop = this.ProcessPidsToStop(changeset.PidsToStop).ToList();

            // The cache is rebuilt only after both reference-count passes, so it reflects the
            // final counts.
            this.UpdateCacheBookKeeping();

            return appliedChangesets;
        }

        /// <summary>
        /// This function takes input changeset and uses its map of PID->ChannelState to return
        /// an "UpdateFilter" changeset, its a two-phase process
        /// </summary>
        /// <param name="changeset"></param>
        public virtual void UpdateFilter(PidChangeset changeset)
        {
            //Stop all is like the nuclear option which is why it requires everything to stop(for this observable subscriber) before
            //can go forward
            if (changeset == PidChangeset.StopAll)
            {
                // This only sets a flag. The actual stop happens on the next
                // ProcessAggregateChangeset call.
                StopAllFlag = true;
                return;
            }

            // These are copies, so the loops can walk the original lists while removing entries
            // from the copies.
            List<IPid> pidsToStart = new List<IPid>();
            pidsToStart.AddRange(changeset.PidsToStart);

            List<IPid> pidsToStop = new List<IPid>();
            pidsToStop.AddRange(changeset.PidsToStop);

            //Stop PIDs
            foreach (var s in changeset.PidsToStop)
            {
                // A stop for a PID that is unknown or not passthrough is dropped. A PID listed
                // twice keeps one entry, because Remove drops only the first occurrence.
                if (!PidDaqStateLookup.ContainsKey(s))
                {
                    PidDaqStateLookup[s] = new PidDaqState();
                }
                //If not passthrough when stop is requested, there is nothing to stop at the source
                if (!PidDaqStateLookup[s].Passthrough)
                {
                    pidsToStop.Remove(s);
                }
                else
                {
                    PidDaqStateLookup[s].Passthrough = false;
                }
            }

            //Start PIDs
            foreach (var s in changeset.PidsToStart)
            {
                // Passthrough is an on/off flag, not a count. Two starts forward one request and
                // one stop forwards one request.
                if (!PidDaqStateLookup.ContainsKey(s))
                {
                    PidDaqStateLookup[s] = new PidDaqState();
                }

                //If already being tracked, dont need to request it to start from the source
                if (PidDaqStateLookup[s].Passthrough)
                {
                    pidsToStart.Remove(s);
                }
                else
                {
                    PidDaqStateLookup[s].Passthrough = true;
                }
            }

            // The caller's changeset is changed in place.
            changeset.PidsToStart = pidsToStart;
            changeset.PidsToStop = pidsToStop;
        }

        /// <summary>
        /// Cache samples
        /// </summary>
        /// <param name="daqFrame"></param>
        public virtual CachedSample[] CacheSamples(CachedSample[] daqFrame)
        {
            lock (this)
            {
                // The pending array is swapped in under the same lock used to publish it, so a
                // frame sees either the old or the new cache whole.
                if (this.AppliedChangesCache != null)
                {
                    this.Cache = this.AppliedChangesCache;
                    this.AppliedChangesCache = null;
                }
            }

            // In this class Cache is reassigned only here, so the loop sees one array throughout.
            for(int i = 0; i < Cache.Length; i++)
            {
                // Each frame clears the previous flag. An entry missing from this frame keeps its
                // last Source but is not reported.
                if(Cache[i].Refreshed == true)
                {
                    Cache[i].Refreshed = false;
                }

                int sampleIndex = -1;

                // Linear search for each cache entry. Null frame slots are skipped, and the first
                // match wins.
                for (var j = 0; j < daqFrame.Length; j++)
                {
                    if (daqFrame[j] == null)
                    {
                        continue;
                    }

                    if (Cache[i].Pid.Equals(daqFrame[j].Pid))
                    {
                        sampleIndex = j;
                        break;
                    }
                }

                if (sampleIndex >= 0)
                {
                    // Only Source is copied. The cached entry keeps its own PassThrough setting.
                    Cache[i].Source = daqFrame[sampleIndex].Source;
                    Cache[i].Refreshed = true;
                }
            }

            return this.Cache;
        }

        /// <summary>
        /// Returns all passthrough samples with out the book keeping logic
        /// </summary>
        /// <param name="cachedSamples"></param>
        /// <returns></returns>
        public virtual IDaqSample[] FilterSamples(CachedSample[] cachedSamples)
        {
            // Only passthrough samples refreshed in this frame are returned, in cache order.
            CachedSample[] passthroughSamples = cachedSamples.Where(s => s.PassThrough && s.Refreshed == true).ToArray();
            IDaqSample[] filteredFrame = new IDaqSample[passthroughSamples.Length];
            for(int i = 0; i < passthroughSamples.Length; i++)
            {
                filteredFrame[i] = passthroughSamples[i].Source;
            }

            return filteredFrame;
        }

        #region P R O T E C T E D   M E T H O D S


        /// <summary>
        /// Process partial or complete stop change request and return the subset of request to forward, 
        /// reflecting the references this daq observable has to the underlying pids
        /// </summary>
        /// <param name="stopPids"></param>
        protected IEnumerable<IPid> ProcessPidsToStop(IEnumerable<IPid> stopPids)
        {
            List<IPid> pidsToStop = new List<IPid>();

            foreach (var pid in stopPids)
            {
                if (!PidDaqStateLookup.ContainsKey(pid))
                {
                    PidDaqStateLookup[pid] = new PidDaqState();
                }
                PidDaqState state = PidDaqStateLookup[pid];
                // Decrementing before the test means only the 1 to 0 step is forwarded. An extra
                // stop goes from 0 to -1, is not forwarded, and is clamped back to 0.
                bool decrementRefcountToZero = (--state.ReferenceCount == 0);
                if (PidDaqStateLookup[pid].ReferenceCount < 0)
                {
                    PidDaqStateLookup[pid].ReferenceCount = 0;
                }
                if (decrementRefcountToZero)
                {
                    pidsToStop.Add(pid);
                }
            }
            return pidsToStop;
        }

        /// <summary>
        /// Process partial or complete start request and return the subset of request to forward, reflecting
        /// the references this daq observable has to the underlying pids
        /// </summary>
        /// <param name="startPids"></param>
        protected IEnumerable<IPid> ProcessPidsToStart(IEnumerable<IPid> startPids)
        {
            List<IPid> pidsToStart = new List<IPid>();
            foreach(var pid in startPids)
            {
                if (!PidDaqStateLookup.ContainsKey(pid))
                {
                    PidDaqStateLookup[pid] = new PidDaqState();
                }

                // Post-increment forwards only the 0 to 1 step. For example, two starts give a
                // count of 2 and one forwarded request.
                if(PidDaqStateLookup[pid].ReferenceCount++ == 0)
                {
                    pidsToStart.Add(pid);
                }
            }
            return pidsToStart;
        }

        /// <summary>
        /// Update cache book keeping (point from the filter to the cache element) and swap the updated cache
        /// </summary>
        protected void UpdateCacheBookKeeping()
        {
            // This query is lazy and is enumerated twice. Both passes run before the lookup
            // changes, so Count matches the loop.
            var activeKeys = this.PidDaqStateLookup.Keys.Where(k => PidDaqStateLookup[k].ReferenceCount > 0);
            var activeCount = activeKeys.Count();

            foreach (var state in this.PidDaqStateLookup.Values)
            {
                // PIDs with a count of zero keep Index -1. Active ones get their position in the
                // new cache array.
                state.Index = -1;
            }

            var appliedChanges = new CachedSample[activeCount];
            var index = 0;
            foreach (var key in activeKeys)
            {
                PidDaqStateLookup[key].Index = index;
                // This is a placeholder at DateTime.MinValue with value 0. With Refreshed null, it
                // is not reported until a real sample arrives.
                appliedChanges[index] = new CachedSample(new DaqSample<double>(key, DateTime.MinValue, 0), PidDaqStateLookup[key].Passthrough);
                index++;
            }

            //Swapping the applied changes reference to the cache reference, the cache array should be
            //the same length as the session pid filter count
            lock (this)
            {
                // The new array is only published here. Cache is replaced at the start of the next
                // CacheSamples call.
                this.AppliedChangesCache = appliedChanges;
            }
        }

        /// <summary>
        /// Stop all PID changesets from the pid state filter.
        /// </summary>
        protected PidChangeset StopAll()
        {
            PidChangeset stopAll = new PidChangeset();
            stopAll.PidsToStart = new List<IPid>();
            // The active PIDs are collected before the lookup is dropped. All counts and
            // passthrough flags are discarded.
            stopAll.PidsToStop = this.PidDaqStateLookup.Keys.Where(k => PidDaqStateLookup[k].ReferenceCount > 0).ToList();
            this.PidDaqStateLookup = new Dictionary<IPid, PidDaqState>();

            // With an empty lookup, this publishes an empty cache.
            this.UpdateCacheBookKeeping();

            return stopAll;
        }
        #endregion

        /// <summary>
        /// Used for testing purposes, get the set of Pids internal PidDaqStateLookup collection
        /// which are flag as part of the passthrough set
        /// </summary>
        /// <returns></returns>
        internal IEnumerable<IPid> GetActivePids()
        {
            return PidDaqStateLookup.Keys.Where(k => PidDaqStateLookup[k].Passthrough).ToList();
        }
    }
}
