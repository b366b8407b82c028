/*
 * Serves bitfield pids, which decode their values from another pid's samples. Enumeration expands
 * the pid list through BitfieldPidHelper, using loader details that arrived earlier by message.
 * TransformPids makes starting or stopping a bitfield pid also start or stop its dependency.
 * TransformSamples fills each bitfield sample from its dependency's sample in the same batch.
 */
using Common;

using DataAcquisition.Interfaces;
using DataAcquisition.Message;

using System;
using System.Collections.Generic;
using System.Linq;

namespace DataAcquisition.DaqTransformers.Bitfield
{
	[IOCBinder(typeof(IDaqInjectableComponent))]
	public class BitfieldPidTransformer : IDaqTransformer, IDaqInjectableComponent, IDaqMessageHandler
	{
		public string Name => DataAcquisitionActorNames.Bitfield;

		[IOCProperty]
		private IPidLoaderLocator LoaderLocator { get; set; }

		/// <summary>
		/// Set only by OnMessage; until a PidLoaderDetailsMessage arrives, enumeration passes null
		/// to the loader.
		/// </summary>
		protected object PidLoaderDetails { get; set; }

		public PidChangeset TransformPids(PidChangeset changeset)
		{
			if (changeset == PidChangeset.StopAll)
				return changeset;

			// ToList materialises the dependencies before AddRange, because appending to a list
			// while enumerating it throws.
			changeset.PidsToStart.AddRange(changeset.PidsToStart.Where(p => p.ProviderName == DataAcquisitionActorNames.Bitfield).Select(p => p.GetTypedMetadata<BitfieldPidMetadata>().PidDependency).ToList());

			changeset.PidsToStop.AddRange(changeset.PidsToStop.Where(p => p.ProviderName == DataAcquisitionActorNames.Bitfield).Select(p => p.GetTypedMetadata<BitfieldPidMetadata>().PidDependency).ToList());

			return changeset;
		}

		public CachedSample[] TransformSamples(CachedSample[] samples)
		{
			for (int i = 0; i < samples.Length; i++)
			{
				var sample = samples[i];
				if (sample.Pid.ProviderName == DataAcquisitionActorNames.Bitfield)
				{
					var meta = sample.Pid.GetTypedMetadata<BitfieldPidMetadata>();
					var dependency = meta.PidDependency;
					// First throws when the dependency's sample is not in the batch, so the
					// dependency has to be running too, which TransformPids arranges.
					var dependSample = samples.First(s => s.Pid.Equals(dependency));
					if (dependSample.Refreshed == true)
					{
						sample.Source = meta.Resolve(dependSample.Source, dependSample.Timestamp);
						sample.Refreshed = true;
					}
				}
			}
			return samples;
		}

		public void EnumeratePids(IEnumerable<IPid> inputs, EnumerationDelegate onEnumeration)
		{
			Exception failedException = null;
			var results = new List<IPid>();
			try
			{
				if (inputs != null)
					results.AddRange(inputs);

				results= BitfieldPidHelper.LoadAndFilterBitfieldPids(LoaderLocator.Locate(DataAcquisitionActorNames.Bitfield), PidLoaderDetails, results);
			}
			catch(Exception e) 
			{
				failedException = e;
			} 
			finally
			{
				// The callback runs once whether or not loading failed. On failure it receives the
				// inputs copied so far and the exception.
				onEnumeration(results, failedException);
			}
		}

		public void OnMessage(IDaqActorMessage message)
		{
			if(message is PidLoaderDetailsMessage pldMessage)
			{
				PidLoaderDetails = pldMessage.PidLoaderDetails;
			}
		}
	}
}
