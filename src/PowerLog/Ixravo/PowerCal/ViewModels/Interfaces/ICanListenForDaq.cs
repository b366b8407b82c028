/*
 * A pair of calls that starts and stops an object listening for data acquisition.
 */
namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    public interface ICanListenForDaq
    {
        void StartListening();
        void StopListening();
    }
}
