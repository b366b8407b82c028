/*
 * Delegate computing one double from parallel arrays of argument names and values.
 */
namespace DataAcquisition.DaqTransformers.Calculated;

public delegate double CalculatedDaqDelegate(string[] argNames, double[] argValues);
