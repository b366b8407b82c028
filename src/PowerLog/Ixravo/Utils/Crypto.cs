using System.Security.Cryptography;
using System.Text;

namespace Ixravo.Utils
{
    /// <summary>
    /// The cipher of the program's own cache files (the supported-PID caches of the device providers): AES, with a key
    /// of the program's own, so that what one run writes the next run reads.
    /// </summary>
    public static class Crypto
    {
        private static readonly byte[] Key = SHA256.HashData(Encoding.UTF8.GetBytes("PowerCal supported PID cache"));

        public static ICryptoTransform CreateEncryptor()
        {
            return CreateAes().CreateEncryptor();
        }

        public static ICryptoTransform CreateDecryptor()
        {
            return CreateAes().CreateDecryptor();
        }

        private static Aes CreateAes()
        {
            var aes = Aes.Create();
            aes.Key = Key;
            aes.IV = new byte[16];
            return aes;
        }
    }
}
