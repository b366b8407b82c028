/*
 * Pairs a do delegate, which the inherited Do runs, with an undo delegate, which Undo runs, so the
 * action can be recorded on an UndoManager stack and later reversed or replayed.
 */
using Ixravo.UI.Utils.Interfaces;
using System;

namespace Ixravo.UI.Utils
{
    public class CalUndoableAction: CalAction, IUniversalUndoableCommand
    {
        private readonly Action _undoAction;

        public CalUndoableAction(Action pDoAction, Action pUndoAction, string psText)
            : base(pDoAction, psText)
        {
            _undoAction = pUndoAction;
        }
        public CalUndoableAction(Action pDoAction, Action pUndoAction)
            : base(pDoAction)
        {
            _undoAction = pUndoAction;
        }
        public virtual void Undo()
        {
            _undoAction.Invoke();
        }
    }
}
