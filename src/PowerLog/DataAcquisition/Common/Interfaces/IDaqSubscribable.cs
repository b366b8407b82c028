/*
 * Contract for a source that exposes the active DAQ buffer, a cursor and view window as time
 * offsets, date boundaries, and raises DaqSourceChanged plus property-change notifications.
 */
namespace DataAcquisition.Common.Interfaces
{
    using System;
    using System.ComponentModel;

    public interface IDaqSubscribable : INotifyPropertyChanged
    {
        ObservableDaqBuffer ActiveBuffer { get; }

        TimeSpan CursorPosition { get; }

        TimeSpan WindowStart { get; }

        TimeSpan WindowEnd { get; }

        DateTime StartBoundary { get; }

        DateTime EndBoundary { get; }

        DateTime EntireBoundary { get; }

        event EventHandler<DaqSourceChangedEventArgs> DaqSourceChanged;
    }
}
