/*
 * Event data holding the Vehicle and Tune given to its constructor, in get-only properties that
 * cannot change afterwards.
 */
using System;
using Calibrations;

namespace Ixravo.PowerCal.ViewModels.EventArgs
{
    public class TuneLoadedEventArgs : System.EventArgs
    {
        public TuneLoadedEventArgs(Vehicle vehicle, Tune tune)
        {
            LoadedVehicle = vehicle;
            LoadedTune = tune;
        }

        public Vehicle LoadedVehicle { get;  }
        
        public Tune LoadedTune{ get; }
    }
}
