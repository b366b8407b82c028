/*
 * Immutable sample that pairs a PID with a timestamp and a typed value, all set once in the
 * constructor.
 */
namespace DataAcquisition
{
    using global::Common.Interfaces;
    using DataAcquisition.Interfaces;
    using System;

    public class DaqSample<T> : IDaqSample, ITimestampedRecord<T>
    {
        public IPid Pid { get; private set; }
        public DateTime Timestamp { get; private set; }
        public T Value { get; private set; }
        public DaqSample(IPid pid, DateTime timestamp, T value)
        {
            Pid = pid;
            Timestamp = timestamp;
            Value = value;
        }
    }
}
