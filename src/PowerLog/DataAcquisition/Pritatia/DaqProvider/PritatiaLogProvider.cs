/*
 * Opens a log file on request and replays its float channels as timestamped sample batches. The
 * exported instance acts as a factory: CreateWithArguments builds the log file from an
 * OpenDaqLogFileMessage and returns a fresh provider bound to that message and file. EnumeratePids
 * must run before Start, because it fills Pids from the pid loader, and LoadPidData only reads
 * channels that match one of those pids. With DumpWholeFile playback, Start walks every channel in
 * time order. It raises DataAvailable once per timestamp with all samples at that time, tracks
 * each pid's running min and max, and ends with OnComplete.
 */
namespace DataAcquisition.Pritatia.DaqProvider
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using Common;
	using Common.Exceptions;
	using Common.Message;
	using DataAcquisition.Interfaces;
	using global::Pritatia.Efi.Datalog.Charts;
	using DataAcquisition.Pritatia.Log;
	using DataAcquisition.Pritatia.Pid;
	using DataAcquisition.Pritatia.Pid.Loader;
	using global::Pritatia.Efi.Datalog.Charts.Channels;
    using global::Common.Interfaces;

	/// <summary>
	/// Shared creation means one exported instance per container. Providers for each file come from
	/// CreateWithArguments, not from the container.
	/// </summary>
	[Export(typeof(IDaqInjectableComponent))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class PritatiaLogProvider : IDaqProvider, IDaqParameterizedActor, IDaqMessageHandler
	{
		#region Private Fields

		private PritatiaDataLogFile DataLogFile;
		private bool IsStarted;
		private OpenDaqLogFileMessage OpenMessage;
        /// <summary>
        /// Midnight of the day the instance is built. Sample times are this plus the offset from
        /// the log's start, so the log's start time maps to 00:00:00.
        /// </summary>
        readonly DateTime BEGIN_TIME = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
		/// <summary>
		/// Filled by EnumeratePids and grows with each call. LoadPidData keys it by source and
		/// channel id.
		/// </summary>
		readonly List<PritatiaPid> Pids = new List<PritatiaPid>();

        #endregion
        #region Imports

        [Import]
        private IPidLoaderLocator PidLoaderLocator { get; set; }

        [Import]
        private IDI Di { get; set; }

        #endregion
        #region IDaqActor Members

        public string Name
		{
			get { return DataAcquisitionActorNames.PritatiaLogProvider; }
		}

		#endregion

		public PritatiaLogProvider()
		{
		}

		/// <summary>
		/// Used by CreateWithArguments so the new instance starts bound to its message and file.
		/// </summary>
		internal PritatiaLogProvider(OpenDaqLogFileMessage openMessage, PritatiaDataLogFile dataLogFile)
		{
			OpenMessage = openMessage;
			DataLogFile = dataLogFile;
		}

		#region IDaqActor Members

		public void ApplyChanges(IDaqChannel channel, PidChangeset changeset)
		{
			// Not implemented
		}

		/// <summary>
		/// Besides returning the new provider, this also stores the message and file on the current
		/// instance. Any failure after the type check is wrapped in DaqLogException with the path,
		/// or "from stream" when the message has no path.
		/// </summary>
		public IDaqActor CreateWithArguments(object arguments)
		{
			if (!(arguments is OpenDaqLogFileMessage))
			{
				throw new InvalidOperationException("PritatiaLogProvider with args: arguments are not a OpenDaqLogFileMessage!");
			}

			OpenMessage = (OpenDaqLogFileMessage)arguments;
			PritatiaLogProvider instance;
			try
			{
				DataLogFile = new PritatiaDataLogFile(OpenMessage.FilePath);
				instance = new PritatiaLogProvider(OpenMessage, DataLogFile);
				Di.Satisfy(instance);
			}
			catch (Exception e)
			{
				string file = OpenMessage?.FilePath ?? "from stream";
				throw new DaqLogException("Loading " + file + " failed, see inner exception for details", e);
			}

			return instance;
		}

		public void Dispose()
		{
			// The null-conditional calls let a provider that never opened a file be disposed
			// without error.
			DataLogFile?.ChartData?.Dispose();
		}

		/// <summary>
		/// Reports the given pids plus those read from the file through onEnumeration. Errors from
		/// loading arrive as the callback's second argument instead of being thrown.
		/// </summary>
		public void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration)
		{
			if (null == DataLogFile.ChartData)
			{
				onEnumeration.Invoke(pids, null);
				return;
			}

			try
			{
				// The loader is looked up under the PritatiaProvider name, not this provider's own
				// name.
				var pidLoader = PidLoaderLocator.Locate(DataAcquisitionActorNames.PritatiaProvider);
				var loaderParams = new PritatiaLogPidLoaderDetails(this.DataLogFile);
				// Passing null for existing pids makes the loader return only the file's pids, so
				// Pids gets no copies of the caller's pids.
				var loadedPids = pidLoader.LoadOrSupplementPids<object>(loaderParams, null);
				if (null != loadedPids)
				{
					// Cast throws if the loader returns any other pid type, and that is reported
					// through the catch below.
					Pids.AddRange(loadedPids.Cast<PritatiaPid>());
					onEnumeration.Invoke(pids.Concat(loadedPids), null);
				}
			}
			catch (Exception e)
			{
				onEnumeration.Invoke(null, e);
			}
		}

		public event ChannelDaqDelegate DataAvailable;

		/// <summary>
		/// Only GetDataSourceMessage is answered, by handing back the open log file. Other messages
		/// are ignored.
		/// </summary>
		public void OnMessage(IDaqActorMessage message)
		{
			GetDataSourceMessage srcMessage = message as GetDataSourceMessage;
			if (null != srcMessage)
			{
				srcMessage.Source = DataLogFile;
			}
		}

		public void Start()
		{
			// A second Start does nothing, so samples are never replayed twice.
			if (IsStarted)
			{
				return;
			}

			IsStarted = true;
			// For any other playback style, Start only marks the provider started.
			if (OpenMessage.PlaybackStyle == OpenLogArguments.Playback.DumpWholeFile)
			{
				// Run at max speed.  Load all data into memory so we can do speed calcs, minmaxes...
				var set = LoadPidData();
				// With no channel holding two or more values there is nothing to replay, but
				// OnComplete still runs.
				if (set.Count == 0)
				{
					OpenMessage.OnComplete();
					return;
				}

				// Implement stackable sample bundling - bundle up same-timestamp samples into one bundle
				double firstMs = set[0].Values[0].TimeMs;
				double nextMs = set[0].Values[1].TimeMs;
				bool[] bundle = new bool[set.Count];
				for (int i = 1; i < set.Count; ++i)
				{
					double firstTimeMs = set[i].Values[0].TimeMs;
					double secondTimeMs = set[i].Values[1].TimeMs;
					if (firstTimeMs < firstMs)
					{
						nextMs = firstMs;
						firstMs = firstTimeMs;
						if (secondTimeMs < nextMs)
						{
							nextMs = secondTimeMs;
						}
					}
					else if (firstTimeMs > firstMs && firstTimeMs < nextMs)
					{
						nextMs = firstTimeMs;
					}
					else if (secondTimeMs < nextMs)
					{
						nextMs = secondTimeMs;
					}
				}

				// Marks the channels whose first sample falls at firstMs; these form the first
				// batch.
				bool hasBundle = false;
				for (int i = 0; i < set.Count; ++i)
				{
					bool stackable = set[i].Values[0].TimeMs == firstMs;
					bundle[i] = stackable;
					if (stackable && !hasBundle)
					{
						hasBundle = true;
					}
				}

				// Each pass emits the marked channels' current samples and rewrites the marks for
				// the following batch. firstMs moves to nextMs first, so inside the pass it names
				// the next batch's time, and nextMs is rebuilt as the time after that. Tracing
				// [10, 20] and [5, 15] gives four passes emitting 5, 10, 15 and 20, one sample
				// each.
				while (hasBundle)
				{
					firstMs = nextMs;
					nextMs = Double.MaxValue;

					var samples = new List<IDaqSample>();
					for (int i = 0; i < set.Count; ++i)
					{
						if (!set[i].HasValues)
						{
							continue;
						}

						// An unmarked channel emits nothing now. It is marked if its current
						// sample lies at the next batch's time, and its times feed nextMs.
						if (!bundle[i])
						{
							bundle[i] = false;
							if (set[i].Values[set[i].NowIndex].TimeMs == firstMs)
							{
								bundle[i] = true;
								if (set[i].NowIndex + 1 < set[i].Values.Count && set[i].Values[set[i].NowIndex + 1].TimeMs < nextMs)
								{
									nextMs = set[i].Values[set[i].NowIndex + 1].TimeMs;
								}
							}
							else if (set[i].Values[set[i].NowIndex].TimeMs < nextMs)
							{
								nextMs = set[i].Values[set[i].NowIndex].TimeMs;
							}
							continue;
						}

						var sample = GetDaqSample(DataLogFile.ChartData.StartTimeMs, set[i], set[i].Values[set[i].NowIndex]);
						samples.Add(sample);

						// Update derived metadata (min/max)
						set[i].ScalarMin = Math.Min(set[i].ScalarMin, sample.Value);
						set[i].ScalarMax = Math.Max(set[i].ScalarMax, sample.Value);

						// Advancing only after emitting keeps NowIndex on the first unsent value.
						++set[i].NowIndex;
						if (set[i].NowIndex == set[i].Values.Count)
						{
							// We are at the end
							if (samples.Count > 0)
							{
								// Update min/max in metadata to the final values, otherwise all values occuring
								// at the last timestamp will have the same min/max
								var md = samples[samples.Count - 1].Pid.GetTypedMetadata<ScalarMetadata>();
								// The last entry in samples is the one just added for this
								// channel, so its pid receives this channel's extremes.
								if (null != md)
								{
									md.MinimumValue = set[i].ScalarMin;
									md.MaximumValue = set[i].ScalarMax;
								}
							}

							// A finished channel is skipped by every later pass and is never
							// marked again.
							set[i].HasValues = false;
							bundle[i] = false;
						}
						else
						{
							// Same marking as for unmarked channels, applied to the value after
							// the one just sent.
							bundle[i] = false;
							if (set[i].Values[set[i].NowIndex].TimeMs == firstMs)
							{
								bundle[i] = true;
								if (set[i].NowIndex + 1 < set[i].Values.Count &&
									set[i].Values[set[i].NowIndex + 1].TimeMs < nextMs)
								{
									nextMs = set[i].Values[set[i].NowIndex + 1].TimeMs;
								}
							}
							else if (set[i].Values[set[i].NowIndex].TimeMs < nextMs)
							{
								nextMs = set[i].Values[set[i].NowIndex].TimeMs;
							}
						}
					}

					var cachedSamples = samples.Select(i => new CachedSample(i, false)).ToArray();

					// See if we have more boundles to process
					hasBundle = false;
					for (int i = 0; i < set.Count; ++i)
					{
						if (bundle[i])
						{
							hasBundle = true;
							break;
						}
					}

					// The batch is raised after the marks are checked, so the final batch is still
					// sent when hasBundle turns false.
					NotifyDataAvailable(cachedSamples);
				}

				OpenMessage.OnComplete();
			}
		}

		protected void NotifyDataAvailable(CachedSample[] samples)
		{
			// Copying the delegate first avoids a null call if the last handler unsubscribes
			// between the check and the call.
			var handler = DataAvailable;
			if (null != handler)
			{
				handler(samples);
			}
		}

		#endregion

		#region Private Methods

		private DaqSample<double> GetDaqSample(double beginOffsetMs, PidData<float> pidData, PritatiaLogValue<float> currentValue)
		{
			// Example: with StartTimeMs 1000 and a value at 3500 ms, the sample is stamped
			// BEGIN_TIME plus 2.5 seconds.
			DateTime time = BEGIN_TIME + TimeSpan.FromMilliseconds(currentValue.TimeMs - beginOffsetMs);

			return new DaqSample<double>(pidData.Pid, time, (double)currentValue.Value);
		}

		private class PidData<T>
		{
			public PritatiaPid Pid;

			public int NowIndex;
			public List<PritatiaLogValue<T>> Values;
			public bool HasValues;
			/// <summary>
			/// Extremes start at the opposite limits so the first sample replaces both.
			/// </summary>
			public double ScalarMin = double.MaxValue;
			public double ScalarMax = double.MinValue;
		}

		private List<PidData<float>> LoadPidData()
		{
			// Keys match the loader's pids, whose PidSource is the channel source id as text.
			// ToDictionary throws if two pids share a key.
			var pids = Pids.ToDictionary(x => (x.PidSource, x.ChannelId));
			var chartData = DataLogFile.ChartData;
			var data = new List<PidData<float>>();
			for (int i = 0; i < chartData.Channels.Count; ++i)
			{
				var channel = chartData.Channels[i] as Channel<float>;
				PritatiaPid pid;
				// Channels that are not float channels, or that have no matching pid, are skipped.
				if (channel != null && pids.TryGetValue((channel.Source.Id.ToString(), channel.Id), out pid))
				{
					var set = LoadValues(channel);
					var pd = new PidData<float>
					{
						NowIndex = 0,
						Values = set,
						Pid = pid,
						HasValues = set != null && set.Count > 0
					};
					// Start reads Values[1] of every kept channel, so channels with a single value
					// are dropped here.
					if (pd.Values.Count > 1)
					{
						data.Add(pd);
					}
				}
			}

			return data;
		}

		private List<PritatiaLogValue<float>> LoadValues(Channel<float> channel)
		{
			var chartData = DataLogFile.ChartData;
			var valList = new List<PritatiaLogValue<float>>();
			for (int i = 0; i < channel.Samples.Count; ++i)
			{
				// Timestamps come from the source's time series at the same index, so a channel's
				// samples and its source's times must line up one to one.
				valList.Add(new PritatiaLogValue<float>
				{
					Value = channel.Samples[i],
					TimeMs = chartData.SourceTimeSeries[channel.Source.Id][i]
				});
			}

			return valList;
		}

		#endregion
	}

	public class PritatiaLogValue<T>
	{
		public double TimeMs;
		public T Value;
	}
}
