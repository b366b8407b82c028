namespace Ixravo.Utils
{
    /// <summary>
    /// The old and new value of a value that has changed.
    /// </summary>
    public class ValueChangedEventArgs : System.EventArgs
    {
        public ValueChangedEventArgs(object pOld, object pNew)
        {
            OldValue = pOld;
            NewValue = pNew;
        }

        public ValueChangedEventArgs(ValueChangedEventArgs pArgs)
            : this(pArgs.OldValue, pArgs.NewValue)
        {
        }

        public object OldValue { get; }

        public object NewValue { get; }
    }
}
