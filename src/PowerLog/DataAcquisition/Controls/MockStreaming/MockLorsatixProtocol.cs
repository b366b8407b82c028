/*
 * Fake Lorsatix protocol that replays PID values from a recorded log file as if they were streamed
 * live. The constructor reads the log through a log-file channel, groups the samples by PID,
 * spline-interpolates each PID up to 200 Hz clamped to scalar limits, and records the time span
 * covered. Most protocol members do nothing or return fixed values.
 * MockStreamingLorsatixRpcSession exposes it as a device session: StartStreamingPidData calls
 * StartMockStreaming, which must run before Received is read, and which builds an endless
 * round-robin message sequence that maps wall-clock time onto the recording.
 */
using Common.Interfaces;
using DataAcquisition.Common;
using DataAcquisition.Lorsatix.MockStreaming;
using DataAcquisition.Lorsatix.Pid;
using DataAcquisition.Interfaces;
using DataAcquisition.Models;
using Devices.Common.Interfaces;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.Protocol.Message;
using Devices.Communication.Lorsatix;
using Devices.Communication.Lorsatix.Devices;
using Devices.Communication.Lorsatix.Interfaces;
using Devices.Communication.Lorsatix.Toolkit;
using Devices.Communication.Lorsatix.Toolkit.LorsatixRpcResponse;
using Ixravo.PowerCal.ViewModels.StripChart;
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace DataAcquisition.Controls.MockStreaming;

public class MockLorsatixProtocol : ILorsatixProtocol
{
    /// <summary>
    /// Reported as the VIN by the session's GetVehicleInfo.
    /// </summary>
    public readonly string MockDataSourceVin = "1ABCD23E4FG567890";
    /// <summary>
    /// Resolved against the working directory at construction time.
    /// </summary>
    private readonly string MockDataSourceLogFile = Path.Combine(Directory.GetCurrentDirectory(), @"logs\demo_run4_17ChargerScatpack.log");
    /// <summary>
    /// Target rate used both for interpolation density and for spacing the streamed messages.
    /// </summary>
    public const int MessageFrequencyPerPidInHz = 200;

    public LorsatixDeviceDetails DeviceDetails { get; } = new()
    {
        DeviceID = "MockLorsatixDeviceId",
        Location = "",
        PrettyName = "MockLorsatixDevice",
        SerialNumber = "0",
    };

    public int MaxMessagesPerCycle { get; set; } = int.MaxValue;

    public MockLorsatixProtocol(IDataAcquisition daq)
    {
        // Without the file, Pids and PidData stay null, so the members that read them need the
        // file to be present.
        if (File.Exists(MockDataSourceLogFile))
        {
            PidData = LoadPidDataSamplesFromLogFile(daq, MockDataSourceLogFile);
            Pids = PidData.Keys.ToList();
        }
    }

    public List<LorsatixPid> Pids { get; }
    protected Dictionary<LorsatixPid, SortedConcurrentPidDataList<DaqSample<double>>> PidData { get; }
    protected DateTime StartTime { get; set; }
    protected DateTime EndTime { get; set; }

    public bool IsInRpcMode { get; private set; }

    public ICipher? Crypto { get; set; }

    public bool CanChangeBaudRate { get => true; }

    public bool IsChannelOpen { get => true; }

    public long ModeHint { get; set; }

    public bool IsBusy => false;

    /// <summary>
    /// Null until StartMockStreaming assigns it, and replaced on each call.
    /// </summary>
    public IObservable<Devices.Common.Protocol.Message.ProtocolMessage> Received { get; private set; }
    public Devices.Common.Protocol.Message.ProtocolMessage MostRecentMessage => null;

    /// <summary>
    /// Explicit interface member that returns the same details object.
    /// </summary>
    IDeviceDetails Devices.Common.Interfaces.Protocol.IProtocol.DeviceDetails => DeviceDetails;

    public void Cancel()
    {
        // Intentionally left empty.
    }

    public void CloseChannel()
    {
        // Intentionally left empty.
    }

    public void Dispose()
    {
        // Intentionally left empty.
    }

    public void FlushChannel(bool now)
    {
        // Intentionally left empty.
    }

    public void FlushMostRecentMessage()
    {
        // Intentionally left empty.
    }

    /// <summary>
    /// Reports success so callers go on as if a channel were open.
    /// </summary>
    public bool OpenChannel()
    {
        return true;
    }

    public void RunCommandList<TContext>(Devices.Common.Interfaces.Protocol.CommandListDelegate<TContext> cld, TContext context, Func<Devices.Common.Protocol.Message.ProtocolMessage, bool> fnIsMatch, Action<TContext> callback)
        where TContext : Devices.Common.Toolkit.ToolkitResult
    {
        // Intentionally left empty.
    }

    public void RunCommandList_deprecated<TContext>(Devices.Common.Interfaces.Protocol.CommandListDelegate<TContext> cld, TContext context, Func<Devices.Common.Protocol.Message.ProtocolMessage, bool> fnIsMatch, Action<Devices.Common.Protocol.IAtomicEvent, Exception> onError)
    {
        // Intentionally left empty.
    }

    public void SendAndReceive<M>(Devices.Common.Protocol.Command.ProtocolCommand command, TimeSpan? timeout, Action<M, Exception> onResponse) where M : Devices.Common.Protocol.Message.ProtocolMessage
    {
        // Intentionally left empty.
    }

    public void SendQuick(Devices.Common.Protocol.Command.ProtocolCommand command)
    {
        // Intentionally left empty.
    }

    public bool SetBaud(uint BaudRate)
    {
        return true;
    }

    public void ToggleLowLevelLogging(bool enableReadLogging, bool enableWriteLogging)
    {
        // Intentionally left empty.
    }

    /// <summary>
    /// Reads every sample from the log through a temporary channel, sorts them by time, buckets
    /// them per PID, interpolates each bucket, and sets StartTime and EndTime before disposing the
    /// channel.
    /// </summary>
    private Dictionary<LorsatixPid, SortedConcurrentPidDataList<DaqSample<double>>> LoadPidDataSamplesFromLogFile(IDataAcquisition daq, string logFileAbsolutePath)
    {
        List<LorsatixPid> pids = null;
        List<DaqSample<double>> daqSamples = new List<DaqSample<double>>();
        Dictionary<LorsatixPid, SortedConcurrentPidDataList<DaqSample<double>>> pidData = new Dictionary<LorsatixPid, SortedConcurrentPidDataList<DaqSample<double>>>();
        IDaqChannel daqChannel = null;
        IDaqObservable daqObservable = null;

        ManualResetEventSlim completionEvent = new ManualResetEventSlim();
        (daqChannel, daqObservable) = LogFileOpener.CreateLogFileChannel(logFileAbsolutePath, completionEvent.Set, daq);
        // Relies on this callback running before the call returns; otherwise pids is still null at
        // the loop below.
        daqChannel.EnumeratePids((channelPids, ex) =>
        {
            pids = channelPids.OfType<LorsatixPid>().ToList();
        });
        foreach (var pid in pids)
            pidData[pid] = new SortedConcurrentPidDataList<DaqSample<double>>(pid);
        // Starts only the PIDs found in the log, so every sample below maps to an existing key.
        daqChannel.ApplyChanges(PidChangeset.Start(pids));
        daqChannel.Start(channelDaqSamples =>
        {
            daqSamples.AddRange(channelDaqSamples.OfType<DaqSample<double>>());
        });
        // The channel calls completionEvent.Set when it finishes; after 5 seconds the method goes
        // on with whatever samples have arrived.
        completionEvent.Wait(5000);
        // Batches may arrive out of order, so a global sort keeps each PID's list chronological
        // and makes First and Last the true span.
        daqSamples = daqSamples.OrderBy(x => x.Timestamp).ToList();

        foreach (DaqSample<double> sample in daqSamples)
            pidData[sample.Pid as LorsatixPid].Add(sample);

        foreach (var pidDataList in pidData.Values)
        {
            InterpolateDataPoints(pidDataList);
        }

        // First throws if the log yielded no samples.
        StartTime = daqSamples.First().Timestamp;
        EndTime = daqSamples.Last().Timestamp;

        daqChannel?.Dispose();
        daqChannel = null;
        daqObservable?.Dispose();
        daqObservable = null;

        return pidData;
    }

    /// <summary>
    /// Interpolates pid data up to the intended mock streaming frequency. This interpolation is coerced to the min and max
    /// values of scalar pids.
    /// </summary>
    private void InterpolateDataPoints(SortedConcurrentPidDataList<DaqSample<double>> pidDataList)
    {
        // Snapshot taken before the list is cleared and refilled below.
        var pidDataArray = pidDataList.SortedDataSnapshot();
        TimeSpan duration = pidDataList.LastOrDefault().Timestamp - pidDataList.FirstOrDefault().Timestamp;
        double timesPerSecond = pidDataList.Count / duration.TotalSeconds;
        // Example: 100 samples over 10 s is 10 per second, giving 200 / 10 = 20. A source already
        // at or above 200 Hz, or a single sample (zero duration, infinite rate), truncates to 0.
        int interpolationMultiplier = (int)(MessageFrequencyPerPidInHz / timesPerSecond);
        var interpolatedPoints = StripChartDataSmoothing.SplineInterpolate(pidDataArray.Select(x => (x.Timestamp, x.Value)), interpolationMultiplier);

        pidDataList.Clear();

        bool coerceValues = false;
        double minValue = 0;
        double maxValue = 0;
        if (pidDataList.Pid is LorsatixScalarPid lorsatixScalarPid)
        {
            // First throws if a scalar PID has no ScalarMetadata.
            var meta = lorsatixScalarPid.Metadata.First(n => n is ScalarMetadata) as ScalarMetadata;
            coerceValues = true;
            minValue = meta.MinimumValue;
            maxValue = meta.MaximumValue;
        }

        // Splines can overshoot the source data, so values are clamped: with limits 0 to 100, an
        // interpolated 103.2 becomes 100.
        foreach (var point in interpolatedPoints)
        {
            (DateTime timestamp, double value) = point;
            var coercedValue = value;

            if (coerceValues)
            {
                if (value < minValue)
                    coercedValue = minValue;
                if(value > maxValue)
                    coercedValue = maxValue;
            }
            pidDataList.Add(new DaqSample<double>(pidDataList.Pid, timestamp, coercedValue));
        }
    }

    /// <summary>
    /// Each call creates a new session that shares this protocol and its data.
    /// </summary>
    public IDaqDeviceSession StartSession()
    {
        return new MockStreamingLorsatixRpcSession(this);
    }

    internal void StartMockStreaming(IEnumerable<(uint PidAddress, byte PidSize)> pidAddressesAndSizes)
    {
        // Get the subset of pids from PidData that fits the requested addresses.
        var pidAddressesToStream = pidAddressesAndSizes.Select(x => x.PidAddress).ToHashSet();
        // Matching uses only the address; requested sizes are ignored, and addresses with no
        // loaded PID are skipped.
        var pidsToStream = Pids.Where(x => pidAddressesToStream.Contains((uint)x.ParamAddr.Value)).ToList();

        // Each pid is streamed at 200 Hz, so the messages are spaced out evenly between all pids
        // so that we don't overwhelm the reactive middleware.
        DateTime streamStartTime = DateTime.Now;
        // Span of the recording; playback wraps around it, and it must be non-zero for the modulo
        // below.
        TimeSpan pidDataDomain = EndTime - StartTime;
        // 50000 ticks is 5 ms, one period at 200 Hz, split across the PIDs: 4 PIDs give 12500
        // ticks (1.25 ms), so each PID recurs every 5 ms. With no matching PID this divides by
        // zero.
        TimeSpan messageInterval = TimeSpan.FromTicks(50000 / pidsToStream.Count);

        // Only the first message is delayed.
        TimeSpan tempDelay = TimeSpan.FromMilliseconds(200);

        // The index wraps back to 0 after the last PID, so the condition stays true and the
        // sequence never completes on its own. Each subscription runs its own cold generator.
        Received = System.Reactive.Linq.Observable.Generate(
            initialState: 0,
            condition: (int x) => x < pidsToStream.Count,
            iterate: (int x) => x == pidsToStream.Count - 1 ? 0 : x + 1,
            resultSelector: (int pidIndex) =>
            {
                // Holds its thread busy for the whole interval on every message.
                var busyLoop = new System.Diagnostics.Stopwatch();
                busyLoop.Start();
                while (busyLoop.Elapsed < messageInterval)
                {
                    // Do nothing - sleeps are not precise enough.
                }
                busyLoop.Stop();

                var timestamp = DateTime.Now;
                var pid = pidsToStream[pidIndex];

                var diff = (timestamp - streamStartTime);
                var modDiff = TimeSpan.FromTicks(diff.Ticks % pidDataDomain.Ticks);
                // Example: with a 60 s recording, 75 s after streaming starts maps to StartTime +
                // 15 s.
                var domainTimestamp = StartTime + modDiff;

                // Uses the interpolated sample nearest in time for this PID.
                var closestSample = PidData[pid].ClosestOrDefault(domainTimestamp);

                var message = new MockLorsatixPidDataMessage()
                {
                    TimeStamp = timestamp,
                    Value = closestSample.Value,
                    Pid = pid,
                };
                return message;
            },
            timeSelector: (int x) =>
            {
                // The delay variable is shared across subscriptions, so only the first message of
                // the first run waits 200 ms.
                var delay = tempDelay;
                tempDelay = TimeSpan.FromMilliseconds(0);
                return delay;
            }
        );
    }
}

/// <summary>
/// Device session backed by a MockLorsatixProtocol. Streaming and PID support checks are served
/// from the protocol's loaded data, and most file and RPC operations throw NotImplementedException.
/// </summary>
public class MockStreamingLorsatixRpcSession : IDaqDeviceSession
{
    public MockStreamingLorsatixRpcSession(MockLorsatixProtocol mockProtocol)
    {
        MockProtocol = mockProtocol;
    }

    private MockLorsatixProtocol? MockProtocol { get; set; }
    public bool PidDataStreamingIsActive { get; private set; }
    public int MaxStreamingPidCount => int.MaxValue;
    public string DaqProviderName => "MockDaqProvider";

    /// <summary>
    /// Builds a new ToolInfo on each read.
    /// </summary>
    public string Id => ToolInfo.Id;
    /// <summary>
    /// Builds a new vehicle info on each read through CachedVehicleInfo.
    /// </summary>
    public string Vin => CachedVehicleInfo.Vin;

    /// <summary>
    /// A new object on each read, so Date reflects the time of access.
    /// </summary>
    public ToolInfo ToolInfo => new ToolInfo()
    {
        Part = "MockToolPart",
        Id = "MockToolId",
        Date = DateTime.Now.ToString(),
        IsMarried = false,
        Name = "MockToolName",
        Protocol = "MockToolProtocol",
        RpcXmlProtocol = "MockToolXmlRpcProtocol",
        Type = "MockToolType",
        Version = "MockToolVersion"
    };

    /// <summary>
    /// Not assigned in this class; GetVehicleInfo places its current value in Controllers.
    /// </summary>
    private Controller MockController { get; set; }
    /// <summary>
    /// GetVehicleInfo returns a completed task, so GetResult returns right away.
    /// </summary>
    public IVehicleInfo CachedVehicleInfo => GetVehicleInfo().GetAwaiter().GetResult();

    public event EventHandler<CheckPidSupportProgressEventArgs> CheckPidSupportProgress;

    public Task<XmlRpcContext> BusWritePacket(string packetName, string hexString)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Checks each address against the protocol's PIDs and raises a progress event per address,
    /// with percent = index / (count - 1) * 100. Five addresses give 0, 25, 50, 75, 100; a single
    /// address gives 0/0, which is NaN.
    /// </summary>
    public async Task<List<uint>> CheckPidSupport(IEnumerable<uint> pidAddresses)
    {
        List<uint> supportedAddresses = new List<uint>();
        List<uint> indexedPidAddresses = new List<uint>(pidAddresses);

        foreach (var address in indexedPidAddresses)
        {
            if (MockProtocol.Pids.Any(y => y.ParamAddr == address))
                supportedAddresses.Add(address);
            // IndexOf returns the first match, so a repeated address reports the earlier position.
            int index = indexedPidAddresses.IndexOf(address);
            double percentComplete = (index / (double)(indexedPidAddresses.Count() - 1) * 100.0);
            var progressCallback = new CheckPidSupportProgressEventArgs(index + 1, indexedPidAddresses.Count(), supportedAddresses.Count, percentComplete);
            CheckPidSupportProgress?.Invoke(this, progressCallback);
            // Yields between addresses so progress handlers can run.
            await Task.Delay(1);
        }

        return supportedAddresses;
    }

    public Task<XmlRpcContext> DeleteFileExt(string filePath)
    {
        throw new NotImplementedException();
    }

    public void Dispose()
    {
        // Intentionally Left Empty
    }

    public Task<string> GetAnalogConfig()
    {
        throw new NotImplementedException();
    }

    public Task<uint> GetCrc(string filePath)
    {
        throw new NotImplementedException();
    }

    public Task<string> GetDiagnostics()
    {
        throw new NotImplementedException();
    }

    public Task<string> GetFileList(string startDirectory, string fileFilter = "")
    {
        throw new NotImplementedException();
    }

    public Task<string> GetLogData(string filePath, Action<int> progressCallback = null)
    {
        throw new NotImplementedException();
    }

    /// <summary>
    /// Always reports a healthy status.
    /// </summary>
    public Task<bool> GetStatus()
    {
        return Task.FromResult(true);
    }

    public Task<IVehicleInfo> GetVehicleInfo()
    {
        VehicleInfo vehicleInfo = new VehicleInfo()
        {
            Controllers = new Controller[] { MockController },
            EcuCount = 1,
            KeyOn = true,
            TransportBus = "MockBus",
            Vin = MockProtocol?.MockDataSourceVin
        };

        return Task.FromResult(vehicleInfo as IVehicleInfo);
    }

    public bool ProtocolInstanceMatches(Devices.Common.Interfaces.Protocol.IDaqDeviceProtocol protocol)
    {
        // Reference comparison: only the exact protocol instance this session wraps matches.
        return protocol == MockProtocol;
    }

    public Task<string> QueryInterface(string name)
    {
        throw new NotImplementedException();
    }

    public Task<byte[]> ReadFile(string filePath, Action<int> progressCallback = null)
    {
        throw new NotImplementedException();
    }

    public Task<XmlRpcContext> ReadFileExt(string filePath, Action<int> progressCallback = null)
    {
        throw new NotImplementedException();
    }

    public Task<XmlRpcContext> StartCanDiagnosticSession()
    {
        throw new NotImplementedException();
    }

    public Task<XmlRpcContext> StartSciDiagnosticSession()
    {
        throw new NotImplementedException();
    }

    public Task<bool> WriteFile(string filePath, byte[] fileData, Action<int> progressCallback = null)
    {
        throw new NotImplementedException();
    }

    public Task<XmlRpcContext> WriteFileExt(string filePath, byte[] fileData, Action<int> progressCallback = null)
    {
        throw new NotImplementedException();
    }

    public void StopStreamingPidData()
    {
        // Only clears the flag; the message sequence keeps producing until subscribers dispose
        // their subscriptions.
        PidDataStreamingIsActive = false;
    }

    public IObservable<IDataMessage> StartStreamingPidData(IEnumerable<(uint PidAddress, byte PidSize)> pidAddressesAndSizes)
    {
        // Blocks until setup finishes, so Received is assigned before it is read on the next line.
        Task.Run(() => MockProtocol.StartMockStreaming(pidAddressesAndSizes)).GetAwaiter().GetResult();
        PidDataStreamingIsActive = true;
        return MockProtocol.Received.OfType<IDataMessage>();
    }
}
