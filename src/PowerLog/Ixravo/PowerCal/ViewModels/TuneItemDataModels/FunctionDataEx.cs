/*
 * Wraps a tunable Function and its optional fixed counterpart, and turns each edit to the tune
 * item's writable key or value column into an undoable action. An edit flows from the column's
 * ValueChanged event through HandleColumnnValueChanged and AddUndoRedoActions to
 * UpdateUndoManager. Between StartUndoTransaction and EndUndoTransaction those actions collect
 * into one transaction; otherwise each goes to the global undo manager. The class also supplies a
 * read-only index column and flags for missing fixed data.
 */
using System;
using Calibrations.CalibrationItems;
using Calibrations.CalibrationItems.EventArgs;
using Calibrations.Interfaces;
using Ixravo.PowerCal.ViewModels.Interfaces;
using Ixravo.UI.Utils;
using Ixravo.UI.Utils.Interfaces;
using Ixravo.Utils;

namespace Ixravo.PowerCal.ViewModels.TuneItemDataModels
{
    public class FunctionDataEx : BaseTuneItemData, IDisposable
    {
        private CalUndoTransaction _undoTransaction;
        private Column<double> _dummyColumn;
        private bool _hasTuneDataErrors;
        private bool _hasFixedDataErrors;
        private bool _hasFixedCalItemErrors;
        private bool _disposed;

        public FunctionDataEx(Function pFixed, Function pTunable)
            : base(pFixed, pTunable)
        {
            Id = pTunable.Id;
            Name = pTunable.Name;
            _undoTransaction = null;
            WatchForChanges = true;
            _hasTuneDataErrors = false;

            // Only writable columns are watched, and the key column may be null. Dispose removes
            // these handlers under the same checks.
            if (pTunable.KeyColumn != null && !pTunable.KeyColumn.IsReadOnly)
            {
                pTunable.KeyColumn.ValueChanged += HandleColumnnValueChanged;
            }

            if (!pTunable.ValueColumn.IsReadOnly)
            {
                pTunable.ValueColumn.ValueChanged += HandleColumnnValueChanged;
            }

            // Builds a row-number column: Count 4 gives 0, 1, 2, 3, shown as whole numbers by the
            // "0" format. Every edit to it is cancelled through PreviewValueChange.
            _dummyColumn = new Column<double>(pTunable.Count);
            for (int index = 0; index < pTunable.Count; index++)
            {
                _dummyColumn.Values[index].Value = (double) index;
                _dummyColumn.Values[index].PreviewValueChange +=
                    (object sender, PreviewValueChangedEventArgs args) => { args.CancelChange = true; };
            }

            _dummyColumn.DisplayFormat = "0";
            _dummyColumn.IsReadOnly = true;

            // With no fixed function, both fixed error flags start true through
            // InvalidateFixedDataValues; the null assignment to FixedItem there changes nothing,
            // because FixedItem is already null.
            if (FixedItem != null)
            {
                _hasFixedCalItemErrors = false;
                _hasFixedDataErrors = false;
            }
            else
            {
                InvalidateFixedDataValues();
            }
        }

        #region Properties

        public bool HasTuneDataErrors
        {
            get => _hasTuneDataErrors;
            set
            {
                if (value != _hasTuneDataErrors)
                {
                    _hasTuneDataErrors = value;
                    NotifyPropertyChanged("HasTuneDataErrors");
                }
            }
        }

        public bool HasFixedDataErrrors
        {
            get => _hasFixedDataErrors;
            set
            {
                if (value != _hasFixedDataErrors)
                {
                    _hasFixedDataErrors = value;
                    NotifyPropertyChanged("HasFixedDataErrrors");
                }
            }
        }

        public bool HasFixedCalItemErrors
        {
            get => _hasFixedCalItemErrors;
            set
            {
                if (_hasFixedCalItemErrors != value)
                {
                    _hasFixedCalItemErrors = value;
                    NotifyPropertyChanged("HasFixedCalItemErrors");
                }
            }
        }

        public bool WatchForChanges { get; set; }

        /// <summary>
        /// These hide the base properties to expose Function. FixedItem writes still go through the
        /// base setter, which moves the PropertyChanged subscription.
        /// </summary>
        public new Function TuneItem => (Function) base.TuneItem;

        public new Function FixedItem
        {
            get => (Function) base.FixedItem;
            protected set => base.FixedItem = value;
        }

        public IColumn<double> DummyColumn => _dummyColumn;

        #endregion

        #region Action Methods

        /// <summary>
        /// A non-null function replaces the fixed side and clears both error flags; null is treated
        /// as missing fixed data.
        /// </summary>
        public void UpdateFixedFunctionData(Function lNewFixedFunction)
        {
            if (lNewFixedFunction != null)
            {
                FixedItem = lNewFixedFunction;
                HasFixedDataErrrors = false;
                HasFixedCalItemErrors = false;
            }
            else
            {
                InvalidateFixedDataValues();
            }
        }

        public void InvalidateFixedDataValues()
        {
            FixedItem = null;
            HasFixedDataErrrors = true;
            HasFixedCalItemErrors = true;
        }

        #endregion

        #region Undo/Redo

        private void HandleColumnnValueChanged(object sender, ColumnValueChangedEventArgs e)
        {
            if (WatchForChanges)
            {
                AddUndoRedoActions((IColumn) sender, e.Index, e.OldValue, e.NewValue);
            }
        }

        public void AddUndoRedoActions(IColumn pColumn, int piIndex, object lOldValue, object lNewValue)
        {
            // Equal values record nothing, as with old 1.5 and new 1.5. Old 1.5 and new 2.0 record
            // an action whose undo writes 1.5 back at piIndex and whose redo writes 2.0; each
            // write turns the column's WatchForChanges off and then sets it to true.
            if (!lOldValue.Equals(lNewValue))
            {
                Action lUndoAction = () =>
                {
                    pColumn.WatchForChanges = false;
                    pColumn[piIndex] = lOldValue;
                    pColumn.WatchForChanges = true;
                };

                Action lRedoAction = () =>
                {
                    pColumn.WatchForChanges = false;
                    pColumn[piIndex] = lNewValue;
                    pColumn.WatchForChanges = true;
                };

                // CalUndoableAction takes the redo action first and the undo action second,
                // labelled with this function's Name.
                UpdateUndoManager(new CalUndoableAction(lRedoAction, lUndoAction, Name));
            }
        }

        /// <summary>
        /// A second call while a transaction is open keeps the existing one, so repeated starts
        /// merge into one undo step.
        /// </summary>
        public void StartUndoTransaction()
        {
            if (null == _undoTransaction)
            {
                _undoTransaction = new CalUndoTransaction();
            }
        }

        public void EndUndoTransaction()
        {
            if (null != _undoTransaction)
            {
                // An empty transaction is dropped rather than posted. The field is reset either
                // way, so later edits go straight to the global manager.
                if (_undoTransaction.CanUndo)
                {
                    UndoManager.GlobalUndoManager.AddUndo(this, _undoTransaction);
                }
                _undoTransaction = null;
            }
        }

        public override void UpdateUndoManager(IUniversalUndoableCommand pUndoableAction)
        {
            if (null != _undoTransaction)
            {
                _undoTransaction.AddUndo(pUndoableAction);
            }
            else
            {
                UndoManager.GlobalUndoManager.AddUndo(this, pUndoableAction);
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Unsubscribes from the tune columns under the constructor's read-only checks, then lets
        /// the base clear PropertyChanged. This class keeps its own _disposed flag, separate from
        /// the base one.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    if (TuneItem.KeyColumn != null && !TuneItem.KeyColumn.IsReadOnly)
                    {
                        TuneItem.KeyColumn.ValueChanged -= HandleColumnnValueChanged;
                    }

                    if (!TuneItem.ValueColumn.IsReadOnly)
                    {
                        TuneItem.ValueColumn.ValueChanged -= HandleColumnnValueChanged;
                    }
                }
            }

            _disposed = true;
            base.Dispose(disposing);
        }

        #endregion
    }
}
