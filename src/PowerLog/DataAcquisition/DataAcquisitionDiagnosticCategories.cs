/*
 * String constants naming diagnostic categories for DAQ actors, observables and calculated PIDs.
 */
namespace DataAcquisition;

public static class DataAcquisitionDiagnosticCategories
{
    public const string DaqActors = "DaqActor";
    public const string DaqObservable = "DaqObservable";
    public const string CalculatedPids = "CalculatedPids";
}
