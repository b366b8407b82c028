using System;
using Devices.Common.Protocol.Command;
using Devices.Common.Protocol.Message;

namespace Devices.Common.Protocol
{
    public enum CommandResult
    {
        Success,
        Malformed,
        Mismatch,
        Timeout,
    }

    /// <summary>
    /// One step of a command list.
    /// </summary>
    public interface IAtomicEvent
    {
        /// <param name="send">Writes a command to the device.</param>
        /// <param name="receive">The next message, or a <see cref="TimeoutMessage"/> after the given time.</param>
        void Execute(Action<ProtocolCommand> send, Func<TimeSpan, ProtocolMessage> receive);
    }

    public class ProtocolException : Exception
    {
        public ProtocolException(CommandResult result, ProtocolCommand command)
            : base($"Device exchange failed ({result}) after {command}")
        {
            Result = result;
        }

        public CommandResult Result { get; }
    }

    /// <summary>
    /// Sends a command and waits for the message of type <typeparamref name="M"/> that answers it.
    /// </summary>
    public class AtomicExchange<M> : IAtomicEvent where M : ProtocolMessage
    {
        public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(10);

        public AtomicExchange(ProtocolCommand command)
        {
            if (command != null)
            {
                Command = _ => command;
            }
        }

        /// <summary>
        /// The command to send, given the message that answered the previous try (null at first).
        /// </summary>
        public Func<ProtocolMessage, ProtocolCommand> Command { get; set; }

        /// <summary>
        /// Decides the result of a message instead of its type alone.
        /// </summary>
        public Func<CommandResult, ProtocolMessage, CommandResult> DispositionOverride { get; set; }

        /// <summary>
        /// How many messages that don't match are passed over before the exchange fails.
        /// </summary>
        public int JunkMessageTolerance { get; set; }

        public TimeSpan? Timeout { get; set; }

        /// <summary>
        /// Given a failed result: true to send the command again.
        /// </summary>
        public Func<CommandResult, ProtocolMessage, bool> RecoverOnFailure { get; set; }

        public Action<CommandResult, M> OnExpectedResult { get; set; }

        public void Execute(Action<ProtocolCommand> send, Func<TimeSpan, ProtocolMessage> receive)
        {
            ProtocolMessage message = null;
            while (true)
            {
                var command = Command?.Invoke(message);
                if (command != null)
                {
                    send(command);
                }

                CommandResult status;
                int junk = 0;
                do
                {
                    message = receive(Timeout ?? DefaultTimeout);
                    status = message is M ? CommandResult.Success : message is TimeoutMessage ? CommandResult.Timeout : CommandResult.Mismatch;
                    if (DispositionOverride != null)
                    {
                        status = DispositionOverride(status, message);
                    }
                }
                while (status == CommandResult.Mismatch && !(message is TimeoutMessage) && junk++ < JunkMessageTolerance);

                if (status == CommandResult.Success)
                {
                    OnExpectedResult?.Invoke(status, (M)message);
                    return;
                }

                if (RecoverOnFailure?.Invoke(status, message) != true)
                {
                    throw new ProtocolException(status, command);
                }
            }
        }
    }
}
