using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Serilog.Sinks.File;

namespace Ixravo.Utils
{
    /// <summary>
    /// Encrypts the program's log file as it is written: AES in counter mode, the counter starting from a nonce
    /// taken from the file's name and running on with the byte position, so a log reopened for appending goes on
    /// where it stopped and every flush reaches the disk. Applying it again to the file's bytes decrypts them.
    /// </summary>
    public class LogEncryptor : FileLifecycleHooks
    {
        private const string Key = "NorveLor.PowerLog.Log";

        public override Stream OnFileOpened(string path, Stream underlyingStream, Encoding encoding)
        {
            var nonce = SHA256.HashData(Encoding.UTF8.GetBytes(Path.GetFileName(path)));
            return new CounterModeStream(underlyingStream, SHA256.HashData(Encoding.UTF8.GetBytes(Key)), nonce.AsSpan(0, 8).ToArray());
        }

        private sealed class CounterModeStream : Stream
        {
            private readonly Stream _inner;
            private readonly Aes _aes = Aes.Create();
            private readonly byte[] _nonce;
            private long _position;

            public CounterModeStream(Stream inner, byte[] key, byte[] nonce)
            {
                _inner = inner;
                _aes.Key = key;
                _nonce = nonce;
                _position = inner.CanSeek ? inner.Position : inner.Length;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                var output = new byte[count];
                var block = new byte[16];
                var keyStream = new byte[16];
                _nonce.CopyTo(block, 0);
                for (var i = 0; i < count; i++, _position++)
                {
                    if (i == 0 || _position % 16 == 0)
                    {
                        BitConverter.TryWriteBytes(block.AsSpan(8), _position / 16);
                        _aes.EncryptEcb(block, keyStream, PaddingMode.None);
                    }
                    output[i] = (byte)(buffer[offset + i] ^ keyStream[_position % 16]);
                }
                _inner.Write(output, 0, count);
            }

            public override void Flush() => _inner.Flush();

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    _inner.Dispose();
                    _aes.Dispose();
                }
                base.Dispose(disposing);
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => _inner.Length;
            public override long Position { get => _position; set => throw new NotSupportedException(); }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
