/*
 * Display adapter contract with two calls, Initialize and Reset.
 */
using System.Runtime.CompilerServices;
using System.Windows.Controls;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface ITuneItemDisplayAdapter
    {
        void Initialize();
        void Reset();
    }
}
