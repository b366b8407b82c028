using System;
using System.ComponentModel;
using DataAcquisition.Common;

namespace DataAcquisition.Controls.ViewModels
{
    /// <summary>A streaming session was set up with a new buffer; a handler may cancel it.</summary>
    public class StreamingSessionStartedEventArgs : CancelEventArgs
    {
        public StreamingSessionStartedEventArgs(ObservableDaqBuffer observableDaqBuffer, string sessionName, string vin)
        {
            ObservableDaqBuffer = observableDaqBuffer;
            SessionName = sessionName;
            Vin = vin;
        }

        public ObservableDaqBuffer ObservableDaqBuffer { get; }
        public string SessionName { get; }
        public string Vin { get; }
    }

    public class DeviceConnectedEventArgs : EventArgs
    {
        public DeviceConnectedEventArgs(string vin)
        {
            Vin = vin;
        }

        public string Vin { get; }
    }

    public class DeviceDisconnectedEventArgs : EventArgs
    {
    }

    public class ApplyLayoutEventArgs : EventArgs
    {
    }

    public class SaveLayoutEventArgs : EventArgs
    {
        public SaveLayoutEventArgs(string vin)
        {
            Vin = vin;
        }

        public string Vin { get; }
    }
}
