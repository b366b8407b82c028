// Stand-in for the Cerberus handheld (network device: SOAP over HTTP plus a TCP heartbeat), on 127.0.0.1 and one port.
// A connection that starts with an HTTP request gets the SOAP operations the session calls, each answer computed from
// the request and the device's state (a vehicle with two ECUs, its PIDs, one EAS module); any other connection is the
// heartbeat: each raw HeartBeat is answered with '<' '!' length(int16, big-endian) and a RemoteMessage holding the
// heartbeat of the device's current remote connection (the one the last StartRemoteConnection opened). On the same
// connection a StreamPidData request, framed as the answers are, starts a PidData sample of each PID it names every
// 50 ms (the value computed from the address and the sample's number), or stops the stream when it names none.
// Usage: dotnet CerberusDevice.dll <port> [--demo] [--battery <volts>]
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml.Linq;
using System.Xml.Serialization;
using Cerberus.RemoteConnection;
using Devices.Communication.Cerberus;
using Google.Protobuf;
using Google.Protobuf.WellKnownTypes;
using Status = Cerberus.RemoteConnection.Status;

namespace CerberusDevice
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var battery = Array.IndexOf(args, "--battery");
            using var device = new Handheld(int.Parse(args[0])) { DemoMode = args.Contains("--demo") };
            if (battery > 0)
            {
                device.BatteryVolts = float.Parse(args[battery + 1], System.Globalization.CultureInfo.InvariantCulture);
            }
            device.Start();
            Console.WriteLine($"Cerberus stand-in on 127.0.0.1:{args[0]}; Enter stops it.");
            Console.ReadLine();
        }
    }

    public class Handheld : IDisposable
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private const string Ns = "urn:vehicle";
        private const ulong EasSerial = 1001;
        private readonly TcpListener Listener;
        private readonly List<TcpClient> Clients = new List<TcpClient>();
        private int Connections;

        public bool DemoMode { get; set; }
        public float BatteryVolts { get; set; } = 12.6f;
        /// <summary>With the key off the device knows the VIN but not the ECUs.</summary>
        public bool KeyOn { get; set; } = true;
        public int DefaultPidListResets { get; private set; }
        public string Sequence { get; private set; }
        /// <summary>The PID addresses streamed on the heartbeat's connection; none when not streaming.</summary>
        public uint[] StreamedPids { get; private set; } = new uint[0];
        private const uint SamplePeriodMs = 50;

        // ECU id -> (PID address, acronym, in the device's own list); the vehicle supports all of them.
        private readonly Dictionary<uint, (uint Address, string Acronym, bool Listed)[]> EcuPids = new Dictionary<uint, (uint, string, bool)[]>
        {
            { 0x7E0, new[] { (12u, "RPM", true), (13u, "VSS", true), (5u, "ECT", true), (11u, "MAP", false), (17u, "TP", false) } },
            { 0x7E2, new (uint, string, bool)[0] },
        };

        private readonly List<EASPid> EasPids = new List<EASPid>
        {
            new EASPid
            {
                Id = EasSerial << 32 | 1, Type = EASEnumType.EAS_EGT, Configured = true, Pullup = EASPullupType.EASPullupNone,
                Strings = new DeviceStrings { DefaultStrings = Strings("Exhaust Gas Temperature", "EGT"), UserStrings = Strings("Exhaust Gas Temperature", "EGT") },
                mapset = "K-type", MappingType = EASMappingType.EASMappingVoltage, SensorMapping = Line(5, 1250),
                InputType = "Voltage", UnitType = "degC", Format = "0", MinInput = 0, MaxInput = 5, MaxValueCount = 1, LastUpdate = "2026-01-01",
            },
        };

        private readonly MapSet[] MapSets =
        {
            new MapSet { MapSet1 = "K-type", Name = "K-type thermocouple", Unit = "degC", MappingType = EASMappingType.EASMappingVoltage, SensorMapping = Line(5, 1250) },
            new MapSet { MapSet1 = "0-100psi", Name = "Pressure 0-100 psi", Unit = "psi", MappingType = EASMappingType.EASMappingVoltage, Pullup = EASPullupType.EASPullup1K, SensorMapping = Line(4.5f, 100) },
        };

        public Handheld(int port)
        {
            Listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            Listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            Listener.Stop();
            lock (Clients)
            {
                Clients.ForEach(c => c.Close());
            }
        }

        private static StringSet Strings(string longName, string shortName) => new StringSet { LongName = longName, ShortName = shortName, Description = longName, Valid = true };

        private static MapPoint[] Line(float maxInput, float maxOutput) => new[] { new MapPoint { Input = 0, Output = 0 }, new MapPoint { Input = maxInput, Output = maxOutput } };

        private void Accept()
        {
            try
            {
                while (true)
                {
                    var client = Listener.AcceptTcpClient();
                    lock (Clients)
                    {
                        Clients.Add(client);
                    }
                    new Thread(() => Serve(client)) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        private void Serve(TcpClient client)
        {
            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var first = stream.ReadByte();
                    if (first == 'P')
                    {
                        ServeHttp(stream, first);
                    }
                    else if (first >= 0)
                    {
                        ServeHeartBeat(stream, first);
                    }
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
        }

        private void ServeHeartBeat(Stream stream, int first)
        {
            Timer streaming = null;
            try
            {
                while (first >= 0)
                {
                    if (first == '<')
                    {
                        // a request framed as the answers are: stream the PIDs it names, or stop when it names none
                        var header = ReadExactly(stream, 3);
                        var request = RemoteMessage.Parser.ParseFrom(ReadExactly(stream, header[1] << 8 | header[2])).Details.Single().Unpack<StreamPidData>();
                        streaming?.Dispose();
                        StreamedPids = request.PidAddress.ToArray();
                        var sample = 0;
                        streaming = StreamedPids.Length == 0 ? null : new Timer(_ => Send(stream, Samples(request.PidAddress, sample++)), null, 0, SamplePeriodMs);
                        first = stream.ReadByte();
                        continue;
                    }
                    // a HeartBeat is one length-delimited string field: tag, length, bytes
                    var message = new List<byte> { (byte)first, (byte)stream.ReadByte() };
                    message.AddRange(ReadExactly(stream, message[1]));
                    var heartBeat = HeartBeat.Parser.ParseFrom(message.ToArray());
                    Send(stream, new[] { new HeartBeat { Sequence = Sequence ?? heartBeat.Sequence } });
                    first = stream.ReadByte();
                }
            }
            finally
            {
                streaming?.Dispose();
            }
        }

        // The n-th sample of each streamed PID: its address plus n, so each value changes with each sample.
        private static IEnumerable<IMessage> Samples(IEnumerable<uint> addresses, int n) =>
            addresses.Select((address, index) => new PidData { PidIndex = index, SignedValue = address + n, TimeOffsetMs = index == 0 ? SamplePeriodMs : 0 });

        // '<' '!', the length (int16, big-endian) and a RemoteMessage holding the details
        private static void Send(Stream stream, IEnumerable<IMessage> details)
        {
            var reply = new RemoteMessage();
            reply.Details.AddRange(details.Select(Any.Pack));
            var body = reply.ToByteArray();
            try
            {
                lock (stream)
                {
                    stream.Write(new byte[] { (byte)'<', (byte)'!', (byte)(body.Length >> 8), (byte)body.Length }.Concat(body).ToArray());
                }
            }
            catch (IOException) { } // the session went away while a sample was on its way
            catch (ObjectDisposedException) { }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            stream.ReadExactly(buffer, 0, count);
            return buffer;
        }

        private void ServeHttp(Stream stream, int first)
        {
            while (first >= 0)
            {
                var head = new StringBuilder(((char)first).ToString());
                while (!head.ToString().EndsWith("\r\n\r\n"))
                {
                    var b = stream.ReadByte();
                    if (b < 0) return;
                    head.Append((char)b);
                }
                var headers = head.ToString().Split("\r\n");
                var length = int.Parse(headers.First(h => h.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase)).Split(':')[1]);
                if (headers.Any(h => h.Equals("Expect: 100-continue", StringComparison.OrdinalIgnoreCase)))
                {
                    stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));
                }
                var request = XDocument.Parse(Encoding.UTF8.GetString(ReadExactly(stream, length)));
                var operation = request.Root.Element(Soap + "Body").Elements().First();
                var (status, answer) = (200, (XElement)null);
                try
                {
                    answer = Answer(operation);
                }
                catch (Exception e)
                {
                    (status, answer) = (500, new XElement(Soap + "Fault", new XElement("faultcode", "s:Client"), new XElement("faultstring", e.Message)));
                }
                var envelope = new XElement(Soap + "Envelope", new XAttribute(XNamespace.Xmlns + "s", Soap), new XElement(Soap + "Body", answer));
                var body = Encoding.UTF8.GetBytes(envelope.ToString(SaveOptions.DisableFormatting));
                stream.Write(Encoding.ASCII.GetBytes($"HTTP/1.1 {status} {(status == 200 ? "OK" : "Internal Server Error")}\r\nContent-Type: text/xml; charset=utf-8\r\nContent-Length: {body.Length}\r\n\r\n"));
                stream.Write(body);
                first = stream.ReadByte();
            }
        }

        private XElement Answer(XElement operation)
        {
            var name = operation.Name.LocalName;
            XNamespace ns = Ns;
            switch (name)
            {
                case "StartRemoteConnection":
                    Sequence = $"{(int)operation.Element(ns + "Port")}-{Interlocked.Increment(ref Connections)}";
                    return Response(name, Sequence);
                case "GetToolInfo":
                    return Response(name, new ToolInfo { CurrentVehicle = Vehicle() });
                case "GetFullPidList":
                    return Response(name, Pids(listedOnly: true));
                case "CheckPidSupport":
                    var asked = Read<VehiclePids>(operation.Element(ns + "VehiclePids"));
                    var supported = Pids(listedOnly: false);
                    foreach (var ecu in asked.ECU ?? new ECU[0])
                    {
                        var known = supported.ECU.FirstOrDefault(e => e.ID == ecu.ID)?.PidSupport.Pid.Select(p => p.Id).ToHashSet() ?? new HashSet<ulong>();
                        ecu.PidSupport.Pid = ecu.PidSupport?.Pid?.Where(p => known.Contains(p.Id)).ToArray();
                    }
                    return new XElement(ns + "CheckPidSupportResponse", Write(asked, "VehiclePids"));
                case "GetAllEASModules":
                    return Response(name, new DeviceList { Device = new[] { new Device { Serial = (uint)EasSerial, Connected = true, Configured = EasPids.All(p => p.Configured), Pids = EasPids.ToArray() } } });
                case "GetEASMapSets":
                    return Response(name, new MapSetList { MapSet = MapSets });
                case "UpdateEASPid":
                    var pid = Read<EASPid>(operation.Element(ns + "UpdatePid"));
                    var index = EasPids.FindIndex(p => p.Id == pid.Id);
                    if (index < 0) throw new ArgumentException($"No EAS sensor {pid.Id:X}");
                    pid.LastUpdate = DateTime.UtcNow.ToString("s");
                    EasPids[index] = pid;
                    return Response(name, pid);
                case "ResetDefaultPidList":
                    DefaultPidListResets++;
                    return new XElement(ns + name + "Response");
                case "GetStatus":
                    return Response(name, new Status { DemoMode = DemoMode, Battery = new Battery { BatteryVolt = BatteryVolts } });
                default:
                    throw new NotSupportedException($"{name} is not served by this stand-in");
            }
        }

        private VehicleInfo Vehicle() => new VehicleInfo
        {
            VIN = "1GC1KVEG0GF123456", Make = "Chevrolet", Model = "Silverado 2500HD", Year = "2016",
            ECU = KeyOn ? new[]
            {
                new ECUInfo { ID = 0x7E0, Acronym = "ECM", Protocol = "CAN", TunedCalid = "12656789", LastTuneType = "Stock", SecondaryCalid = new[] { new SecCalid { Calid = "12656790", Description = "Operating system" } } },
                new ECUInfo { ID = 0x7E2, Acronym = "TCM", Protocol = "CAN", TunedCalid = "24276543", SecondaryCalid = new[] { new SecCalid { Calid = "24276544", Description = "Operating system" } } },
            } : null,
        };

        private VehiclePids Pids(bool listedOnly)
        {
            var vehicle = Vehicle();
            return new VehiclePids
            {
                VIN = vehicle.VIN, Make = vehicle.Make, Model = vehicle.Model, Year = vehicle.Year,
                // only the ECUs that have PIDs to list (the provider reads each listed ECU's PIDs)
                ECU = (vehicle.ECU ?? new ECUInfo[0]).Where(e => EcuPids[e.ID].Any(p => p.Listed || !listedOnly)).Select(e => new ECU
                {
                    ID = e.ID, Acronym = e.Acronym, Protocol = e.Protocol,
                    PidSupport = new PidSupport { Pid = EcuPids[e.ID].Where(p => p.Listed || !listedOnly).Select(p => new Pid { Id = p.Address, Acronym = p.Acronym, Name = p.Acronym, Module = e.Acronym, SetName = "SAE", Type = PidEnumType.PID, Bytes = 2 }).ToArray() },
                }).ToArray(),
                Sensor = new[] { new Sensor { Group = SensorGroupEnumType.EAS, Pid = EasPids.Select(p => new Pid { Id = p.Id, Acronym = p.Strings.UserStrings.ShortName, Name = p.Strings.UserStrings.LongName, Module = "EAS", SetName = "EXT_SENSORS", Unit = p.UnitType, Bytes = 2 }).ToArray() } },
            };
        }

        private static XElement Response(string operation, object result)
        {
            XNamespace ns = Ns;
            return new XElement(ns + operation + "Response", result is string text ? new XElement(ns + operation + "Result", text) : Write(result, operation + "Result"));
        }

        private static XElement Write(object value, string element)
        {
            var document = new XDocument();
            using (var writer = document.CreateWriter())
            {
                new XmlSerializer(value.GetType(), new XmlRootAttribute(element) { Namespace = Ns }).Serialize(writer, value);
            }
            return document.Root;
        }

        private static T Read<T>(XElement element)
        {
            using var reader = element.CreateReader();
            return (T)new XmlSerializer(typeof(T), new XmlRootAttribute(element.Name.LocalName) { Namespace = Ns }).Deserialize(reader);
        }
    }
}
