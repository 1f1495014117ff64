/*
 * Reads the raw sensor image of a NEF file from the TIFF directory that holds it and, when one is
 * given, from the Nikon maker-note directory. The constructor takes the size, the first strip, the
 * bit depth, the compression and the CFA layout from the directory, and the black levels and
 * linearization table from the maker note. When the ReadRaw feature is on, it moves the shared
 * TiffStream to the strip and decodes the pixels row by row into _ImageData. Compressed data goes
 * through ReadCompressed, which builds a curve from the table and a Huffman lookup from NikonTree.
 * Any other data goes through ReadUncompressed.
 */
using System;
using System.IO;
using static ValteTra.IO.Utility;

namespace ValteTra.IO
{
    /// <summary>
    /// NEF raw data: uncompressed (12-bit packed or 16-bit words), or Nikon compressed (Huffman-coded
    /// differences from predictors, decoded with the maker note's NEFLinearizationTable).
    /// </summary>
    public class NefData : RawData
    {
        /// <summary>
        /// Offset of the TIFF header in the file; the strip offset is added to it to find the
        /// pixels.
        /// </summary>
        uint _HeaderOffset;
        public uint HeaderOffset { get { return _HeaderOffset; } }
        uint _StripOffsets;
        public uint StripOffsets { get { return _StripOffsets; } }
        uint _StripByteCounts;
        public uint StripByteCounts { get { return _StripByteCounts; } }

        public NefData(ref TiffStream rTiffStream, uint vHeaderOffset, ref TiffDirectory rTiffDirectory, ref TiffDirectory rTiffDirectoryMakerNote)
        {
            _HeaderOffset = vHeaderOffset;

            uint[] vWidth = TiffData.Values(rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageWidth));
            uint[] vHeight = TiffData.Values(rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageLength));
            uint[] vStripOffsets = TiffData.Values(rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripOffsets));
            uint[] vStripByteCounts = TiffData.Values(rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripByteCounts));
            TiffDirectoryEntry oBits = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BitsPerSample);
            TiffDirectoryEntry ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.Compression);
            // If any size, strip, bit-depth or compression entry is missing, the object is left
            // with no pixels and no Parent.
            if (vWidth == null || vHeight == null || vStripOffsets == null || vStripByteCounts == null || oBits == null || ote == null)
                return;
            // Only the first strip is used, and the pixels are read from it as one block.
            _Width = vWidth[0];
            _Height = vHeight[0];
            _StripOffsets = vStripOffsets[0];
            _StripByteCounts = vStripByteCounts[0];
            // BitsPerSample is read as one SHORT. It chooses between the 12-bit and 14-bit trees
            // and sets the curve range below.
            _BitsPerSample = oBits.Scalar_UInt16;
            var vCompression = (TiffTagInfo.Compression)ote.Scalar_UInt16;

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.CFARepeatPatternDim);
            TiffDirectoryEntry oPattern = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.CFAPattern);
            if (ote != null && oPattern != null)
            {
                CFARepeatPatternDimSet(ote.Array_UInt16);
                CFAPatternSet(oPattern.Array_Byte, false);
            }
            else
            {
                // Without CFA tags a 2x2 pattern is assumed. Read with the CFAPattern enum, it is
                // R G on the first row and G B on the second.
                CFARepeatPatternDimSet(new ushort[] { 2, 2 });
                CFAPatternSet(new byte[] { 0, 1, 1, 2 }, false);
            }
            RawSizeSet(Width, Height);

            TiffDirectoryEntry oLinearization = null;
            if (rTiffDirectoryMakerNote != null)
            {
                ote = rTiffDirectoryMakerNote.Find(TiffTagInfo.NikonTagEnum.BlackLevel);
                // Black levels are taken only from a maker-note entry that holds exactly four
                // values.
                if (ote != null && !ote.ValueIsNull && ote.Count == 4)
                {
                    for (int i = 0; i < 4; i++)
                        BlackLevel[i] = ote.Array_UInt16[i];
                }
                oLinearization = rTiffDirectoryMakerNote.Find(TiffTagInfo.NikonTagEnum.NEFLinearizationTable);
            }

            if (FeatureList.HasFeature(FeatureList.Feature.ReadRaw))
            {
                // The caller shares this stream, so its origin, position and byte order are saved
                // here and put back after decoding.
                long vOrigin = rTiffStream.Origin;
                long vPosition = rTiffStream.Position;
                TiffStream.EnumByteOrder vByteOrder = rTiffStream.ByteOrder;
                // Strip data uses the byte order of the TIFF header that owns this directory,
                // which can differ from the stream's current order.
                rTiffStream.ByteOrder = (rTiffDirectory.Parent as TiffHeader).ByteOrder;
                // With Origin at 0, Position is absolute: the strip starts at HeaderOffset plus
                // StripOffsets from the start of the file.
                rTiffStream.Origin = 0;
                rTiffStream.Position = HeaderOffset + StripOffsets;
                // Without the maker note's table compressed data cannot be decoded: only the metadata remains.
                if (vCompression == TiffTagInfo.Compression.Nikon_NEF_Compressed)
                {
                    if (oLinearization != null && !oLinearization.ValueIsNull)
                    {
                        // The table is decoded in the byte order of the maker note's own header.
                        ReadCompressed(rTiffStream, oLinearization.Array_Byte, (rTiffDirectoryMakerNote.Parent as TiffHeader).ByteOrder);
                    }
                }
                else
                {
                    ReadUncompressed(rTiffStream);
                }
                rTiffStream.ByteOrder = vByteOrder;
                rTiffStream.Origin = vOrigin;
                rTiffStream.Position = vPosition;
            }
            // Parent is set whether or not the pixels were read.
            Parent = rTiffDirectory.Parent;
        }

        void ReadUncompressed(TiffStream rTiffStream)
        {
            _ImageData = new short[Height][];
            // If the strip can hold two bytes per pixel, the samples are 16-bit words; otherwise
            // they are 12-bit packed. For 100x10 pixels, 2000 bytes or more mean words, while 1500
            // bytes hold the packed form.
            bool vWords = (long)StripByteCounts >= (long)Width * Height * 2;
            BitStream vbs = vWords ? null : new BitStream(rTiffStream, StripByteCounts * 8);
            for (int y = 0; y < Height; ++y)
            {
                _ImageData[y] = new short[Width];
                if (vWords)
                {
                    // A failed row read stops decoding with LastError set, and the remaining rows
                    // stay null.
                    if ((LastError = rTiffStream.Read(ref _ImageData[y])) != null)
                        return;
                    continue;
                }
                for (int x = 0; x < Width; ++x)
                {
                    // Packed samples are taken 12 bits at a time from one bit stream, with no
                    // break at the end of a row.
                    _ImageData[y][x] = (short)vbs.PeekBits(12);
                    vbs.SkipBits(12);
                }
            }
        }

        /// <summary>Huffman tables of the Nikon compression: the number of codes of each length 1..16, then
        /// the symbols in code order (low nibble: difference bits, high nibble: shift). 12-bit lossy,
        /// lossy after the split row, lossless; then the same three for 14 bits.</summary>
        static readonly byte[][] NikonTree =
        {
            new byte[] { 0,1,5,1,1,1,1,1,1,2,0,0,0,0,0,0, 5,4,3,6,2,7,1,0,8,9,11,10,12 },
            new byte[] { 0,1,5,1,1,1,1,1,1,2,0,0,0,0,0,0, 0x39,0x5a,0x38,0x27,0x16,5,4,3,2,1,0,11,12,12 },
            new byte[] { 0,1,4,2,3,1,2,0,0,0,0,0,0,0,0,0, 5,4,6,3,7,2,8,1,9,0,10,11,12 },
            new byte[] { 0,1,4,3,1,1,1,1,1,2,0,0,0,0,0,0, 5,6,4,7,8,3,9,2,1,0,10,11,12,13,14 },
            new byte[] { 0,1,5,1,1,1,1,1,1,1,2,0,0,0,0,0, 8,0x5c,0x4b,0x3a,0x29,7,6,5,4,3,2,1,0,13,14 },
            new byte[] { 0,1,4,2,2,3,1,2,0,0,0,0,0,0,0,0, 7,6,8,5,9,4,10,3,11,12,2,0,1,13,14 },
        };

        /// <summary>For every 16-bit prefix: the code length in the high byte and the symbol in the low byte.</summary>
        static ushort[] HuffmanLookup(byte[] vTree)
        {
            // A 64K table lets the decoder peek 16 bits and get the code length and symbol from
            // one index, since no code is longer than 16 bits.
            var oLookup = new ushort[1 << 16];
            // Codes are assigned canonically: vCode counts up within a length and doubles when the
            // length grows. Symbols start after the 16 counts.
            int vCode = 0, vSymbol = 16;
            for (int vLength = 1; vLength <= 16; vLength++, vCode <<= 1)
            {
                for (int n = 0; n < vTree[vLength - 1]; n++, vCode++)
                {
                    // A tree with fewer symbols than its counts call for gives 0 for each missing
                    // symbol.
                    byte vValue = vSymbol < vTree.Length ? vTree[vSymbol] : (byte)0;
                    vSymbol++;
                    // A code of length L fills the 2^(16-L) entries whose prefix it is. For
                    // example, a first code of length 2 has vCode 0 and fills entries 0 to 0x3FFF.
                    for (int i = vCode << (16 - vLength); i < (vCode + 1) << (16 - vLength); i++)
                        oLookup[i] = (ushort)(vLength << 8 | vValue);
                }
            }
            return oLookup;
        }

        /// <summary>NEFLinearizationTable: two version bytes (0x49 or second 0x58: 2110 bytes follow them
        /// first), four initial predictors, the curve size and the curve; lossy 0x44 0x20 holds csize points
        /// of a curve interpolated between them, and its split row at byte 562. Lossless 0x46 has no curve.</summary>
        void ReadCompressed(TiffStream rTiffStream, byte[] vTable, TiffStream.EnumByteOrder vTableByteOrder)
        {
            // The maker-note table is read through its own TiffStream, so the typed reads decode
            // its byte order.
            Stream oStream = new MemoryStream(vTable);
            var oTable = new TiffStream(ref oStream);
            oTable.ByteOrder = vTableByteOrder;
            byte ver0 = 0, ver1 = 0;
            oTable.Read(ref ver0);
            oTable.Read(ref ver1);
            if (ver0 == 0x49 || ver1 == 0x58)
                oTable.Position += 2110;
            // Tree row: +2 picks the lossless tree for version 0x46 and +3 the 14-bit set. Lossy
            // data switches to the next row at the split row.
            int vTreeIndex = (ver0 == 0x46 ? 2 : 0) + (BitsPerSample == 14 ? 3 : 0);
            short[] vPredictor = new short[4];
            ushort vCurveSize = 0;
            // The four starting predictors and the curve size come first. If either read fails, no
            // image is built.
            if ((LastError = oTable.Read(ref vPredictor)) != null || (LastError = oTable.Read(ref vCurveSize)) != null)
                return;

            // Shift binds tighter than &, so this is (1 << bits) & 0x7fff: 4096 for 12 bits, 16384
            // for 14.
            int vMax = 1 << BitsPerSample & 0x7fff;
            // The curve starts as the identity over all 16-bit values. Lossless data keeps it that
            // way, and so does every entry no point overwrites.
            ushort[] vCurve = new ushort[0x10000];
            for (int i = 0; i < vCurve.Length; i++)
                vCurve[i] = (ushort)i;
            // Points lie vStep apart across the range: 257 points over 4096 give a step of 16.
            // With fewer than two points there is no step and the lossy branch is skipped.
            int vStep = vCurveSize > 1 ? vMax / (vCurveSize - 1) : 0;
            int vSplit = 0;
            if (ver0 == 0x44 && ver1 == 0x20 && vStep > 0)
            {
                ushort[] vPoints = new ushort[vCurveSize];
                if ((LastError = oTable.Read(ref vPoints)) != null)
                    return;
                for (int i = 0; i < vCurveSize; i++)
                    vCurve[i * vStep] = vPoints[i];
                // Each entry is interpolated linearly between the two nearest stored points. With
                // a step of 16, entry 20 is (curve[16] * 12 + curve[32] * 4) / 16.
                for (int i = 0; i < vMax; i++)
                {
                    int k = i % vStep;
                    vCurve[i] = (ushort)((vCurve[i - k] * (vStep - k) + vCurve[i - k + vStep] * k) / vStep);
                }
                ushort vSplitRow = 0;
                // The split row is read at a fixed offset in the table, whatever was read before
                // it.
                oTable.Position = 562;
                oTable.Read(ref vSplitRow);
                vSplit = vSplitRow;
            }
            else if (ver0 != 0x46 && vCurveSize <= 0x4001)
            {
                ushort[] vPoints = new ushort[vCurveSize];
                if ((LastError = oTable.Read(ref vPoints)) != null)
                    return;
                Array.Copy(vPoints, vCurve, vPoints.Length);
            }

            ushort[] vLookup = HuffmanLookup(NikonTree[vTreeIndex]);
            // The bit stream is bounded by the strip's byte count, given in bits.
            BitStream vbs = new BitStream(rTiffStream, StripByteCounts * 8);
            // Each row parity has its own pair of starting predictors: even rows use entries 0 and
            // 1, odd rows entries 2 and 3.
            int[] vRowPredictor = { vPredictor[0], vPredictor[1], vPredictor[2], vPredictor[3] };
            int[] vColPredictor = new int[2];
            _ImageData = new short[Height][];
            for (int vRow = 0; vRow < Height; vRow++)
            {
                // From the split row on, lossy data is decoded with the next tree.
                if (vSplit != 0 && vRow == vSplit)
                    vLookup = HuffmanLookup(NikonTree[vTreeIndex + 1]);
                _ImageData[vRow] = new short[Width];
                for (int vCol = 0; vCol < Width; vCol++)
                {
                    // The lookup gives the number of code bits to skip in the high byte and the
                    // symbol in the low byte. The symbol's low nibble is the difference's bit
                    // count and its high nibble the shift.
                    ushort vCode = vLookup[vbs.PeekBits(16)];
                    vbs.SkipBits((byte)(vCode >> 8));
                    int vLength = vCode & 15, vShift = (vCode >> 4) & 15;
                    int vDiff = 0;
                    if (vLength > 0)
                    {
                        // Reads the stored bits of the difference and puts back the shifted-out
                        // ones; a clear top bit makes the difference negative. With 3 bits and no
                        // shift, bits 010 give 2 and then 2 - 7 = -5, while bits 110 give 6.
                        vDiff = (int)((((vbs.PeekBits((byte)(vLength - vShift)) << 1) + 1) << vShift) >> 1);
                        vbs.SkipBits((byte)(vLength - vShift));
                        if ((vDiff & (1 << (vLength - 1))) == 0)
                            vDiff -= (1 << vLength) - (vShift == 0 ? 1 : 0);
                    }
                    // The first two columns update the predictor for this row parity, which the
                    // next row of the same parity starts from. Later columns add to the predictor
                    // of the same column parity.
                    if (vCol < 2)
                        vColPredictor[vCol] = vRowPredictor[(vRow & 1) * 2 + vCol] += vDiff;
                    else
                        vColPredictor[vCol & 1] += vDiff;
                    // The predicted value is clamped to 0..0x3FFF before it indexes the curve.
                    _ImageData[vRow][vCol] = (short)vCurve[Math.Max(0, Math.Min(vColPredictor[vCol & 1], 0x3fff))];
                }
            }
        }

        public override string ToDump()
        {
            string vStr = "";
            // The header line is written only when the Metadata feature is on. Any exception from
            // Compute or the base dump is dropped, leaving only that line.
            if (FeatureList.HasFeature(FeatureList.Feature.Metadata))
            {
                vStr += string.Format("{0:X8}: NEF data - {1:D}x{2:D}@{3:D}-bits", HeaderOffset + StripOffsets, Width, Height, BitsPerSample);
            }
            try
            {
                Compute();
                vStr += "\r\n" + base.ToDump();
            }
            catch
            {
            }
            return vStr;
        }
    }
}
