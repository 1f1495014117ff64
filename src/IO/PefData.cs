/*
 * Decodes PEF raw image metadata and, optionally, its compressed pixel data, from a parsed TIFF
 * directory and its maker-note directory. The constructor checks the required TIFF tags in a fixed
 * order and returns at the first missing or unexpected one. Fields read before that point keep
 * their values and the rest stay at their defaults. When every check passes, it sets a 2x2
 * colour-filter layout and may call ReadCompressed. ReadCompressed builds a lookup table from the
 * maker-note DecodeInfo entry, then decodes the strips into _ImageData. ToDump reports the stored
 * values and appends the base dump after Compute.
 */
using System.IO;
using static ValteTra.IO.Utility;
using Path = System.IO.Path;

namespace ValteTra.IO
{
    /// <summary>
    /// PEF raw data.
    /// </summary>
    public class PefData: RawData
    {
        /// <summary>
        /// Position of the TIFF header within the stream; StripOffsets is relative to it, so the
        /// pixel data starts at HeaderOffset + StripOffsets.
        /// </summary>
        uint _HeaderOffset;
        /// <summary>
        /// TIFF file header offset.
        /// </summary>
        public uint HeaderOffset
        {
            get { return _HeaderOffset; }
        }

        uint _StripByteCounts;
        /// <summary>
        /// StripByteCounts.
        /// </summary>
        public uint StripByteCounts
        {
            get { return _StripByteCounts; }
        }

        uint _StripOffsets;
        /// <summary>
        /// StripOffsets.
        /// </summary>
        public uint StripOffsets
        {
            get { return _StripOffsets; }
        }

        /// <summary>
        /// Sum of every StripByteCounts element; ReadCompressed limits its bit reader to
        /// TotalByteCount * 8 bits.
        /// </summary>
        uint _TotalByteCount;
        /// <summary>
        /// TotalByteCount.
        /// </summary>
        public uint TotalByteCount
        {
            get { return _TotalByteCount; }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public PefData(
            ref TiffStream rTiffStream,
            uint vHeaderOffset,
            ref TiffDirectory rTiffDirectory,
            ref TiffDirectory rTiffDirectoryMakerNote
        ) {
            _HeaderOffset = vHeaderOffset;

            // Check *TIFF* requirements.
            TiffDirectoryEntry vTiffDirectoryEntry;

            // A missing tag here ends construction early, so no CFA layout, size or image data is
            // set.
            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageWidth);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            _Width = vTiffDirectoryEntry.Scalar_UInt32;

            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageLength);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            _Height = vTiffDirectoryEntry.Scalar_UInt32;

            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BitsPerSample);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            _BitsPerSample = vTiffDirectoryEntry.Scalar_UInt16;

            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.PhotometricInterpretation);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            // Only the value 0x8023 is accepted; any other value leaves width, height and bit
            // depth set but no strip information.
            if (vTiffDirectoryEntry.Scalar_UInt16 != 0x8023)
            {
                return;
            }

            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.SamplesPerPixel);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            if (vTiffDirectoryEntry.Scalar_UInt16 != 1)
            {
                return;
            }

            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripByteCounts);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            // The scalar keeps a single value, while the loop adds up all elements, e.g. counts
            // {1000, 2000} give TotalByteCount 3000; the uint sum wraps silently if it overflows.
            _StripByteCounts = vTiffDirectoryEntry.Scalar_UInt32;
            uint vTempUInt32 = 0;
            uint[] vRaUInt32 = vTiffDirectoryEntry.Array_UInt32;
            for (int vI = 0; vI < vRaUInt32.Length; vI++)
            {
                vTempUInt32 += vRaUInt32[vI];
            }
            _TotalByteCount = vTempUInt32;

            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.PlanarConfiguration);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            if (vTiffDirectoryEntry.Scalar_UInt16 != 1)
            {
                return;
            }

            // Pattern indices 0,1 / 1,2 describe an R G / G B 2x2 tile; they are set only after
            // all format checks have passed.
            CFARepeatPatternDimSet(new ushort[]{2, 2});
            CFAPatternSet(new byte[]
            {
                0, /* R */ 1, /* G */
                1, /* G */ 2, /* B */
            }, false);
            RawSizeSet(Width, Height);

            // Check vendor-specific requirements.
            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripOffsets);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            _StripOffsets = vTiffDirectoryEntry.Scalar_UInt32;

            vTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.Compression);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            // Pixel data is decoded only when both the compression value is 0xFFFF and the ReadRaw
            // feature is enabled; otherwise _ImageData is left untouched.
            if (vTiffDirectoryEntry.Scalar_UInt16 == 0xFFFF
                && FeatureList.HasFeature(FeatureList.Feature.ReadRaw)
            ) {
                ReadCompressed(ref rTiffStream, ref rTiffDirectoryMakerNote);
                Parent = rTiffDirectory.Parent;
            }

            // Four values give one black level per CFA position; a single value is copied to all
            // four; any other count leaves BlackLevel unchanged.
            vTiffDirectoryEntry = rTiffDirectoryMakerNote.Find(TiffTagInfo.PentaxTagEnum.BlackPoint);
            if (vTiffDirectoryEntry != null)
            {
                if (vTiffDirectoryEntry.Count == 0x04)
                {
                    BlackLevel[0] = vTiffDirectoryEntry.Array_UInt16[0];
                    BlackLevel[1] = vTiffDirectoryEntry.Array_UInt16[1];
                    BlackLevel[2] = vTiffDirectoryEntry.Array_UInt16[2];
                    BlackLevel[3] = vTiffDirectoryEntry.Array_UInt16[3];
                }
                else if (vTiffDirectoryEntry.Count == 0x01)
                {
                    BlackLevel[0]
                        = BlackLevel[1]
                        = BlackLevel[2]
                        = BlackLevel[3]
                        = vTiffDirectoryEntry.Array_UInt16[0];
                }
            }
        }

        /// <summary>
        /// ToDump.
        /// </summary>
        public override string ToDump()
        {
            string vStr = "";
            if (FeatureList.HasFeature(FeatureList.Feature.Metadata))
            {
                // The printed offset is the absolute start of the strip data, as eight hex digits.
                vStr += string.Format(
                    "{0:X8}: PEF data - {1:D}x{2:D}@{3:D}-bits",
                    HeaderOffset + StripOffsets,
                    Width,
                    Height,
                    BitsPerSample
                );
            }
            // Any exception from Compute or the base dump is swallowed, so the result is then only
            // the metadata line, or empty.
            try
            {
                Compute();
                vStr += "\r\n" + base.ToDump();
            }
            catch
            {
                // Not a big deal.
            }
            return vStr;
        }

        void ReadCompressed(ref TiffStream rTiffStream, ref TiffDirectory rTiffDirectoryMakerNote)
        {
            // The table is indexed by the next 12 bits of the stream; each entry packs the code
            // length in its high byte and the symbol, which is the bit width of the following
            // difference, in its low byte.
            const int vTreeLength = (1 << 12);
            ushort[] vTree = new ushort[vTreeLength];

            TiffDirectoryEntry vTiffDirectoryEntry
                = rTiffDirectoryMakerNote.Find(TiffTagInfo.PentaxTagEnum.DecodeInfo);
            if (vTiffDirectoryEntry == null)
            {
                return;
            }
            Stream vStream = new MemoryStream(vTiffDirectoryEntry.Array_Byte);
            TiffStream vTiffStream = new TiffStream(ref vStream);
            vTiffStream.ByteOrder = rTiffStream.ByteOrder;

            short vFormat = 0;
                vTiffStream.Read(ref vFormat);
            // Maps the stored value into 0..15 table entries; for example, a stored 1 gives 13.
            vFormat = (short)(((vFormat + 12) & 15));
       
            // Skips the 12 bytes between the format word and the split table.
            vTiffStream.Position += 12;

            ushort[] vRaSplitsUInt16 = new ushort[vFormat];
                vTiffStream.Read(ref vRaSplitsUInt16);
            byte[] vRaLengthsByte = new byte[vFormat];
                vTiffStream.Read(ref vRaLengthsByte);

            for (int vI = 0; vI < vFormat; vI++)
            {
                if (vRaLengthsByte[vI] > 12)
                {
                    return;
                }
                // A code of length L fills 2^(12-L) consecutive entries starting at its split, so
                // every 12-bit peek that begins with that code finds it; e.g. L=3 fills 512
                // entries. Over-long codes or ranges past the table end abort decoding and leave
                // _ImageData unset.
                int vNum = 1 << (12 - vRaLengthsByte[vI]);
                ushort vHuff = (ushort)((vRaLengthsByte[vI] << 8) | vI);
                int vJ = vRaSplitsUInt16[vI];
                if (vJ + vNum > vTreeLength)
                {
                    return;
                }
                while (vNum-- > 0)
                {
                    vTree[vJ] = vHuff;
                    vJ++;
                }
            }

            // The caller's stream position is saved here and restored after decoding.
            long vPositionSaved = rTiffStream.Position;
            rTiffStream.Position = HeaderOffset + StripOffsets;
            BitStream vBitStream
                = new BitStream(rTiffStream, TotalByteCount * 8);
            _ImageData = new short[Height][];
            // There is one predictor pair per row parity and one slot per column parity, matching
            // the 2x2 tile. Each pixel adds its difference to the previous same-colour pixel in
            // its row. Columns 0 and 1 start from the row before the previous one, and the first
            // two rows start from zero.
            ushort[][] vRowPredictor = new ushort[2][];
            vRowPredictor[0] = new ushort[2];
            vRowPredictor[1] = new ushort[2];
            for (int vRow = 0; vRow < Height; vRow++)
            {
                _ImageData[vRow] = new short[Width];
                int[] vColPredictor = new int[2];
                vColPredictor[0] = vRowPredictor[vRow % 2][0];
                vColPredictor[1] = vRowPredictor[vRow % 2][1];
                for (int vCol = 0; vCol < Width; vCol++)
                {
                    uint vTemp0UInt32 = vBitStream.PeekBits(12);
                    ushort vLenUInt16 = vTree[vTemp0UInt32];
                    // Only the code's own length is consumed; the symbol then tells how many
                    // further bits hold the difference.
                    vBitStream.SkipBits((byte)(vLenUInt16 >> 8));
                    byte vShByte = (byte)vLenUInt16;
                    ushort vDiffUInt16 = (ushort)vBitStream.PeekBits(vShByte);
                    vBitStream.SkipBits(vShByte);
                    // A clear top bit marks a negative difference, which is found by subtracting
                    // 2^n - 1: with n=3, raw 2 (010) becomes 2 - 7 = -5, while raw 5 stays +5.
                    if ((vDiffUInt16 & (1 << (vShByte - 1))) == 0)
                    {
                        vDiffUInt16 -= (ushort)((1 << vShByte) - 1);
                    }
                    // Accumulates in an int predictor; the stored sample is truncated to short.
                    vColPredictor[vCol % 2] += (short)vDiffUInt16;
                    short vSShort = (short)vColPredictor[vCol % 2];
                    _ImageData[vRow][vCol] = vSShort;
                    if (vCol < 2)
                    {
                        // Values from the first two columns seed the next row of the same parity.
                        vRowPredictor[vRow % 2][vCol % 2] = (ushort)vColPredictor[vCol % 2];
                    }
                }
            }
            rTiffStream.Position = vPositionSaved;
        }
    }
}
