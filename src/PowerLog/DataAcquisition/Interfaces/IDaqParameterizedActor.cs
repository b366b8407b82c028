/*
 * Factory producing an IDaqActor configured from an arbitrary arguments object.
 */
namespace DataAcquisition.Interfaces;

public interface IDaqParameterizedActor
{
    IDaqActor CreateWithArguments(object arguments);

}
