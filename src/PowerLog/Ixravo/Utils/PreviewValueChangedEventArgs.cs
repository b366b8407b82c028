namespace Ixravo.Utils
{
    /// <summary>
    /// A value change that is about to happen; a handler that sets <see cref="CancelChange"/> keeps the old value.
    /// </summary>
    public class PreviewValueChangedEventArgs : ValueChangedEventArgs
    {
        public PreviewValueChangedEventArgs(object pOld, object pNew)
            : base(pOld, pNew)
        {
        }

        public PreviewValueChangedEventArgs(PreviewValueChangedEventArgs pArgs)
            : base(pArgs)
        {
            CancelChange = pArgs.CancelChange;
        }

        public bool CancelChange { get; set; }
    }
}
