/*
 * Data-producing actor: it applies nullable PID changesets per channel, starts, and raises
 * DataAvailable.
 */
namespace DataAcquisition.Interfaces;

using System;
using DataAcquisition;

public interface IDaqProvider : IDaqActor, IDaqInjectableComponent, IDisposable
{
    void ApplyChanges(IDaqChannel channel, PidChangeset? changeset);

    event ChannelDaqDelegate? DataAvailable;

    void Start();
}
