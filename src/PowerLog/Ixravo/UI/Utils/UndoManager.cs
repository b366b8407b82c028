/*
 * Keeps separate undo and redo stacks for each sender object, held in two dictionaries keyed by
 * the sender, and moves commands between them. AddUndo records a command that has already been
 * performed and empties that sender's redo stack. Undo pops from the undo stack, pushes onto the
 * redo stack and then calls the command's Undo; Redo does the reverse and calls Do. Stacks are
 * created lazily on first use, so a sender with no history has no entry, and queries for it return
 * false or null. GlobalUndoManager exposes a shared instance, and separate instances can also be
 * constructed.
 */
using Ixravo.UI.Utils.Interfaces;
using System.Collections.Generic;
using System.ComponentModel;

namespace Ixravo.UI.Utils
{
    public class UndoManager : INotifyPropertyChanged
    {
        #region Fields
        /// <summary>
        /// Created once by the static constructor; GlobalUndoManager returns this same instance.
        /// </summary>
        private static UndoManager _globalUndoManager;
        private Dictionary<object, ISizableStack<IUniversalUndoableCommand>> _redoLookup;
        private Dictionary<object, ISizableStack<IUniversalUndoableCommand>> _undoLookup;
        private int _iMaxUndoDepth;
        private int _iMaxRedoDepth;
        #endregion

        #region ctor
        /// <summary>
        /// Static initializer for the gloabl undo manager.
        /// </summary>
        static UndoManager()
        {
            _globalUndoManager = new UndoManager();
        }
        /// <summary>
        /// Initializes a new instance of the Undo Manager class.
        /// </summary>
        public UndoManager()
        {
            _redoLookup = new Dictionary<object, ISizableStack<IUniversalUndoableCommand>>();
            _undoLookup = new Dictionary<object, ISizableStack<IUniversalUndoableCommand>>();
            // Both depths default to 5000. Changing them later affects only stacks created
            // afterwards, because CreateCommandStack reads the depth only when it builds a stack.
            _iMaxRedoDepth = 5000;
            _iMaxUndoDepth = 5000;
        }
        #endregion

        #region ISizableStack
        public int MaxUndoDepth
        {
            get
            {
                return _iMaxUndoDepth;
            }

            set
            {
                // Assigning the current value again raises no PropertyChanged.
                if (_iMaxUndoDepth == value) return;
                _iMaxUndoDepth = value;
                NotifyPropertyChanged("MaxUndoDepth");
            }
        }
        public int MaxRedoDepth
        {
            get
            {
                return _iMaxRedoDepth;
            }

            set
            {
                if (_iMaxRedoDepth == value) return;
                _iMaxRedoDepth = value;
                NotifyPropertyChanged("MaxRedoDepth");
            }
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Gets an instance of the global undo manager.
        /// </summary>
        public static UndoManager GlobalUndoManager
        {
            get
            {
                return _globalUndoManager;
            }
        }

        #endregion

        #region Precondition Methods

        /// <summary>
        /// Returns an undo stack.
        /// </summary>
        /// <returns></returns>
        private ISizableStack<IUniversalUndoableCommand> CreateCommandStack()
        {
            // Undo and redo stacks alike take their cap from MaxRedoDepth when they are created.
            // With the default 5000, the 5001st push drops the oldest command.
            return new SizableStack<IUniversalUndoableCommand> { MaxSize = MaxRedoDepth };
        }

        #endregion

        #region Public Methods

        public bool CanUndo(object sender)
        {
            bool flag = false;
            if (_undoLookup.ContainsKey(sender))
            { flag = _undoLookup[sender].Count > 0; }
            return flag;
        }

        public bool CanRedo(object sender)
        {
            bool flag = false;
            if (_redoLookup.ContainsKey(sender))
            { flag = _redoLookup[sender].Count > 0; }

            return flag;
        }

        /// <summary>
        /// Returns the live stack, newest first, or null when the sender has no redo entry, so
        /// callers must handle null.
        /// </summary>
        public IEnumerable<IUniversalUndoableCommand> RedoStack(object sender)
        {
            if (_redoLookup.ContainsKey(sender))
                return _redoLookup[sender];
            return null;
        }

        /// <summary>
        /// Same contract as RedoStack, for the undo side.
        /// </summary>
        public IEnumerable<IUniversalUndoableCommand> UndoStack(object sender)
        {
            if (_undoLookup.ContainsKey(sender))
                return _undoLookup[sender];
            return null;
        }

        /// <summary>
        /// Undoes every recorded command for the sender, newest first, and moves each one onto the
        /// redo stack.
        /// </summary>
        public void RollBack(object sender)
        {
            while (CanUndo(sender)) Undo(sender);
        }

        public void Undo(object sender)
        {
            if (_undoLookup.TryGetValue(sender, out ISizableStack<IUniversalUndoableCommand> undoStack))
            {
                if (undoStack.Count > 0)
                {
                    ISizableStack<IUniversalUndoableCommand> RedoStack = null;
                    // The type test also rejects a null entry, so a null that was recorded through
                    // AddUndo is discarded without reaching the redo stack.
                    if (undoStack.Pop() is IUniversalUndoableCommand cmd)
                    {

                        if (!_redoLookup.TryGetValue(sender, out RedoStack))
                        {
                            RedoStack = CreateCommandStack();
                            _redoLookup[sender] = RedoStack;
                        }

                        // The command moves to the redo stack before its Undo runs, so if Undo
                        // throws, it is already counted as undone.
                        RedoStack.Push(cmd);
                        cmd.Undo();
                    }
                }
            }
        }

        public void Redo(object sender)
        {
            if (_redoLookup.TryGetValue(sender, out ISizableStack<IUniversalUndoableCommand> redoStack))
            {
                if (redoStack.Count > 0)
                {
                    if (redoStack.Pop() is IUniversalUndoableCommand cmd)
                    {

                        if (!_undoLookup.TryGetValue(sender, out ISizableStack<IUniversalUndoableCommand> undoStack))
                        {
                            undoStack = CreateCommandStack();
                            _undoLookup[sender] = undoStack;
                        }
                        // Likewise, the command moves to the undo stack before Do runs.
                        undoStack.Push(cmd);
                        cmd.Do();
                    }
                }

            }
        }

        /// <summary>
        /// Only records the command and never calls Do, so the caller must perform the action
        /// itself.
        /// </summary>
        public void AddUndo(object sender, IUniversalUndoableCommand pUndo)
        {
            if (!_undoLookup.TryGetValue(sender, out ISizableStack<IUniversalUndoableCommand> undoStack))
            {
                undoStack = CreateCommandStack();
                _undoLookup[sender] = undoStack;
            }

            undoStack.Push(pUndo);

            //After performing an undo, if the user performs a new action, we need to clear the redo stack first
            if (_redoLookup.TryGetValue(sender, out ISizableStack<IUniversalUndoableCommand> redoStack))
            {
                redoStack.Clear();
            }

        }
        /// <summary>
        /// Empties each stack before removing the entries, so a reference obtained earlier from
        /// RedoStack or UndoStack also becomes empty.
        /// </summary>
        public void Clear()
        {
            foreach (var undoStack in _undoLookup.Values)
            { undoStack.Clear(); }
            foreach (var redoStack in _redoLookup.Values)
            { redoStack.Clear(); }

            _undoLookup.Clear();
            _redoLookup.Clear();


        }
        /// <summary>
        /// Forgets one sender's history; afterwards CanUndo and CanRedo return false for it, and
        /// the stack getters return null.
        /// </summary>
        public void Clear(object sender)
        {
            if (_undoLookup.TryGetValue(sender, out ISizableStack<IUniversalUndoableCommand> cmds))
            {
                cmds.Clear();
                _undoLookup.Remove(sender);
            }
            if (_redoLookup.TryGetValue(sender, out cmds))
            {
                cmds.Clear();
                _redoLookup.Remove(sender);
            }
        }
        #endregion

        #region Event Notification Handlers
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void NotifyPropertyChanged(string psPropertyName)
        {
            if (this.PropertyChanged != null)
                this.PropertyChanged(this, new PropertyChangedEventArgs(psPropertyName));
        }
        #endregion

    }
}
