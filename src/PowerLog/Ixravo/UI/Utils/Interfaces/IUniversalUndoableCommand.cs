namespace Ixravo.UI.Utils.Interfaces
{
    /// <summary>
    /// A command that the undo manager can undo and do again.
    /// </summary>
    public interface IUniversalUndoableCommand : IUniversalUICommand
    {
        void Undo();
    }
}
