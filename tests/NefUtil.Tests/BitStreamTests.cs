using System.IO;
using ValteTra.IO;
using Xunit;

namespace NefUtil.Tests
{
    public class BitStreamTests
    {
        static BitStream Over(params byte[] vBytes)
        {
            return new BitStream(new MemoryStream(vBytes), (uint)vBytes.Length * 8);
        }

        [Fact]
        public void PeekAndSkipReachBitsNotYetBuffered()
        {
            // Bits 3 to 34: five ones, eight zeros, eight ones, eight zeros, three ones.
            var s = Over(0xFF, 0x00, 0xFF, 0x00, 0xFF, 0x00);
            Assert.Equal(0xFFu, s.PeekBits(8));
            Assert.False(s.SkipBits(3));
            Assert.Equal(0xF807F807u, s.PeekBits(32));
            // A skip before any peek moves on as well.
            s = Over(0xFF, 0x00, 0xFF, 0x00, 0xFF, 0x00);
            Assert.False(s.SkipBits(3));
            Assert.Equal(0xF807F807u, s.PeekBits(32));
            Assert.True(s.SkipBits(46));
        }
    }
}
