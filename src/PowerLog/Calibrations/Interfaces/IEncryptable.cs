/*
 * Encrypts data read from one stream into another stream.
 */
using System.IO;

namespace Calibrations.Interfaces
{
    public interface IEncryptable
    {
        void Encrypt(Stream inStream, Stream outStream);
    }
}
