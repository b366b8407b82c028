/*
 * Supplies calculated PIDs and, for each PID, the delegate that computes its value.
 */
namespace DataAcquisition.DaqTransformers.Interfaces;

using System.Collections.Generic;
using Calculated;
using global::DataAcquisition.Interfaces;

public interface ICalculatedPidLoader
{
    IEnumerable<IPid> LoadPids();
    CalculatedDaqDelegate LoadDelegate(IPid pid);
}
