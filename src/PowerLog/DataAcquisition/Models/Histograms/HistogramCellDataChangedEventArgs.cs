using System;
using System.Collections.Generic;

using static DataAcquisition.Models.DaqBuffer;

namespace DataAcquisition.Models.Histograms
{
    /// <summary>
    /// Represents a mechanism for passing data regarding the modification of a histogram cell's content.
    /// The event args include details about which histogram cell did change, the updated values and 
    /// the values that were newly added.
    /// </summary>    
    public class HistogramCellDataChangedEventArgs : EventArgs
    {
        public HistogramCellDataChangedEventArgs(int pColumnIndex, int pRowIndex, IEnumerable<Elem> pValues)            
        {
            this.ColumnIndex = pColumnIndex;
            this.RowIndex = pRowIndex;
            this.Values = pValues;
        }

        public HistogramCellDataChangedEventArgs(int pColumnIndex, int pRowIndex, IEnumerable<Elem> pValues, IEnumerable<Elem> pNewValues)
        {
            this.ColumnIndex = pColumnIndex;
            this.RowIndex = pRowIndex;
            this.Values = pValues;
            this.NewValues = pNewValues;
        }

        /// <summary>
        /// Zero based index of the column in the histogam that changed
        /// </summary>        
        public int ColumnIndex { get; private set; }

        /// <summary>
        /// Zero based index of the row in the histogram that changed
        /// </summary>        
        public int RowIndex { get; private set; }

        /// <summary>
        /// An update cell value.
        /// The value may or may not contain all of the values of the changed cell.
        /// </summary>        
        public IEnumerable<Elem> Values { get; private set; }

        /// <summary>
        /// New values that were added to the changed cell
        /// </summary>        
        public IEnumerable<Elem> NewValues { get; private set; }
    }
}
