namespace DataAcquisition.Interfaces;

/// <summary>
/// A part of the DAQ engine that the DI locator finds and injects: providers and transformers.
/// </summary>
public interface IDaqInjectableComponent
{
}
