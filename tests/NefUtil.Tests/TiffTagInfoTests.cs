/*
 * Unit tests for the TIFF tag tables and their decoders. A shared helper builds a single directory
 * entry over an in-memory stream, reads its value, and formats it with either the default decoder
 * or a given one. The tests check four things: table lookup, default formatting for each value
 * type, two-bit field decoding in camera data, how an entry with no value is shown, and which
 * decoders and rational formats the Nikon and TIFF tables are wired to.
 */
using System.IO;
using ValteTra.IO;
using Xunit;
using Type = ValteTra.IO.TiffDirectoryEntry.TiffDirectoryEntryType;

namespace NefUtil.Tests
{
    public class TiffTagInfoTests
    {
        /// <summary>An entry whose value is read from the bytes given, as TiffDirectoryEntry.Create reads it,
        /// formatted by DefaultProc or by the decoder given.</summary>
        static string Format(Type vType, uint vCount, byte[] vBytes, object vOption = null, TiffTagInfo.DecodeProcDelegate vProc = null)
        {
            Stream oStream = new MemoryStream(vBytes);
            var s = new TiffStream(ref oStream);
            var v = TiffDirectoryEntryValue.Create(vType, vCount);
            // The test asserts that Read returns null after consuming the buffer. The entry is
            // then built from this already-read value.
            Assert.Null(v.Read(ref s));
            var oParent = new FileElement();
            TiffTagInfo oInfo = null;
            // Tag 1 with a null info and offset 0 gives the decoder only the value to work with.
            var e = new TiffDirectoryEntry(ref oParent, ref s, 1, vType, vCount, 0, v, ref oInfo);
            // When no decoder is passed, the entry falls back to DefaultProc. vOption reaches the
            // decoder unchanged.
            return (vProc ?? TiffTagInfo.DefaultProc)(ref e, vOption);
        }

        [Fact]
        public void LookupFindsTheTableEntryOrNull()
        {
            Assert.Equal("ExposureTime", TiffTagInfo.Lookup(ref TiffTagInfo.Tiff, 33434).Name);
            Assert.Equal("MakerNote", TiffTagInfo.Lookup(ref TiffTagInfo.Tiff, 37500).Name);
            Assert.Equal("GPSLatitude", TiffTagInfo.Lookup(ref TiffTagInfo.GPS, 2).Name);
            // A tag number absent from a table yields null, not an exception.
            Assert.Null(TiffTagInfo.Lookup(ref TiffTagInfo.Tiff, 0x0001));
            Assert.Null(TiffTagInfo.Lookup(ref TiffTagInfo.Canon, 0x0001));
        }

        [Fact]
        public void DefaultProcFormatsEachType()
        {
            Assert.Equal("SONY", Format(Type.ASCII, 5, new byte[] { (byte)'S', (byte)'O', (byte)'N', (byte)'Y', 0 }));
            Assert.Equal("1,2,3", Format(Type.SHORT, 3, new byte[] { 1, 0, 2, 0, 3, 0 }));
            // The four 0xFF bytes read as a signed long give -1.
            Assert.Equal("-1", Format(Type.SLONG, 1, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }));
            // These bytes hold two little-endian rationals: 7/2 and 1/4.
            byte[] vRationals = { 7, 0, 0, 0, 2, 0, 0, 0, 1, 0, 0, 0, 4, 0, 0, 0 };
            // With no option, 7/2 is shown as the mixed number "3 1/2".
            Assert.Equal("3 1/2,1/4", Format(Type.RATIONAL, 2, vRationals));
            Assert.Equal("3.5,0.25", Format(Type.RATIONAL, 2, vRationals, Utility.RationalFormatOption.Decimal));
            Assert.Equal("7/2,1/4", Format(Type.RATIONAL, 2, vRationals, Utility.RationalFormatOption.Fraction));
            // The numerator bytes read as signed give -1 over 3.
            Assert.Equal("-1/3", Format(Type.SRATIONAL, 1, new byte[] { 0xFF, 0xFF, 0xFF, 0xFF, 3, 0, 0, 0 }));
        }

        [Fact]
        public void CommanderModeSettingsTakeTwoBitsEach()
        {
            // Built-in M, Group A AA, Group B TTL and channel 3 in the commander byte of both "0210" layouts.
            foreach (int vOffset in new[] { 0x330, 0x33C })
            {
                byte[] vBytes = new byte[vOffset == 0x330 ? 5291 : 5303];
                System.Text.Encoding.ASCII.GetBytes("0210").CopyTo(vBytes, 0);
                // 64 + 16 + 0 + 2 = 82 packs the field values 1, 1, 0 and 2 into bits 6–7, 4–5,
                // 2–3 and 0–1. The asserts below show how each of these is rendered.
                vBytes[vOffset] = (1 << 6) | (1 << 4) | (0 << 2) | 2;
                // The whole buffer is passed as one UNDEFINED value so CameraDataProc sees the
                // "0210" header at offset 0.
                string vOut = Format(Type.UNDEFINED, (uint)vBytes.Length, vBytes, null, CameraData.CameraDataProc);
                Assert.Contains("Commander Mode: Built-in = M 1/1\r\n", vOut);
                Assert.Contains("Commander Mode: Group A = AA\r\n", vOut);
                Assert.Contains("Commander Mode: Group B = TTL -3.0\r\n", vOut);
                Assert.Contains("Commander Mode: Channel = 3\r\n", vOut);
            }
        }

        [Fact]
        public void UnreadValueShowsItsOffset()
        {
            var oParent = new FileElement();
            Stream oStream = new MemoryStream();
            var s = new TiffStream(ref oStream);
            TiffTagInfo oInfo = TiffTagInfo.Lookup(ref TiffTagInfo.Tiff, 37500);
            // With a null value, DefaultProc has nothing to format.
            var e = new TiffDirectoryEntry(ref oParent, ref s, 37500, Type.UNDEFINED, 100, 0x1234, null, ref oInfo);
            // The offset 0x1234 is shown instead, as "@" followed by eight hex digits.
            Assert.Equal("@00001234", TiffTagInfo.DefaultProc(ref e, null));
        }

        [Fact]
        public void NikonDecodersAndRationalFormatsAreWired()
        {
            Assert.Equal((TiffTagInfo.DecodeProcDelegate)LensData.LensDataProc, TiffTagInfo.Lookup(ref TiffTagInfo.Nikon, 0x0098).DecodeProc);
            Assert.Equal((TiffTagInfo.DecodeProcDelegate)CameraData.CameraDataProc, TiffTagInfo.Lookup(ref TiffTagInfo.Nikon, 0x0091).DecodeProc);
            Assert.Equal((TiffTagInfo.DecodeProcDelegate)FlashInfo.FlashInfoProc, TiffTagInfo.Lookup(ref TiffTagInfo.Nikon, 0x00A8).DecodeProc);
            Assert.Equal((TiffTagInfo.DecodeProcDelegate)PictureControl.PictureControlProc, TiffTagInfo.Lookup(ref TiffTagInfo.Nikon, 0x0023).DecodeProc);
            // DecodeProcObject is the option handed to the decoder, here choosing decimal or
            // fraction output.
            Assert.Equal(Utility.RationalFormatOption.Decimal, TiffTagInfo.Lookup(ref TiffTagInfo.Tiff, 33437).DecodeProcObject);
            Assert.Equal(Utility.RationalFormatOption.Fraction, TiffTagInfo.Lookup(ref TiffTagInfo.Tiff, 33434).DecodeProcObject);
        }
    }
}
