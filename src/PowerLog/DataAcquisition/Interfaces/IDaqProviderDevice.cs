/*
 * Provider backed by a device, carrying the device's details and a connection flag, with
 * asynchronous connect and disconnect.
 */
namespace DataAcquisition.Interfaces;

using System;
using System.Threading.Tasks;
using Devices.Common.Interfaces.Devices;

public interface IDaqProviderDevice : IDaqProvider, IDaqActor, IDaqInjectableComponent, IDisposable
{
    IDeviceDetails DeviceDetails { get; set; }

    bool IsConnected { get; set; }

    Task ConnectAsync();

    Task DisconnectAsync();
}
