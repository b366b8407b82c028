/*
 * Filters a PID's metadata by metadata type, and filters PID sequences by the metadata they carry.
 * The "Typed" methods match only the exact runtime type, while the "OfBaseType" methods also
 * accept subclasses. Single-item lookups return null when nothing matches, and the array and
 * sequence versions return empty. The category filters and the IsBitfield checks all go through
 * the exact-type GetTypedMetadata, so a PID whose metadata only derives from, say, ScalarMetadata
 * is not counted as numeric.
 */
using System.Collections.Generic;
using System.Linq;
using DataAcquisition.Interfaces;

namespace DataAcquisition
{
    public static class PidExtensions
    {
        public static T GetTypedMetadata<T>(this IPid pid) where T : PidMetadata
        {
            var meta = pid.Metadata;

            // Exact type comparison, so a metadata object whose class derives from T is not
            // matched here.
            var skipped = meta.Where(a => a.GetType().Equals(typeof(T)));

            // FirstOrDefault yields null when nothing matches, and casting null to T returns null
            // rather than throwing.
            T found = (T)skipped.FirstOrDefault();

            return found;
        }

        public static T[] GetTypedMetadatas<T>(this IPid pid) where T : PidMetadata
        {
            var meta = pid.Metadata;

            var skipped = meta.Where(a => a.GetType().Equals(typeof(T)));

            T[] found = skipped.Cast<T>().ToArray();

            return found;
        }

        public static T GetMetadataOfBaseType<T>(this IPid pid) where T : PidMetadata
        {
            var meta = pid.Metadata;

            // IsAssignableFrom admits T itself and any class derived from it.
            var skipped = meta.Where(a => typeof(T).IsAssignableFrom(a.GetType()));

            T found = (T)skipped.FirstOrDefault();

            return found;
        }

        public static T[] GetMetadatasOfBaseType<T>(this IPid pid) where T : PidMetadata
        {
            var meta = pid.Metadata;

            var skipped = meta.Where(a => typeof(T).IsAssignableFrom(a.GetType()));

            T[] found = skipped.Cast<T>().ToArray();

            return found;
        }
        public static IEnumerable<T> GetTypedMetadata<T>(this IEnumerable<IPid> listToFilter) where T : PidMetadata
        {
            // Flattens the metadata of every PID into one lazy sequence, which is re-evaluated
            // each time it is enumerated.
            return listToFilter.SelectMany(pid => pid.Metadata).Where(meta => meta.GetType().Equals(typeof(T))).Cast<T>();
        }

        public static IEnumerable<IPid> GetEnumPids(this IEnumerable<IPid> listToFilter)
        {
            return listToFilter.Where(p => p.GetTypedMetadata<EnumPidMetadata>() != null);
        }

        public static IEnumerable<IPid> GetBooleanPids(this IEnumerable<IPid> listToFilter)
        {
            return listToFilter.Where(p => p.GetTypedMetadata<BooleanPidMetadata>() != null);
        }

        public static IEnumerable<IPid> GetNumericPids(this IEnumerable<IPid> listToFilter)
        {
            return listToFilter.Where(p => p.GetTypedMetadata<ScalarMetadata>() != null);
        }

        public static IEnumerable<IPid> GetBitfieldPids(this IEnumerable<IPid> listToFilter)
        {
            return listToFilter.Where(p => p.GetTypedMetadata<BitfieldPidMetadata>() != null);
        }

        public static IPid PidByName(this IEnumerable<IPid> listToFilter, string name)
        {
            // Exact, case-sensitive name comparison; the first match wins when names repeat, and
            // the result is null when no PID matches.
            return listToFilter.Where(p => p.Name == name).FirstOrDefault();
        }

        public static bool IsBitfieldSourcePid(this IPid pid)
        {
            return pid.GetTypedMetadata<BitfieldSourcePidMetadata>() != null;
        }

        public static bool IsBitfieldPid(this IPid pid)
        {
            return pid.GetTypedMetadata<BitfieldPidMetadata>() != null;
        }
    }
}
