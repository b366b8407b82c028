/*
 * Implemented by components that accept IDaqActorMessage instances through OnMessage.
 */
namespace DataAcquisition.Interfaces;

public interface IDaqMessageHandler
{
    void OnMessage(IDaqActorMessage message);
}
