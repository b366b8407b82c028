using System;
using System.Collections.Generic;
using System.IO;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Protocol;
using Devices.Common.Protocol.Command;
using Devices.Common.Protocol.Message;
using Devices.Common.Toolkit;

namespace Devices.Common.Interfaces.Protocol
{
    /// <summary>
    /// A command list: the exchanges of one job with a device, yielded one by one.
    /// </summary>
    public delegate IEnumerator<IAtomicEvent> CommandListDelegate<in TContext>(TContext context);

    /// <summary>
    /// Talks to one connected device.
    /// </summary>
    public interface IProtocol : IDisposable
    {
        IDeviceDetails DeviceDetails { get; }

        /// <summary>
        /// The device's current mode, which tells how its bytes are read.
        /// </summary>
        long ModeHint { get; set; }

        /// <summary>
        /// Every message read from the device.
        /// </summary>
        IObservable<ProtocolMessage> Received { get; }

        void FlushChannel(bool now);

        void SendQuick(ProtocolCommand command);

        /// <summary>
        /// Runs a command list after the ones before it; messages that <paramref name="fnIsMatch"/> accepts answer its
        /// exchanges. The callback gets the context, with <see cref="ToolkitResult.Ex"/> set if the list failed.
        /// </summary>
        void RunCommandList<TContext>(CommandListDelegate<TContext> cld, TContext context, Func<ProtocolMessage, bool> fnIsMatch, Action<TContext> callback)
            where TContext : ToolkitResult;

        void SendAndReceive<M>(ProtocolCommand command, TimeSpan? timeout, Action<M, Exception> onResponse) where M : ProtocolMessage;
    }

    /// <summary>
    /// A protocol of a device that opens sessions for live data.
    /// </summary>
    public interface IDaqDeviceProtocol : IProtocol
    {
        IDaqDeviceSession StartSession();
    }

    /// <summary>
    /// Builds the protocol that fits a device, or null if it does not fit.
    /// </summary>
    public interface IProtocolStarter
    {
        IProtocol Setup(Stream stream, IDeviceObserver deviceObserver, IDeviceConfigurator deviceConfigurator);
    }

    /// <summary>
    /// Turns the device's bytes into messages; keeps what is not yet a whole message.
    /// </summary>
    public interface IMessageCollector
    {
        IEnumerable<ProtocolMessage> Collect(byte[] data, long modeHint);

        void Reset();
    }

    /// <summary>
    /// Writes a command to the device's stream.
    /// </summary>
    public interface ICommandStreamWriter
    {
        void Write(Stream stream, ProtocolCommand command);
    }

    /// <summary>
    /// Hands the messages that answer the running command list to it, in the order they came.
    /// </summary>
    public interface ICommandCoordinator
    {
        void Open(Func<ProtocolMessage, bool> isMatch);

        void Post(ProtocolMessage message);

        /// <returns>The next matching message, or a <see cref="TimeoutMessage"/> if none came in time.</returns>
        ProtocolMessage Take(TimeSpan timeout);

        void Clear();
    }

    /// <summary>
    /// Runs the jobs of a protocol one after the other.
    /// </summary>
    public interface IProtocolSequencer : IDisposable
    {
        void Run(Action work);
    }
}
