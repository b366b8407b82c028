/*
 * Extends the value-changed arguments with the column whose element changed and that element's
 * index. From a ColumnValueChangedEventArgs it takes only OldValue, NewValue and Index. The copy
 * constructor keeps Column and Index.
 */
using Calibrations.Interfaces;
using Ixravo.Utils;
using System;

namespace Calibrations.CalibrationItems.EventArgs
{
    public class FunctionValueChangedEventArgs : ValueChangedEventArgs
    {
        public FunctionValueChangedEventArgs(IColumn pColumn, int piIndex, object pOld, object pNew)
            : base(pOld, pNew)
        {
            Column = pColumn;
            Index = piIndex;
        }

        public FunctionValueChangedEventArgs(IColumn pColumn, ColumnValueChangedEventArgs pArgs)
            : base(pArgs.OldValue, pArgs.NewValue)
        {
            Column = pColumn;
            Index = pArgs.Index;
        }

        public FunctionValueChangedEventArgs(FunctionValueChangedEventArgs pArgs)
            : base(pArgs)
        {
            Column = pArgs.Column;
            Index = pArgs.Index;
        }

        public IColumn Column { get; }

        /// <summary>
        /// Private, so only this class can read it, as its copy constructor does.
        /// </summary>
        private int Index { get; }
    }
}
