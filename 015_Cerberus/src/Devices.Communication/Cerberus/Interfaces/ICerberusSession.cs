using Devices.Common.Interfaces.Devices;
using Devices.Communication.Cerberus.Models;
using Devices.Communication.Cerberus.Models.EAS;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Devices.Communication.Cerberus.Interfaces
{
    public interface ICerberusSession : IDaqDeviceSession
    {
        bool IsConnected { get; }

        event PropertyChangedEventHandler PropertyChanged;

        void CheckPidsSupport(ref VehiclePids vehiclePids);
        bool Connect();
        void Disconnect();
        void UpdateEASPid(EASPid pid);
        VehiclePids GetSupportedPids();
        Task<VehiclePids> GetSupportedPidsAsync();
        IEnumerable<EASDevice> GetEASModules();
        IEnumerable<EASMapSet> GetEASMapSets();
        VehicleInfo GetVehicleInfo();
    }
}
