/*
 * Writes to a given stream, with a flag requesting encryption.
 */
namespace Calibrations.Interfaces
{
    public interface IBinaryWriteable
    {
        void WriteToStream(System.IO.Stream pOutStream, bool encrypt);
    }
}
