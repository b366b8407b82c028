/*
 * Extends the value-changed arguments with the index of the changed column element. The second
 * constructor copies an existing args object through the base copy constructor and attaches the
 * index.
 */
using Ixravo.Utils;
using System;

namespace Calibrations.CalibrationItems.EventArgs
{
    public class ColumnValueChangedEventArgs : ValueChangedEventArgs
    {
        public ColumnValueChangedEventArgs(int piIndex, object pOld, object pNew)
            : base(pOld, pNew)
        {
            Index = piIndex;
        }

        public ColumnValueChangedEventArgs(int piIndex, ValueChangedEventArgs pArgs) : base(pArgs)
        {
            Index = piIndex;
        }

        public int Index { get; }
    }
}
