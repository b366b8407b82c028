/*
 * Metadata for a calculated pid: the pids its value is computed from and an optional calculation
 * text, both set only through the constructors.
 */
using DataAcquisition.Interfaces;
using DataAcquisition.Models;

namespace DataAcquisition.DaqTransformers.Calculated
{
    public class CalculatedPidMetadata : PidMetadata
    {            
        public IPid[] PidDependencies { get; protected set; }
        public string Calculation { get; protected set; }

        public CalculatedPidMetadata(IPid[] pidDependencies)
        {
            PidDependencies = pidDependencies;
        }
        public CalculatedPidMetadata(IPid[] pidDependencies, string calculation)
        {
            PidDependencies = pidDependencies;
            Calculation = calculation;
        }
    }
}
