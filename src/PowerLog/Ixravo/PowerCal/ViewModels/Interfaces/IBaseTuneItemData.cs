/*
 * Minimal contract for tune item data: an Id and a Name, change notification, and disposal.
 */
using System;
using System.ComponentModel;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface IBaseTuneItemData: INotifyPropertyChanged, IDisposable
    {
        string Id { get; }
        string Name { get; }
    }
}
