/*
 * Carries the newly active and the previously active DAQ buffer to DaqSourceChanged handlers; both
 * are set once in the constructor and are read-only.
 */
namespace DataAcquisition.Common.Interfaces
{
    public class DaqSourceChangedEventArgs
    {
        public DaqSourceChangedEventArgs(ObservableDaqBuffer newSource, ObservableDaqBuffer previousSource)
        {
            ActiveSource = newSource;
            PreviousSource = previousSource;
        }


        public ObservableDaqBuffer ActiveSource { get; }
        public ObservableDaqBuffer PreviousSource  { get; }


    }
}
