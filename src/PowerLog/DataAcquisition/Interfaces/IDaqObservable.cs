/*
 * Disposable front end over named channels: one channel is current, channels are added from
 * builders and disposed by name, and consumers subscribe per PID to boolean, enumerated-string or
 * numeric value streams.
 */
namespace DataAcquisition.Interfaces;

using System;
using System.Collections.Generic;

public interface IDaqObservable : IDisposable
{
    bool IsBatchMode { get; set; }

    bool IsDataStreamingActive { get; }

    string Name { get; }

    IPid[] Pids { get; }

    string CurrentChannel { get; set; }

    string[] NamesOfAvailableChannels { get; }

    void Start();

    void AddChannel(IDaqChannelBuilder builder, string name);

    void DisposeChannel(string name);

    void Enumerate(EnumerationDelegate onEnumerationCallback);

    /// <summary>
    /// Each value type has an IObserver overload and an Action callback overload, and both return
    /// an IDisposable subscription handle.
    /// </summary>
    IDisposable SubscribeBoolean(IPid pid, IObserver<bool> observer);
    IDisposable SubscribeBoolean(IPid pid, Action<bool> onNextCallback);

    IDisposable SubscribeEnumerated(IPid pid, IObserver<string> observer);
    IDisposable SubscribeEnumerated(IPid pid, Action<string> onNextCallback);

    IDisposable SubscribeNumeric(IPid pid, IObserver<double> observer);
    IDisposable SubscribeNumeric(IPid pid, Action<double> onNextCallback);

    IEnumerable<IPid> GetActivePids();

    void SendMessage(IDaqActorMessage message);

    void SendMessage(IDaqActorMessage message, string channel);

    event EventHandler? OnDispose;
}
