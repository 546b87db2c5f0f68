/*
 * Helpers on 16-bit words: read or set one bit, swap the two bytes, and split a word into low and
 * high bytes. Each returns a new value and never changes its input.
 */
namespace Allebex
{
    public static class BitOperations
    {
        public static ushort getBit(ushort value, int bit)
        {
            return (ushort)((value >> bit) & 1);
        }

        public static ushort setBit(ushort value, int bit, int bitValue)
        {
            // Any nonzero bitValue sets the bit, e.g. setBit(0x0005, 1, 1) gives 0x0007.
            if (bitValue == 0) return (ushort)(value & ~(1 << bit));
            return (ushort)(value | (1 << bit));
        }

        public static ushort SwapUInt16(ushort value)
        {
            return (ushort)((value << 8) | (value >> 8));
        }

        /// <summary>
        /// [0] - младший байт, [1] - старший байт
        /// </summary>
        public static byte[] ShortToBytes(ushort value)
        {
            return new byte[] { (byte)(value & 0xFF), (byte)(value >> 8) };
        }
    }
}
