/*
 * Disposable, named data path: it enumerates PIDs, applies PID changesets, starts streaming
 * samples to a DaqDelegate, stops, sends actor messages and exposes an OnDispose event.
 */
namespace DataAcquisition.Interfaces;

using System;
using System.Collections.Generic;

public interface IDaqChannel : IDisposable
{
    string Name { get; set; }

    void EnumeratePids(EnumerationDelegate onEnumeration);

    void ApplyChanges(PidChangeset changeset);

    void Start(DaqDelegate onNext);

    void Stop();

    void SendMessage(IDaqActorMessage message);

    IEnumerable<IPid> GetActivePids();

    event EventHandler? OnDispose;
}
