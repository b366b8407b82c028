using System.Windows.Input;

namespace Ixravo.UI.Utils.Interfaces
{
    /// <summary>
    /// A command of the calibration editor: it can be done, and is described to the user.
    /// </summary>
    public interface IUniversalUICommand : ICommand
    {
        string Description { get; set; }
        void Do();
    }
}
