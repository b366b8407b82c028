/*
 * Extends the preview value-change arguments with the index of the column element about to change.
 * The second constructor copies existing preview args through the base and attaches the index.
 */
using Ixravo.Utils;
using System;

namespace Calibrations.CalibrationItems.EventArgs
{
    public class PreviewColumnValueChangedEventArgs : PreviewValueChangedEventArgs
    {
        public PreviewColumnValueChangedEventArgs(int piIndex, object pOld, object pNew)
            : base(pOld, pNew)
        {
            Index = piIndex;
        }

        public PreviewColumnValueChangedEventArgs(int piIndex, PreviewValueChangedEventArgs pArgs) : base(pArgs)
        {
            Index = piIndex;
        }

        public int Index { get; }
    }
}
