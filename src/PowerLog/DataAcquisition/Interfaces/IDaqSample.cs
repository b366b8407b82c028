/*
 * A timestamped sample tied to the PID it was read for.
 */
namespace DataAcquisition.Interfaces;

using System;

public interface IDaqSample
{
    DateTime Timestamp { get; }
    IPid Pid { get; }
}
