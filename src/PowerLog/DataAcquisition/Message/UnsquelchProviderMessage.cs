/*
 * Actor message with no members; its type alone conveys the request.
 */
using DataAcquisition.Interfaces;

namespace DataAcquisition.Message
{
    public class UnsquelchProviderMessage : IDaqActorMessage
    {
    }
}
