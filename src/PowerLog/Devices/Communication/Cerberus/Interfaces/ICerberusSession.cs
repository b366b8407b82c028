/*
 * Declares the Cerberus device session contract: connecting and disconnecting, querying supported
 * PIDs, vehicle info, EAS modules and map sets, updating an EAS PID, and streaming values for
 * chosen PID addresses as an observable of data messages.
 */
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Communication.Cerberus.Models;
using Devices.Communication.Cerberus.Models.EAS;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Devices.Communication.Cerberus.Interfaces
{
    public interface ICerberusSession : IDaqDeviceSession
    {
        bool IsConnected { get; }

        event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The PID set is passed by reference, so an implementation may replace the caller's
        /// instance rather than only change its contents.
        /// </summary>
        void CheckPidsSupport(ref Models.VehiclePids vehiclePids);
        bool Connect();
        void Disconnect();
        void UpdateEASPid(Models.EAS.EASPid pid);
        Models.VehiclePids GetSupportedPids();
        Task<Models.VehiclePids> GetSupportedPidsAsync();
        IEnumerable<EASDevice> GetEASModules();
        IEnumerable<EASMapSet> GetEASMapSets();
        Models.VehicleInfo GetVehicleInfo();
        IObservable<IDataMessage> StartStreamingPidData(IEnumerable<uint> pidAddresses);
    }
}
