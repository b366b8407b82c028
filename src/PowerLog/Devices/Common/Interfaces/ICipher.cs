using System.Security.Cryptography;

namespace Devices.Common.Interfaces
{
    /// <summary>
    /// The cipher a protocol codes its device's files with.
    /// </summary>
    public interface ICipher
    {
        ICryptoTransform CreateEncryptor();

        ICryptoTransform CreateDecryptor();
    }
}
