/*
 * Defines a contract for a tune item's value holder tied to an address, metadata and calibration
 * item, with change notification and disposal.
 */
using System;
using System.ComponentModel;
using System.Windows.Threading;
using Calibrations.Interfaces;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public interface ITuneItemValueInfo : INotifyPropertyChanged, IDisposable
    {
        event EventHandler ValueInfoChanged;

        #region Properties

        long Address { get; set; }

        /// <summary>
        /// Gets/sets metadata that describes the variable that was replayed
        /// </summary>
        TuneItemMetaData MetaData { get; set; }

        ICalibrationItem CalItem { get; set; }

        double Value { get; }
        #endregion

        #region Methods
        /// <summary>
        /// Value has no setter here, so callers change it through this method.
        /// </summary>
        void SetValue(double value);
        #endregion
    }
}
