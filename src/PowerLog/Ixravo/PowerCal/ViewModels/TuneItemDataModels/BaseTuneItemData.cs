/*
 * Pairs a tunable calibration item with an optional fixed one and relays their change
 * notifications to listeners of this object. The item setters move the PropertyChanged
 * subscription from the old item to the new one. The handlers turn an item's IsEnabled or
 * IsVisible change into the matching IsTuneItem or IsFixedItem notification. Undo entries go to
 * the global undo manager unless a subclass overrides UpdateUndoManager.
 */
using System;
using System.ComponentModel;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.UI.Utils;
using Ixravo.UI.Utils.Interfaces;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class BaseTuneItemData : IBaseTuneItemData, INotifyPropertyChanged, IDisposable
    {
        private ICalibrationItem _FixedItem;
        private ICalibrationItem _TuneItem;

        public BaseTuneItemData(ICalibrationItem pFixed, ICalibrationItem pTunable)
        {
            FixedItem = pFixed;
            TuneItem = pTunable;
        }

        /// <summary>
        /// Listeners of this object see the tune item's IsEnabled and IsVisible changes as
        /// IsTuneItemEnabled and IsTuneItemVisible; other item properties are not relayed.
        /// </summary>
        private void TuneItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled")
                NotifyPropertyChanged("IsTuneItemEnabled");
            if (e.PropertyName == "IsVisible")
                NotifyPropertyChanged("IsTuneItemVisible");
        }

        private void FixedItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsEnabled")
                NotifyPropertyChanged("IsFixedItemEnabled");
            if (e.PropertyName == "IsVisible")
                NotifyPropertyChanged("IsFixedItemVisible");
        }

        public string Id { get; set; }

        public string Name { get; set; }

        public ICalibrationItem FixedItem
        {
            get => _FixedItem;
            // This is a reference comparison, so assigning the same instance does nothing.
            // Otherwise the old item's handler is removed before the new one is attached, so a
            // replaced item no longer raises notifications here. Null is allowed and leaves no
            // subscription.
            protected set
            {
                if (value != _FixedItem)
                {
                    if (_FixedItem != null)
                    {
                        _FixedItem.PropertyChanged -= FixedItem_PropertyChanged;
                    }

                    _FixedItem = value;

                    if (_FixedItem != null)
                    {
                        _FixedItem.PropertyChanged += FixedItem_PropertyChanged;
                    }
                    NotifyPropertyChanged("FixedItem");
                }
            }
        }

        public ICalibrationItem TuneItem
        {
            get => _TuneItem;
            protected set
            {
                if (value != _TuneItem)
                {
                    if (_TuneItem != null)
                    {
                        _TuneItem.PropertyChanged -= TuneItem_PropertyChanged;
                    }

                    _TuneItem = value;

                    if (_TuneItem != null)
                    {
                        _TuneItem.PropertyChanged += TuneItem_PropertyChanged;
                    }

                    NotifyPropertyChanged("TuneItem");
                }
            }
        }

        /// <summary>
        /// Each of these flags reads false while its item is null, for example after the fixed item
        /// has been cleared.
        /// </summary>
        public bool IsTuneItemEnabled => TuneItem?.IsEnabled ?? false;

        public bool IsFixedItemEnabled => FixedItem?.IsEnabled ?? false;

        public bool IsTuneItemVisible => TuneItem?.IsVisible ?? false;

        public bool IsFixedItemVisible => FixedItem?.IsVisible ?? false;

        /// <summary>
        /// This is virtual so FunctionDataEx can divert entries into an open undo transaction.
        /// </summary>
        public virtual void UpdateUndoManager(IUniversalUndoableCommand pUndoableAction) =>
            UndoManager.GlobalUndoManager.AddUndo(this, pUndoableAction);

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        public void NotifyPropertyChanged(string psProperty)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(psProperty));
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Invoke Dispose() method.  Object unusable after this call.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        private bool _disposed;

        /// <summary>
        /// Clears this object's PropertyChanged listeners once; a second call finds _disposed set
        /// and does nothing more.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    PropertyChanged = null;
                }
            }

            _disposed = true;
        }

        #endregion
    }
}
