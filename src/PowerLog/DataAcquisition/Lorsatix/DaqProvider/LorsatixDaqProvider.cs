using Common.Interfaces;
using DataAcquisition.Common;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Lorsatix.Vin;
using DataAcquisition.Interfaces;
using Devices.Communication.Lorsatix.Interfaces;
using Devices.Communication.Lorsatix.Toolkit;
using LorsatixRpcResponse = Devices.Communication.Lorsatix.Toolkit.LorsatixRpcResponse;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.PidHelpers;
using DataLogging.Common.Helpers;
using Ixravo.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace DataAcquisition.Lorsatix.DaqProvider
{
	[Export(typeof(IDaqInjectableComponent))]
	public class LorsatixDaqProvider : IDaqProvider, IDaqMessageHandler
	{
		public event ChannelDaqDelegate? DataAvailable;

		public string Name => Common.DataAcquisitionActorNames.LorsatixProvider;

		[Import]
		protected IPidLoaderLocator PidLoaderLocator { get; set; } = null!;

		[Import]
		protected IDI Di { get; set; } = null!;
		protected ILorsatixRpcSession LorsatixRpcSession { get; set; } = null!;

		/// <summary>
		/// Array of active pids that are currently being fed to the DLL at runtime.  Used in the event
		/// that the DLL pid message does not contain a GUID to identify the associated pid.
		/// </summary>
		protected LorsatixPid[]? ActivePids;

		protected PidSubscriptionRoster Roster;

		protected bool Started;

		/// <summary>
		/// The last time at which a pid sample value was received from the device.  Used for building timestamps for pid values.
		/// </summary>
		protected DateTime LastPidSampleTime;

		/// <summary>
		/// Subscription to the device stream via the session/protocol
		/// </summary>
		protected IDisposable? DataStreamSubscription { get; set; }

		protected Dictionary<LorsatixPid, DateTime> LastSampleTime = new Dictionary<LorsatixPid, DateTime>();

		private string PidSupportCacheFilePath
		{
			get
			{
				string? filepath = null;
				try
				{
					// save in windows program data folder with id_vin.pcal file name
					string? programDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
					string? folderToInclude = System.Configuration.ConfigurationManager.AppSettings["PidSupportedCacheFileLocation"];
					string folderPath = System.IO.Path.Combine(programDataPath, folderToInclude, @"LorsatixDevice");
					System.IO.Directory.CreateDirectory(folderPath);
					string filename = $"{LorsatixRpcSession.Id}_{LorsatixRpcSession.Vin}.pcal";
					filepath = System.IO.Path.Combine(folderPath, filename);
				}
				catch
				{
					filepath = null;
				}
				return filepath;
			}
		}

		/// <summary>
		/// Contains the Pid Loader information such as the Vin Information and the Metadata.
		/// </summary>
		protected object? PidLoaderDetails;
		protected LorsatixRpcResponse.VehicleInfo? VehicleInfo;
		protected LorsatixRpcResponse.ToolInfo? ToolInfo;

		[ImportingConstructor]
		public LorsatixDaqProvider(IDI di)
		{
			Roster = new PidSubscriptionRoster();
		}

		public void ApplyChanges(IDaqChannel channel, PidChangeset changeset)
		{
			StopDaq();
			Roster.UpdateSubscriptions(channel, changeset);
			if (Started)
			{
				StartDaq();
			}
		}

		public void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration)
		{
			this.PidLoaderDetails = this.BuildPidLoaderDetails();
			BasicPidLoader loader = (PidLoaderLocator.Locate(Common.DataAcquisitionActorNames.LorsatixProvider) as BasicPidLoader)!;
			// need this because when generating the check sum, we need the pure db filename and not the supplemental filename combined with it.
			string pureLoadDbFileName = loader.DiagsDbVersion;
			IEnumerable<LorsatixPid> loadedPids = loader.LoadOrSupplementPids<object>(this.PidLoaderDetails, null)
				.Cast<LorsatixPid>().Distinct();
			IEnumerable<IPid> supportedPids = QuerySupportedPids(loadedPids, pureLoadDbFileName);
			onEnumeration(supportedPids, null);
		}

		#region PID LOADER
		/// <summary>
		/// Builds the details for the Pid Loader depending on the vehicle.
		/// </summary>
		/// <returns>Pid Loader Details</returns>
		private PidLoaderDetails BuildPidLoaderDetails()
		{
			VinDecodeInfo? vinInfo = VinDecoder.Singleton.GetVinInfo(LorsatixRpcSession.Vin);
			List<string> setNames = StreamingSessionOpener.GetSetNamesForConnectedVehicle(LorsatixRpcSession);
			setNames.AddRange(VehicleSetNames.GetVehicleSetNamesFromVin(vinInfo));

			IList<DataLogging.Lorsatix.LorsatixLogController> logControllers = new List<DataLogging.Lorsatix.LorsatixLogController>();
			if (VehicleInfo.Controllers != null)
			{
				foreach (var c in VehicleInfo.Controllers)
				{
					logControllers.Add(new DataLogging.Lorsatix.LorsatixLogController(c.Name, c.BusId, c.Calibrations.Select(cal => cal.Id).ToList()));
				}
			}

			var meta = new DataAcquisition.Lorsatix.Pid.Metadata.LorsatixMetadata()
			{
				PredVersion = ToolInfo!.Version,
				Id = ToolInfo.Id,
				Type = ToolInfo.Type,
				Part = ToolInfo.Part,
				Name = ToolInfo.Name,
				Date = ToolInfo.Date,
				Protocol = ToolInfo.Protocol,
			};
			//Must covert booleans to 0/1 bc data logger will not process booleans properly
			meta.IsMarried = ToolInfo.IsMarried ? "1" : "0"; 
			meta.RpcXmlProtocol = ToolInfo.RpcXmlProtocol;

			meta.Vin = VehicleInfo!.Vin;
			meta.Controllers = logControllers.ToArray();
			meta.Manufacturer = vinInfo?.Make ?? string.Empty;
			meta.Year = vinInfo?.Year.ToString() ?? string.Empty;
			meta.Make = vinInfo?.OEM ?? string.Empty;
			meta.Model = vinInfo?.Model ?? string.Empty;
			meta.VehiclePart = ToolInfo.Part;
			meta.VehicleType = ToolInfo.Type;
			meta.VehicleVin = VehicleInfo?.Vin ?? string.Empty;

			PidLoaderDetails details = new PidLoaderDetails() { SetNames = setNames, Metadata = meta };
			return details;
		}

		private void ClearCachedPidSupportData()
		{
			if (PidSupportCacheFilePath != null)
			{
				try
				{
					System.IO.File.Delete(PidSupportCacheFilePath);
				}
				catch (Exception)
				{
				} // no file to remove is ok
			}
		}

		public void Start()
		{
			if (Started)
			{
				return;
			}
			Started = true;
			StartDaq();
		}

		private void StartDaq()
		{
			ActivePids = Roster.GetActivePids()
				.Where(p => p.ProviderName == Common.DataAcquisitionActorNames.LorsatixProvider)
				.Cast<LorsatixPid>().OrderBy(p => p.ParamAddr).ToArray();
			if (ActivePids.Length == 0)
			{
				// don't start if no pids to check
				return;
			}

			var pidDataRequests = ActivePids
				.Where(x => x.ParamAddr.HasValue)
				.Select(x => (Address: (uint)x.ParamAddr!.Value, Size: (byte)x.Size!.Value));
			LastPidSampleTime = new DateTime();
			var observable = LorsatixRpcSession.StartStreamingPidData(pidDataRequests);
			DataStreamSubscription = observable?.Subscribe(HandleDeviceMessageReceived);
		}

		/// <summary>
		/// Get the supported PIDs for vehicle.
		/// </summary>
		/// <param name="dbPids">All available PIDS.</param>
		/// <returns>Supported PID list from the vehicle.</returns>
		/// <param name="dbVersion"> name and version of the pid loaded.  uses
		/// this value as a key to get and set the supported pid information appropriately.</param>
		private IEnumerable<IPid> QuerySupportedPids(IEnumerable<LorsatixPid> dbPids, string dbVersion)
		{
			LoadPidSupportCacheFile(dbVersion, dbPids.ToHashSet(),
				out HashSet<LorsatixPid> supportedPids, out HashSet<LorsatixPid> unsupportedPids, out HashSet<LorsatixPid> unknownPids);

			if (unknownPids != null && unknownPids.Any())
			{
				// Only request pids for which we don't have supported/unsupported cached data
				// We have to bundle pids by address here, because the RPC command processes one address at a time and that's it
				Dictionary<uint, IEnumerable<LorsatixPid>> pidsByAddress = unknownPids
					.Where(x => x.ParamAddr.HasValue)
					.GroupBy(x => (uint)x.ParamAddr!.Value)
					.ToDictionary(x => x.Key, x => x as IEnumerable<LorsatixPid>);

				var result = Task.Run(() => LorsatixRpcSession.CheckPidSupport(pidsByAddress.Keys)).GetAwaiter().GetResult();
				foreach (uint address in result)
				{
					if (pidsByAddress.TryGetValue(address, out IEnumerable<LorsatixPid>? requestedPids))
					{
						foreach (LorsatixPid p in requestedPids!)
						{
							supportedPids.Add(p);
						}
					}
				}

				foreach (LorsatixPid p in unknownPids.Where(x => !supportedPids.Contains(x)))
				{
					unsupportedPids.Add(p);
				}

				SavePidSupportCacheFile(dbVersion, supportedPids, unsupportedPids);
			}

			return supportedPids;
		}

		private void SavePidSupportCacheFile(string dbVersion, HashSet<LorsatixPid> supportedPids, HashSet<LorsatixPid> unsupportedPids)
		{
			if (string.IsNullOrWhiteSpace(this.PidSupportCacheFilePath) || string.IsNullOrWhiteSpace(dbVersion))
			{ return; }

			try
			{
				HashSet<SupportedPid> pidLookup = new HashSet<SupportedPid>();
				foreach (LorsatixPid p in supportedPids)
				{
					pidLookup.Add(p.CreateSupportedPidRecord(true));
				}

				foreach (LorsatixPid p in unsupportedPids)
				{
					pidLookup.Add(p.CreateSupportedPidRecord(false));
				}

				SupportedPids supportedPidsInfo = new SupportedPids()
				{
					DatabaseVersion = dbVersion,
					Pids = pidLookup
				};
				SupportedPidsSerializer.SerializeToFile(this.PidSupportCacheFilePath, supportedPidsInfo, Crypto.CreateEncryptor());
			}
			catch (Exception)
			{
			} // nothing to do if we fail to write the file - most likely due to lack of write permissions
		}

		private void LoadPidSupportCacheFile(string dbVersion, HashSet<LorsatixPid> loadedPids,
			out HashSet<LorsatixPid> supportedPids, out HashSet<LorsatixPid> unsupportedPids, out HashSet<LorsatixPid> unknownPids)
		{
			supportedPids = new HashSet<LorsatixPid>();
			unsupportedPids = new HashSet<LorsatixPid>();
			unknownPids = new HashSet<LorsatixPid>();
			try // handle errors that we shouldn't care about - best to just rediscover the data
			{
				SupportedPids? supportedPidsInfo = null;
				bool cacheFileExists = !string.IsNullOrEmpty(PidSupportCacheFilePath) && System.IO.File.Exists(this.PidSupportCacheFilePath);
				bool dbVersionSpecified = !string.IsNullOrWhiteSpace(dbVersion);
				if (cacheFileExists && dbVersionSpecified)
				{
					supportedPidsInfo = SupportedPidsSerializer.DeSerializeFromFile(this.PidSupportCacheFilePath, Crypto.CreateDecryptor());
				}

				if (supportedPidsInfo != null && dbVersion == supportedPidsInfo.DatabaseVersion)
				{
					foreach (LorsatixPid pid in loadedPids)
					{
						bool? isSupported = supportedPidsInfo.Pids.FirstOrDefault(p => p.Identifier.Equals(pid.GetSupportedPidRecordIdentifier()))?.IsSupported;
						if (isSupported == null)
						{
							unknownPids.Add(pid);
						}
						else if ((bool)isSupported)
						{
							supportedPids.Add(pid);
						}
						else
						{
							unsupportedPids.Add(pid);
						}
					}
				}
				else
				{
					unknownPids = loadedPids.ToHashSet();
				}
			}
			catch (Exception)
			{
				supportedPids.Clear();
				unsupportedPids.Clear();
				unknownPids = loadedPids.ToHashSet();
			}
		}
		#endregion
		/// <summary>
		/// Delegate function to handle interface messages as they come in.
		/// </summary>
		/// <param name="pidDataMessage">Incoming message</param>
		/// <remarks>We are passed a pid DATA message, an index of which pid we tagged this data message with, and the actual data.
		/// We have to handle interpreting the pid to signed / unsigned, running the converter, and then sending a sample notification up to the data tables.
		/// Only had to handle the data sample case here - we shouldn't have any other types of messages coming through here.
		/// </remarks>
		private void HandleDeviceMessageReceived(IDataMessage pidDataMessage)
		{
			LorsatixPid pid = ActivePids[pidDataMessage.PidIndex];

			double rawValue = pid.Sign != 0 ? pidDataMessage.SignedValue : pidDataMessage.UnsignedValue;
			double resolvedValue = pid.ResolveValue!(rawValue);

			DateTime timestamp = ProcessTimestamp(pidDataMessage);
			var sample = new DaqSample<double>(pid, timestamp, resolvedValue);
			DataAvailable?.Invoke(new[] { new CachedSample(sample) });
		}

		/// <summary>
		/// Takes the incoming pid message time offset and makes it relative to wall clock time (we don't get absolute timestamps, only time offsets from initial pid request).
		/// </summary>
		/// <param name="msg"></param>
		/// <returns>Millisecond resolution timestamp of the pid message</returns>
		private DateTime ProcessTimestamp(IDataMessage msg)
		{
			if (this.LastPidSampleTime == default(DateTime))
			{
				// initialize the timestamp for the first pid data sample we receive
				this.LastPidSampleTime = DateTime.Now - TimeSpan.FromMilliseconds(msg.TimeOffsetMs);
			}
			var ret = LastPidSampleTime + TimeSpan.FromMilliseconds(msg.TimeOffsetMs);
			this.LastPidSampleTime = ret;
			return ret;
		}

		private void StopDaq()
		{
			LorsatixRpcSession?.StopStreamingPidData();
			DataStreamSubscription?.Dispose();
			DataStreamSubscription = null;
		}

		public void OnMessage(IDaqActorMessage message)
		{
			if (message is global::DataAcquisition.Message.SetStreamingDeviceMessage set)
				message = new Message.LorsatixCommEstablishedMessage(set.DaqDeviceSession) { ClearCachedPidSupportData = set.ClearCachedPidSupportData };
			if (message is Message.LorsatixCommEstablishedMessage established)
			{
				LorsatixRpcSession = (ILorsatixRpcSession)established.LorsatixRpcSession;
				ToolInfo = LorsatixRpcSession?.ToolInfo;
				VehicleInfo = LorsatixRpcSession?.CachedVehicleInfo;
				if (established.ClearCachedPidSupportData)
				{
					ClearCachedPidSupportData();
				}
			}
		}

		#region Dispose
		private bool IsDisposed = false;
		protected virtual void Dispose(bool disposing)
		{
			if (!IsDisposed)
			{
				if (disposing)
				{
					StopDaq();
				}
				IsDisposed = true;
			}
		}

		public void Dispose()
		{
			// Do not change this code. Put cleanup code in 'Dispose(bool disposing)' method
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
