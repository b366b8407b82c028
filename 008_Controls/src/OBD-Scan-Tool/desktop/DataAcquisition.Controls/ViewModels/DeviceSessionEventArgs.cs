using System;
using System.ComponentModel;
using DataAcquisition.Common;

namespace DataAcquisition.Controls.ViewModels
{
    /// <summary>
    /// A streaming session is being set up with its buffer; a handler may cancel it.
    /// </summary>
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

    /// <summary>
    /// A device was connected to the vehicle with this VIN.
    /// </summary>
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

    /// <summary>
    /// The user asks to apply a streaming layout.
    /// </summary>
    public class ApplyLayoutEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The user asks to save the streaming layout of the vehicle with this VIN.
    /// </summary>
    public class SaveLayoutEventArgs : EventArgs
    {
        public SaveLayoutEventArgs(string vin)
        {
            Vin = vin;
        }

        public string Vin { get; }
    }
}
