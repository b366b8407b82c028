/*
 * Parses a DAQ stream into PID samples, read line by line or at a time offset, with seek, reset
 * and close.
 */
namespace DataAcquisition.Interfaces;

using System;
using System.Collections.Generic;
using System.IO;

public interface IDaqStreamParser : IDisposable
{
    Stream DaqStream { get; }

    IEnumerable<IPid> EnumeratePids();

    bool TryNextLine(ref IDaqSample[] daqSamples);

    bool TrySampleAtTime(TimeSpan timeFromStreamStart, ref IDaqSample[] daqSamples);

    void Close();

    void Reset();

    void Seek(TimeSpan SeekPosition);
}
