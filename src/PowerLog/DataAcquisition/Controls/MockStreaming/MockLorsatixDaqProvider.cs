/*
 * Streams PID samples from a mock streaming RPC session into the DAQ engine, and works out which
 * PIDs that session supports. OnMessage supplies the session, which every other path reads.
 * ApplyChanges edits the roster and restarts streaming once Start has been called. StartDaq turns
 * the roster's active PIDs into address and size requests and subscribes to the session's stream.
 * HandleDeviceMessageReceived maps each incoming message back to an active PID by address and
 * raises DataAvailable. EnumeratePids loads PIDs from the loader, sorts them into supported,
 * unsupported and unknown using a per-session cache file, asks the session only about unknown
 * addresses, and rewrites the cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using DataAcquisition.Common;
using DataAcquisition.Common.Message;
using DataAcquisition.Lorsatix;
using DataAcquisition.Lorsatix.MockStreaming;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Interfaces;
using DataAcquisition.Message;
using DataLogging.Common.Helpers;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Ixravo.Utils;
using Common.Interfaces;
using System.Configuration;

namespace DataAcquisition.Controls.MockStreaming
{
    /// <summary>
    /// Shared creation policy means one instance per composition container serves every importer,
    /// so the session, roster and stream subscription are shared by all of them.
    /// </summary>
    [Export(typeof(IDaqInjectableComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class MockLorsatixDaqProvider : IDaqProvider, IDaqMessageHandler, IDisposable
    {
        public string Name => Common.DataAcquisitionActorNames.MockLorsatixProvider;

        /// <summary>
        /// Handle invoked when new data has been polled and/or decoded.
        /// </summary>
        public event ChannelDaqDelegate DataAvailable;

        [Import]
        protected IPidLoaderLocator PidLoaderLocator { get; set; }

        [Import]
        protected IDI Di { get; set; }


        /// <summary>
        /// Assigned only by SetStreamingDeviceMessage and may be null. StopDaq, StartDaq and the
        /// status query guard against null, but QuerySupportedPids calls it directly once unknown
        /// PIDs exist.
        /// </summary>
        protected MockStreamingLorsatixRpcSession MockLorsatixRpcSession { get; set; }

        /// <summary>
        /// Per-channel subscriptions; StartDaq reads its active PIDs each time streaming is
        /// (re)started.
        /// </summary>
        protected PidSubscriptionRoster Roster;

        protected IDisposable DataStreamSubscription { get; set; }
        /// <summary>
        /// Set by Start and read by ApplyChanges to decide whether to restart; nothing here sets it
        /// back to false, not even a null session.
        /// </summary>
        protected bool Started = false;
        /// <summary>
        /// Snapshot of the streamed PIDs sorted by ParamAddr, replaced on each StartDaq and
        /// searched for every incoming sample.
        /// </summary>
        protected LorsatixPid[] ActivePids;
        private bool IsDisposed = false;
        protected DateTime LastPidSampleTime = DateTime.MinValue;
        protected Dictionary<LorsatixPid, DateTime> LastSampleTime = new Dictionary<LorsatixPid, DateTime>();
        protected object PidLoaderDetails = null;
        /// <summary>
        /// Resolves to CommonApplicationData, then the configured folder, then LorsatixDevice, then
        /// "&lt;Id&gt;_&lt;Vin&gt;.pcal"; for example Id 7 and Vin ABC give "7_ABC.pcal". Every
        /// read creates the folder again. Any exception, such as a null session or a missing app
        /// setting reaching Path.Combine, makes the result null.
        /// </summary>
        private string PidSupportCacheFilePath
        {
            get
            {
                string pathname = null;

                try
                {
                    string localAppData = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string commonFolder = ConfigurationManager.AppSettings["PidSupportedCacheFileLocation"];
                    string folder = Path.Combine(localAppData, commonFolder, "LorsatixDevice");
                    Directory.CreateDirectory(folder);
                    string filename = $"{MockLorsatixRpcSession.Id}_{MockLorsatixRpcSession.Vin}.pcal";
                    pathname = Path.Combine(folder, filename);
                }
                catch
                {
                    pathname = null;
                }
                return pathname;
            }
        }

        [ImportingConstructor]
        public MockLorsatixDaqProvider(IDI di)
        {
            Roster = new PidSubscriptionRoster();
        }

        /// <summary>
        /// Updates subscriptions for a specific channel. Stops any
        /// active polling before the subscriptions list is updated.
        /// Restarts period polling with the new set of subscriptions.
        /// </summary>
        /// <param name="channel">Channel for which to adjust subscriptions</param>
        /// <param name="changeset">Subscriptions to add or remove</param>
        public void ApplyChanges(IDaqChannel channel, PidChangeset changeset)
        {
            // Stopping first disposes the old subscription, so a restart subscribes once with
            // requests built from the updated roster rather than adding a second stream.
            StopDaq();
            Roster.UpdateSubscriptions(channel, changeset);
            // Before Start has been called, changes only accumulate in the roster and no streaming
            // begins.
            if (Started)
            {
                StartDaq();
            }
        }

        /// <summary>
        /// Runs synchronously: set names from the current session replace any PidLoaderDetails
        /// received by message. The loader registered under the non-mock provider name must be a
        /// BasicPidLoader, because the `as` cast is dereferenced at once.
        /// </summary>
        public void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration)
        {
            var setNames = StreamingSessionOpener.GetSetNamesForConnectedVehicle(MockLorsatixRpcSession);

            PidLoaderDetails = new PidLoaderDetails()
            {
                SetNames = setNames
            };

            var loader = PidLoaderLocator.Locate(Common.DataAcquisitionActorNames.LorsatixProvider) as BasicPidLoader;
            var diagsDbVersion = loader.DiagsDbVersion;
            // Distinct relies on LorsatixPid equality to drop duplicate entries before the support
            // lookup.
            var localPids = loader.LoadOrSupplementPids(PidLoaderDetails, null)
                                .Cast<LorsatixPid>()
                                .Distinct();

            var queriedPids = QuerySupportedPids(localPids, diagsDbVersion);
            // The callback receives only the supported PIDs, with null as its second argument.
            onEnumeration.Invoke(queriedPids, null);
        }

        /// <summary>
        /// Simple message demuxer broadcasted over the DAQ Engine framework.
        /// </summary>
        /// <param name="message"></param>
        public void OnMessage(IDaqActorMessage message)
        {
            if (message is SetStreamingDeviceMessage setDeviceMessage)
            {
                // A direct cast, so a session of any other type throws here; a null session passes
                // through.
                MockLorsatixRpcSession = (MockStreamingLorsatixRpcSession)setDeviceMessage.DaqDeviceSession;

                // A null session stops streaming, but Started stays true, so a later ApplyChanges
                // still tries to restart.
                if (MockLorsatixRpcSession == null)
                {
                    StopDaq();
                }

                // The cache path is computed from the session just assigned, so the file for the
                // new device is deleted; with a null session the path is null and nothing is
                // deleted.
                if (setDeviceMessage.ClearCachedPidSupportData)
                {
                    ClearCachedPidSupportData();
                }
            }
            else if (message is PidLoaderDetailsMessage pidLoaderMsg)
            {
                PidLoaderDetails = pidLoaderMsg.PidLoaderDetails;
            }
            else if (message is GetDataSourceMessage getDeviceMessage)
            {
                getDeviceMessage.Source = MockLorsatixRpcSession;
            }
            else if (message is GetStreamingStatusMessage getStreamingStatusMessage)
            {
                // The `|=` keeps a true reported by other handlers of the same message; a null
                // session adds false.
                getStreamingStatusMessage.DataStreamingIsActive |= MockLorsatixRpcSession?.PidDataStreamingIsActive ?? false;
            }
        }


        /// <summary>
        /// Reads PidSupportCacheFilePath twice, and each read rebuilds the path and recreates the
        /// folder. Any exception from File.Delete is swallowed.
        /// </summary>
        private void ClearCachedPidSupportData()
        {
            if (PidSupportCacheFilePath != null)
            {
                try
                {
                    File.Delete(PidSupportCacheFilePath);
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Enables periodic contact with the Lorsatix for PID sampling.
        /// </summary>
        public void Start()
        {
            // Repeated calls to start are ignored.
            if (Started)
                return;

            Started = true;

            StartDaq();
        }

        /// <summary>
        /// Only roster PIDs whose ProviderName is the non-mock provider name are streamed; Cast
        /// throws if such a PID is not a LorsatixPid. OrderBy puts PIDs with a null ParamAddr
        /// first.
        /// </summary>
        private void StartDaq()
        {
            ActivePids = Roster.GetActivePids()
                .Where(p => p.ProviderName == Common.DataAcquisitionActorNames.LorsatixProvider)
                .Cast<LorsatixPid>()
                .OrderBy(p => p.ParamAddr)
                .ToArray();

            // With no active PIDs, no subscription is made; after ApplyChanges has called StopDaq,
            // nothing streams.
            if (ActivePids.Length == 0)
            {
                return;
            }

            // PIDs without an address are left out of the request. Size must have a value for
            // every addressed PID. For example, address 0x1A2B with size 2 becomes the pair (6699,
            // 2).
            var dataRequests = ActivePids
                .Where(x => x.ParamAddr.HasValue)
                .Select(x => ((uint)x.ParamAddr.Value, (byte)x.Size.Value));

            // Clears the timestamp base that ProcessTimestamp treats as unset when it sees the
            // default value.
            LastPidSampleTime = default(DateTime);

            // With a null session the subscription stays null and no samples arrive.
            DataStreamSubscription = MockLorsatixRpcSession?.StartStreamingPidData(dataRequests)
                                                         ?.Subscribe(HandleDeviceMessageReceived);
        }

        /// <summary>
        /// Cached answers are used first and only unknown PIDs are sent to the device. The result
        /// includes PIDs known to be supported from the cache plus newly confirmed ones. The cache
        /// file is rewritten only when at least one PID was unknown.
        /// </summary>
        private IEnumerable<IPid> QuerySupportedPids(IEnumerable<LorsatixPid> dbPids, string dbVersion)
        {
            // Retrieve pids for which we have some cached history
            LoadPidSupportCacheFile(dbVersion, dbPids.ToHashSet(),
                                    out HashSet<LorsatixPid> supportedPids,
                                    out HashSet<LorsatixPid> unsupportedPids,
                                    out HashSet<LorsatixPid> unknownPids);

            if (unknownPids != null && unknownPids.Any())
            {
                // Group the unknown pids according to address, so we can send a simpler
                // support query to the device.
                var pidsByAddress = unknownPids.Where(x => x.ParamAddr.HasValue)
                                              .GroupBy(x => (uint)x.ParamAddr.Value)
                                              .ToDictionary(x => x.Key,
                                                            x => (IEnumerable<LorsatixPid>)x);

                // Ask the device which of the unknown addresses it supports.
                var supportedAddresses = Task.Run(() => MockLorsatixRpcSession.CheckPidSupport(pidsByAddress.Keys))
                                             .GetAwaiter()
                                             .GetResult();

                // Each supported address expands to every PID grouped under it; an address that
                // was not asked about maps to nothing.
                supportedPids.UnionWith(supportedAddresses.SelectMany(it => pidsByAddress.TryGetValue(it, out var list)
                                                                            ? list
                                                                            : Enumerable.Empty<LorsatixPid>()));

                unsupportedPids.UnionWith(unknownPids.Where(x => !supportedPids.Contains(x)));
                // Every PID loaded this time is either cached or newly classified, so the rewrite
                // covers all of them. Records for PIDs not loaded this time are dropped from the
                // file.
                SavePidSupportCacheFile(dbVersion, supportedPids, unsupportedPids);
            }

            return supportedPids;
        }

        /// <summary>
        /// Writes nothing when the path or database version is blank. Records are collected in a
        /// HashSet, so equal SupportedPid records collapse, and any serialization exception is
        /// swallowed.
        /// </summary>
        private void SavePidSupportCacheFile(String dbVersion,
                                             HashSet<LorsatixPid> supportedPids,
                                             HashSet<LorsatixPid> unsupportedPids)
        {
            if (string.IsNullOrWhiteSpace(PidSupportCacheFilePath)
                || string.IsNullOrWhiteSpace(dbVersion))
                return;

            try
            {
                var newSupportRecords = new HashSet<SupportedPid>();

                foreach (var pid in supportedPids)
                {
                    newSupportRecords.Add(pid.CreateSupportedPidRecord(true));
                }

                foreach (var pid in unsupportedPids)
                {
                    newSupportRecords.Add(pid.CreateSupportedPidRecord(false));
                }

                var supportedPids2 = new SupportedPids()
                {
                    DatabaseVersion = dbVersion,
                    Pids = newSupportRecords
                };

                SupportedPidsSerializer.SerializeToFile(PidSupportCacheFilePath, supportedPids2,
                                                        Crypto.CreateEncryptor());
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// All three outputs are non-null on every path. Cached entries are used only if the file
        /// exists, the version is non-blank and the stored version matches exactly.
        /// </summary>
        private void LoadPidSupportCacheFile(String dbVersion,
                                             HashSet<LorsatixPid> loadedPids,
                                             out HashSet<LorsatixPid> supportedPids,
                                             out HashSet<LorsatixPid> unsupportedPids,
                                             out HashSet<LorsatixPid> unknownPids)
        {
            supportedPids = new HashSet<LorsatixPid>();
            unsupportedPids = new HashSet<LorsatixPid>();
            unknownPids = new HashSet<LorsatixPid>();

            try
            {
                // Deserialize supported pid record file.
                SupportedPids cacheFile = null;

                bool cacheFileFound = !string.IsNullOrEmpty(PidSupportCacheFilePath) &&
                                      File.Exists(PidSupportCacheFilePath);

                bool dbVersionKnown = !String.IsNullOrWhiteSpace(dbVersion);

                if (cacheFileFound && dbVersionKnown)
                {
                    cacheFile = SupportedPidsSerializer.DeSerializeFromFile(PidSupportCacheFilePath,
                                                                            Crypto.CreateDecryptor());
                }

                // Only accept previously stored pid support if it was recorded
                // for the exact same database version. A patch to the .pcal file
                // across database versions may affect pid support entries.
                if (cacheFile != null && dbVersion == cacheFile.DatabaseVersion)
                {
                    // ToDictionary throws on a duplicate Identifier, which lands in the catch and
                    // marks every PID unknown.
                    var dictSupportRecords = cacheFile.Pids.ToDictionary(x => x.Identifier);

                    foreach (var dbPid in loadedPids)
                    {
                        if (dictSupportRecords.TryGetValue(dbPid.GetSupportedPidRecordIdentifier(),
                                                    out var supportRecord))
                        {
                            if (supportRecord.IsSupported)
                                supportedPids.Add(dbPid);
                            else
                                unsupportedPids.Add(dbPid);
                        }
                        else
                        {
                            unknownPids.Add(dbPid);
                        }
                    }
                }
                else
                {
                    // With no usable cache, every loaded PID is unknown and will be queried from
                    // the device.
                    unknownPids = loadedPids.ToHashSet();
                }
            }
            catch (Exception)
            {
                // On any failure, partial results are discarded, so a bad file behaves like no
                // file.
                supportedPids.Clear();
                unsupportedPids.Clear();
                unknownPids = loadedPids.ToHashSet();
            }
        }
        /// <summary>
        /// A sample goes to the first active PID with a matching ParamAddr, even if several share
        /// that address. Its timestamp comes directly from the message.
        /// </summary>
        private void HandleDeviceMessageReceived(IDataMessage pidDataMessage)
        {
            if (pidDataMessage is MockLorsatixPidDataMessage mockPidMessage)
            {
                var pid = ActivePids.FirstOrDefault(x => x.ParamAddr == mockPidMessage.Pid.ParamAddr);

                if (pid != null)
                {
                    CachedSample cahedSample = new CachedSample(
                    new DaqSample<double>(pid, mockPidMessage.TimeStamp, mockPidMessage.Value), false
                    )
                    {
                        Refreshed = true,
                    };

                    DataAvailable?.Invoke(new[]
                    {
                        cahedSample
                    });
                }
            }
        }

        /// <summary>
        /// Accumulates message offsets onto a running base. For example, a first offset of 100 ms
        /// at 12:00:00.500 sets the base to 12:00:00.400 and returns 12:00:00.500; a next offset of
        /// 50 ms returns 12:00:00.550.
        /// </summary>
        private DateTime ProcessTimestamp(IDataMessage msg)
        {
            if (LastPidSampleTime == default(DateTime))
            {
                LastPidSampleTime = DateTime.Now - TimeSpan.FromMilliseconds(msg.TimeOffsetMs);
            }

            var ts = (LastPidSampleTime + TimeSpan.FromMilliseconds(msg.TimeOffsetMs));
            LastPidSampleTime = ts;
            return ts;
        }

        /// <summary>
        /// Both steps tolerate null, so this can run repeatedly and before any session exists.
        /// </summary>
        private void StopDaq()
        {
            MockLorsatixRpcSession?.StopStreamingPidData();
            DataStreamSubscription?.Dispose();
            DataStreamSubscription = null;
        }

        protected virtual void Dispose(bool disposing)
        {
            // The flag ensures StopDaq runs at most once through disposal.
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
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
