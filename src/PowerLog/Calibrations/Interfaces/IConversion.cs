/*
 * Converts between raw stored numbers and physical values; raw conversion is given the data type.
 */
using System;

namespace Calibrations.Interfaces
{
    public interface IConversion
    {
        double ToPhysical(double rawValue);
        double ToRaw(Type dataType, double physicalValue);
    }
}
