/*
 * A Lorsatix PID data message extended with a timestamp, a double value and the LorsatixPid it
 * belongs to.
 */
using Devices.Communication.Lorsatix.Protocol.Message;
using DataAcquisition.Lorsatix.Pid;
using System;

namespace DataAcquisition.Lorsatix.MockStreaming
{
    public class MockLorsatixPidDataMessage : LorsatixPidDataMessage
    {
        public DateTime TimeStamp { get; set; }
        public double Value { get; set; }

        public LorsatixPid Pid { get; set; }
    }
}
