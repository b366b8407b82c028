/*
 * Entry point exposing channels and observables, and starting channel builders from a regex with
 * optional arguments.
 */
namespace DataAcquisition.Interfaces;

using System;

public interface IDataAcquisition : IDisposable
{
    IDaqChannel[] Channels { get; }

    IDaqObservable[] DaqObservables { get; }

    IDaqChannelBuilder Locate(string regex, object? arguments);

    IDaqChannelBuilder Locate(string regex);
}
