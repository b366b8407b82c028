/*
 * Writes Xrg output, with a description, to a given stream.
 */
using System.IO;
using System.Xml.Serialization;

namespace Calibrations.Interfaces
{
    public interface IXrgWriteable
    {
        void WriteXrg(Stream outStream, string description);
    }
}
