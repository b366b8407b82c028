/*
 * Manages one Cerberus device session for the PowerCal view layer: it connects and disconnects,
 * forwards connection-state changes, and works out which vehicle parameters (PIDs) the connected
 * vehicle supports. StartConnection connects and then, in demo mode or at 12 V or more, runs
 * GetVehicleSupportedPids; a null result there disconnects again. GetVehicleSupportedPids reads
 * the VIN, returns an encrypted per-VIN cache file when one exists, and otherwise asks the device,
 * converts the answer through the parameter repository and writes the cache.
 * CheckSupportedPidsAsync looks for repository parameters that the device did not report and asks
 * the device which of them it can read.
 */
using DataAcquisition.Lorsatix.Vin;
using DataLogging.Common.Helpers;
using Devices.Communication.Cerberus.Extensions;
using Devices.Communication.Cerberus.Models;
using Devices.Communication.Cerberus.Models.Pids;
using Devices.Communication.Cerberus.Toolkit;
using PowerCal.Interfaces.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VehicleData.Interfaces;
using VehicleData.Models;
using VehicleDataInteraction;


namespace Ixravo.PowerCal.ViewModels
{
    public class CerberusConnectionViewModel : INotifyPropertyChanged
    {
        private CerberusSession _CerberusConnection;
        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler CerberusConnectionStatusChanged;

        public CerberusSession CerberusConnection
        {
            // Replacing the session detaches the status handler from the old session and
            // disconnects it before the new one is stored and subscribed. Without this, the old
            // session would keep raising CerberusConnectionStatusChanged on this view model.
            set
            {
                if (_CerberusConnection != null)
                {
                    CerberusConnection.PropertyChanged -= FireCereberusConnectionStatusChanged;
                    CerberusConnection.Disconnect();
                }

                _CerberusConnection = value;
                CerberusConnection.PropertyChanged += FireCereberusConnectionStatusChanged;
            }
            get
            {
                return _CerberusConnection;
            }
        }

        public bool ConnectionTaskInProcess { get; set; }
        /// <summary>
        /// Reads the session directly, so it reflects the device state at the moment of the call.
        /// ConnectionTaskInProcess is only a flag that this class sets itself.
        /// </summary>
        public bool IsDeviceConnected => _CerberusConnection.IsConnected;

        public IDialogService DialogService { get; }

        public CerberusConnectionViewModel(IDialogService dialogService)
        {
            DialogService = dialogService;
            CerberusConnection = new CerberusSession();
        }

        /// <summary>
        /// Leaves DialogService unset, so TryGetVehicleInfo has no dialog to show when the vehicle
        /// info read returns null.
        /// </summary>
        public CerberusConnectionViewModel()
        {
            CerberusConnection = new CerberusSession();
        }

        /// <summary>
        /// Returns true when the device connected and, if the PID check ran, it produced a result.
        /// The PID check runs only in demo mode or at 12 V or more. Below 12 V outside demo mode,
        /// the method returns true without reading PIDs.
        /// </summary>
        public bool StartConnection()
        {
            ConnectionTaskInProcess = true;

            var result = CerberusConnection.Connect();

            if (result)
            {
                if (CerberusConnection.GetStatus().DemoMode || IsBatteryVoltageAbove12())
                {
                    if (GetVehicleSupportedPids() == null)
                    {
                        CerberusConnection.Disconnect();
                        result = false;
                    }
                }
            }


            ConnectionTaskInProcess = false;

            return result;
        }

        public void EndConnection()
        {
            ConnectionTaskInProcess = true;

            CerberusConnection.Disconnect();

            ConnectionTaskInProcess = false;
        }

        /// <summary>
        /// Disconnects only when the session reports it is connected.
        /// </summary>
        public void Dispose()
        {
            if (IsDeviceConnected)
            {
                CerberusConnection.Disconnect();
            }
        }
        /// <summary>
        /// Finds parameters that the device did not list for each ECU, asks the device which of
        /// them it supports, and marks those. Any exception yields null.
        /// </summary>
        public async Task<SupportedPids> CheckSupportedPidsAsync()
        {
            SupportedPids supportedPids = null;

            try
            {
                // Only repository parameters whose ReadType is PID or DMR are considered as
                // candidates.
                var supportedPidTypes = new HashSet<String>() { "PID", "DMR" };
                var vehiclePids = CerberusConnection.GetSupportedPids();
                var vehicleInfo = CerberusConnection.GetVehicleInfo();
                var setNames = await Task.Run(() => GetSupportedPidsSetNames(vehiclePids.GetAllECUPids(), vehicleInfo));
                var parameterInfoByModule = new VehicleDataInteraction
                    .ParameterRepository()
                    .AllParameters(setNames).Where(x => supportedPidTypes.Contains(x.ReadType))
                    .GroupBy(x => x.ModuleName);

                var missingCerberusPids = new List<PidInfo>();
                List<ECUPids> ecuPidsSupport = new List<ECUPids>();

                // Example: the device lists address 0x10 for module M, and the repository holds
                // 0x10, 0x20 and 0x30 for M. Then 0x20 and 0x30 become candidates. Every ECU gets
                // an ECUPids entry, and that list is empty when ecu.Pids is null.
                foreach (var ecu in vehiclePids.ECUs)
                {
                    var ecuPidsCombined = new List<PidInfo>();
                    if (ecu.Pids != null)
                    {
                        // Keys are addresses cast to long so they compare with ParamAddr. Two PIDs
                        // with the same address in one ECU make ToDictionary throw, and the catch
                        // turns that into a null result.
                        var ecuPids = ecu.Pids.ToDictionary(x => (long)x.Address);
                        var ecuModules = ecu.Pids.Select(x => x.Module).Distinct();
                        foreach (var module in ecuModules)
                        {
                            var moduleParams = parameterInfoByModule.FirstOrDefault(x => x.Key == module);
                            var supportedModuleParams = moduleParams?.Where(x => !ecuPids.ContainsKey(x.ParamAddr.Value));
                            if (supportedModuleParams != null)
                            {
                                var evps = supportedModuleParams.Select(x => new PidInfo()
                                {
                                    Id = (ulong)x.ParamAddr.Value,
                                    SetName = x.SetName,
                                    Module = x.ModuleName,
                                });
                                ecuPidsCombined.AddRange(evps);
                            }
                        }
                    }

                    ecuPidsSupport.Add(new ECUPids()
                    {
                        Acronym = ecu.Acronym,
                        ID = ecu.ID,
                        Pids = ecuPidsCombined,
                    });
                    missingCerberusPids.AddRange(ecuPidsCombined);
                }

                // Candidates start as unsupported. With no candidates the conversion returns null,
                // and the method then ends up returning null.
                SupportedPids tempSupportedPids = await Task.Run(() => ConvertToSupportedPids(missingCerberusPids, false));

                var vehiclePidsSupport = new VehiclePids() { ECUs = ecuPidsSupport };
                // The device edits vehiclePidsSupport in place, through ref, so that it lists the
                // candidates it accepts.
                await Task.Run(() => CerberusConnection.CheckPidsSupport(ref vehiclePidsSupport));
                var supportedPidsCallResult = vehiclePidsSupport.GetAllECUPids();
                for (int i = 0; i < supportedPidsCallResult.Count; ++i)
                {
                    // A candidate is marked supported only when both its address and its set name
                    // match an entry returned by the device.
                    var found = tempSupportedPids.Pids.FirstOrDefault(x => x.Address == supportedPidsCallResult[i].Address && x.SetName == supportedPidsCallResult[i].SetName);
                    if (found != null)
                    {
                        found.IsSupported = true;
                    }
                }

                supportedPids = tempSupportedPids;
            }
            catch (Exception)
            {
            }
            return supportedPids;
        }

        /// <summary>
        /// The cache is keyed by VIN, and passing false skips it so the device is always queried.
        /// Exceptions, including a failed cache read, are swallowed and give null.
        /// </summary>
        public SupportedPids GetVehicleSupportedPids(bool checkSavedVins = true)
        {
            SupportedPids supportedPids = null;

            try
            {
                var vehicleInfo = TryGetVehicleInfo();
                // A null here means no vehicle info after the user declined to retry, or in demo
                // mode.
                if (vehicleInfo == null) return null;
                if (checkSavedVins)
                {
                    supportedPids = GetSavedSupportedPids(vehicleInfo.Vin);
                }

                if (supportedPids == null)
                {
                    VehiclePids vehiclePids = CerberusConnection.GetSupportedPids();
                    // The cache is written under the VIN the device reports with the PID list.
                    // That VIN is not necessarily the one read in TryGetVehicleInfo.
                    if (vehiclePids != null && !string.IsNullOrEmpty(vehiclePids.Vin))
                    {
                        supportedPids = ConvertToSupportedPids(vehiclePids.GetAllPids());
                        // An empty device PID list converts to null, so nothing is cached and null
                        // is returned.
                        if (supportedPids?.Pids != null)
                        {
                            SaveSupportedPids(vehiclePids.Vin, supportedPids);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            return supportedPids;
        }

        /// <summary>
        /// Only IsConnected changes are forwarded. The original event args are passed on, with this
        /// view model as the sender.
        /// </summary>
        private void FireCereberusConnectionStatusChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(CerberusSession.IsConnected))
            {
                CerberusConnectionStatusChanged?.Invoke(this, e);
            }
        }

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            // A null property name raises no event.
            if (propertyName != null)
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The comparison is &gt;= 12.0, so 12.0 V passes and 11.9 V fails.
        /// </summary>
        private bool IsBatteryVoltageAbove12()
        {
            if (CerberusConnection.GetStatus().Battery.BatteryVolt >= 12.0)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Retries for as long as the read returns null outside demo mode and the user confirms the
        /// prompt. Declining the prompt returns null. In demo mode the first result is returned,
        /// even when it is null, and no prompt is shown.
        /// </summary>
        private VehicleInfo TryGetVehicleInfo()
        {
            var doAgain = true;
            VehicleInfo vehicleInfo = null;
            while (doAgain)
            {
                vehicleInfo = CerberusConnection.GetVehicleInfo();
                if (vehicleInfo == null && !CerberusConnection.GetStatus().DemoMode)
                {
                    doAgain = DialogService.ConfirmActionDialog("Please double check physical connection with the vehicle and ensure Ignition Switch is in the RUN position", "Please Turn Key ON");
                }
                else
                {
                    doAgain = false;
                }
            }
            return vehicleInfo;
        }

        /// <summary>
        /// Collects the set names to query: SAE first, then the sets derived from the decoded VIN,
        /// the controller sets when there are ECUs, the tuned calibration prefixes, and the set
        /// names of the device's own PIDs. Duplicates are removed.
        /// </summary>
        private IEnumerable<string> GetSupportedPidsSetNames(IEnumerable<PidInfo> vehiclePids, VehicleInfo vehicleInfo)
        {
            var supportedPidsSetNames = new List<string>() { DataAcquisition.Lorsatix.Vin.VehicleSetNames.SAE };
            var vinDescription = VinDecoder.Singleton.GetVinInfo(vehicleInfo.Vin);
            supportedPidsSetNames.AddRange(DataAcquisition.Lorsatix.Vin.VehicleSetNames.GetVehicleSetNamesFromVin(vinDescription));
            if (vehicleInfo.ECU != null && vehicleInfo.ECU.Any())
            {
                supportedPidsSetNames.AddRange(DataAcquisition.Lorsatix.Vin.VehicleSetNames.GetVehicleControllersSetNames(vehicleInfo.ECU, vinDescription));
            }
            var tunedCalIds = vehicleInfo.ECU?.Select(m => m.TunedCalId).ToList();

            if (tunedCalIds != null)
            {
                foreach (var tunedCalId in tunedCalIds)
                {
                    // Only the first five characters are used, so "ABCDE123" adds "ABCDE" and any
                    // ID shorter than five characters is skipped.
                    if (!string.IsNullOrEmpty(tunedCalId) && tunedCalId.Length >= 5)
                    {
                        supportedPidsSetNames.Add(tunedCalId.Substring(0, 5));
                    }
                }
            }

            supportedPidsSetNames.AddRange(vehiclePids.Select(x => x.SetName));

            return supportedPidsSetNames.Distinct();
        }

        /// <summary>
        /// Builds one SupportedPid per input PID, in input order, and every entry gets the same
        /// IsSupported value. An empty list returns null.
        /// </summary>
        private SupportedPids ConvertToSupportedPids(List<PidInfo> pids, bool isSupported = true)
        {
            // The display name falls back from Acronym to AltAcronym to Description, skipping
            // blank values.
            string extractName(ParameterInfo paramInfo)
            {
                var name = !String.IsNullOrWhiteSpace(paramInfo.Acronym) ? paramInfo.Acronym : paramInfo.AltAcronym;
                if (String.IsNullOrWhiteSpace(name))
                {
                    return paramInfo.Description;
                }
                return name;
            }

            SupportedPids supportedPids = null;
            if (pids.Any())
            {
                var setNames = pids.Select(x => x.SetName).Distinct();
                var eids = pids.Select(x => (long)x.Address);
                IParameterRepository parameterRepository = new ParameterRepository();
                // One repository query covers all the addresses and set names at once. The result
                // can therefore hold address/set combinations that were not requested, and the
                // per-PID match below filters them out.
                var result = parameterRepository.Parameters(eids, setNames);

                var supportedPidList = new List<SupportedPid>();
                for (int i = 0; i < pids.Count; ++i)
                {
                    var paramInfo = result.FirstOrDefault(x => x.ParamAddr == (long)pids[i].Address.Value && x.SetName == pids[i].SetName);
                    SupportedPid supportedPid;
                    if (paramInfo != null)
                    {
                        // Repository values take precedence over the device's values, except the
                        // identifier, where the device-supplied Name is used first.
                        supportedPid = new SupportedPid()
                        {
                            Address = paramInfo.ParamAddr.HasValue ? (ulong)paramInfo.ParamAddr.Value : pids[i].Address.Value,
                            Identifier = pids[i].Name ?? extractName(paramInfo),
                            SetName = paramInfo.SetName ?? pids[i].SetName,
                            Module = paramInfo.ModuleName ?? pids[i].Module,
                            PidType = paramInfo.ReadType ?? pids[i].PidType,
                            IsSupported = isSupported,
                        };
                    }
                    else
                    {
                        // A PID that has no repository match keeps the device's own data.
                        supportedPid = new SupportedPid()
                        {
                            Address = pids[i].Address.Value,
                            Module = pids[i].Module,
                            Identifier = pids[i].Name,
                            SetName = pids[i].SetName,
                            PidType = pids[i].PidType,
                            IsSupported = isSupported,
                        };
                    }
                    supportedPidList.Add(supportedPid);
                }

                var dbVersion = parameterRepository.GetVersion().REV_NAME;

                supportedPids = new SupportedPids
                {
                    DatabaseVersion = dbVersion ?? "0.0",
                    Pids = supportedPidList
                };
            }

            return supportedPids;
        }

        private void SaveSupportedPids(string vin, SupportedPids cerberusSupportedPids)
        {
            // The encryptor used here must match the decryptor in GetSavedSupportedPids, or the
            // cache cannot be read back.
            SupportedPidsSerializer.SerializeToFile(LocateFullPathToSupportedPidCache(vin), cerberusSupportedPids, Utils.Crypto.CreateEncryptor());
        }

        private SupportedPids GetSavedSupportedPids(string vin)
        {
            var cacheFile = LocateFullPathToSupportedPidCache(vin);

            // A missing cache file means a cache miss. A file that cannot be read throws, and the
            // caller's catch handles that.
            if (!File.Exists(cacheFile))
            {
                return null;
            }

            return SupportedPidsSerializer.DeSerializeFromFile(cacheFile, Utils.Crypto.CreateDecryptor());
        }

        /// <summary>
        /// The path is CommonApplicationData, then the configured PidSupportedCacheFileLocation,
        /// then "Cerberus", then the trimmed VIN followed by ".pcal". If the setting is absent it
        /// comes back null and Path.Combine throws.
        /// </summary>
        private string LocateFullPathToSupportedPidCache(string vin)
        {
            var cacheFileName = vin.Trim() + ".pcal";
            var root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            var relativePath = System.Configuration.ConfigurationManager.AppSettings["PidSupportedCacheFileLocation"];

            var fullPath = Path.Combine(root, relativePath, "Cerberus");
            // The directory is created on every lookup, so that both saving and reading can assume
            // it exists. CreateDirectory does nothing when the directory is already there.
            Directory.CreateDirectory(fullPath);
            return Path.Combine(fullPath, cacheFileName);
        }

    }


}
