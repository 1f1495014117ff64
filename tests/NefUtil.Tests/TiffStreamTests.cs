/*
 * Tests TiffStream over in-memory bytes: byte-order switching, positions relative to Origin, array
 * reads and reads past the end, with Read returning null on success and a non-null result on
 * error.
 */
using System.IO;
using ValteTra.IO;
using Xunit;

namespace NefUtil.Tests
{
    public class TiffStreamTests
    {
        static TiffStream Over(params byte[] vBytes)
        {
            Stream oStream = new MemoryStream(vBytes);
            return new TiffStream(ref oStream);
        }

        [Fact]
        public void ByteOrderAppliesToEveryMultiByteValue()
        {
            var s = Over(0x01, 0x02, 0x01, 0x02, 0x00, 0x00, 0x00, 0x01);
            ushort u = 0;
            Assert.Null(s.Read(ref u));
            Assert.Equal(0x0201, u);                        // a new stream reads IBM (little-endian)
            s.ByteOrder = TiffStream.EnumByteOrder.MAC;
            Assert.Null(s.Read(ref u));
            Assert.Equal(0x0102, u);
            int[] a = new int[1];
            Assert.Null(s.Read(ref a));
            // In MAC order the bytes 00 00 00 01 read as 1, and Position ends at 8 after 2 + 2 + 4
            // bytes.
            Assert.Equal(1, a[0]);
            Assert.Equal(8, s.Position);
        }

        [Fact]
        public void PositionAndSeekAreRelativeToOrigin()
        {
            var s = Over(0, 1, 2, 3, 4, 5, 6, 7, 8, 9);
            s.Origin = 4;
            s.Position = 2;
            byte b = 0;
            s.Read(ref b);
            // Origin 4 plus Position 2 reads absolute byte 6; Seek from Begin is offset the same
            // way, giving byte 5.
            Assert.Equal(6, b);
            s.Seek(1, SeekOrigin.Begin);
            s.Read(ref b);
            Assert.Equal(5, b);
            // Seek from End reads the stream's last byte, and Length counts the whole stream, not
            // from Origin.
            s.Seek(-1, SeekOrigin.End);
            s.Read(ref b);
            Assert.Equal(9, b);
            Assert.Equal(10, s.Length);
        }

        [Fact]
        public void RationalsFillRowByRowAndCharsAreBytes()
        {
            var s = Over(1, 0, 0, 0, 3, 0, 0, 0, 0xFF, 0xFF, 0xFF, 0xFF, 2, 0, 0, 0, (byte)'O', (byte)'K');
            int[,] r = new int[2, 2];
            Assert.Null(s.Read(ref r));
            // A 2x2 int array fills row by row from four 32-bit values; FF FF FF FF reads as -1.
            Assert.Equal(new[,] { { 1, 3 }, { -1, 2 } }, r);
            char[] c = new char[2];
            // Chars are read one byte each, so two bytes fill two chars.
            Assert.Null(s.Read(ref c));
            Assert.Equal("OK", new string(c));
        }

        [Fact]
        public void ReadPastTheEndIsAnError()
        {
            var s = Over(1, 2, 3);
            uint u = 0;
            // Three bytes cannot fill a uint, so the read reports an error.
            Assert.NotNull(s.Read(ref u));
            s.Position = 1000;                              // a position past the end stays at the end
            byte b = 0;
            Assert.NotNull(s.Read(ref b));
        }
    }
}
