/*
 * Identifies a data parameter by source, name and provider, with metadata, and redeclares equality
 * and hashing alongside display helpers.
 */
namespace DataAcquisition.Interfaces;

using System.Collections.Generic;

public interface IPid
{
    string PidSource { get; }
    string Name { get; }
    string ProviderName { get; }
    IList<PidMetadata> Metadata { get; }

    int GetHashCode();

    bool Equals(object? other);
    bool Equals(IPid otherPid);

    string GetPath();
    string GetDisplayName();
    string GetDescription();
    string GetUnit();
}
