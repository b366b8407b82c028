using System;
using System.Collections.Generic;
using System.ComponentModel;
using Calibrations.CalibrationItems;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class ScalarValueInfo : ITuneItemValueInfo, INotifyPropertyChanged, IDisposable
    {
        private bool _disposed;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValueInfoChanged;

        public long Address { get; set; }

        public TuneItemMetaData MetaData { get; set; }

        public Calibrations.Interfaces.ICalibrationItem CalItem { get; set; }

        /// <summary>
        /// NaN without an item. GetValue must return a boxed double, or the unboxing cast throws.
        /// </summary>
        public double Value => CalItem == null ? double.NaN : (double) CalItem.GetValue();

        /// <summary>
        /// Null when CalItem is missing or is not a Scalar.
        /// </summary>
        public IList<Scalar.ScalarDisplayValue> DisplayValueOptions =>
            (CalItem as Scalar)?.ValueDisplayOptions;

        /// <summary>
        /// CalItem must be a Scalar, or the cast throws before any event fires.
        /// </summary>
        public void SetValue(double value)
        {
            ((Scalar) CalItem).Value = value;
            FireValueInfoChanged();
            OnPropertyChanged("Value");
        }

        public void OnPropertyChanged(string prop)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(prop));
        }

        public void FireValueInfoChanged()
        {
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
