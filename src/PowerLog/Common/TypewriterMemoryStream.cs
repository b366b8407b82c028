using System.IO;

namespace Common
{
    /// <summary>
    /// A receive buffer: writes append at the end and leave the read position where it is; reads take what has not
    /// been read yet. Once everything written has been read, the buffer starts over.
    /// </summary>
    public class TypewriterMemoryStream : MemoryStream
    {
        private readonly object Sync = new object();

        public TypewriterMemoryStream(int capacity) : base(capacity)
        {
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (Sync)
            {
                long readPosition = Position;
                Seek(0, SeekOrigin.End);
                base.Write(buffer, offset, count);
                Position = readPosition;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            lock (Sync)
            {
                int read = base.Read(buffer, offset, count);
                if (Position == Length)
                {
                    SetLength(0);
                }
                return read;
            }
        }

        /// <summary>
        /// Takes everything that has not been read yet.
        /// </summary>
        public byte[] ReadAvailable()
        {
            lock (Sync)
            {
                var bytes = new byte[Length - Position];
                Read(bytes, 0, bytes.Length);
                return bytes;
            }
        }
    }
}
