/*
 * Buffers time-stamped values for a fixed set of pids, with one sorted concurrent list per pid.
 * The constructor fixes the order of Pids, and PidIndices maps each pid to its position. Every
 * lookup by pid goes through that index, using -1 for an unknown pid, so queries give null, 0 or
 * NaN instead of failing. StartTime and EndTime raise change notifications through SetProperty and
 * bound Domain. Move hands the time range and lists to another buffer and leaves this one without
 * lists.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DataAcquisition;
using DataAcquisition.Interfaces;

namespace DataAcquisition.Models
{
    public class DaqBuffer : Microsoft.Toolkit.Mvvm.ComponentModel.ObservableObject, IDisposable
    {
        #region Nested Types


        /// <summary>
        /// One sample. Pid, timestamp and value are fixed at construction, while Interpolated and
        /// MillisecondsSinceLastElem stay settable afterwards.
        /// </summary>
        public class Elem : global::Common.Interfaces.ITimestampedRecord<double>
        {
            public IPid Pid { get; }

            public DateTime Timestamp { get; }

            public double Value { get; }

            public bool Interpolated { get; set; }

            public double? MillisecondsSinceLastElem { get; set; }

            public Elem(IPid pid, DateTime timestamp, double value, bool interpolated = false, double? millisecondsSinceLastElem = null)
            {
                Pid = pid;
                Timestamp = timestamp;
                Value = value;
                Interpolated = interpolated;
                MillisecondsSinceLastElem = millisecondsSinceLastElem; 
            }

        }

        #endregion
        
        #region Properties and Backing Fields
       

        /// <summary>
        /// False when PidData is null, as after Move.
        /// </summary>
        public bool HasData => (PidData?.Any(x => x.Count > 0) ?? false);


        /// <summary>
        /// True only when there is no StartTime, no pids (null or empty array) and no data; any one
        /// of these being present makes it false.
        /// </summary>
        public bool Vacant => (!StartTime.HasValue && !(Pids?.Length > 0)) ? !HasData : false;


        private DateTime? _startTime = null;
        public DateTime? StartTime
        {
            get => _startTime;
            set => SetProperty(ref _startTime, value);
        }


        private DateTime? _endTime = null;
        public DateTime? EndTime
        {
            get => _endTime;
            set => SetProperty(ref _endTime, value);
        }

        /// <summary>
        /// Zero unless both ends are set, e.g. a StartTime of 10:00:00 and an EndTime of 10:00:30
        /// give 30 s.
        /// </summary>
        public TimeSpan Domain => (EndTime.HasValue && StartTime.HasValue) ? (EndTime.Value - StartTime.Value) : TimeSpan.FromTicks(0);


        public IPid[] Pids { get; private set; }


        /// <summary>
        /// Built once in the constructor. If Pids holds a pid twice, the later position wins and
        /// the earlier list can't be reached by pid.
        /// </summary>
        public ReadOnlyDictionary<IPid, Int32> PidIndices { get; }


        protected SortedConcurrentPidDataList<Elem>[] PidData { get; set; }

        #endregion
        
        /// <summary>
        /// Returns -1 for an unknown pid, which GetPidData then maps to null.
        /// </summary>
        protected Int32 GetPidIndex(IPid pid) => PidIndices.TryGetValue(pid, out var pidIndex) ? pidIndex : -1;


        /// <summary>
        /// The bounds check makes a bad index give null rather than an exception.
        /// </summary>
        protected SortedConcurrentPidDataList<Elem> GetPidData(Int32 pidIndex)
            => (0 <= pidIndex && pidIndex < PidData.Length) ? PidData[pidIndex] : null;
        

        /// <summary>
        /// Compares the first element of each pid's list and keeps the earliest; on a tie, the pid
        /// listed first wins. Returns null when every list is empty. PidData must be present.
        /// </summary>
        public Elem GetFirstDataSample()
        {
            Elem result = null;
            DateTime firstSampleTime = DateTime.MaxValue;
            foreach (var pidData in PidData)
            {
                var firstDataSample = pidData.FirstOrDefault();
                if(firstDataSample != null)
                {
                    if(firstDataSample.Timestamp < firstSampleTime)
                    {
                        result = firstDataSample;
                        firstSampleTime = firstDataSample.Timestamp;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Mirror of GetFirstDataSample using each list's last element; returns null when all lists
        /// are empty.
        /// </summary>
        public Elem GetLastDataSample()
        {
            Elem result = null;
            DateTime lastSampleTime = DateTime.MinValue;
            foreach (var pidData in PidData)
            {
                var lastDataSample = pidData.LastOrDefault();
                if (lastDataSample != null)
                {
                    if (lastDataSample.Timestamp > lastSampleTime)
                    {
                        result = lastDataSample;
                        lastSampleTime = lastDataSample.Timestamp;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// other keeps its own Pids and PidIndices, so both buffers must have been built from the
        /// same pid array in the same order for the moved lists to line up. This buffer is left
        /// with null PidData. ClearEntries and HasData tolerate that, but AddEntry and the per-pid
        /// queries do not.
        /// </summary>
        public void Move(DaqBuffer other)
        {
            other.StartTime = StartTime;
            other.EndTime = EndTime;
            other.PidData = PidData;
            this.StartTime = null;
            this.EndTime = null;
            this.PidData = null;
        }

        public DaqBuffer(IPid[] pids)
        {
            Pids = pids;
            // List i belongs to Pids[i]. A null array throws here.
            this.PidData = pids.Select(pid => new SortedConcurrentPidDataList<Elem>(pid)).ToArray();
            var pidIndices = new Dictionary<IPid, Int32>();
            for (int x = 0; x < Pids.Length; x++)
            {
                pidIndices[Pids[x]] = x;
            }

            this.PidIndices = new ReadOnlyDictionary<IPid, Int32>(pidIndices);
        }

        public virtual void ClearEntries()
        {
            if(PidData == null) return;
            foreach (var pidData in PidData)
            {
                pidData.Clear();
            }
        }

        /// <summary>
        /// Throws KeyNotFoundException when the entry's pid was not in the constructor's array.
        /// </summary>
        public virtual void AddEntry(Elem entry)
        {
            PidData[PidIndices[entry.Pid]].Add(entry);
        }

        public Elem[] GetSortedDataSnapshot(Int32 pidIndex, DateTime rangeStart, DateTime rangeEnd)
            => GetPidData(pidIndex)?.SortedDataSnapshot(rangeStart, rangeEnd);


        public Elem[] GetSortedDataSnapshot(Int32 pidIndex)
            => GetPidData(pidIndex)?.SortedDataSnapshot();


        public Int32 EntryCount(Int32 pidIndex)
            => GetPidData(pidIndex)?.Count ?? 0;



        public Elem ClosestEntry(Int32 pidIndex, DateTime time)
            => GetPidData(pidIndex)?.ClosestOrDefault(time);


        /// <summary>
        /// The entry closest to DateTime.MaxValue is the one with the latest timestamp.
        /// </summary>
        public Elem LatestEntry(Int32 pidIndex)
            => ClosestEntry(pidIndex, DateTime.MaxValue);


        /// <summary>
        /// Returns NaN when the index is out of range; Max below behaves the same.
        /// </summary>
        public double Min(Int32 pidIndex)
            => GetPidData(pidIndex)?.Min ?? Double.NaN;


        public double Max(Int32 pidIndex)
            => GetPidData(pidIndex)?.Max ?? Double.NaN;


        /// <summary>
        /// The IPid overloads translate the pid to an index first, so an unknown pid gets the same
        /// null, 0 or NaN results as a bad index.
        /// </summary>
        public Elem[] GetSortedDataSnapshot(IPid pid, DateTime rangeStart, DateTime rangeEnd)
            => GetSortedDataSnapshot(GetPidIndex(pid), rangeStart, rangeEnd);


        public Elem[] GetSortedDataSnapshot(IPid pid)
            => GetSortedDataSnapshot(GetPidIndex(pid));


        public Int32 EntryCount(IPid pid)
            => EntryCount(GetPidIndex(pid));


        public Elem ClosestEntry(IPid pid, DateTime time)
            => ClosestEntry(GetPidIndex(pid), time);


        public Elem LatestEntry(IPid pid)
            => LatestEntry(GetPidIndex(pid));


        public double Min(IPid pid)
            => Min(GetPidIndex(pid));


        public double Max(IPid pid)
            => Max(GetPidIndex(pid));

        #region IDisposable
        
        public bool IsDisposed { get; private set; } = false;


        /// <summary>
        /// Disposes each list and drops Pids. Any exception while doing so is swallowed, and
        /// IsDisposed is set either way, so a second call does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        foreach (var pidData in PidData)
                        {
                            pidData.Dispose();
                        }
                        Pids = null;
                    }
                    catch (Exception)
                    {
                    }
                }
                IsDisposed = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        
        #endregion

    }
}
