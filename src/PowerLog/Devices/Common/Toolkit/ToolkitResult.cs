using System;
using System.Threading.Tasks;
using Devices.Common.Interfaces.Protocol;
using Devices.Common.Protocol.Command;
using Devices.Common.Protocol.Message;

namespace Devices.Common.Toolkit
{
    /// <summary>
    /// The context of a command list: its results, or the exception that ended it.
    /// </summary>
    public class ToolkitResult
    {
        public Exception Ex { get; set; }

        /// <returns>The value, unless the command list failed: then its exception is thrown.</returns>
        protected T Throws<T>(T value)
        {
            if (Ex != null)
            {
                throw Ex;
            }
            return value;
        }
    }

    /// <summary>
    /// The awaitable forms of the protocol's callback methods.
    /// </summary>
    public static class ProtocolExtensions
    {
        public static Task<TContext> RunCommandList<TContext>(this IProtocol protocol, CommandListDelegate<TContext> cld, TContext context, Func<ProtocolMessage, bool> fnIsMatch)
            where TContext : ToolkitResult
        {
            var done = new TaskCompletionSource<TContext>(TaskCreationOptions.RunContinuationsAsynchronously);
            protocol.RunCommandList(cld, context, fnIsMatch, done.SetResult);
            return done.Task;
        }

        public static Task<M> SendAndReceive<M>(this IProtocol protocol, ProtocolCommand command, TimeSpan? timeout) where M : ProtocolMessage
        {
            var done = new TaskCompletionSource<M>(TaskCreationOptions.RunContinuationsAsynchronously);
            protocol.SendAndReceive<M>(command, timeout, (message, ex) =>
            {
                if (ex != null)
                {
                    done.SetException(ex);
                }
                else
                {
                    done.SetResult(message);
                }
            });
            return done.Task;
        }
    }
}
