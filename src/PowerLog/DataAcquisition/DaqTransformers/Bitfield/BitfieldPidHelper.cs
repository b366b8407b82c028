/*
 * Merges pid lists for bitfield decoding: pids without BitfieldSourcePidMetadata pass straight
 * through, and pids with it go to the loader.
 */
using DataAcquisition.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAcquisition.DaqTransformers.Bitfield
{
    public class BitfieldPidHelper
	{
		public static List<IPid> LoadAndFilterBitfieldPids(IPidLoader pidLoader, object pidLoaderDetails, IEnumerable<IPid> sourcePids)
		{
			var bitfieldPids = sourcePids.Where(p => p.GetTypedMetadata<BitfieldSourcePidMetadata>() == null).ToList();
			var results = pidLoader.LoadOrSupplementPids(pidLoaderDetails, sourcePids.Where(p => p.GetTypedMetadata<BitfieldSourcePidMetadata>() != null));
			// Only loaded pids whose BitfieldPidMetadata dependency is in the input are kept, and
			// every loaded pid must carry that metadata.
			bitfieldPids.AddRange(results.Where(p => sourcePids.Contains(p.GetTypedMetadata<BitfieldPidMetadata>().PidDependency)));

			return bitfieldPids;
		}
	}
}
