namespace DevicesComm.Lorsatix
{
    /// <summary>
    /// The RC4 stream cipher of the Lorsatix link. Setting <see cref="Key"/> copies the key and starts a new keystream;
    /// each <see cref="Encode"/> continues it (encoding and decoding are the same).
    /// </summary>
    public class RC4
    {
        private readonly byte[] State = new byte[256];
        private byte[] _Key;
        private int I, J;

        public byte[] Key
        {
            get { return _Key; }
            set
            {
                _Key = (byte[])value.Clone();
                for (int n = 0; n < 256; n++)
                {
                    State[n] = (byte)n;
                }
                for (int n = 0, m = 0; n < 256; n++)
                {
                    m = (m + State[n] + _Key[n % _Key.Length]) & 0xFF;
                    (State[n], State[m]) = (State[m], State[n]);
                }
                I = J = 0;
            }
        }

        public void Encode(byte[] dest, int destOffset, byte[] src, int srcOffset, int length)
        {
            for (int n = 0; n < length; n++)
            {
                I = (I + 1) & 0xFF;
                J = (J + State[I]) & 0xFF;
                (State[I], State[J]) = (State[J], State[I]);
                dest[destOffset + n] = (byte)(src[srcOffset + n] ^ State[(State[I] + State[J]) & 0xFF]);
            }
        }
    }

    /// <summary>
    /// The CRC-32 (reflected polynomial 0xEDB88320) of the Lorsatix frames.
    /// </summary>
    public static class CRCStream
    {
        private static readonly uint[] Table = BuildTable();

        private static uint[] BuildTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320 ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        /// <returns>The CRC register after the bytes, starting from <paramref name="crc"/>; callers invert it between blocks.</returns>
        public static uint CRC32(byte[] buffer, int offset, int length, uint crc)
        {
            for (int n = offset; n < offset + length; n++)
            {
                crc = Table[(crc ^ buffer[n]) & 0xFF] ^ (crc >> 8);
            }
            return crc;
        }
    }
}
