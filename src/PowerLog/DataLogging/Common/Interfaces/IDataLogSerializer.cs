/*
 * Declares a serializer that writes a DaqBuffer to a path and reports its extension, filter and
 * whether it accepts a buffer.
 */
using DataAcquisition.Models;
namespace DataLogging.Common.Interfaces
{
    public interface IDataLogSerializer
    {
        string Extension { get; }
        string Filter { get; }
        void Serialize(DaqBuffer buffer, string outPath);
        bool CanSerialize(DaqBuffer buffer);
    }
}
