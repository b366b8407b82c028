using System;

namespace Ixravo.Utils.Interfaces
{
    /// <summary>
    /// A value that announces its changes, whatever its type.
    /// </summary>
    public interface INotifiablePrimitive
    {
        object Value { get; set; }
        event EventHandler<ValueChangedEventArgs> ValueChanged;
        event EventHandler<PreviewValueChangedEventArgs> PreviewValueChange;
    }
}
