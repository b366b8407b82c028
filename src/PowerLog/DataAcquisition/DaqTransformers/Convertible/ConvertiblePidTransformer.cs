/*
 * Serves converted pids. During enumeration it lets the Conversions loader supplement the pid
 * list, then builds a table from each source pid to its converted pids and their conversion
 * functions. TransformPids adds each converted pid's source to the start or stop list.
 * TransformSamples reads the source's sample from the same batch and writes the converted value
 * into the converted pid's sample. The table is filled only by enumeration, so enumeration must
 * run before samples arrive.
 */
using Common;
using DataAcquisition.DaqTransformers.Unit;
using DataAcquisition.Interfaces;
using UnitConversion.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime;

namespace DataAcquisition.DaqTransformers.Convertible
{
	[IOCBinder(typeof(IDaqInjectableComponent))]
	public class ConvertiblePidTransformer : IDaqTransformer, IDaqInjectableComponent
	{
		/// <summary>
		/// Keyed first by source pid, then by converted pid; entries are only ever added, never
		/// removed.
		/// </summary>
		private Dictionary<IPid, Dictionary<IPid, Func<double, double>>> NumericConversions;

		public string Name => "Conversions";

		private IUnitConversion Converter { get; set; }

		[IOCProperty]
		private IPidLoaderLocator LoaderLocator { get; set; }

		[IOCConstructor]
		public ConvertiblePidTransformer(IUnitConversion converter)
		{
			NumericConversions = new Dictionary<IPid, Dictionary<IPid, Func<double, double>>>();
			Converter = converter;
			// Sets a static, so the converter of the most recently constructed transformer is the
			// one stored there.
			ConversionStatic.conversionCoreInstance = converter;
		}

		public void EnumeratePids(IEnumerable<IPid> inputs, EnumerationDelegate onEnumeration)
		{
			var result = new List<IPid>();
			System.Exception failedException = null;
			try
			{
				if (inputs != null)
					result.AddRange(inputs);

				LoaderLocator.Locate(DataAcquisitionActorNames.Conversions).LoadOrSupplementPids(result, null);
				LookupConversionFunctions(result);
			}
			catch(System.Exception e) 
			{ 
				failedException = e; 
			}
			finally
			{
				onEnumeration(result, failedException);
			}
		}

		private void LookupConversionFunctions(IEnumerable<IPid> pids)
		{
			foreach (var conversions in pids.Select(p => p.GetTypedMetadata<CachedConvertedPidsMetadata>()).Where(m => m != null).Select(m => m.Conversions))
				foreach (var conversion in conversions)
				{
					// The conversion runs from the source pid's default unit to the converted
					// pid's unit; a source without UnitTypeMetadata throws here.
					var sourceUnitType = conversion.Source.GetTypedMetadata<UnitTypeMetadata>().DefaultUnitType;
					var conversionFunction = Converter.GetDoubleConversion(sourceUnitType, conversion.CurrentUnitType);
					AddConversionToDictionary(conversion.Source, conversion, conversionFunction);
				}
		}

		private void AddConversionToDictionary(IPid fromType, IPid toType, Func<double, double> f)
		{
			Dictionary<IPid, Func<double, double>> map = null;
			if (NumericConversions.TryGetValue(fromType, out map))
			{ 
				// When a pair is already registered, the first function is kept and the new one is
				// ignored.
				if (!map.ContainsKey(toType))
				{
					map.Add(toType, f);
                }
			}
			else
			{
				NumericConversions.Add(fromType, new Dictionary<IPid, Func<double, double>>() { { toType, f } });
			}
		}

		public PidChangeset TransformPids(PidChangeset changeset)
		{
			if (changeset == PidChangeset.StopAll)
				return changeset;

			changeset.PidsToStart.AddRange(changeset.PidsToStart.Where(p => p.ProviderName == DataAcquisitionActorNames.Conversions).Select(p => ((ConvertedPid)p).Source).ToList());

			changeset.PidsToStop.AddRange(changeset.PidsToStop.Where(p => p.ProviderName == DataAcquisitionActorNames.Conversions).Select(p => ((ConvertedPid)p).Source).ToList());

			return changeset;
		}

		public CachedSample[] TransformSamples(CachedSample[] samples)
		{
			for (int i = 0; i < samples.Length; i++)
			{
				if (samples[i].Source.Pid is ConvertedPid)
				{
					var cpid = (ConvertedPid)samples[i].Pid;
					var origin = samples.First(s => s.Pid.Equals(cpid.Source));
					double iValue, oValue;
					if (origin.Refreshed == true)
					{
						iValue = ((DaqSample<double>)origin.Source).Value;
						// Both keys must have been registered by enumeration or the indexer
						// throws. With a function that doubles its input, an origin value of 21.5
						// becomes 43.0, stamped with the origin's timestamp.
						oValue = NumericConversions[origin.Pid][samples[i].Pid](iValue);
						samples[i].Source = new DaqSample<double>(samples[i].Pid, origin.Timestamp, oValue);
						samples[i].Refreshed = true;
					}
				}
			}
			return samples;
		}
	}
}
