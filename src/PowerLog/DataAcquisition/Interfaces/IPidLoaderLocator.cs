/*
 * Finds one PID loader, or a list of them, by regex.
 */
namespace DataAcquisition.Interfaces;

using System.Collections.Generic;

public interface IPidLoaderLocator
{
    IPidLoader Locate(string regex);

    List<IPidLoader> LocateMany(string regex);
}
