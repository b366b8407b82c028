using Common.Interfaces;
using DataAcquisition.Interfaces;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace DataAcquisition.Models
{
    public class SortedConcurrentPidDataList<T> : IEnumerable<T>, IDisposable where  T : ITimestampedRecord<double>
    {
        #region Private Fields

        private bool IsDisposed = false;

        #endregion


        #region Public Enumerable contract

        public IEnumerator<T> GetEnumerator()
        {
            return ((IEnumerable<T>)SortedDataSnapshot()).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion



        #region Public Properties
        public IPid Pid { get; }

        
        /// <summary>
        /// A Thread-Safe version of count which does not require use of the external LockObject to use safely
        /// </summary>
        public int Count
        {
            get
            {
                int rval = 0;
                InnerDataLocker.EnterReadLock();
                try
                {
                    rval = InnerSortedValues.Count;
                }
                finally
                {
                    InnerDataLocker.ExitReadLock();
                }

                return rval;
            }
        }


        /// <summary>
        /// Maintain a property of the minimum sample value of this datalist
        /// </summary>
        public double Min
        {
            get
            {
                return min;
            }
            protected set
            {
                min = value;
            }
        }
        /// <summary>
        /// Maintain a property of the maximum sample value of this datalist
        /// </summary>
        public double Max
        {
            get
            {
                return max;
            }
            protected set
            {
                max = value;
            }
        }
        /// <summary>
        /// Minimum by default to support maintenance of property realtime high and lows
        /// </summary>
        private double max = double.MinValue;
        /// <summary>
        /// Maximum by default to support maintenance of property realtime high and lows
        /// </summary>
        private double min = double.MaxValue;
        #endregion

        #region Protected Properties

        /// <summary>
        /// For internal binary search operations
        /// </summary>
        protected List<DateTime> InnerSortedTimes { get; } = new List<DateTime>();

        /// <summary>
        /// The samples, maintained in the same sorted order as InnerSortedTimes
        /// </summary>
        protected List<T> InnerSortedValues { get; } = new List<T>();

        #endregion

        #region Private Properties

        /// <summary>
        /// Locks the inner data structure for reads and or writes
        /// </summary>
        protected ReaderWriterLockSlim InnerDataLocker { get; } = new ReaderWriterLockSlim();

        /// <summary>
        /// Locks minimum and maximum while updates occur (should be refactored into a class method)
        /// </summary>
        protected object MinMaxUpdateLocker { get; } = new object();

        #endregion 

        #region Constructor

        public SortedConcurrentPidDataList(IPid pid)
        {
            Pid = pid;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Add entry, or replace entry if an entry with the same time already exists, thread-safe, does not require use of property LockObject
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public bool Add(T entry)
        {
            var rval = false;
            InnerDataLocker.EnterWriteLock();
            try
            {
                //append to end?
                if (InnerSortedTimes.Count > 0 && InnerSortedTimes[InnerSortedTimes.Count - 1] < entry.Timestamp)
                {
                    rval = true; //it was appended, signal a change occured
                    InnerSortedValues.Add(entry);
                    InnerSortedTimes.Add(entry.Timestamp);
                }
                else
                {
                    //new entry is not greater than the last entry, find out where it should go, negative tells us no match
                    var idx = InnerSortedTimes.BinarySearch(entry.Timestamp);

                    //if it is zero or greater, we already have a value recorded for this time, replace it
                    if (idx >= 0)
                    {                        
                        InnerSortedValues[idx] = entry;//replace it
                    }
                    else
                    {
                        idx = ~idx; //flip the bits, this is the exact insertion spot, ensures the same time isn't added.

                        InnerSortedValues.Insert(idx, entry);
                        InnerSortedTimes.Insert(idx, entry.Timestamp);
                    }
                }
            }
            finally
            {
                InnerDataLocker.ExitWriteLock();
            }

            //recalculate min and max if the write lock has been released
            lock (MinMaxUpdateLocker)
            {
                Max = Math.Max(Max, entry.Value);
                Min = Math.Min(Min, entry.Value);                    
            }             
            return rval;
        }

        /// <summary>
        /// Cleat all contents, thread-safe, does not require use of property LockObject
        /// </summary>
        public void Clear()
        {           
            InnerDataLocker.EnterWriteLock();
            try
            {
                InnerSortedTimes.Clear();
                InnerSortedValues.Clear();
                Min = double.MaxValue;
                Max = double.MinValue;
            }
            finally
            {
                InnerDataLocker.ExitWriteLock();
            }
        }

        #region Retrieval Methods
        /// <summary>
        /// Retrieve a snapshot of all stored samples, stored in sorted order in Array, thread-safe, does not require use of property LockObject
        /// </summary>
        /// <returns></returns>
        public T[] SortedDataSnapshot()
        {
            T[] rval = null;

            InnerDataLocker.EnterReadLock();
            try
            {
                rval = GetDataSnapshot(InnerSortedValues, 0, InnerSortedValues.Count);                
            }
            finally
            {
                InnerDataLocker.ExitReadLock();
            }
            return rval;
        }

        /// <summary>
        /// Retrieve a snapshot of samples between startand end (inclusive), stored in sorted order in Array, thread-safe, does not require use of property LockObject
        /// </summary>
        /// <param name="start"></param>
        /// <param name="end"></param>
        /// <returns></returns>
        public T[] SortedDataSnapshot(DateTime start, DateTime end)
        {
            T[] rval = null;
            InnerDataLocker.EnterReadLock();
            try
            {
                var startIdx = -1;
                var endIdx = -1;

                var count = 0;
                startIdx = FirstIndexAtOrAfter(start, InnerSortedTimes);
                if (startIdx >= 0)
                {
                    endIdx = LastIndexAtOrBefore(end, InnerSortedTimes, startIdx);
                }

                if (endIdx >= 0)
                {
                    count = (endIdx - startIdx) + 1;
                }

                rval = GetDataSnapshot(InnerSortedValues, startIdx, count);

            }
            finally
            {
                InnerDataLocker.ExitReadLock();
            }
            return rval;
        }

        /// <summary>
        /// Retrieves the first (oldest) sample in the sorted list, or the default value of the <see cref="DaqSample{T}"/>, thread-safe, does not require use of property LockObject
        /// </summary>
        /// <returns></returns>
        public T FirstOrDefault()
        {
            T rval = default;
            InnerDataLocker.EnterReadLock();
            try
            {
                rval = InnerSortedValues.FirstOrDefault();      
            }
            finally
            {
                InnerDataLocker.ExitReadLock();
            }
            return rval;
        }

        /// <summary>
        /// Retrieves the last (most recent) sample in the sorted list, or the default value of the <see cref="DaqSample{T}"/>, thread-safe, does not require use of property LockObject
        /// </summary>
        /// <returns></returns>
        public T LastOrDefault()
        {
            T rval = default;
            InnerDataLocker.EnterReadLock();
            try
            {
                if (InnerSortedValues.Any())
                {
                    rval = InnerSortedValues[InnerSortedValues.Count - 1];
                }                
            }
            finally
            {
                InnerDataLocker.ExitReadLock();
            }
            return rval;
        }

        /// <summary>
        /// Retrieves the sample closest to the specified time, or the default value of the <see cref="DaqSample{T}"/>, thread-safe, does not require use of property LockObject
        /// </summary>
        /// <returns></returns>
        public T ClosestOrDefault(DateTime time)
        {
            T rval = default;
            InnerDataLocker.EnterReadLock();
            try
            {
                var idx = ClosestIndex(time, InnerSortedTimes);
                if (idx >= 0)
                {
                    rval = InnerSortedValues[idx];
                }
                
            }
            finally
            {
                InnerDataLocker.ExitReadLock();
            }
            return rval;
        }

        /// <summary>
        /// Retrieves the latest sample at or before the specified time, or the default value of the <see cref="DaqSample{T}"/>, thread-safe, does not require use of property LockObject
        /// </summary>
        /// <param name="time"></param>
        /// <returns></returns>
        public T LatestEntryAtOrBeforeOrDefault(DateTime time)
        {
            T rval = default;
            InnerDataLocker.EnterReadLock();
            try
            {
                var idx = LastIndexAtOrBefore(time, InnerSortedTimes, 0);
                if (idx >= 0)
                {
                    rval = InnerSortedValues[idx];
                }
            }
            finally
            {
                InnerDataLocker.ExitReadLock();
            }
            return rval;
        }

        /// <summary>
        /// Returns the latest entryCount entries at or before the specified time, in sorted order,
        /// null if entryCount is less than 1, or if there are not enough entries at or before the specified time
        /// </summary>
        /// <param name="time"></param>
        /// <param name="entryCount"></param>
        /// <returns></returns>
        public T[] LatestEntriesAtOrBeforeOrNull(DateTime time, int entryCount)
        {
            if (entryCount < 1)
            {
                return null;
            }

            T[] rval = null;
            InnerDataLocker.EnterReadLock();
            try
            {
                var idx = LastIndexAtOrBefore(time, InnerSortedTimes, 0) - entryCount + 1;
                if (idx >= 0)
                {
                    rval = new T[entryCount];
                    for (var i = 0; i < entryCount; i++)
                    {
                        rval[i] = InnerSortedValues[idx + i];
                    }
                }

            }
            finally
            {
                InnerDataLocker.ExitReadLock();
            }
            return rval;
        }
        #endregion
        #endregion

        #region Private Methods

        #region Sorted Search Operations

        /// <summary>
        /// Binary search for the last index at or before the input value, searching from the start index
        /// </summary>
        /// <param name="time"></param>
        /// <param name="sortedTimes"></param>
        /// <param name="startIndex"></param>
        /// <returns></returns>
        private static int LastIndexAtOrBefore(DateTime time, List<DateTime> sortedTimes, int startIndex)
        {
            int idx;
            if (sortedTimes == null || !sortedTimes.Any())
            {
                idx = -1;
            }
            else if(sortedTimes[sortedTimes.Count -1] <= time)
            {
                idx = sortedTimes.Count - 1;
            }
            else
            {
                idx = sortedTimes.BinarySearch(startIndex, sortedTimes.Count - startIndex, time, null);
                if (idx < 0)
                {
                    if (~idx != sortedTimes.Count)
                    {
                        idx = ~idx - 1;
                    }
                }
            }

            return idx;
        }

        /// <summary>
        /// Forward binary search for the first index at or after the input value
        /// </summary>
        /// <param name="time"></param>
        /// <param name="sortedTimes"></param>
        /// <returns></returns>
        private static int FirstIndexAtOrAfter(DateTime time, List<DateTime> sortedTimes)
        {
            var idx = LastIndexAtOrBefore(time, sortedTimes, 0);
            if (idx < 0)
            {
                if (sortedTimes.Count > 0)
                {
                    idx = 0;
                }
                
            }
            else if (sortedTimes[idx] != time)
            {
                if (idx < sortedTimes.Count - 1)
                {
                    idx++;
                }
                else
                {
                    idx = -sortedTimes.Count;
                }
            }

            return idx;
        }

        /// <summary>
        /// Finds the closest index to the input time
        /// </summary>
        /// <param name="time"></param>
        /// <param name="sortedTimes"></param>
        /// <returns></returns>
        private static int ClosestIndex(DateTime time, List<DateTime> sortedTimes)
        {            
            var idx = LastIndexAtOrBefore(time, sortedTimes, 0);
            if(idx < 0)
            {
                if(sortedTimes.Count > 0)
                {
                    idx = 0;                    
                }                                        
            }
            else if(idx < sortedTimes.Count - 1 && sortedTimes[idx] != time)
            {
                //time was greater than the preceeding contents of idx
                //check if it is closer to the next contents of idx and assume idx to follow
                //this significantly increases precision in arbitrary timespan filtration of pids                
                var offsetDown = time.Ticks - sortedTimes[idx].Ticks;
                var offsetUp = sortedTimes[idx + 1].Ticks - time.Ticks;
                if (offsetDown >= offsetUp)
                {
                    idx++;
                }                 
            }

            return idx;
        }
        #endregion

        /// <summary>
        /// Copies list of samples to array, loading from the start index, for the number of count items
        /// </summary>
        /// <param name="data"></param>
        /// <param name="startIndex"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        private static T[] GetDataSnapshot(List<T> data, int startIndex, int count)
        {
            var rval = new T[count];

            if (startIndex == 0)
            {
                for (var i = 0; i < count; i++)
                {
                    rval[i] = data[i];
                }
            }
            else
            {
                for (var i = 0; i < count; i++)
                {
                    rval[i] = data[i + startIndex];
                }
            }
            return rval;
        }

        #endregion

        #region IDisposable support Methods
        /// <summary>
        /// Implements IDisposable.Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose the source
        /// </summary>
        /// <param name="disposing"></param>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    // dispose managed state (managed objects).
                    try
                    {
                        InnerDataLocker.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }

                IsDisposed = true;
            }
        }
        #endregion
    }
}
