using Ixravo.UI.Utils.Interfaces;
using System;

namespace Ixravo.UI.Utils
{
    /// <summary>
    /// This action is a transaction, so it will redo everything possible with the given undo stack.  
    /// The purpose of this class is so that we can apply a transacted set of users menu actions.  
    /// </summary>
    public class CalUndoTransaction : IUniversalUndoableCommand
    {
        /// <summary>
        /// This private manager keeps the transaction's steps under this instance as key, apart
        /// from the global manager.
        /// </summary>
        private UndoManager _undoManager;

        public CalUndoTransaction()
        {
            // Both depths are unbounded, so no step of the transaction is ever dropped from either
            // stack.
            _undoManager = new UndoManager()
            {
                MaxRedoDepth = int.MaxValue,
                MaxUndoDepth = int.MaxValue
            };
        }

        public bool CanUndo
        {
            get
            {
                return _undoManager.CanUndo(this);
            }
        }

        public bool CanRedo
        {
            get
            {
                return _undoManager.CanRedo(this);
            }
        }

        /// <summary>
        /// Only records the step and never runs it. It also empties any pending redo steps for this
        /// transaction.
        /// </summary>
        public void AddUndo(IUniversalUndoableCommand pUndo)
        {
            _undoManager.AddUndo(this, pUndo);
        }

        public void Undo()
        {
            _undoManager.RollBack(this);
        }

        public string Description { get; set; }

        /// <summary>
        /// Replays every step that Undo() moved to the redo stack, in reverse order of undoing. On
        /// a transaction that was never undone, this does nothing.
        /// </summary>
        public virtual void Do()
        {
            while (_undoManager.CanRedo(this))
            {
                _undoManager.Redo(this);
            }
        }

        /// <summary>
        /// Enabled while there is anything to roll back or replay.
        /// </summary>
        public virtual bool CanExecute(object parameter)
        {
            return CanUndo || CanRedo;
        }

        public event EventHandler CanExecuteChanged;

        public virtual void Execute(object parameter)
        {
            Do();
        }
    }
}
