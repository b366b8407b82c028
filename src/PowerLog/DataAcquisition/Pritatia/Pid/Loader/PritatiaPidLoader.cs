/*
 * Builds one PritatiaPid per channel of each source in a data log, loading the chart data first
 * when it is not yet loaded. The new pids are appended to a copy of any pids passed in. Load
 * details of any other type, or a file without chart data, return just that copy.
 */
namespace DataAcquisition.Pritatia.Pid.Loader
{
	using System.Collections.Generic;
	using System.ComponentModel.Composition;
	using System.Linq;
	using DataAcquisition.Common;
	using DataAcquisition.Interfaces;
	using DataAcquisition.Pritatia.Log;
	using DataAcquisition.Pritatia.Pid;
	using global::Pritatia.Efi.Datalog.Charts;
	
	[Export(typeof(IPidLoader))]
	[PartCreationPolicy(CreationPolicy.Shared)]
	public class PritatiaPidLoader : IPidLoader
	{
		#region IPidLoader Members

		public string DaqActorOwner
		{
			get { return DataAcquisitionActorNames.PritatiaProvider; }
		}

		/// <summary>
		/// Has no setter or initializer, so it always reads false.
		/// </summary>
		public bool IsStale { get; }

		public IEnumerable<IPid> LoadOrSupplementPids<T>(T loadDetails, IEnumerable<IPid> pids)
		{
			// The caller's sequence is copied, never modified; null becomes an empty list.
			List<IPid> newPids = pids != null ? pids.ToList() : null;
			if (null == newPids)
			{
				newPids = new List<IPid>();
			}

			PritatiaLogPidLoaderDetails logDetails = loadDetails as PritatiaLogPidLoaderDetails;
			if (null != logDetails)
			{
				if (null != logDetails.DataLogFile?.ChartData)
				{
					newPids.AddRange(LoadPidsFromDataLog(logDetails.DataLogFile.ChartData));
				}
			}

			return newPids;
		}

		#endregion
		#region Load from data log

		private IEnumerable<IPid> LoadPidsFromDataLog(ChartData chartData)
		{
			var pids = new List<PritatiaPid>();
			if (!chartData.Loaded)
			{
				chartData.Load(null);
			}

			// The foreach casts each source to ScalarChannelSource and throws if one is of another
			// type.
			foreach (ScalarChannelSource source in chartData.Sources)
			{
				for (int i = 0; i < source.Channels.Count; ++i)
				{
					var channel = source.Channels[i];
					pids.Add(ConvertToPid(channel));
				}
			}

			return pids;
		}

		private PritatiaPid ConvertToPid(global::Pritatia.Efi.Datalog.Charts.Channels.Channel<float> channel)
		{
            ulong uSerialNumber = channel.Source.SerialNumber;

            var pid = new PritatiaPid(DaqActorOwner, channel.Label, channel.Source.Id.ToString())
			{
				ChannelId = channel.Id,
				DisplayFormat = channel.Format
			};

			// Serial numbers above long.MaxValue are clamped, so 2^63 becomes 9223372036854775807.
			pid.SerialNumber = uSerialNumber <= long.MaxValue ? (long)uSerialNumber : long.MaxValue;
			pid.Unit = channel.Units;
			// Missing channel bounds become the widest double range.
			pid.Metadata.Add(new ScalarMetadata(channel.Min ?? double.MinValue, channel.Max ?? double.MaxValue));

			return pid;
		}

		#endregion
	}
}
