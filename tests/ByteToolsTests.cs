/*
 * Pins down the ByteTools behaviour that other code builds on: hex formatting in both letter
 * cases, zero trimming at either end, padding at the end, splitting, bounds checks, and
 * concatenation with null inputs.
 */
using System;
using Microsoft.Cryptography;
using Xunit;

namespace Microsoft.Cryptography.Tests
{
    public class ByteToolsTests
    {
        [Fact]
        public void HexInAndOut()
        {
            byte[] bytes = { 0x00, 0x0f, 0xab };
            Assert.Equal("000FAB", ByteTools.ToBinHex(bytes, "X"));
            Assert.Equal("000fab", ByteTools.ToBinHex(bytes, "x"));
            Assert.Equal(bytes, ByteTools.FromBinHex("000FAB"));
            Assert.Equal(bytes, ByteTools.FromBinHex("000fab"));
        }

        [Fact]
        public void TrimmingAndPadding()
        {
            Assert.Equal(new byte[] { 1, 0 }, ByteTools.TrimZerosFromFront(new byte[] { 0, 0, 1, 0 }));
            Assert.Equal(new byte[] { 0, 1 }, ByteTools.TrimZerosFromEnd(new byte[] { 0, 1, 0, 0 }));
            Assert.Null(ByteTools.TrimZerosFromFront(null));

            Assert.Equal(new byte[] { 1, 2, 0xff, 0xff }, ByteTools.PadTo(4, 0xff, new byte[] { 1, 2 }));
            byte[] full = { 1, 2, 3 };
            // An array already longer than the target length comes back as the same instance, not
            // truncated.
            Assert.Same(full, ByteTools.PadTo(2, 0, full));
            Assert.Equal(new byte[] { 1, 2, 0, 0 }, ByteTools.AddZeros(new byte[] { 1, 2 }, 2));
        }

        [Fact]
        public void SplittingAndConcatenation()
        {
            byte[] first, second;
            ByteTools.SplitOutBytes(new byte[] { 1, 2, 3 }, 1, out first, out second);
            Assert.Equal(new byte[] { 1 }, first);
            Assert.Equal(new byte[] { 2, 3 }, second);
            // Splitting at the full length gives null as the second part, not an empty array.
            ByteTools.SplitOutBytes(new byte[] { 1, 2 }, 2, out first, out second);
            Assert.Equal(new byte[] { 1, 2 }, first);
            Assert.Null(second);
            // Two bytes from index 2 of a three-byte array overrun by one, and a negative start is
            // rejected too; both throw ApplicationException.
            Assert.Throws<ApplicationException>(() => ByteTools.CopySection(2, 2, new byte[] { 1, 2, 3 }));
            Assert.Throws<ApplicationException>(() => ByteTools.CopySection(-1, 1, new byte[] { 1, 2, 3 }));

            Assert.Equal(new byte[] { 1, 2, 3 }, ByteTools.Concatinate(new byte[] { 1 }, new byte[] { 2, 3 }));
            // Null counts as empty, but two nulls give null.
            Assert.Equal(new byte[] { 2, 3 }, ByteTools.Concatinate(null, new byte[] { 2, 3 }));
            Assert.Null(ByteTools.Concatinate(null, null));
        }
    }
}
