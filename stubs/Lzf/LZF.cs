// Stand-in for the LZF library that the Lorsatix frame code calls (Lzf.LZF): a small working coder of
// the LZF block format (literal runs of up to 32 bytes; back references of 3..264 bytes up to 8 KiB back).
using System;

namespace Lzf
{
    public class LZF
    {
        private const int HashBits = 14;
        private const int MaxLiteral = 32;
        private const int MaxOffset = 1 << 13;
        private const int MaxMatch = 264;

        /// <returns>The compressed length, or 0 when the output does not fit in outLen bytes.</returns>
        public int Compress(byte[] input, int inLen, byte[] output, int outLen)
        {
            var table = new int[1 << HashBits];
            for (int i = 0; i < table.Length; i++)
            {
                table[i] = -1;
            }

            int ip = 0, op = 0, literalStart = 0;
            while (ip < inLen)
            {
                int reference = -1;
                if (ip + 2 < inLen)
                {
                    int hash = (int)((uint)(input[ip] << 16 | input[ip + 1] << 8 | input[ip + 2]) * 2654435761u >> (32 - HashBits));
                    reference = table[hash];
                    table[hash] = ip;
                }

                if (reference >= 0 && ip - reference <= MaxOffset
                    && input[reference] == input[ip] && input[reference + 1] == input[ip + 1] && input[reference + 2] == input[ip + 2])
                {
                    int length = 3;
                    while (ip + length < inLen && length < MaxMatch && input[reference + length] == input[ip + length])
                    {
                        length++;
                    }

                    if (!FlushLiterals(input, literalStart, ip, output, ref op, outLen) || op + 3 > outLen)
                    {
                        return 0;
                    }

                    int offset = ip - reference - 1;
                    int code = length - 2;
                    if (code < 7)
                    {
                        output[op++] = (byte)((code << 5) | (offset >> 8));
                    }
                    else
                    {
                        output[op++] = (byte)((7 << 5) | (offset >> 8));
                        output[op++] = (byte)(code - 7);
                    }
                    output[op++] = (byte)offset;
                    ip += length;
                    literalStart = ip;
                }
                else
                {
                    ip++;
                }
            }

            return FlushLiterals(input, literalStart, inLen, output, ref op, outLen) ? op : 0;
        }

        private static bool FlushLiterals(byte[] input, int start, int end, byte[] output, ref int op, int outLen)
        {
            while (start < end)
            {
                int run = Math.Min(MaxLiteral, end - start);
                if (op + run + 1 > outLen)
                {
                    return false;
                }
                output[op++] = (byte)(run - 1);
                Buffer.BlockCopy(input, start, output, op, run);
                op += run;
                start += run;
            }
            return true;
        }

        /// <returns>The decompressed length, or 0 when the input is not valid LZF or the output is too small.</returns>
        public int Decompress(byte[] input, int inLen, byte[] output, int outLen)
        {
            int ip = 0, op = 0;
            while (ip < inLen)
            {
                int ctrl = input[ip++];
                if (ctrl < MaxLiteral)
                {
                    int run = ctrl + 1;
                    if (op + run > outLen || ip + run > inLen)
                    {
                        return 0;
                    }
                    Buffer.BlockCopy(input, ip, output, op, run);
                    ip += run;
                    op += run;
                    continue;
                }

                int length = ctrl >> 5;
                if (length == 7)
                {
                    if (ip >= inLen)
                    {
                        return 0;
                    }
                    length += input[ip++];
                }
                length += 2;
                if (ip >= inLen)
                {
                    return 0;
                }
                int reference = op - ((ctrl & 0x1f) << 8) - input[ip++] - 1;
                if (reference < 0 || op + length > outLen)
                {
                    return 0;
                }
                for (int i = 0; i < length; i++)
                {
                    output[op++] = output[reference++];
                }
            }
            return op;
        }
    }
}
