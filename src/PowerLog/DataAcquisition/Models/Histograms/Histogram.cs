using static DataAcquisition.Models.DaqBuffer;
using DataAcquisition.Interfaces;


using System;
using System.Linq;

namespace DataAcquisition.Models.Histograms
{
    /// <summary>
    /// Represents a two-dimensional histogram that stores time-series data in a matrix form, 
    /// where each cell contains a collection of data points within defined value ranges.
    /// 
    /// Properties:
    /// - Name: Gets or sets the name of the histogram object.
    /// - XAxis: Gets the value range collection associated with the X-axis.
    /// - YAxis: Gets the value range collection associated with the Y-axis.
    /// - Pid: Gets or sets the Pid associated with the Histogram object.
    /// - Item: Indexer to access a data point in the matrix based on the provided 
    ///              X and Y values. Returns null if the values are out of range.
    ///              
    /// Methods:
    /// - Reset: Clears the internal data store and sets both axes to null.
    /// - ResetDataStore: Initializes the data store matrix based on the X and Y axes' values.
    /// - ClearDataStore: Clears the data store by setting each cell to null.
    /// - GetByCellLocation: Returns a data point from the matrix based on the provided X 
    ///    and Y coordinates.
    /// 
    /// </summary>
    public class Histogram : IDisposable
    {
        
        private SortedConcurrentPidDataList<Elem>[,] _Values;       
        private ValueRangeCollection _XAxis;                
        private ValueRangeCollection _YAxis;              
        private IPid _pid;
        private bool _disposed;        
        public event CellDataChangedEventHandler CellDataChangedEvent;

        public Histogram()
        {
            _Values = null;
            _XAxis = new ValueRangeCollection();
            _YAxis = new ValueRangeCollection();
        }
     
        internal struct CellPosition
        {
            public int X;
            public int Y;

            public CellPosition(int x, int y)
            {
                X = x;
                Y = y;
            }
        }

        /// <summary>
        /// Represents a generic handler for the CellDataChangedEvent in a Histogram.
        /// This delegate is used to encapsulate event-handling methods that respond to the event 
        /// when a specific cell's data within a Histogram instance changes.
        /// </summary>        
        public delegate void CellDataChangedEventHandler(object sender, HistogramCellDataChangedEventArgs args);

        /// <summary>
        /// Gets or sets the name of the histogram object
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets the collection of value ranges representing the X-axis of the histogram.
        /// The collection defines the divisions along the X-axis, with gaps between the ranges allowed.
        /// </summary>        
        public virtual ValueRangeCollection XAxis
        {
            get
            {
                return _XAxis;
            }
        }

        /// <summary>
        /// Gets the collection of value ranges representing the Y-axis of the histogram.
        /// The collection defines the divisions along the Y-axis, with gaps between the ranges allowed.
        /// </summary>        
        public virtual ValueRangeCollection YAxis
        {
            get
            {
                return _YAxis;
            }
        }

        /// <summary>
        /// Gets or sets the Pid associated with the Histogram object.
        /// </summary>  
        public virtual IPid Pid
        {
            get
            {
                return _pid;
            }
            set
            {
                _pid = value;
            }
        }

        /// <summary>
        /// Gives access to the cell of the histogram containing the specified X and Y values.
        /// Returns null if either value can not be mapped to a range of its axis.
        /// </summary>
        public SortedConcurrentPidDataList<Elem> this[double x, double y]
        {
            get
            {
                int columnIndex = _XAxis[x];
                int rowIndex = _YAxis[y];

                //if either one of them is equal to -1, means 
                //the x or y value we are looking for is not within range, return null
                if (columnIndex == -1 || rowIndex == -1)
                {
                    return null;
                }

                return _Values[columnIndex, rowIndex];
            }
        }



        /// <summary>
        /// Resets the internal data store of the Histogram class and releases both axes.
        /// This method is typically called when the Histogram object needs to be cleared.
        /// </summary>        
        public void Reset()
        {
            ClearDataStore();           
            _XAxis = null;
            _YAxis = null;
        }


        /// <summary>
        /// Initializes the data store matrix based on the X and Y axes' values. 
        /// Each cell in the matrix will contain a sorted PidDataList for the corresponding x and y values.
        /// </summary>        
        public void ResetDataStore()
        {
            if (_XAxis.Count > 0 && _YAxis.Count > 0)
            {
                var tempValues = new SortedConcurrentPidDataList<Elem>[_XAxis.Count, _YAxis.Count];

                for (int i = 0; i < _XAxis.Count; i++)
                {
                    for (int j = 0; j < _YAxis.Count; j++)
                    {
                        var pidDataList = new SortedConcurrentPidDataList<Elem>(this.Pid);
                        tempValues[i, j] = pidDataList;
                    }
                }
                _Values = tempValues;
            }
            else
            {
                ClearDataStore();
            }
        }

        /// <summary>
        /// Clears the data store by setting each cell to null. This resets the Histogram's data grid.
        /// </summary>        
        private void ClearDataStore()
        {
            if (_Values != null)
            {
                for (int i = 0; i < _Values.GetLength(0); i++)
                {
                    for (int j = 0; j < _Values.GetLength(1); j++)
                    {
                        _Values[i, j] = null;
                    }
                }
            }
            _Values = null;
        }


        /// <summary>
        /// Retrieves a specific data point from the histogram based on the provided X and Y coordinates.
        /// </summary>        
        public SortedConcurrentPidDataList<Elem> GetByCellLocation(int x, int y)
        {
            if (_Values == null)
            {
                return null;
            }
            else
            {
                return _Values[x, y];
            }
        }


        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposed)
            {
                if (disposing)
                {
                    //release managed objects
                    try
                    {
                        ClearDataStore();
                    }
                    catch (Exception) { }
                }
            }
            _disposed = true;
        }
    }
}
