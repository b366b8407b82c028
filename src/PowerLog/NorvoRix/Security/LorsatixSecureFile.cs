using System;
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;

namespace NorvoRix.Security
{
    /// <summary>
    /// A Lorsatix file whose content is optionally deflate-compressed and AES-encrypted with a key the caller gives.
    /// Layout: "LSF1", a flag byte (1 = compressed), the 16-byte IV, then the encrypted content.
    /// </summary>
    public class LorsatixSecureFile : IDisposable
    {
        private static readonly byte[] Magic = Encoding.ASCII.GetBytes("LSF1");

        private readonly Aes _aes;

        public byte[] Data { get; set; }

        public bool UsesCompression { get; set; }

        public LorsatixSecureFile(byte[] key)
        {
            _aes = Aes.Create();
            _aes.Key = SHA256.HashData(key);
        }

        public void Save(string path)
        {
            var content = Data;
            if (UsesCompression)
            {
                using (var compressed = new MemoryStream())
                {
                    using (var deflate = new DeflateStream(compressed, CompressionLevel.Optimal))
                    {
                        deflate.Write(Data, 0, Data.Length);
                    }
                    content = compressed.ToArray();
                }
            }
            _aes.GenerateIV();
            using (var file = File.Create(path))
            {
                file.Write(Magic, 0, Magic.Length);
                file.WriteByte(UsesCompression ? (byte)1 : (byte)0);
                file.Write(_aes.IV, 0, _aes.IV.Length);
                var encrypted = _aes.EncryptCbc(content, _aes.IV);
                file.Write(encrypted, 0, encrypted.Length);
            }
        }

        public void Open(string path)
        {
            var bytes = File.ReadAllBytes(path);
            if (bytes.Length < Magic.Length + 17 || !bytes.AsSpan(0, Magic.Length).SequenceEqual(Magic))
            {
                throw new InvalidDataException($"{path} is not a Lorsatix secure file");
            }
            UsesCompression = bytes[Magic.Length] == 1;
            var iv = bytes.AsSpan(Magic.Length + 1, 16).ToArray();
            var content = _aes.DecryptCbc(bytes.AsSpan(Magic.Length + 17), iv);
            if (UsesCompression)
            {
                using (var deflate = new DeflateStream(new MemoryStream(content), CompressionMode.Decompress))
                using (var plain = new MemoryStream())
                {
                    deflate.CopyTo(plain);
                    content = plain.ToArray();
                }
            }
            Data = content;
        }

        public void Dispose()
        {
            _aes.Dispose();
        }
    }
}
