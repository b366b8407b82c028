using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Calibrations.CalibrationItems;
using Calibrations.Interfaces;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class StringScalarValueInfo
    {
        private bool _disposed;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ValueInfoChanged;

        public long Address { get; set; }

        public TuneItemMetaData MetaData { get; set; }

        public ICalibrationItem CalItem { get; set; }

        /// <summary>
        /// An empty string when there is no item; a null value from GetValue passes through the
        /// cast as null.
        /// </summary>
        public string Value => CalItem == null ? string.Empty : (string) CalItem.GetValue();

        /// <summary>
        /// A new list on each read. Null when CalItem is not a StringScalar or has no ValidStrings.
        /// </summary>
        public IList<string> DisplayValueOptions => (CalItem as StringScalar)?.ValidStrings?.ToList();

        /// <summary>
        /// CalItem must be a StringScalar, or the cast throws before any event fires.
        /// </summary>
        public void SetValue(string value)
        {
            ((StringScalar) CalItem).Value = value;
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
