/*
 * Names the measurement system a unit belongs to: NA, Metric or English.
 */
namespace DataAcquisition.DaqTransformers.Unit;

public enum MeasurementSystem
{
    NA,
    Metric,
    English
}
