/*
 * Actor message with no data; its type alone identifies the play request.
 */
using DataAcquisition.Interfaces;

namespace DataAcquisition.Message
{
    public class PlayDaqStreamMessage : IDaqActorMessage
    {
        public PlayDaqStreamMessage() { }
    }
}
