using System;
using System.Collections.Generic;

namespace Ixravo.PowerCal.ViewModels.Interfaces
{
    /// <summary>
    /// Receives the x and y axis steps, each as a list of pairs of doubles, once a coordinate space
    /// is defined.
    /// </summary>
    public interface IGridAware
    {
        void OnCoordinateSpaceDefined(List<Tuple<double, double>> xAxisSteps, List<Tuple<double, double>> yAxisSteps);
    }
}
