using System;
using System.Collections.Generic;
using System.Linq;

using DataAcquisition.Interfaces;

namespace DataAcquisition.Models.Histograms
{
    /// <summary>
    /// A collection that represents value ranges. On initialization it is empty.
    /// Support Clear, AddRange, and Indexer can be used to Find the index of the range containing the value.
    /// 
    /// Used as the X/Y axis of a Histogram to allow indexing of the two demensional Histogram by finding the indices from one value
    /// property X and Y can be used to give the X index and Y index.
    /// Ranges can contain gaps (e.g. [-100,-50], [-49,-31], [15,100]).
    /// A range that lies within an existing range can not be added.
    /// If no range contains the searched value, the index of the range with the highest end is returned.
    /// </summary>
    public class ValueRangeCollection
    {
        private List<ValueRange> _Ranges;

        public ValueRangeCollection()
        {
            _Ranges = new List<ValueRange>();
            Pid = null;
        }

        public IPid Pid { get; set; }

        /// <summary>
        /// The count of the number of ranges in the collection
        /// </summary>        
        public int Count
        {
            get
            {
                return _Ranges.Count;
            }
        }

        public IEnumerable<ValueRange> Ranges
        {
            get
            {
                return _Ranges;
            }
        }

        /// <summary>
        /// An indexer that allows lookup of the index given a value.
        /// The index = the index of the range collection containing the specified value.
        /// </summary>        
        public int this[double pValue]
        {
            get
            {
                return FindIndex(pValue);
            }
        }

        /// <summary>
        /// Ranges are treated as half-open [Start, End) and scanned in insertion order, so the
        /// first added range containing the value wins. With [-100,-50], [-49,-31], [15,100], the
        /// value -40 gives 1. The values 0 (in a gap), 100 (End is exclusive) and -200 all fall
        /// back to 2, the range with the highest end.
        /// </summary>
        public int FindIndex(double pValue)
        {
            if (_Ranges.Count == 0)
            {
                return -1;
            }
            else
            {

                int index = -1;
                //a range whose start is NaN has no lower bound,
                //so only its end is checked
                for (int i = 0; i < _Ranges.Count; i++)
                {
                    ValueRange range = _Ranges[i];

                    // A NaN value fails both comparisons here, so it always takes the highest-end
                    // fallback.
                    if (pValue >= range.Start || double.IsNaN(range.Start))
                    if (pValue < range.End)
                    {
                        index = i;
                        break;
                    }
                }

                //There was no match found
                if (index == -1)
                {
                    //Return the range with the highest end
                    ValueRange largestRange = _Ranges.FirstOrDefault(r => r.End == _Ranges.Max(v => v.End));

                    if (largestRange != null)
                    {
                        // IndexOf compares references here, so it returns the position of the
                        // instance just found.
                        index = _Ranges.IndexOf(largestRange);
                    }
                }

                return index;
            }
        }

        public void AddRange(ValueRange v)
        {
            if (ContainsRange(v.Start, v.End))
            {
                throw new System.ArgumentException("Range overlap");
            }

            _Ranges.Add(v);
        }

        public void AddRange(double pStart, double pEnd)
        {
            if (ContainsRange(pStart, pEnd))
            {
                throw new System.ArgumentException("Range overlap");
            }

            ValueRange range = new ValueRange(pStart, pEnd);
            _Ranges.Add(range);
        }

        public void Clear()
        {
            _Ranges.Clear();
        }

        /// <summary>
        /// Only a range lying entirely within an existing one is rejected, including an exact
        /// duplicate. A partial overlap such as [0,20] over [5,30] is accepted, and so is a range
        /// enclosing an existing one.
        /// </summary>
        private bool ContainsRange(double pStart, double pEnd)
        {
            return _Ranges.Any(v => pStart >= v.Start && pEnd <= v.End);
        }

    }

    public class ValueRange
    {
        public double Start;
        public double End;

        public ValueRange(double pStart, double pEnd)
        {
            Start = pStart;
            End = pEnd;
        }
    }

}
