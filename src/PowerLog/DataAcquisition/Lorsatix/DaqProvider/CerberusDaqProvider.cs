/*
 * Streams live PID data from a Cerberus device session and reports which database PIDs the
 * connected vehicle supports. The session arrives through OnMessage as a
 * SetStreamingDeviceMessage, and EnumeratePids and StartDaq both use it. EnumeratePids loads PIDs
 * through the database loader and splits them using an encrypted per-vehicle cache file. It
 * queries the device only for PIDs whose support is unknown, then rewrites the cache. Start and
 * ApplyChanges (re)start streaming for the roster's active PIDs sorted by address. Each incoming
 * message is mapped by index into ActivePids, given a running timestamp and raised through
 * DataAvailable.
 */
using Common.Interfaces;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Lorsatix.Pid.Loader;
using DataAcquisition.Interfaces;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Communication.Cerberus.Dtos;
using Devices.Communication.Cerberus.Interfaces;
using Devices.Communication.Cerberus.Models;
using Devices.Communication.Cerberus.Models.Pids;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using DataLogging.Common.Helpers;
using Ixravo.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;

using CerberusLogging = Serilog.ILogger;
using DataAcquisition.Common;
using DataAcquisition.Message;

namespace DataAcquisition.Lorsatix.DaqProvider
{
    [Export(typeof(IDaqInjectableComponent))]
    public class CerberusDaqProvider : IDaqProvider, IDaqMessageHandler
    {
        /// <summary>
        /// Holds the per-channel subscriptions; StartDaq reads the active PIDs from it each time
        /// streaming is (re)started.
        /// </summary>
        protected PidSubscriptionRoster Roster;
        /// <summary>
        /// Set by Start so that ApplyChanges knows whether to resume streaming after updating the
        /// roster.
        /// </summary>
        protected bool Started = false;

        /// <summary>
        /// Sorted by ParamAddr in StartDaq; HandleDeviceMessageReceived uses each message's
        /// PidIndex as a position in this array, so its order has to match the address order sent
        /// to the device.
        /// </summary>
        protected LorsatixPid[] ActivePids;
        /// <summary>
        /// Running sample clock; StartDaq resets it to default so the first message after a restart
        /// re-anchors it.
        /// </summary>
        protected DateTime LastPidSampleTime;
        /// <summary>
        /// Set names for the connected vehicle, built in EnumeratePids and handed to the PID
        /// loader.
        /// </summary>
        protected object PidLoaderDetails;
        private bool IsDisposed;

        public string Name
        {
            get { return Common.DataAcquisitionActorNames.CerberusProvider; }
        }

        [Import]
        protected IPidLoaderLocator PidLoaderLocator { get; set; }

        [Import]
        protected IDI Di { get; set; }

        protected ICerberusSession CerberusSession { get; set; }
        protected IDisposable DataStreamSubscription { get; set; }

        protected Dictionary<LorsatixPid, DateTime> LastSampleTime = new Dictionary<LorsatixPid, DateTime>();

        /// <summary>
        /// Path to cache file with results of PID support queries for current vehicle.
        /// Will be null when file path cannot be determined.
        /// </summary>
        private string PidSupportCacheFilePath
        {
            // Recomputed on every access, and each access also creates the folder:
            // CommonApplicationData, then the configured subfolder, then "Cerberus".
            get
            {
                try
                {
                    // If the config key is missing, Path.Combine throws on the null segment; that
                    // is caught below and the path becomes null.
                    var pathToPidsSupportedCacheFile = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
                    string pidSupportedCacheFileLocationFromConfig = ConfigurationManager.AppSettings["PidSupportedCacheFileLocation"];
                    string pidSupportedCacheFileFullLocation = Path.Combine(pathToPidsSupportedCacheFile, pidSupportedCacheFileLocationFromConfig, "Cerberus");
                    //create folder if it does not exist
                    Directory.CreateDirectory(pidSupportedCacheFileFullLocation);
                    // One file per device Id and VIN, so a different vehicle or device gets its
                    // own cache.
                    string pidSupportedCacheFileName = $"{((IDaqDeviceSession)CerberusSession).Id}_{((IDaqDeviceSession)CerberusSession).Vin}.pcal";
                    return Path.Combine(pidSupportedCacheFileFullLocation, pidSupportedCacheFileName);
                }
                catch
                {
                    return null;
                }
            }
        }

        [ImportingConstructor]
        public CerberusDaqProvider(IDI di)
        {
            // The roster is owned by this instance and starts empty, so StartDaq streams nothing
            // until ApplyChanges adds subscriptions.
            Roster = new PidSubscriptionRoster();
        }

        public event ChannelDaqDelegate DataAvailable;
        public void ApplyChanges(IDaqChannel channel, PidChangeset changeset)
        {
            // Streaming is stopped before the roster changes so the device never sends data
            // indexed against an outdated ActivePids array.
            StopDaq();
            Roster.UpdateSubscriptions(channel, changeset);

            if (Started)
                StartDaq();
        }

        public void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration)
        {
            // Requires CerberusSession to have been set by OnMessage first.
            var setNamesForConnectedVehicle = StreamingSessionOpener.GetSetNamesForConnectedVehicle(CerberusSession);

            PidLoaderDetails = new PidLoaderDetails
            {
                SetNames = setNamesForConnectedVehicle
            };
            // Uses the loader registered under the Lorsatix provider name; its DiagsDbVersion
            // decides whether the cache file is still valid.
            var diagsDbLoader = PidLoaderLocator.Locate(Common.DataAcquisitionActorNames.LorsatixProvider) as BasicPidLoader;
            string diagsDbVersion = diagsDbLoader.DiagsDbVersion;
            // Distinct removes duplicate PIDs returned by the loader before support is looked up.
            var lorsatixPids = diagsDbLoader.LoadOrSupplementPids<object>(PidLoaderDetails, null).Cast<LorsatixPid>().Distinct();
            var supportedPids = QuerySupportedPids(lorsatixPids, diagsDbVersion);

            // Only supported PIDs are reported, and the callback runs synchronously before this
            // method returns.
            onEnumeration.Invoke(supportedPids, null);
        }

        private void ClearCachedPidSupportData()
        {
            // A null path means it could not be built; a failed delete is ignored, and the next
            // enumeration simply reuses whatever file remains.
            if (PidSupportCacheFilePath != null)
            {
                try
                {
                    File.Delete(PidSupportCacheFilePath);
                }
                catch (Exception e) {
                }
            }
        }

        public void Start()
        {
            // Repeated calls do nothing while the flag is set.
            if (Started)
                return;

            Started = true;
            StartDaq();
        }


        private void StartDaq()
        {
            // Keeps only the roster PIDs that belong to the Lorsatix provider, ordered by address
            // so message indexes line up.
            ActivePids = Roster.GetActivePids()
                .Where(p => p.ProviderName == Common.DataAcquisitionActorNames.LorsatixProvider)
                .Cast<LorsatixPid>().OrderBy(p => p.ParamAddr).ToArray();
            // With no active PIDs the device is not asked to stream and no subscription is made.
            if (ActivePids.Length == 0)
                return;

            LastPidSampleTime = new DateTime();
            // Only PIDs that have an address are requested; the session may return null, hence the
            // conditional subscribe.
            var observable = CerberusSession.StartStreamingPidData(ActivePids.Where(x => x.ParamAddr.HasValue).Select(x => (uint)x.ParamAddr.Value));
            DataStreamSubscription = observable?.Subscribe(HandleDeviceMessageReceived);
        }

        /// <summary>
        /// Support is resolved from the cache first, and the device is asked only about PIDs the
        /// cache does not cover.
        /// </summary>
        private IEnumerable<IPid> QuerySupportedPids(IEnumerable<LorsatixPid> dbPids, string dbVersion)
        {
            HashSet<LorsatixPid> supportedPids;
            HashSet<LorsatixPid> unsupportedPids;
            HashSet<LorsatixPid> pidsWithUnknownSupport;
            LoadPidSupportCacheFile(dbVersion, dbPids.ToHashSet(), out supportedPids, out unsupportedPids, out pidsWithUnknownSupport);

            // If every PID is already known from the cache, there is no device round trip and no
            // cache rewrite.
            if (pidsWithUnknownSupport != null && pidsWithUnknownSupport.Any())
            {
                // create mappings from 32-bit PID address to LorsatixPid, for efficient lookup
                var pidAddrMap = pidsWithUnknownSupport
                    .Where(x => x.ParamAddr.HasValue)
                    .GroupBy(x => (ulong)x.ParamAddr.Value)
                    .ToDictionary(x => x.Key, x => x.AsEnumerable());

                // query device for supported PIDs
                var sessionPids = Task.Run(() => CerberusSession.GetSupportedPidsAsync()).GetAwaiter().GetResult();

                // record which PIDs are supported
                foreach (var ecu in sessionPids.ECUs)
                {
                    // Keys are addresses widened to ulong; several database PIDs can share one
                    // address, so each key maps to a group, and one match marks the whole group
                    // supported.
                    foreach (var pidinfo in ecu.Pids)
                    {
                        if (pidAddrMap.TryGetValue(pidinfo.Address.Value, out var dbpids))
                        {
                            foreach (var lorsatixPid in dbpids)
                            {
                                supportedPids.Add(lorsatixPid);
                            }
                        }
                    }
                }

                foreach (var sensor in sessionPids.Sensors)
                {
                    foreach (var pidinfo in sensor.Pids)
                    {
                        // Sensor addresses are converted to UInt32 and then widened, so they match
                        // the same keys as ECU addresses.
                        if (pidAddrMap.TryGetValue(Convert.ToUInt32(pidinfo.Address), out var dbpids))
                        {
                            foreach (var lorsatixPid in dbpids)
                            {
                                supportedPids.Add(lorsatixPid);
                            }
                        }
                    }
                }

                // record which PIDs are not supported
                foreach (var pidWithUnknown in pidsWithUnknownSupport.Where(x => !supportedPids.Contains(x)))
                {
                    // Any PID still unknown after both device lists were checked is recorded as
                    // unsupported, so the cache stores both outcomes.
                    unsupportedPids.Add(pidWithUnknown);
                }

                // write cache file with new results
                SavePidSupportCacheFile(dbVersion, supportedPids, unsupportedPids);
            }

            // return list of supported PIDs
            return supportedPids;
        }

        /// <summary>
        /// Save file with results of supported PID query.
        /// </summary>
        /// <param name="dbVersion">Version of PIDs database.</param>
        /// <param name="supportedPids">List of PIDs supported.</param>
        /// <param name="unsupportedPids">List of PIDs not supported.</param>
        private void SavePidSupportCacheFile(string dbVersion, HashSet<LorsatixPid> supportedPids, HashSet<LorsatixPid> unsupportedPids)
        {
            // Without a database version the file could never be matched on load, so nothing is
            // written.
            if (string.IsNullOrWhiteSpace(PidSupportCacheFilePath) || string.IsNullOrWhiteSpace(dbVersion))
            {
                return;
            }

            try
            {
                // convert to supported pid record
                var supportedPidRecords = new HashSet<SupportedPid>();
                foreach (var pid in supportedPids)
                {
                    // Each PID becomes a record carrying its support flag; supported and
                    // unsupported PIDs share one set.
                    supportedPidRecords.Add(pid.CreateSupportedPidRecord(true));
                }
                foreach (var pid in unsupportedPids)
                {
                    supportedPidRecords.Add(pid.CreateSupportedPidRecord(false));
                }

                // serialize to file
                var supportedPidSerializable = new SupportedPids
                {
                    DatabaseVersion = dbVersion,
                    Pids = supportedPidRecords
                };
                // The file is encrypted; LoadPidSupportCacheFile reads it back with the matching
                // Crypto decryptor.
                var encryptor = Crypto.CreateEncryptor();
                SupportedPidsSerializer.SerializeToFile(PidSupportCacheFilePath, supportedPidSerializable, encryptor);
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Load cache file (if it exists and is current) with results of previous PID support query for current vehicle.
        /// </summary>
        /// <param name="dbVersion">Version of PIDs database.</param>
        /// <param name="loadedPids">List of all PIDs in database.</param>
        private void LoadPidSupportCacheFile(string dbVersion, HashSet<LorsatixPid> loadedPids, out HashSet<LorsatixPid> supportedPids, out HashSet<LorsatixPid> unsupportedPids, out HashSet<LorsatixPid> unknownPids)
        {
            // The out sets are created before the try so the catch block can reset them.
            supportedPids = new HashSet<LorsatixPid>();
            unsupportedPids = new HashSet<LorsatixPid>();
            unknownPids = new HashSet<LorsatixPid>();

            try
            {
                SupportedPids supportedPidsCache = null;

                // if cache file exists, read it
                var hasCacheFile = !string.IsNullOrEmpty(PidSupportCacheFilePath) && File.Exists(PidSupportCacheFilePath);
                var hasDbVersion = !string.IsNullOrWhiteSpace(dbVersion);
                if (hasCacheFile && hasDbVersion)
                {
                    // Read only when both a file and a database version exist; otherwise the cache
                    // stays null and every PID is unknown.
                    supportedPidsCache = SupportedPidsSerializer.DeSerializeFromFile(PidSupportCacheFilePath, Crypto.CreateDecryptor());
                }

                // determine which PIDs are already known supported/unsupported
                if (supportedPidsCache != null && dbVersion == supportedPidsCache.DatabaseVersion)
                {
                    // A duplicate Identifier in the file makes ToDictionary throw, which sends
                    // control to the catch and treats the whole cache as unusable.
                    var cache = supportedPidsCache.Pids.ToDictionary(x => x.Identifier);

                    // see which supported PIDs are recorded in cache file
                    foreach (var lorsatixPid in loadedPids)
                    {
                        // A PID recorded as supported goes to the supported set and one recorded
                        // as unsupported to the other, while a PID absent from the file, such as
                        // one new to the database, becomes unknown and is queried.
                        if (cache.TryGetValue(lorsatixPid.GetSupportedPidRecordIdentifier(), out var cachedPid))
                        {
                            if (cachedPid.IsSupported)
                            {
                                supportedPids.Add(lorsatixPid);
                            }
                            else
                            {
                                unsupportedPids.Add(lorsatixPid);
                            }
                        }
                        else
                        {
                            unknownPids.Add(lorsatixPid);
                        }
                    }
                }
                else
                {
                    // A missing file, a missing version or a version mismatch marks every loaded
                    // PID unknown, forcing a full device query.
                    unknownPids = loadedPids.ToHashSet();
                }
            }
            catch (Exception e)
            {
                // some failure while reading cache file, assume cache file is empty or corrupt
                supportedPids.Clear();
                unsupportedPids.Clear();
                // Any read or decrypt failure is treated like a missing cache.
                unknownPids = loadedPids.ToHashSet();
            }
        }

        private void HandleDeviceMessageReceived(IDataMessage pidDataMessage)
        {
            // PidIndex is a position in ActivePids, the address-sorted array built by StartDaq.
            LorsatixPid pid = ActivePids[pidDataMessage.PidIndex];

            // A nonzero Sign selects the signed raw value before ResolveValue converts it to the
            // PID's value.
            double rawValue = pid.Sign != 0 ? pidDataMessage.SignedValue : pidDataMessage.UnsignedValue;
            var sample = new DaqSample<double>(pid, ProcessTimestamp(pidDataMessage), pid.ResolveValue(rawValue));
            DataAvailable?.Invoke(new[] { new CachedSample(sample) });
        }

        /// <returns>Returns Calculated sample time</returns>
        private DateTime ProcessTimestamp(IDataMessage msg)
        {
            // The first message anchors the clock at now minus its offset, so its own timestamp
            // equals now; later offsets accumulate. With offsets 100 then 50 ms, the first sample
            // is stamped now and the second now+50 ms.
            if (LastPidSampleTime == default(DateTime))
                LastPidSampleTime = DateTime.Now - TimeSpan.FromMilliseconds(msg.TimeOffsetMs);

            DateTime thisMomentsTimestamp = LastPidSampleTime + TimeSpan.FromMilliseconds(msg.TimeOffsetMs);
            LastPidSampleTime = thisMomentsTimestamp;

            return thisMomentsTimestamp;
        }

        private void StopDaq()
        {
            // Works with no session or subscription; the device is told to stop before the
            // subscription is dropped.
            CerberusSession?.StopStreamingPidData();
            DataStreamSubscription?.Dispose();
            DataStreamSubscription = null;
        }

        public void OnMessage(IDaqActorMessage message)
        {
            if (message is SetStreamingDeviceMessage setDeviceMessage)
            {
                // Replaces the session used by enumeration, streaming and the cache file name.
                CerberusSession = (ICerberusSession)setDeviceMessage.DaqDeviceSession;
                // When requested, the cached support results are deleted so the next EnumeratePids
                // queries the device again.
                if (setDeviceMessage.ClearCachedPidSupportData)
                    ClearCachedPidSupportData();
            }
        }

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
            System.GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Guards against stopping streaming twice when Dispose is called again.
            if (!IsDisposed)
            {
                if (disposing)
                {
                    StopDaq();
                }
                IsDisposed = true;
            }
        }
    }
}
