using System;
using System.Windows.Input;

namespace WindowsCommon
{
    /// <summary>
    /// Shows the wait cursor over the program until it is disposed; the cursor shown before comes back then.
    /// </summary>
    public sealed class WaitCursor : IDisposable
    {
        private readonly Cursor _previous;

        public WaitCursor()
        {
            _previous = Mouse.OverrideCursor;
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public void Dispose()
        {
            Mouse.OverrideCursor = _previous;
        }
    }
}
