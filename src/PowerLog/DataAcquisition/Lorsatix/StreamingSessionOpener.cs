/*
 * Prepares Lorsatix streaming. It works out parameter set names from a session's VIN and opens the
 * Lorsatix DAQ channel, primed with the session and the set names.
 */
using System.Collections.Generic;

using Devices.Common.Interfaces.Devices;

using DataAcquisition.Common;
using DataAcquisition.Lorsatix.Message;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Lorsatix.Vin;
using DataAcquisition.Interfaces;
using DataAcquisition.Message;

namespace DataAcquisition.Lorsatix
{
    public class StreamingSessionOpener
    {
        public static List<string> GetSetNamesForConnectedVehicle(IDaqDeviceSession lorsatixRpcSession)
        {
            var vinInfo = VinDecoder.Singleton.GetVinInfo(lorsatixRpcSession.Vin);
            // COMMON and SAE are always present. If the VIN is too short to decode, GetVinInfo
            // returns null, no further names are added, and the result is just these two.
            var setNames = new List<string>()
            {
                VehicleSetNames.COMMON,
                VehicleSetNames.SAE
            };
            setNames.AddRange(VehicleSetNames.GetVehicleSetNamesFromVin(vinInfo));

            return setNames;
        }

        public static IDaqChannel CreateLorsatixStreamingDaqChannel(
              IDataAcquisition daq
            , IDaqDeviceSession lorsatixRpcSession
            , IList<string> pidSetNames
            , bool clearCachedPidSupportData
        )
        {
            var daqChannel = daq.LorsatixChannel();

            // The session message is sent before the set names, which travel in a
            // PidLoaderDetails, the type whose SetNames BitfieldPidLoader requires.
            daqChannel.SendMessage(new LorsatixCommEstablishedMessage(lorsatixRpcSession) {ClearCachedPidSupportData = clearCachedPidSupportData});
            daqChannel.SendMessage(new PidLoaderDetailsMessage { PidLoaderDetails = new PidLoaderDetails { SetNames = pidSetNames } });

            return daqChannel;
        }


    }


}
