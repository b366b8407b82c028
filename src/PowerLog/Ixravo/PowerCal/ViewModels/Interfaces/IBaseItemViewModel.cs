/*
 * Base contract for item view models: a name and description, change notification, and disposal.
 */
using System;
using System.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface IBaseItemViewModel: INotifyPropertyChanged, IDisposable
    {
        string Name { get; }
        string Description { get; }
    }
}
