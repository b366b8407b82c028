using Common;
using DataAcquisition.DaqTransformers.Convertible;
using DataAcquisition.Interfaces;
using System.Collections.Generic;
using System.Linq;
using UnitConversion.Interfaces;

namespace DataAcquisition.PidLoader
{
    /// <summary>
    /// Supplements a list of PIDs with their conversions: for each PID whose unit belongs to a convertible group of the
    /// unit catalogue, a <see cref="ConvertedPid"/> in every other unit of the group, added to the list and cached on the
    /// source PID as <see cref="CachedConvertedPidsMetadata"/>.
    /// </summary>
    [IOCBinder(typeof(IPidLoader))]
    public class ConvertiblePidLoader : IPidLoader
    {
        public string DaqActorOwner => DataAcquisitionActorNames.Conversions;

        public bool IsStale { get; private set; }

        [IOCProperty]
        private IUnitConversion Converter { get; set; }

        public IEnumerable<IPid> LoadOrSupplementPids<T>(T loadDetails, IEnumerable<IPid> pids)
        {
            var supplemented = loadDetails as List<IPid>;
            if (supplemented == null)
            {
                return null;
            }
            foreach (var pid in supplemented.Where(p => !(p is ConvertedPid) && p.GetTypedMetadata<CachedConvertedPidsMetadata>() == null).ToList())
            {
                var unitAbbreviation = pid.GetTypedMetadata<UnitTypeMetadata>()?.DefaultUnitType?.UnitAbbreviation ?? pid.GetTypedMetadata<ScalarMetadata>()?.PidSourceUnit;
                if (string.IsNullOrEmpty(unitAbbreviation))
                {
                    continue;
                }
                var unit = Converter.FromUnit(unitAbbreviation);
                var conversions = unit.ConvertibleGroup.Members
                    .Where(member => member.UnitAbbreviation != unit.UnitAbbreviation)
                    .Select(member => new ConvertedPid(pid, member, Converter.GetDoubleConversion(unit, member)))
                    .Where(converted => converted.ConversionFunc != null)
                    .ToList();
                if (conversions.Count == 0)
                {
                    continue;
                }
                if (pid.GetTypedMetadata<UnitTypeMetadata>() == null)
                {
                    pid.Metadata.Add(new UnitTypeMetadata(unit, unit.StringFormat));
                }
                pid.Metadata.Add(new CachedConvertedPidsMetadata(conversions));
                supplemented.AddRange(conversions);
            }
            return supplemented;
        }
    }
}
