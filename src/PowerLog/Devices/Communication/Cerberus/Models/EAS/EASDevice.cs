/*
 * Read-only snapshot of one EAS device: its configured, connected and new flags, its serial number
 * and its PIDs. The constructor sets all of them once. The Pids sequence is stored as given, so it
 * may be null.
 */
using System.Collections.Generic;

namespace Devices.Communication.Cerberus.Models.EAS
{
    public class EASDevice
    {
        public bool Configured { get; private set; }
        public bool Connected { get; private set; }
        public bool New { get; private set; }
        public uint Serial { get; private set; }
        public IEnumerable<EASPid> Pids { get; private set; }
        public EASDevice(bool configured, bool connected, bool isNew, uint serial, IEnumerable<EASPid> pids)
        {
            Configured = configured;
            Connected = connected;
            New = isNew;
            Serial = serial;
            Pids = pids;
        }
    }
}
