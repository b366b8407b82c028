/*
 * Actor message with no data; its type alone identifies the reset request.
 */
using DataAcquisition.Interfaces;

namespace DataAcquisition.Message
{
    public class ResetDaqStreamMessage : IDaqActorMessage
    {
        public ResetDaqStreamMessage() { }
    }
}
