/*
 * Creates PIDs whose values are bit fields cut out of the samples of PIDs that are already loaded.
 * LoadOrSupplementPids asks the injected repository for the boolean, enumerated and scalar
 * bitfield parameters of the requested sets. For each parameter it looks for a parent LorsatixPid
 * with the same ParameterId, and a match yields a new PID tagged with this loader's owner name.
 * That PID carries BitfieldPidMetadata whose Resolve turns a parent sample into the field value.
 * Parameters with no parent are dropped.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using Common;
using DataAcquisition.Common;
using DataAcquisition.Lorsatix;
using DataAcquisition.Lorsatix.Exceptions;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Interfaces;
using Serilog;
using VehicleData.Interfaces;
using VehicleData.Models;
using VehicleDataInteraction;

namespace DataAcquisition.DaqTransformers.Bitfield
{
    [IOCBinder(typeof(IPidLoader), default(IOCBinderPolicy))]
    public class BitfieldPidLoader : IPidLoader
    {
        public string DaqActorOwner { get { return "Bitfield"; } }

        [Import]
        protected VehicleData.Interfaces.IParameterRepository ParameterRepository { get; set; }
        
        public bool IsStale { get; private set; }

        /// <summary>
        /// Returns only the newly created PIDs and never the input ones, with booleans first, then
        /// enumerated, then scalar. The input pids serve only as parents and are enumerated once
        /// per repository parameter.
        /// </summary>
        public IEnumerable<IPid> LoadOrSupplementPids<T>(T loadDetails, IEnumerable<IPid> pids)
        {
            // When loadDetails is not a PidLoaderDetails, the as-cast gives null, so it ends in
            // the same exception as a null SetNames. An empty set-name list is passed on to the
            // repository.
            var setNames = (loadDetails as PidLoaderDetails)?.SetNames;
            if (setNames == null)
                throw new LorsatixPidLoaderException("The SetName is null or whitespace");

            var loadedPids = new List<IPid>();

            loadedPids.AddRange(LoadBooleanPids(ParameterRepository.BooleanBitfieldParameters(setNames), pids));
            loadedPids.AddRange(LoadEnumeratedParameters(ParameterRepository.EnumeratedBitfieldParameters(setNames), pids));
            loadedPids.AddRange(LoadScalarParameters(ParameterRepository.ScalarBitfieldParameters(setNames), pids));

            return loadedPids;
        }

        private List<LorsatixEnumPid> LoadBooleanPids(IEnumerable<ParameterInfo> parameters, IEnumerable<IPid> pids)
        {
            
           return ConstructEnumeratedPids(parameters, null, pids);


        }

        private List<LorsatixEnumPid> LoadEnumeratedParameters(IEnumerable<ParameterInfo> parameters, IEnumerable<IPid> pids)
        {
            return ConstructEnumeratedPids(parameters, null, pids);
        }
        
        

        /// <summary>
        /// Uses the same parent matching as ConstructEnumeratedPids, but there is no exception
        /// handling here, so an error while building a PID leaves this method.
        /// </summary>
        private List<LorsatixScalarPid> LoadScalarParameters(IEnumerable<ParameterInfo> parameterInfos, IEnumerable<IPid> sourcePids)
        {
            var pids = new List<LorsatixScalarPid>();

            foreach (var p in parameterInfos)
            {
                var pid = p.ParameterId;
                // Takes the first LorsatixPid with an equal ParameterId and ignores items of other
                // IPid types.
                var parentPid = sourcePids.FirstOrDefault(i => i is LorsatixPid dPid && dPid.ParameterId == pid);

                if (parentPid != null)
                {
                    p.Provider = DaqActorOwner;
                    var scalarPid = new LorsatixScalarPid(p, null, true);
                    AttachResolver(scalarPid, p, parentPid);
                    pids.Add(scalarPid);
                }
            }

            return pids;
        }
        

        private List<LorsatixEnumPid> ConstructEnumeratedPids(IEnumerable<ParameterInfo> enumeratedParamInfos, Func<LorsatixPid, IEnumerable<Lorsatix.Pid.Metadata.EnumState>, PidMetadata> metadataFactory, IEnumerable<IPid> sourcePids)
        {
            var pids = new List<LorsatixEnumPid>();

            foreach (var p in enumeratedParamInfos)
            {
                var pid = p.ParameterId;
                var parentPid = sourcePids.FirstOrDefault(i => i is LorsatixPid dPid && dPid.ParameterId == pid);

                if (parentPid != null)
                {
                    // An ArgumentException from building the PID or attaching its resolver is
                    // logged, and only this parameter is skipped.
                    try
                    {
                        p.Provider = DaqActorOwner;
                        var enumPid = new LorsatixEnumPid(p, null, true);
                        AttachResolver(enumPid, p, parentPid);
                        pids.Add(enumPid);

                    }
                    catch (ArgumentException x)
                    {
                        Log.Warning(x, $"Failed to construct PID with {p?.ParamAddr} and {p?.SetName} due to {x.Message}");
                    }

                }
            }

            return pids;
        }

        /// <summary>
        /// Makes p depend on sourcePid and uses only the first converter. With no converter, Mask
        /// -1 sign-extends to all 64 bits and the other defaults are identities, so the result is
        /// the parent value truncated to a whole number.
        /// </summary>
        private void AttachResolver(LorsatixPid p, ParameterInfo parameterInfo, IPid sourcePid)
        {
            var converter = parameterInfo.Converters?.FirstOrDefault();
            var metadata = new BitfieldPidMetadata(p)
            {
                PidDependency = sourcePid,
                Mask = (int)(converter?.Mask ?? -1),
                Shift = (int)(converter?.Shift ?? 0),
                Multiplier = converter?.Multiplier ?? 1,
                Divisor = converter?.Divisor ?? 1,
                Offset = converter?.Offset ?? 0
            };
            // Example: parent value 4660 (0x1234) with Shift 4 and Mask 15 gives 4660 >> 4 = 291,
            // then 291 & 15 = 3. The long cast drops any fraction first. The parent sample must be
            // a DaqSample<double>, or the cast throws.
            metadata.Resolve = (sample, time) => new DaqSample<double>(p, time,
                ((((long)((DaqSample<double>)sample).Value >> metadata.Shift) & metadata.Mask) * metadata.Multiplier / metadata.Divisor) + metadata.Offset);
            p.Metadata.Add(metadata);
        }
    }
}
