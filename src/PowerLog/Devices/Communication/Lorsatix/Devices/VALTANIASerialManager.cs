/*
 * Finds devices on serial ports and reports them to the host through the callbacks handed to
 * GetStream. GetStream starts a background thread. That thread first validates each port a WMI
 * query finds by caption, then loops on WMI serial-port creation and deletion events. A port is
 * validated by opening it through XModem and calling PredatorCheck. On success it is wrapped in a
 * device container, stored in Devices under its port name, and passed to Connected. Removed or
 * closed ports leave Devices and go to Disconnected, and Dispose stops the thread, the watcher and
 * the stored devices' data.
 */
using Common;
using Common.Container;
using Common.Interfaces;
using Devices.Common.Devices;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Communication.Lorsatix.Devices;
using Devices.Communication.PC.Devices.Serial;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Management;
using System.Threading;

namespace Devices.Communication.Lorsatix.Devices
{
    /// <summary>
    /// A shared creation policy makes the composition container give every importer the same
    /// instance.
    /// </summary>
    [Export(typeof(IDeviceManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class VALTANIASerialManager : IDeviceManager, IDisposable
    {

        /// <summary>
        /// Only one rate is listed, so validation tries just 115200.
        /// </summary>
        public enum BaudRates { B_115200 = 115200 }

        /// <summary>
        /// Set by GetStream before the detection thread starts; that thread invokes Connected and
        /// Disconnected.
        /// </summary>
        Action<DeviceContainer> Connected;
        Action<IProtocol> Reinstated;
        Func<DeviceContainer, IProtocol> Disconnected;
        Action<IProtocol, DeviceContainer> Reattached;

        Thread DeviceDetectThread;
        /// <summary>
        /// Read by both detection loops; Dispose sets it to make them return.
        /// </summary>
        bool IsCanceled = false;
        /// <summary>
        /// Validated devices keyed by port name such as COM7; a port already present is not
        /// validated again.
        /// </summary>
        Dictionary<string, LorsatixDeviceContainer> Devices;
        ManagementEventWatcher usbSerialPortWatcher;

        [Import]
        ILog Logger { get; set; }
 
 
        [ImportingConstructor]
        public VALTANIASerialManager()
         {
            usbSerialPortWatcher = new ManagementEventWatcher();
            // Matches creation, deletion and modification events for Win32_SerialPort instances,
            // which WMI polls for every 2 seconds.
            var query = new WqlEventQuery
            {
                EventClassName = "__InstanceOperationEvent",
                Condition = "TargetInstance ISA 'Win32_SerialPort'",
                WithinInterval = new TimeSpan(0, 0, 0, 2)
            };
            usbSerialPortWatcher.Query = query;
            // WaitForNextEvent throws a ManagementException after 5 seconds without an event, so
            // the waiting loop gets to re-check IsCanceled at least that often.
            usbSerialPortWatcher.Options.Timeout = new TimeSpan(0, 0, 0, 5);

            Devices = new Dictionary<string, LorsatixDeviceContainer>();
        }
        /// <summary>
        /// Stores the callbacks, starts the detection thread and returns true at once, without
        /// waiting for any device.
        /// </summary>
        public bool GetStream(Action<DeviceContainer> connectCallback, Action<IProtocol> reinstateCallback,
            Func<DeviceContainer, IProtocol> disconnectCallback, Action<IProtocol, DeviceContainer> reattachCallback)
        {
            Connected = connectCallback;
            Reinstated = reinstateCallback;
            Disconnected = disconnectCallback;
            Reattached = reattachCallback;

                DeviceDetectThread = new Thread(DeviceDetectProc);
                DeviceDetectThread.Start();

            return true;
        }

        public bool IsFrozen(IProtocol proto)
        {
            return false;
        }

        public void PromptToConnect(DeviceClasses which)
        {
             
        }
        const int MAX_LIST_DEVICES_FAILURES = 5;
  

        /// <summary>
        /// Runs on the detection thread. It first validates ports already present, then alternates
        /// between waiting for a newly created port and dropping devices whose configurator reports
        /// the port closed.
        /// </summary>
        protected void DeviceDetectProc()
        {
             var activePorts = FindLorsatixDevices();
            if (activePorts.Count() > 0)
            {
                foreach (var port in activePorts)
                {
                    // Cancellation is checked before each port so Dispose need not wait for the
                    // whole list.
                    if (IsCanceled) return;
                    if (!Devices.ContainsKey(port))
                        ValidateLorsatixSerialPort(port);
                }
            }

            while (!IsCanceled)
            {
                var psPort = WaitForUsbConnect();
                if (!string.IsNullOrWhiteSpace(psPort))
                {
                    if (!Devices.ContainsKey(psPort))
                    {
                        ValidateLorsatixSerialPort(psPort);
                    }
                }

                if (!IsCanceled)
                {
                    // The keys are copied to a list first because ProcessDisconnects removes
                    // entries from Devices while going through them.
                    var portList = Devices.Keys.Where(dv => !Devices[dv].Configurator.IsOpen).ToList();
                    ProcessDisconnects(portList);
                }
            }
        }
        /// <summary>
        /// Tries each baud rate until the device passes PredatorCheck; the first success registers
        /// the port and skips the remaining rates. A failed check closes the port. Exceptions are
        /// logged at debug level and the next rate is tried.
        /// </summary>
        private void ValidateLorsatixSerialPort(string psSerialPort)
        {
            var baudRates = Enum.GetValues(typeof(BaudRates));
            // Enum.GetValues returns values in ascending order, so reversing tries the highest
            // rate first; with one listed rate it changes nothing.
            Array.Reverse(baudRates);

            var detected = false;
            foreach (BaudRates br in baudRates)
            {
                if (detected) return;
                try
                {
                    XModem xmdm = new XModem(psSerialPort, (int)br, Logger);
                    if (xmdm.ComOpen())
                    {
                        if (xmdm.PredatorCheck())
                        {
                            string portName = "LorsatixDevice ";
                            // For example COM7 gives the pretty name LorsatixDevice 7, while a
                            // name that is exactly COM keeps only the prefix.
                            if (psSerialPort.StartsWith("COM") && psSerialPort.Length > 3) portName += psSerialPort.Substring(3);
                            LorsatixDeviceDetails details = new LorsatixDeviceDetails()
                            {
                                PrettyName = portName
                            };

                            // The serial port that XModem opened for the check is passed on to the
                            // new device instead of being reopened.
                            var container = new LorsatixDeviceContainer(SerialPortDevice.Create(xmdm.SerialPort, 65536, true, null, Logger, details));
                            
                            // Devices.Add throws on a port name already present, and the catch
                            // below then logs it.
                            Devices.Add(psSerialPort, container);
                            // Input is flushed after registration and before Connected runs,
                            // discarding bytes left over from the check.
                            xmdm.FlushInput();
                            Connected.Invoke(container);
                            detected = true;
                        }
                        else
                        {
                            xmdm.ComClose();
                        }
                    }
                }
                catch (Exception exc)
                {
                    detected = false;
                    if(Logger!=null)
                        this.Logger.Debug("Serial comm. operation failed: " + exc.Message);
                }
            }
        }
        /// <summary>
        /// Blocks until a creation event arrives for a port whose caption has the required prefix
        /// and a (COM...) part, returning its name such as COM7. Deletion events for known ports
        /// are processed here and the wait goes on.
        /// </summary>
        protected string WaitForUsbConnect()
        {
            string psComPort = null;
  
            ManagementBaseObject e = null;
            ManagementBaseObject mo = null;

            while (!IsCanceled)
            {
                psComPort = null;
                try
                {
                    e = usbSerialPortWatcher.WaitForNextEvent();
                    mo = e["TargetInstance"] as ManagementBaseObject;
                    if (mo != null)
                    {
                        // Comparing the string form means a missing value, which becomes an empty
                        // string, is rejected like any nonzero code.
                        if (mo["ConfigManagerErrorCode"] + "" == "0")
                        {
                            if (mo["Caption"] != null)
                            {
                                psComPort = mo["Caption"].ToString();
                                //detect com ports of the device by their caption
                                if (psComPort.StartsWith("Britezo") && psComPort.Contains("(COM"))
                                {
                                    // Takes the text from the last "(COM", so a caption ending in
                                    // "(COM12)" yields COM12.
                                    psComPort = psComPort.Substring(psComPort.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty).Trim();
                                    if (!string.IsNullOrWhiteSpace(psComPort))
                                    {
                                        if (e.ClassPath.ClassName.Equals("__InstanceCreationEvent"))
                                        {//added new port
                                            break;
                                        }
                                        else if (e.ClassPath.ClassName.Equals("__InstanceDeletionEvent"))
                                        { 
                                            if (Devices.ContainsKey(psComPort))
                                            {
                                                //port was removed
                                                ProcessDisconnect(psComPort);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (ManagementException fe)
                {
                    // Timeouts and other management errors are caught here, so the loop re-checks
                    // IsCanceled and waits again.
                    var code = fe.ErrorCode;
                }
                finally
                {
                    // Both WMI objects are disposed on every pass, whether or not the event
                    // matched.
                    if (mo != null)
                    {
                        mo.Dispose();
                        mo = null;
                    }
                    if (e != null)
                    {
                        e.Dispose();
                        e = null;
                    }
                }

            }
            return psComPort;
        }
        /// <summary>
        /// Use WMI to find the device's serial ports by their caption
        /// </summary>
        /// <returns>List of com ports</returns>
        protected IEnumerable<string> FindLorsatixDevices()
        {
            var ports = new List<string>();

            // The WQL filter already keeps only working devices whose caption has the prefix and a
            // (COM...) suffix, so the loop below only extracts the port name.
            using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0 AND Caption LIKE 'Britezo%(COM%)'"))
            {
                foreach (ManagementBaseObject obj in searcher.Get())
                {
                    var port = obj as ManagementObject;
                    if (port != null)
                    {
                        if (port["Caption"] != null)
                        {
                            var psComPort = port["Caption"].ToString();
                            psComPort = psComPort.Substring(psComPort.LastIndexOf("(COM")).Replace("(", string.Empty).Replace(")", string.Empty).Trim();
                            if (!string.IsNullOrWhiteSpace(psComPort))
                            {
                                ports.Add(psComPort);
                            }
                        }
                    }
                }
            }
            return ports;
        }



        /// <summary>
        /// Announces devices already stored in Devices; a port that is not a key throws
        /// KeyNotFoundException.
        /// </summary>
        protected void ProcessConnects(IEnumerable<string> comPorts)
        {
            foreach (string port in comPorts)
            {
                Connected(Devices[port]);
            }
        }

        /// <summary>
        /// Reports each listed port to Disconnected, then drops it; every listed port must be a key
        /// of Devices.
        /// </summary>
        protected void ProcessDisconnects(IEnumerable<string> comPorts)
        {
            foreach (string port in comPorts)
            {
                Disconnected(Devices[port]);
                Devices.Remove(port);
            }
        }
        /// <summary>
        /// Removes the entry, then calls Disconnected, then disposes the data and closes the
        /// observer if it is a serial observer; an unknown port is ignored.
        /// </summary>
        protected void ProcessDisconnect(string psComPort)
        {
            if (Devices.ContainsKey(psComPort))
            {
                var dew = Devices[psComPort];
                Devices.Remove(psComPort);
                Disconnected(dew);
                dew.Data.Dispose();
                if (dew.Observer as ISerialObserver != null) ((ISerialObserver)dew.Observer).Close();
            }
        }
        private bool IsDisposed = false;
        /// <summary>
        /// Stops the detection thread, allowing 7 seconds, which exceeds the watcher's 5-second
        /// wait. Then it disposes the watcher and each stored device's data. Runs once, and the
        /// finalizer path only marks the object disposed. Any exception is logged, not rethrown.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            try
            {
                if (!IsDisposed)
                {
                    if (disposing)
                    {
                        if (DeviceDetectThread != null)
                        {
                            IsCanceled = true;
                            if (!(DeviceDetectThread.Join(7000)))
                            {
                                if (Logger != null)
                                    Logger.Debug("Failed to dispose cancel DeviceDetectThread in VALTANIASerialManager. Waited 7sec for Lorsatix device thread to clean up, and it did not finish.");
                            }
                        }
                        if (usbSerialPortWatcher != null)
                            usbSerialPortWatcher.Dispose();

                        // The null-conditional check copes with Devices already being null.
                        if (Devices?.Values?.Any() == true)
                        {
                            foreach (var port in Devices.Values)
                            {
                                port.Data.Dispose();
                            }
                        }
                        Devices = null;
                    }
                    IsDisposed = true;
                }
            }
            catch (Exception exc)
            {
                if (Logger != null)
                    Logger.Debug("Failed to dispose of VALTANIASerialManager. Exception message: " + exc.Message);
            }

        }
        ~VALTANIASerialManager()
        {
            Dispose(false);
        }
        public void Dispose()
        {
            Dispose(true);
            // The finalizer is suppressed because cleanup has already run.
            GC.SuppressFinalize(this);
        }
  
    }
}
