using System;

namespace melvimex
{
    public class Rational
    {
        private readonly uint numerator;
        private readonly uint denominator;

        /// <summary>Numerator in the low 32 bits, denominator in the high, as WPF gives EXIF rationals.</summary>
        public Rational(ulong value)
        {
            numerator = (uint)(value & 0xFFFFFFFF);
            denominator = (uint)(value >> 32);
        }

        /// <summary>Two little-endian 32-bit values, numerator first.</summary>
        public Rational(byte[] bytes)
        {
            numerator = BitConverter.ToUInt32(bytes, 0);
            denominator = BitConverter.ToUInt32(bytes, 4);
        }

        public Rational(short num, short denom)
        {
            numerator = (ushort)num;
            denominator = (ushort)denom;
        }

        public double ToDouble()
        {
            return (double)numerator / denominator;
        }
    }
}
