/*
 * Talks to a Cerberus device over two channels at once. A SOAP client (vehicleInterfaceClient)
 * handles queries such as PID lists, vehicle info and EAS modules; a raw TCP socket carries
 * heartbeats and streamed PID samples. Connect starts the remote connection through SOAP and keeps
 * the sequence ID it returns, then opens the socket and starts a heartbeat thread. That thread
 * does all reads from the socket: it sends a heartbeat, waits for the matching reply, and for the
 * rest of each interval forwards PidData samples to the subject made by StartStreamingPidData.
 * Writes from both threads share SendLock. When the heartbeat loop ends for any reason, the socket
 * is closed and IsConnected drops to false.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Windows;
using System.Threading.Tasks;
using System.Collections.Generic;
using Cerberus.RemoteConnection;
using Common;
using Common.Interfaces;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Communication.Cerberus.Adapters;
using Devices.Communication.Cerberus.Interfaces;
using Devices.Communication.Cerberus.Models;
using Devices.Communication.Cerberus.Models.EAS;
using Google.Protobuf;
using System.Reactive.Subjects;
using DeviceStatus = Cerberus.RemoteConnection.Status;
using VehicleInfo = Devices.Communication.Cerberus.Models.VehicleInfo;
using System.Threading;
using System.Configuration;

namespace Devices.Communication.Cerberus.Toolkit
{
    public class CerberusSession : INotifyPropertyChanged, ICerberusSession
    {
        /// <summary>
        /// Milliseconds of each listening window between two heartbeats in KeepAlive.
        /// </summary>
        private const int Timeout = 3500;
        /// <summary>
        /// Exposed to callers through MaxStreamingPidCount.
        /// </summary>
        private const int MAX_STREAMING_PID_COUNT = 200;
        private const int SOCKET_SEND_TIMEOUT = 350000; //milliseconds = 350 seconds = 6 minutes
        private const int SOCKET_RECEIVE_TIMEOUT = 350000; //milliseconds = 350 seconds = 6 minutes

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<CheckPidSupportProgressEventArgs> CheckPidSupportProgress;

        /// <summary>
        /// Replaced by each Connect and set to null by CloseSocket. The heartbeat thread and
        /// SendRequest both use whichever instance is current.
        /// </summary>
        private Socket ServerSocket = null;
        public Thread HeartBeatThread { get; private set; }
        public vehicleInterfaceClient VehicleInterfaceClient { get; private set; }
        /// <summary>
        /// Both defaults are parsed from app settings when the session is constructed, so a missing
        /// or malformed setting makes construction throw. They can be changed before Connect, which
        /// reads them on each attempt.
        /// </summary>
        public IPAddress IPAddress { get; set; } = IPAddress.Parse(ConfigurationManager.AppSettings["DefaultCerberusEndPoint"]);
        public int Port { get; set; } = int.Parse(ConfigurationManager.AppSettings["DefaultCerberusPort"]);
        private ILog Logger { get; set; } = DILocator.Instance.One<ILog>();
        /// <summary>
        /// Returned by StartRemoteConnection on each Connect. Every heartbeat carries it, and only
        /// a reply with the same value counts as successful.
        /// </summary>
        private string SequenceId;
        /// <summary>
        /// Serializes socket writes, so a request frame from SendRequest and a heartbeat from the
        /// heartbeat thread never interleave their bytes.
        /// </summary>
        private readonly object SendLock = new object();
        /// <summary>
        /// Non-null only while a stream is active. ReceiveMessage pushes samples into it on the
        /// heartbeat thread, so subscribers are called on that thread.
        /// </summary>
        private Subject<IDataMessage> PidDataStream;
        /// <summary>
        /// Volatile because the heartbeat thread polls it in its loop while other threads set it
        /// through Disconnect, Connect or CloseSocket.
        /// </summary>
        private volatile bool _IsConnected = false;
        public bool IsConnected 
        {
            get => _IsConnected;
            private set
            {
                // Raises PropertyChanged only on a real change, so a second CloseSocket call does
                // not notify again.
                if (_IsConnected != value)
                {
                    _IsConnected = value;
                    OnPropertyChanged(nameof(IsConnected));
                }
            }
        }
        public Models.VehicleInfo CachedVehicleInfo { get; private set; }
        private ICerberusProtocol Protocol;
        private bool IsDisposed;

        public CerberusSession()
        {
        }

        /// <summary>
        /// Connects at once. On failure the protocol reference is dropped and construction throws,
        /// so an existing session was connected at least once. CachedVehicleInfo may still be null
        /// when the device reports no ECU data.
        /// </summary>
        public CerberusSession(ICerberusProtocol protocol):this()
        {
            Protocol = protocol;
            Connect();
            if (IsConnected == false)
            {
                Protocol = null;
                throw new Exception("Cerberus device failed to connect");
            }
            CachedVehicleInfo = GetVehicleInfo();
        }
        
        public int MaxStreamingPidCount => MAX_STREAMING_PID_COUNT;

        public string DaqProviderName => "CerberusDaqProvider";
        public string Id => string.Empty;
        /// <summary>
        /// An empty string, never null, when no vehicle info was cached.
        /// </summary>
        public string Vin => CachedVehicleInfo?.Vin ?? "";
        public bool PidDataStreamingIsActive => PidDataStream != null;

        /// <summary>
        /// Reference comparison: true only for the very protocol instance this session was built
        /// with, and false once Dispose has cleared it.
        /// </summary>
        public bool ProtocolInstanceMatches(IDaqDeviceProtocol protocol)
        {
            return Protocol == protocol;
        }
        /// <summary>
        /// Each call replaces the subject, so samples go only to the latest returned observable.
        /// The subject is assigned before the request is sent, so samples that arrive right after
        /// the send are not dropped for lack of a stream.
        /// </summary>
        public IObservable<IDataMessage> StartStreamingPidData(IEnumerable<uint> pidAddresses)
        {
            AssertActiveConnection();
            var request = new StreamPidData();
            request.PidAddress.AddRange(pidAddresses);
            PidDataStream = new Subject<IDataMessage>();
            SendRequest(request);
            return PidDataStream;
        }

        public void StopStreamingPidData()
        {
            // When not connected there is no socket to write to, so only the local subject is
            // dropped. Otherwise a request with no PID addresses is sent first.
            if (PidDataStream != null && IsConnected)
            {
                SendRequest(new StreamPidData());
            }
            PidDataStream = null;
        }

        // a request goes to the device framed as its answers are: '<' '!', big-endian 16-bit length, RemoteMessage
        private void SendRequest(IMessage request)
        {
            // The request is wrapped as the single Any detail of a RemoteMessage. For a 300-byte
            // body the header bytes are '<', '!', 0x01, 0x2C. SendHeartBeat serves here only as
            // the shared send-all loop.
            var message = new RemoteMessage();
            message.Details.Add(Google.Protobuf.WellKnownTypes.Any.Pack(request));
            var body = message.ToByteArray();
            lock (SendLock)
            {
                SendHeartBeat(new byte[] { (byte)'<', (byte)'!', (byte)(body.Length >> 8), (byte)body.Length }.Concat(body).ToArray());
            }
        }

        private void AssertActiveConnection()
        {
            if (!IsConnected)
            {
                throw new Exception("Device is not connected.");
            }
        }

        /// <summary>
        /// Only clears the flag. The heartbeat thread sees it at its next loop check, leaves
        /// KeepAlive and closes the socket in StartHeartBeat's finally block.
        /// </summary>
        public void Disconnect()
        {
            IsConnected = false;
        }

        public bool Connect()
        {
            // This local shadows the property and is the value returned. It becomes true only
            // after the socket has connected and the heartbeat thread has started.
            bool IsConnected = false;
            if (!this.IsConnected)
            {
                // let the previous heart beat thread finish with its own socket before a new one is made
                if (HeartBeatThread != null && HeartBeatThread != Thread.CurrentThread) HeartBeatThread.Join();
                // make sure to keep ip and port here to allow multiple connections from different servers
                IPEndPoint RemoteEndPoint = new IPEndPoint(IPAddress, Port);
                // A fresh socket is made on every attempt. Its address family follows IPAddress,
                // so IPv4 and IPv6 endpoints both work.
                ServerSocket = new Socket(IPAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp)
                {
                    SendTimeout = SOCKET_SEND_TIMEOUT,
                    ReceiveTimeout = SOCKET_RECEIVE_TIMEOUT
                };
                try
                {
                    // after client is constructed, connect to server endpoint and request proto stream
                    VehicleInterfaceClient = new vehicleInterfaceClient(new System.ServiceModel.BasicHttpBinding(), new System.ServiceModel.EndpointAddress($"http://{IPAddress}:{Port}/"));
                    // The SOAP call comes before the socket connect, and its sequence ID must be
                    // known before the heartbeat thread starts sending.
                    SequenceId = VehicleInterfaceClient.StartRemoteConnection(Port);

                    ServerSocket.Connect(RemoteEndPoint);
                    if (ServerSocket.Connected)
                    {
                        IsConnected = true;
                        this.IsConnected = IsConnected;
                        // start heart beat
                        HeartBeatThread = new Thread(StartHeartBeat);
                        // Threads are foreground threads by default, so this one keeps the process
                        // alive until its loop ends.
                        HeartBeatThread.Start();
                    }
                }  
                catch (ArgumentNullException ane)
                {
                    // Any failure, from the SOAP call or from the socket, is swallowed here: the
                    // socket is closed, IsConnected stays false and Connect returns false.
                    CloseSocket();
                }
                catch (SocketException se)
                {
                    CloseSocket();
                }
                catch (Exception e)
                {
                    CloseSocket();
                }
            }
            return IsConnected;
        }

        /// <summary>
        /// Body of the heartbeat thread. Exceptions, including the TimeoutException from
        /// GetHeartBeatHeader, only end the loop. The finally block then closes the socket, which
        /// sets IsConnected to false and notifies listeners.
        /// </summary>
        private void StartHeartBeat()
        {
            // send heart beats
            try
            {                
                KeepAlive();
            }
            catch (ArgumentNullException ane)
            {
            }
            catch (SocketException se)
            {
            }
            catch (Exception e)
            {
            }
            finally
            {
                CloseSocket();
            }
        }

        private void KeepAlive()
        {
            // The heartbeat is serialized once and resent unchanged each round. It goes out as a
            // bare HeartBeat message, without the '<!' frame that SendRequest adds.
            var hb_sequence = new HeartBeat { Sequence = SequenceId };
            byte[] hb_sequence_array = hb_sequence.ToByteArray();

            // Each round sends a heartbeat, waits for the matching reply, then listens for one
            // Timeout window. Any failed step returns, which ends the thread.
            while (IsConnected)
            {
                lock (SendLock)
                {
                    if (!SendHeartBeat(hb_sequence_array)) return;
                }
                if (!ReceivedSuccessfulHeartBeatResponse()) return;

                // until the next heartbeat, hand on the samples of a PID data stream as they come
                for (var next = DateTime.UtcNow.AddMilliseconds(Timeout); DateTime.UtcNow < next; Thread.Sleep(10))
                {
                    // Reads only once a full 4-byte header is waiting, so the loop never blocks in
                    // GetHeartBeatHeader. A null message means a bad header or a dropped
                    // connection.
                    if (ServerSocket.Available >= 4 && ReceiveMessage() == null) return;
                }
            }
        }

        /// <summary>
        /// Send-all loop, used for both heartbeats and framed requests. Socket.Send may write fewer
        /// bytes than asked: for a 100-byte array, a first send of 60 moves the offset to 60 with
        /// 40 bytes left.
        /// </summary>
        private bool SendHeartBeat(byte[] heartBeatSequenceArray)
        {
            int bytesLeftToSend = heartBeatSequenceArray.Length;
            while (bytesLeftToSend > 0)
            {
                int offset = heartBeatSequenceArray.Length - bytesLeftToSend;

                int bytesSent = ServerSocket.Send(heartBeatSequenceArray, offset, bytesLeftToSend, SocketFlags.None);

                // failed to send any bytes to socket, connection lost ?
                if (bytesSent <= 0) return false;
                bytesLeftToSend -= bytesSent;
            }
            return true;
        }

        /// <summary>
        /// Reads messages until one carries a HeartBeat; ReceiveMessage has already forwarded any
        /// PidData in earlier messages. The result is true only if one of those heartbeats has this
        /// session's SequenceId. A null message ends the search with false.
        /// </summary>
        private bool ReceivedSuccessfulHeartBeatResponse()
        {
            // samples of a PID data stream may come before the heartbeat's answer
            for (var message = ReceiveMessage(); message != null; message = ReceiveMessage())
            {
                var heartBeats = message.Details.Where(x => x.Is(HeartBeat.Descriptor)).Select(x => x.Unpack<HeartBeat>()).ToList();
                if (heartBeats.Any()) return heartBeats.Any(x => x.Sequence == SequenceId);
            }
            return false;
        }

        /// <returns>The device's next message, its PID samples handed on to the stream; null when none could be read.</returns>
        private RemoteMessage ReceiveMessage()
        {
            var header = GetHeartBeatHeader();
            int bytesLeftToRead;
            int bytesReceived;
            // Any other header gives null, which the heartbeat loop treats as a lost connection.
            if (header[0] == '<' && header[1] == '!')
            {
                // BitConverter reads in host order, and NetworkToHostOrder swaps the bytes back on
                // little-endian machines, so header bytes 0x01, 0x2C give 300.
                short dataLength = BitConverter.ToInt16(header, 2);
                dataLength = IPAddress.NetworkToHostOrder(dataLength);
                byte[] data = new byte[dataLength];
                bytesLeftToRead = dataLength;
                // Receive can return only part of the payload, so it loops until all dataLength
                // bytes are in.
                while (bytesLeftToRead > 0)
                {
                    int offset = dataLength - bytesLeftToRead;
                    bytesReceived = ServerSocket.Receive(data, offset, bytesLeftToRead, SocketFlags.None);

                    // failed to read any bytes from socket, connection lost?
                    if (bytesReceived <= 0) return null;

                    bytesLeftToRead -= bytesReceived;
                }
                var message = RemoteMessage.Parser.ParseFrom(data);
                // Samples are forwarded whatever else the message holds, before the caller looks
                // at it. With no active stream they are dropped.
                foreach (var sample in message.Details.Where(x => x.Is(PidData.Descriptor)))
                {
                    PidDataStream?.OnNext(sample.Unpack<PidData>());
                }
                return message;
            }
            return null;
        }

        /// <summary>
        /// Busy-waits, without sleeping, until four bytes are available, then reads them as the
        /// frame header.
        /// </summary>
        private byte[] GetHeartBeatHeader()
        {
            // wait for heartbeat header
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            while (ServerSocket.Available < 4)
            {
                if (stopwatch.ElapsedMilliseconds > 5000) throw new TimeoutException("Failed to retrieve heartbeat header");
            }
            var recvBuffer = new byte[4];
            ServerSocket.Receive(recvBuffer, 4, SocketFlags.None);
            return recvBuffer;
        }

        /// <summary>
        /// Called from the heartbeat thread's finally block, from Connect's failure paths and from
        /// Dispose. Because the field is taken and set to null first, a second call finds null and
        /// does nothing. Errors from shutting down an already broken socket are swallowed.
        /// </summary>
        private void CloseSocket()
        {
            // set flag so read / write are no longer accessing socket
            IsConnected = false;
            try
            {
                var remoteSocket = ServerSocket;
                ServerSocket = null;
                if (remoteSocket != null)
                {
                    remoteSocket.Shutdown(SocketShutdown.Both);
                    remoteSocket.Close();
                    remoteSocket.Dispose();
                    remoteSocket = null;
                }
            }
            catch (SocketException socket_exception)
            {
            }
            catch (ObjectDisposedException objectDisposed_exception)
            {
            }
           
        }

        /// <summary>
        /// Goes over the SOAP client, not the socket, and converts the device's list into the app's
        /// model.
        /// </summary>
        public Models.VehiclePids GetSupportedPids()
        {
            AssertActiveConnection();

            var vehiclePids = VehicleInterfaceClient.GetFullPidList();
            return CerberusAdapter.ConvertToVehiclePids(vehiclePids);
        }

        /// <summary>
        /// Nothing is awaited: the SOAP call completes before the method returns, so the task
        /// handed back is already finished.
        /// </summary>
        public async Task<Models.VehiclePids> GetSupportedPidsAsync()
        {
            AssertActiveConnection();

            var vehiclePids = VehicleInterfaceClient.GetFullPidList();
            return CerberusAdapter.ConvertToVehiclePids(vehiclePids);
        }

        /// <summary>
        /// Round trip: the model is converted to the device's form, the device updates it through
        /// ref, and the caller's variable is replaced by a fresh conversion of that result.
        /// </summary>
        public void CheckPidsSupport(ref Models.VehiclePids vehiclePids)
        {
            AssertActiveConnection();

            var cerberusVehiclePids = CerberusAdapter.ConvertToCerberusVehiclePids(vehiclePids);
            VehicleInterfaceClient.CheckPidSupport(ref cerberusVehiclePids);
            vehiclePids = CerberusAdapter.ConvertToVehiclePids(cerberusVehiclePids);
        }

        public IEnumerable<EASDevice> GetEASModules()
        {
            AssertActiveConnection();
            var device = VehicleInterfaceClient.GetAllEASModules();
            // Null when the device lists no modules. The conversion is deferred until the result
            // is enumerated.
            return device.Device?.Select(EASAdapter.ConvertCerberusEASDevice);
        }

        public IEnumerable<EASMapSet> GetEASMapSets()
        {
            AssertActiveConnection();
            var mapSets = VehicleInterfaceClient.GetEASMapSets();
            // Null when either the reply or its MapSet list is null.
            return mapSets?.MapSet?.Select(EASAdapter.ConvertCerberusMapSet);
        }

        public void UpdateEASPid(Models.EAS.EASPid pid)
        {
            AssertActiveConnection();
            var cerberusPid = EASAdapter.ConvertEASPid(pid);
            VehicleInterfaceClient.UpdateEASPid(cerberusPid);
        }

        /// <summary>
        /// Null when the device reports no current vehicle, or one without ECU data. The
        /// constructor stores this result in CachedVehicleInfo.
        /// </summary>
        public Models.VehicleInfo GetVehicleInfo()
        {
            AssertActiveConnection();
            Models.VehicleInfo info = null;
            var cerberusVehicle = VehicleInterfaceClient.GetToolInfo()?.CurrentVehicle;

            // For some reason getting cached vin doesn't always include ECU info
            if (cerberusVehicle?.ECU != null)
            {
                info = CerberusAdapter.ConvertCerberusVehicleInfo(cerberusVehicle);
            }
            return info;
        }

        public void ResetDefaultPids()
        {
            AssertActiveConnection();
            VehicleInterfaceClient.ResetDefaultPidList();
        }

        public DeviceStatus GetStatus()
        {
            // Unlike the other queries, this skips AssertActiveConnection and needs only a client
            // created by an earlier Connect.
            return VehicleInterfaceClient.GetStatus();
        }

        /// <summary>
        /// Keeps PropertyChanged on the WPF UI thread whenever an Application exists, since
        /// IsConnected often changes on the heartbeat thread.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (propertyName != null)
            {
                // without a WPF Application (no PresentationFramework loaded, or no Current) raise it here
                if (Type.GetType("System.Windows.Application, PresentationFramework", false)?.GetProperty("Current").GetValue(null) == null)
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                else
                    RaiseOnDispatcher();
            }
            // Raises the event directly when already on the dispatcher thread; otherwise it is
            // queued with BeginInvoke, so the calling thread does not wait for the handlers.
            void RaiseOnDispatcher()
            {
                if (Application.Current?.Dispatcher?.Thread == Thread.CurrentThread)
                {
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
                }
                else
                {
                    Action Update = () => { PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)); };
                    Application.Current?.Dispatcher?.BeginInvoke(Update);
                }
            }
        }

        /// <summary>
        /// Order matters: the flag is cleared first so the heartbeat loop can end, and the thread
        /// gets time to close the socket itself before CloseSocket runs here. Protocol and
        /// IsDisposed are set on every call, whether disposing or not.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!IsDisposed)
            {
                if (disposing)
                {
                    try
                    {
                        Disconnect();
                        // the HeartBeatThread can take several seconds to shut down, use a 7 second timeout
                        if (!HeartBeatThread.Join(7000))
                        {
                            Logger?.Debug($"Failed to cancel HeartBeatThread in {nameof(CerberusSession)}. Waited 7sec for HeartBeatThread thread to clean up, and it did not finish.");
                        }
                        CloseSocket();
                    }
                    catch (Exception) { }
                }
            }
            Protocol = null;
            IsDisposed = true;
        }

        public void Dispose()
        {
            // A second Dispose finds IsDisposed set and skips the disconnect and join.
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
