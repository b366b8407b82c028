using System;

namespace Common.Interfaces
{
    /// <summary>
    /// A value stamped with its time.
    /// </summary>
    public interface ITimestampedRecord<T>
    {
        DateTime Timestamp { get; }

        T Value { get; }
    }
}
