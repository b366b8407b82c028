/*
 * Wraps a source pid as a pid in another unit. Name, source and metadata come from the wrapped
 * pid, ProviderName marks it for ConvertiblePidTransformer, and the conversion function is carried
 * with it.
 */
using DataAcquisition.Interfaces;
using UnitConversion.Interfaces;
using System;
using System.Collections.Generic;

namespace DataAcquisition.DaqTransformers.Convertible
{
    public class ConvertedPid : PidBase
    {
        public override string Name => Source?.Name ?? "";
        public override string PidSource => Source?.PidSource ?? "";
        public override string ProviderName => DataAcquisitionActorNames.Conversions;
        public override IList<PidMetadata> Metadata => Source.Metadata;

        public IUnit CurrentUnitType { get; private set; }
        public IPid Source { get; private set; }
        public Func<double, double> ConversionFunc { get; private set; }

        public ConvertedPid(IPid sourcePid, IUnit currentUnitType, Func<double, double> conversionFunc)
        {
            Source = sourcePid;
            CurrentUnitType = currentUnitType;
            ConversionFunc = conversionFunc;
        }

        protected override string StringInternal()
        {
            // For PidSource ECU, Name Speed and a unit abbreviated km/h this gives
            // ECU\Speed[km/h]; the backslash is literal in the verbatim string.
            return
                $@"{PidSource ?? ""}\{Name ?? ""}[{(CurrentUnitType == null ? "" : CurrentUnitType.UnitAbbreviation)}]";
        }
    }
}
