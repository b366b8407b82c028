/*
 * Extends the preview value-change arguments with the affected column and element index. From
 * PreviewColumnValueChangedEventArgs it rebuilds the base from OldValue and NewValue and takes the
 * Index. The copy constructor passes the args to the base and keeps Column and Index.
 */
using Calibrations.Interfaces;
using Ixravo.Utils;
using System;
using System.Runtime.CompilerServices;

namespace Calibrations.CalibrationItems.EventArgs
{
    public class PreviewFunctionValueChangedEventArgs : PreviewValueChangedEventArgs
    {
        public PreviewFunctionValueChangedEventArgs(IColumn pColumn, int piIndex, object pOld, object pNew)
            : base(pOld, pNew)
        {
            Column = pColumn;
            Index = piIndex;
        }

        public PreviewFunctionValueChangedEventArgs(IColumn pColumn, PreviewColumnValueChangedEventArgs pArgs)
            : base(pArgs.OldValue, pArgs.NewValue)
        {
            Column = pColumn;
            Index = pArgs.Index;
        }

        public PreviewFunctionValueChangedEventArgs(PreviewFunctionValueChangedEventArgs pArgs)
            : base(pArgs)
        {
            Column = pArgs.Column;
            Index = pArgs.Index;
        }

        public IColumn Column { get; }

        /// <summary>
        /// Private, so it is readable only inside this class, as in the copy constructor.
        /// </summary>
        private int Index { get; }
    }
}
