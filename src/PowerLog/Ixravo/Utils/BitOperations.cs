namespace Ixravo.Utils
{
    public static class BitOperations
    {
        /// <summary>
        /// A mask with the bits from <paramref name="startBit"/> to <paramref name="endBit"/> (both included) set.
        /// </summary>
        public static ulong CreateBitMask(int startBit, int endBit)
        {
            int width = endBit - startBit + 1;
            ulong ones = width >= 64 ? ulong.MaxValue : (1UL << width) - 1;
            return ones << startBit;
        }
    }
}
