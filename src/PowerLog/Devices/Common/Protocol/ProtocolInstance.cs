using Common;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reactive.Subjects;
using System.Threading;
using Devices.Common.Interfaces.Devices;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.Protocol.Command;
using Devices.Common.Protocol.Message;
using Devices.Common.Toolkit;

namespace Devices.Common.Protocol
{
    /// <summary>
    /// A protocol attached to a device: reads its messages when the observer says data has come, and runs command
    /// lists against them one after the other.
    /// </summary>
    public class ProtocolInstance : IProtocol
    {
        private readonly IMessageCollector Collector;
        private readonly ICommandStreamWriter Writer;
        private readonly ICommandCoordinator Coordinator;
        private readonly IProtocolSequencer Sequencer;
        private readonly Subject<ProtocolMessage> ReceivedSubject = new Subject<ProtocolMessage>();
        private Stream DeviceStream;
        private IDeviceObserver Observer;

        public ProtocolInstance(IMessageCollector collector, ICommandStreamWriter writer, ICommandCoordinator coordinator, IProtocolSequencer sequencer)
        {
            Collector = collector;
            Writer = writer;
            Coordinator = coordinator;
            Sequencer = sequencer;
        }

        public IDeviceDetails DeviceDetails { get; private set; }

        public long ModeHint { get; set; }

        public IObservable<ProtocolMessage> Received => ReceivedSubject;

        public void AttachToDevice(Stream stream, IDeviceObserver observer, IDeviceConfigurator configurator)
        {
            DeviceStream = stream;
            Observer = observer;
            DeviceDetails = observer.Details;
            observer.DataAvailable += OnDataAvailable;
        }

        private void OnDataAvailable()
        {
            var buffer = new byte[4096];
            lock (Collector)
            using (var data = new MemoryStream())
            {
                int read;
                while ((read = DeviceStream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    data.Write(buffer, 0, read);
                }

                foreach (var message in Collector.Collect(data.ToArray(), ModeHint))
                {
                    ReceivedSubject.OnNext(message);
                    Coordinator.Post(message);
                }
            }
        }

        public void FlushChannel(bool now)
        {
            lock (Collector)
            {
                OnDataAvailable();
                Collector.Reset();
                Coordinator.Clear();
            }
        }

        public void SendQuick(ProtocolCommand command)
        {
            Writer.Write(DeviceStream, command);
        }

        public void RunCommandList<TContext>(CommandListDelegate<TContext> cld, TContext context, Func<ProtocolMessage, bool> fnIsMatch, Action<TContext> callback)
            where TContext : ToolkitResult
        {
            Sequencer.Run(() =>
            {
                Coordinator.Open(fnIsMatch);
                try
                {
                    var events = cld(context);
                    while (events.MoveNext())
                    {
                        events.Current.Execute(SendQuick, Coordinator.Take);
                    }
                }
                catch (Exception ex)
                {
                    context.Ex = ex;
                }
                finally
                {
                    Coordinator.Open(null);
                }
                callback?.Invoke(context);
            });
        }

        public void SendAndReceive<M>(ProtocolCommand command, TimeSpan? timeout, Action<M, Exception> onResponse) where M : ProtocolMessage
        {
            Sequencer.Run(() =>
            {
                M response = null;
                Exception error = null;
                Coordinator.Open(message => message is M);
                try
                {
                    new AtomicExchange<M>(command) { Timeout = timeout, OnExpectedResult = (_, message) => response = message }
                        .Execute(SendQuick, Coordinator.Take);
                }
                catch (Exception ex)
                {
                    error = ex;
                }
                finally
                {
                    Coordinator.Open(null);
                }
                onResponse(response, error);
            });
        }

        public void Dispose()
        {
            if (Observer != null)
            {
                Observer.DataAvailable -= OnDataAvailable;
            }
            Sequencer.Dispose();
            ReceivedSubject.OnCompleted();
        }
    }

    /// <summary>
    /// Writes each command through a buffer of its packet size.
    /// </summary>
    [IOCBinder(typeof(ICommandStreamWriter), IOCBinderPolicy.Transient)]
    public class CommandStreamWriter : ICommandStreamWriter
    {
        private ushort MessageIndex;

        public void Write(Stream stream, ProtocolCommand command)
        {
            var buffer = new byte[command.PacketSize];
            int length = command.WriteToBuffer(buffer, MessageIndex++);
            if (length > 0)
            {
                stream.Write(buffer, 0, length);
                stream.Flush();
            }
        }
    }

    [IOCBinder(typeof(ICommandCoordinator), IOCBinderPolicy.Transient)]
    public class CommandCoordinator : ICommandCoordinator
    {
        private readonly BlockingCollection<ProtocolMessage> Inbox = new BlockingCollection<ProtocolMessage>();
        private volatile Func<ProtocolMessage, bool> IsMatch;

        public void Open(Func<ProtocolMessage, bool> isMatch)
        {
            Clear();
            IsMatch = isMatch;
        }

        public void Post(ProtocolMessage message)
        {
            if (IsMatch?.Invoke(message) == true)
            {
                Inbox.Add(message);
            }
        }

        public ProtocolMessage Take(TimeSpan timeout)
        {
            return Inbox.TryTake(out var message, timeout) ? message : new TimeoutMessage();
        }

        public void Clear()
        {
            while (Inbox.TryTake(out _))
            {
            }
        }
    }

    /// <summary>
    /// Runs the jobs on one thread of their own, in the order they came.
    /// </summary>
    [IOCBinder(typeof(IProtocolSequencer), IOCBinderPolicy.Transient)]
    public class ProtocolSequencer : IProtocolSequencer
    {
        private readonly BlockingCollection<Action> Jobs = new BlockingCollection<Action>();

        public ProtocolSequencer()
        {
            new Thread(() =>
            {
                foreach (var job in Jobs.GetConsumingEnumerable())
                {
                    job();
                }
            }) { IsBackground = true, Name = "ProtocolSequencer" }.Start();
        }

        public void Run(Action work)
        {
            Jobs.Add(work);
        }

        public void Dispose()
        {
            Jobs.CompleteAdding();
        }
    }
}
