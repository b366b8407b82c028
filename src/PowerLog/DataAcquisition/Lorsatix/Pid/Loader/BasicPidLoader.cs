/*
 * Builds LorsatixPid objects from parameter repository rows, either for named sets given in
 * PidLoaderDetails or for the parameters recorded in a data log file given in LogPidLoaderDetails,
 * and appends them to a copy of the caller's pid list. The repository path passes the set names
 * straight to the repository. The log path first stores the log header as vehicle metadata and
 * derives set names from the model year, part, calibration ids and external sets. It then fetches
 * parameter infos plus the calculated children of packed parameters and builds plain, packed host
 * and derived child pids per controller module, followed by analog pids.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using DataAcquisition.Common;
using DataAcquisition.Lorsatix.Exceptions;
using DataAcquisition.Lorsatix.Pid.Metadata;
using DataAcquisition.Lorsatix.Vin;
using DataAcquisition.Interfaces;
using Serilog;
using VehicleData.Interfaces;
using VehicleData.Models;
using DataLogging.Lorsatix;
using static DataLogging.Lorsatix.VehicleIdent;

namespace DataAcquisition.Lorsatix.Pid.Loader
{
    /// <summary>
    /// Exported as a shared MEF part, so one instance, together with its LorsatixVehicleMetadata,
    /// serves every importer and persists between loads.
    /// </summary>
    [Export(typeof(IPidLoader))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class BasicPidLoader : IPidLoader
    {
        [Import]
        protected IParameterRepository ParameterRepository { get; set; }

        /// <summary>
        /// ConstructPid stamps this onto every ParameterInfo as its Provider.
        /// </summary>
        public string DaqActorOwner => Common.DataAcquisitionActorNames.LorsatixProvider;

        public bool IsStale { get; private set; }

        /// <summary>
        /// The null-conditional chain yields null when the repository is not imported or returns no
        /// version.
        /// </summary>
        public string DiagsDbVersion => ParameterRepository?.GetVersion()?.REV_NAME;

        /// <summary>
        /// Holds the last metadata seen and is attached to each pid built while it is set;
        /// PidLoaderDetails replaces it only when its Metadata is non-null, and the log path always
        /// replaces it.
        /// </summary>
        private LorsatixMetadata LorsatixVehicleMetadata { get; set; }

        /// <summary>
        /// Returns a new list holding the incoming pids (none when null) followed by the loaded
        /// pids, and details of any other type return that copy unchanged. ArgumentException from
        /// pid construction is logged and skipped, but other exceptions, such as an unmatched
        /// analog input, escape and discard the whole load.
        /// </summary>
        public IEnumerable<IPid> LoadOrSupplementPids<T>(T loadDetails, IEnumerable<IPid> pids)
        {
            var pidList = pids != null ? pids.ToList() : null;
            if (pidList == null)
            {
                pidList = new List<IPid>();
            }
            var lorsatixPids = new List<LorsatixPid>();
            if (loadDetails is PidLoaderDetails)
            {
                var lorsatixPidLoaderDetails = loadDetails as PidLoaderDetails;

                var setNames = lorsatixPidLoaderDetails?.SetNames;

                // Only null is rejected; an empty list is passed on to the repository.
                if (setNames == null)
                {
                    throw new LorsatixPidLoaderException("The SetName is null or whitespace");
                }

                // A null Metadata keeps whatever metadata the previous call left on this shared
                // instance.
                if (lorsatixPidLoaderDetails.Metadata != null)
                {
                    LorsatixVehicleMetadata = lorsatixPidLoaderDetails.Metadata;
                }

                lorsatixPids.AddRange(LoadDatabasePids(setNames));
            }
            else if (loadDetails is LogPidLoaderDetails)
            {
                LogPidLoaderDetails logPidLoaderDetails = loadDetails as LogPidLoaderDetails;
                // This must run before the analog load, because it sets LorsatixVehicleMetadata,
                // which the analog pids pick up.
                lorsatixPids.AddRange(LoadDatabasePidsFromLog(logPidLoaderDetails.LogFile));
                lorsatixPids.AddRange(LoadAnalogPidsFromLog(logPidLoaderDetails.LogFile));
            }

            pidList.AddRange(lorsatixPids);
            return pidList;
        }

        /// <summary>
        /// Load the PIDs of the given sets from the parameter repository.
        /// </summary>
        /// <param name="setNames">keys in the database for PIDs.</param>
        /// <returns>IEnumerable<LorsatixPid> of pids.</returns>
        private IEnumerable<LorsatixPid> LoadDatabasePids(IEnumerable<string> setNames)
        {
            var pids = new List<LorsatixPid>();
            // Rows with a HostParamAddr get the packed resolver, which reads HostPid only when it
            // is invoked. A row whose construction throws ArgumentException is logged and skipped;
            // any other exception ends the loop and propagates.
            foreach (var parameter in ParameterRepository.AllParameters(setNames))
            {
                try
                {
                    var lorsatixPid = ConstructPid(parameter);
                    if (lorsatixPid.HostParamAddr != null) AttachPackedResolver(lorsatixPid);

                    pids.Add(lorsatixPid);
                }
                catch (ArgumentException e)
                {
                    Log.Warning(e, $"Failed to construct PID with {parameter?.ParamAddr} and {parameter?.SetName} due to {e.Message}");
                    continue;
                }
            }
            return pids;
        }

        private IEnumerable<LorsatixPid> LoadDatabasePidsFromLog(LorsatixDataLogFile logFile)
        {
            var pids = new List<LorsatixPid>();

            //Update LorsatixVehicleMetadata
            LorsatixVehicleMetadata = CreateLorsatixMetadata(logFile);

            // Enumerated, numeric, packed and scalar parameters are taken here, and analog ones go
            // to LoadAnalogPidsFromLog. The query is deferred, so each later use re-runs the
            // filter.
            var logParameters =
                logFile.Parameters.Where(
                    p =>
                        p.Type == Enums.ParameterType.Enumerated
                        || p.Type == Enums.ParameterType.Numeric
                        || p.Type == Enums.ParameterType.Packed
                        || p.Type == Enums.ParameterType.Scalar);

            if (logParameters.Any())
            {
                // Set names are derived only when some parameter has an address, so a log of
                // address-less parameters never needs a parseable model year.
                var setNames = logParameters.Any(p => p.Address != null) ? GetSetNames(logFile).ToList() : new List<string>();

                // Address is nullable, so null addresses are filtered out before the cast to long.
                var paramIds = logParameters.Where(x => x.Address != null).Select(x => (long)x.Address);

                var paramInfos = LoadAndSupplementParamInfos(paramIds, setNames);

                // Grouping by ControllerModule limits the packed-child check in
                // ConstructPackedParameters to log parameters of the same module, while paramInfos
                // is the same for every group.
                var ModuleGroupedParameters = logParameters.GroupBy(logParam => logParam.ControllerModule).ToList();

                foreach (var ecmParams in ModuleGroupedParameters)
                {
                    var ecmLogParams = ecmParams.ToList();

                    // Packed infos are excluded here so that packed hosts are built only by
                    // ConstructPackedParameters, along with their derived children.
                    pids.AddRange(ConstructBasicParameters(
                        paramInfos.Where(paramInfo => paramInfo.GetPidType() != LorsatixPidType.PACKED),
                        ecmLogParams));

                    pids.AddRange(ConstructPackedParameters(paramInfos, ecmLogParams));
                }
            }

            // Distinct drops repeats across module groups using LorsatixPid's equality.
            return pids.Distinct();
        }

        /// <summary>
        /// Returns one ParameterInfo per ParameterId, starting with the regular rows and then
        /// adding the calculated children of every packed row. A later row with the same id
        /// replaces the earlier one.
        /// </summary>
        private IEnumerable<ParameterInfo> LoadAndSupplementParamInfos(IEnumerable<long> parameterIds, List<string> setNames)
        {
            // build dictionary indexed by parameter id, start with the regular parameters
            var paramInfoMap = new Dictionary<long, ParameterInfo>();

            foreach (var paramInfo in ParameterRepository.Parameters(parameterIds, setNames))
            {
                paramInfoMap[paramInfo.ParameterId] = paramInfo;
            }

            // filter out packed pids and pull their host pids
            var calculatedPidIds = paramInfoMap
                .Where(paramInfo => paramInfo.Value.GetPidType() == LorsatixPidType.PACKED)
                .Select(param => param.Value.ParamAddr.Value);

            if (calculatedPidIds.Any())
            {
                // get parameters for host pids and add to the dictionary
                foreach (var paramInfo in ParameterRepository.GetCalculatedParameters(calculatedPidIds, setNames))
                {
                    paramInfoMap[paramInfo.ParameterId] = paramInfo;
                }
            }

            return paramInfoMap.Values;
        }

        private IEnumerable<LorsatixPid> LoadAnalogPidsFromLog(LorsatixDataLogFile LogFile)
        {
            var pids = new List<LorsatixPid>();

            // Each analog log parameter is paired with the analog input whose index maps, through
            // ParamAddress.AnalogIndexToAddress, to the parameter's AnalogInput value.
            foreach (var analogParam in LogFile.Parameters.Where(i => i.Type == Enums.ParameterType.Analog))
            {
                var analogInput = LogFile.AnalogInputs.FirstOrDefault(i => (long)ParamAddress.AnalogIndexToAddress(i.Index) == analogParam.AnalogInput);
                if (analogInput == null)
                {
                    // A missing input aborts the whole load instead of skipping this parameter.
                    throw new Exception($"Analog parameter address {analogParam.Address} doesn't have a matching analog_input record");
                }

                // The info is built from the analog input record rather than from the repository,
                // with its address rebuilt from the input index.
                var paramInfo = new ParameterInfo()
                {
                    ParamAddr = ParamAddress.AnalogIndexToAddress(analogInput.Index),
                    ModuleSection = "Analog",
                    ModuleName = "Analog",
                    ReadType = "Analog",
                    Name = analogInput.Name,
                    DefaultUnits = analogInput.Units,
                    Size = analogParam.ValueSize
                };

                var low = double.MinValue;
                // The low and high bounds are parsed with the current culture, and an unparseable
                // value throws.
                if (!double.TryParse(analogInput.Low, out low))
                {
                    throw new ArgumentException("Unable to parse analog_input/low value as a double");
                }

                var high = double.MaxValue;
                if (!double.TryParse(analogInput.High, out high))
                {
                    throw new ArgumentException("Unable to parse analog_input/high value as a double");
                }

                var pid = new LorsatixAnalogPid(paramInfo, analogParam, low, high);
                pid.Channel = analogInput.Channel;

                // Analog pids receive the vehicle metadata but not the bitfield metadata that
                // ConstructPid adds.
                if (LorsatixVehicleMetadata != null)
                {
                    pid.Metadata.Add(LorsatixVehicleMetadata);
                }

                pids.Add(pid);
            }

            return pids;
        }

        private IEnumerable<LorsatixPid> ConstructBasicParameters(IEnumerable<ParameterInfo> parameterInfos, IEnumerable<LorsatixLogParameter> logParameters)
        {
            var pids = new List<LorsatixPid>();
            // An address-less log parameter gets an info holding only its name. An addressed one
            // takes the first info with the same ParamAddr, and one with no match is skipped
            // without a warning.
            foreach (var logParameter in logParameters)
            {
                var parameterInfo = logParameter.Address == null ? new ParameterInfo { Name = logParameter.Name } : parameterInfos
                    .FirstOrDefault(paramInfo =>
                        paramInfo.ParamAddr == logParameter.Address);
                try
                {
                    if (parameterInfo != null)
                    {
                        pids.Add(ConstructPid(parameterInfo, logParameter));
                    }
                }
                catch (ArgumentException e)
                {
                    Log.Warning(e, $"Failed to construct PID with {parameterInfo?.ParamAddr} and {parameterInfo?.SetName} due to {e.Message}");
                    continue;
                }
            }

            return pids;
        }

        /// <summary>
        /// For each log parameter that is a packed host, this builds the host pid. Unless one of
        /// the host's calculated children is logged in its own right, it then builds each child
        /// from the host's log parameter and links the child to the host.
        /// </summary>
        private IEnumerable<LorsatixPid> ConstructPackedParameters(IEnumerable<ParameterInfo> parameterInfos, IEnumerable<LorsatixLogParameter> logParameters)
        {
            var pids = new List<LorsatixPid>();

            // Filter the parameters by those that are packed
            var hostParameterInfos = parameterInfos.Where(paramInfo => paramInfo.GetPidType() == LorsatixPidType.PACKED);

            // Filter the logParameters by those that are packed parameters
            // this gets us the host packed parameter
            foreach (var hostLogParameter in logParameters
                .Where(logParam => hostParameterInfos.Any(paramInfo => paramInfo.ParamAddr == logParam.Address)))
            {
                // Get the packed param info
                var hostParameterInfo = parameterInfos
                    .Where(paramInfo => paramInfo.ParamAddr == hostLogParameter.Address)
                    .FirstOrDefault();

                LorsatixPid lorsatixPid;

                try
                {
                    // If the host fails, its children are skipped too, since each child needs it
                    // as HostPid.
                    lorsatixPid = ConstructPid(hostParameterInfo, hostLogParameter);
                    pids.Add(lorsatixPid);
                }
                catch (ArgumentException e)
                {
                    Log.Warning(e, $"Failed to construct PID with {hostParameterInfo?.ParamAddr} and {hostParameterInfo?.SetName} due to {e.Message}");
                    continue;
                }

                // Get the packed calculated param
                var calcParamInfos = parameterInfos
                    .Where(param => param.HostParamAddr == hostLogParameter.Address);

                // If even one child appears among this module's log parameters, none are derived
                // here, and those logged children are built by ConstructBasicParameters instead.
                if (!logParameters.Any(logParam => calcParamInfos.Any(paramInfo => paramInfo.ParamAddr == logParam.Address)))
                {
                    foreach (var calcParamInfo in calcParamInfos)
                    {
                        LorsatixPid calcLorsatixPid;

                        try
                        {
                            calcLorsatixPid = ConstructPid(calcParamInfo, hostLogParameter);
                            // HostPid must be set before the resolver runs, because the resolver
                            // reads the host's Size.
                            calcLorsatixPid.HostPid = lorsatixPid;
                            AttachPackedResolver(calcLorsatixPid);
                            pids.Add(calcLorsatixPid);
                        }
                        catch (ArgumentException e)
                        {
                            Log.Warning(e, $"Failed to construct PID with {calcParamInfo?.ParamAddr} and {calcParamInfo?.SetName} due to {e.Message}");
                            continue;
                        }
                    }
                }

            }

            return pids;
        }

        private LorsatixPid ConstructPid(ParameterInfo parameterInfo, LorsatixLogParameter logParameter = null)
        {
            // This mutates the caller's ParameterInfo. Packed rows become a plain LorsatixPid,
            // enumerated rows a LorsatixEnumPid, and every other type a LorsatixScalarPid, and
            // constructor ArgumentExceptions propagate to callers that log and skip.
            parameterInfo.Provider = DaqActorOwner;
            LorsatixPid lorsatixPid;
            switch(parameterInfo.GetPidType())
            {
                case LorsatixPidType.PACKED:
                    lorsatixPid = new LorsatixPid(parameterInfo, logParameter);
                    break;
                case LorsatixPidType.ENUMERATED:
                    lorsatixPid = new LorsatixEnumPid(parameterInfo, logParameter, false);
                    break;
                default:
                    lorsatixPid = new LorsatixScalarPid(parameterInfo, logParameter, false);
                    break;
            }

            if (LorsatixVehicleMetadata != null)
            {
                // The same metadata object is added to every pid built while it is set.
                lorsatixPid.Metadata.Add(LorsatixVehicleMetadata);
            }
            if (ParameterInfo.GetParameterQuantityType(parameterInfo) == ParameterInfo.ParameterQuantityType.BITFIELD)
            {
                lorsatixPid.Metadata.Add(new BitfieldSourcePidMetadata());
            }
            return lorsatixPid;
        }

        /// <summary>
        /// Builds the set names for a log: up to four from GetSetName using the model year and the
        /// part's eEcu, then five-character calibration prefixes, external sets and COMMON.
        /// Duplicates are not removed.
        /// </summary>
        private List<string> GetSetNames(LorsatixDataLogFile LogFile)
        {

            double year;
            // A non-numeric Year throws, which ends the log load.
            if (!double.TryParse(LogFile.Year, out year))
            {
                throw new Exception($"Cannot parse vehicle model year from {LogFile}");
            }

            var pi = LookupPartInfo(LogFile.VehiclePart);
            if (pi == null)
            {
                pi = LookupPartInfo("7191"); // TPIP as catch-all
            }

            // Indices 0 to 3 each yield one candidate, and null or empty results are dropped.
            var setNames = Enumerable.Range(0, 4)
                            .Aggregate(new List<string>(), (a, c) => { a.Add(GetSetName(c, pi.eEcu, year)); return a; })
                            .Where(i => !string.IsNullOrEmpty(i)).ToList<string>();

            var calibrationIds = LogFile.Controllers.SelectMany((m) => m.CalibrationIds).ToList();
            // Logs can have CAL embedded in controller section that neesd to be added
            if (!string.IsNullOrWhiteSpace(LogFile.CalId) && !calibrationIds.Contains(LogFile.CalId) && LogFile.CalId.Length >= 5)
            {
                setNames.Add(LogFile.CalId.Substring(0, 5));
            }
            // Newer logs have a calibrationids section. Using this to pull unique cal IDs
            foreach (string calId in calibrationIds)
            {
                if(string.IsNullOrEmpty(calId))
                    continue;

                // Set names ignore version, we only use first five chars
                if(calId.Length >= 5)
                    setNames.Add(calId.Substring(0, 5));
            }

            // External set names from the repository come after the ones derived from the log.
            var externalSetNames = ParameterRepository.GetExternalSetNames();

            if (externalSetNames.Count() > 0)
            {
                setNames.AddRange(externalSetNames);
            }

            // COMMON is appended last on every path, so the common set is always queried.
            setNames.Add(VehicleSetNames.COMMON);

            var setNameArray = setNames.ToArray();

            if (setNameArray == null || setNameArray.Length == 0)
            {
                throw new Exception("LogPidLoaderDetails is not valid");
            }

            return setNames;
        }

        private void AttachPackedResolver(LorsatixPid lorsatixPid)
        {
            // The resolver extracts the child's bits from the host's raw value, with Packed
            // counting bits from the most significant end of the host and PackedSize giving the
            // field width. For example, a 2-byte host with PackedSize 4 and Packed 3 gives a shift
            // of 16 - 4 - 3 = 9 and then a mask of 15.
            lorsatixPid.ResolveCalculatedFromPackedSample =
                                hostParamValue =>
                                {
                                    var value = (long)hostParamValue;
                                    // HostPid, its Size, PackedSize and Packed must all be set
                                    // when the resolver runs, because .Value on a null throws
                                    // InvalidOperationException.
                                    var shift = lorsatixPid.HostPid.Size.Value * 8
                                        - lorsatixPid.PackedSize.Value
                                        - lorsatixPid.Packed.Value;
                                    // Right shift on a long is arithmetic, so a negative value
                                    // keeps its sign bits until it is masked.
                                    value = value >> (int)shift;

                                    // With PackedSize 0 no mask is applied, and the shifted value
                                    // is returned whole.
                                    if (lorsatixPid.PackedSize.Value != 0)
                                    {
                                        var mask = 0;
                                        // Builds a mask of PackedSize low bits; for example, 4
                                        // gives 15.
                                        for (var bit = 0; bit < lorsatixPid.PackedSize; bit++)
                                        {
                                            mask |= 1 << bit;
                                        }
                                        value &= mask;
                                    }

                                    return value;
                                };
        }

        /// <summary>
        /// Create build metadata
        /// </summary>
        private LorsatixMetadata CreateLorsatixMetadata(LorsatixDataLogFile logFile)
        {
            // Copies the log header fields into a new metadata object, which
            // LoadDatabasePidsFromLog stores and later pids share.
            return new LorsatixMetadata()
            {
                PredVersion = logFile.PredVersion,
                Id = logFile.Id,
                Type = logFile.Type,
                Part = logFile.Part,
                Name = logFile.Name,
                Date = logFile.Date,
                Protocol = logFile.Protocol,
                BusXmlProtocol = logFile.BusXmlProtocol,
                ToolOem = logFile.ToolOem,
                TestPassed = logFile.TestPassed,
                IsMarried = logFile.IsMarried,
                RpcXmlProtocol = logFile.RpcXmlProtocol,
                GetVehicleCalId = logFile.GetVehicleCalId,
                TransportLayer = logFile.TransportLayer,
                LowerLayer = logFile.LowerLayer,
                EcmSoftware = logFile.EcmSoftware,
                VehSysCal = logFile.VehSysCal,
                FuelSysCal = logFile.FuelSysCal,
                VehSpdSensCal = logFile.VehSpdSensCal,
                EngDiagCal = logFile.EngDiagCal,
                EngCal = logFile.EngCal,
                McpSoftware = logFile.McpSoftware,
                McpCal = logFile.McpCal,
                Vin = logFile.Vin,
                KeyOn = logFile.KeyOn,
                EcuCount = logFile.EcuCount,
                TransportBus = logFile.TransportBus,
                Controllers = logFile.Controllers,
                Notes = logFile.Notes,
                Manufacturer = logFile.Manufacturer,
                Year = logFile.Year,
                Make = logFile.Make,
                Model = logFile.Model,
                VehicleType = logFile.VehicleType,
                VehicleSubType = logFile.VehicleSubType,
                CalId = logFile.CalId,
                VehiclePart = logFile.VehiclePart,
                VehicleVin = logFile.VehicleVin
            };
        }
    }
}
