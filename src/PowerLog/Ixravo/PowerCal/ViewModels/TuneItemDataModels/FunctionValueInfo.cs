/*
 * Points at one entry of a Column<double> by row index and lets callers read and write that entry
 * with change notifications.
 */
using System;
using System.ComponentModel;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class FunctionValueInfo : ITuneItemValueInfo, INotifyPropertyChanged, IDisposable
    {
        private bool _disposed;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValueInfoChanged;

        public long Address { get; set; }

        public ICalibrationItem CalItem { get; set; }

        public TuneItemMetaData MetaData { get; set; }

        public int Row { get; set; }

        public Column<double> Column { get; set; }

        /// <summary>
        /// NaN marks an unbound entry: with no Column there is no value to read.
        /// </summary>
        public double Value
        {
            get
            {
                if (Column == null)
                    return double.NaN;

                return Column[Row];
            }
        }

        /// <summary>
        /// Writes through to the column, then raises ValueInfoChanged before
        /// PropertyChanged("Value"); Column must be non-null here.
        /// </summary>
        public void SetValue(double value)
        {
            Column[Row] = value;
            FireValueInfoChanged();
            OnPropertyChanged("Value");
        }

        public void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        public void FireValueInfoChanged()
        {
            // This event is raised with null EventArgs, so subscribers cannot rely on the
            // argument.
            ValueInfoChanged?.Invoke(this, null);
        }

        /// <summary>
        /// Invoke Dispose() method.  Object unusable after this call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Function called when Dispose is called.
        /// </summary>
        /// <param name="disposing">
        /// If you are calling Dispose explicitly you may want to trigger the 
        /// Dispose calls for managed objects.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            // Dropping both events' invocation lists releases every subscriber; repeat calls do
            // nothing.
            if (!_disposed)
            {
                if (disposing)
                {
                    PropertyChanged = null;
                    ValueInfoChanged = null;
                }

                _disposed = true;
            }
        }
    }
}
