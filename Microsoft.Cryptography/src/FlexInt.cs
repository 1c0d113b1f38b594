using System.Numerics;

namespace Microsoft.Cryptography
{
    /// <summary>
    /// Unsigned integer of any length, read from and written to big-endian byte arrays.
    /// </summary>
    public class FlexInt
    {
        private readonly BigInteger _value;

        private FlexInt(BigInteger value)
        {
            _value = value;
        }

        public FlexInt(byte[] bigEndian)
        {
            // BigInteger reads little-endian two's complement: reverse and add a zero sign byte.
            _value = new BigInteger(ByteTools.Concatinate(ByteTools.Reverse(bigEndian), new byte[1]));
        }

        public FlexInt ModPow(FlexInt exponent, FlexInt modulus)
        {
            return new FlexInt(BigInteger.ModPow(_value, exponent._value, modulus._value));
        }

        /// <summary>
        /// Big-endian bytes without leading zero bytes.
        /// </summary>
        public byte[] GetBytes()
        {
            return ByteTools.Reverse(ByteTools.TrimZerosFromEnd(_value.ToByteArray()));
        }
    }
}
