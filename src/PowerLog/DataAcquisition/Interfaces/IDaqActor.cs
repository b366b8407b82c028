/*
 * Named component that enumerates given PIDs and reports them through a callback.
 */
namespace DataAcquisition.Interfaces;

using System.Collections.Generic;

public interface IDaqActor : IDaqInjectableComponent
{
    string Name { get; }

	void EnumeratePids(IEnumerable<IPid> pids, EnumerationDelegate onEnumeration);
}
