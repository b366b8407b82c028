namespace DataAcquisition.Interfaces;

/// <summary>
/// A message sent down a DAQ channel to its actors.
/// </summary>
public interface IDaqActorMessage
{
}
