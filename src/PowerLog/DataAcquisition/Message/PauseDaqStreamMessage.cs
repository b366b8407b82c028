/*
 * Actor message with no data; its type alone identifies the pause request.
 */
using DataAcquisition.Interfaces;

namespace DataAcquisition.Message
{
    public class PauseDaqStreamMessage : IDaqActorMessage
    {
        public PauseDaqStreamMessage() { }
    }
}
