/*
 * Describes an uncompressed image in a TIFF directory without reading its pixels. The constructor
 * takes the size, bits per sample, samples per pixel and strip offsets and counts, then checks
 * that every strip ends inside the stream. ToDump prints them as one metadata line. Values also
 * serves NefData, reading SHORT or LONG entries as uint arrays.
 */
using System;
using System.Linq;

namespace ValteTra.IO
{
    /// <summary>
    /// Uncompressed RGB image of a TIFF directory (the IFD0 thumbnail of a NEF, an RGB TIFF). Not raw
    /// data: its strips are only checked to lie inside the stream.
    /// </summary>
    public class TiffData : FileElement
    {
        /// <summary>
        /// Offset of the TIFF header the strip offsets count from; each strip is checked at this
        /// offset plus its own.
        /// </summary>
        uint _HeaderOffset;
        public uint HeaderOffset { get { return _HeaderOffset; } }
        uint _Width;
        public uint Width { get { return _Width; } }
        uint _Height;
        public uint Height { get { return _Height; } }
        ushort[] _BitsPerSample;
        ushort _SamplesPerPixel;
        uint[] _StripOffsets;
        uint[] _StripByteCounts;

        public TiffData(ref TiffStream rTiffStream, uint vHeaderOffset, ref TiffDirectory rTiffDirectory)
        {
            _HeaderOffset = vHeaderOffset;

            uint[] vWidth = Values(rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageWidth));
            uint[] vHeight = Values(rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageLength));
            // Each missing entry makes the constructor return early, leaving the later fields
            // unset and Parent null.
            if (vWidth == null || vHeight == null)
                return;
            _Width = vWidth[0];
            _Height = vHeight[0];
            TiffDirectoryEntry ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BitsPerSample);
            if (ote == null)
                return;
            _BitsPerSample = ote.Array_UInt16;
            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.SamplesPerPixel);
            if (ote == null)
                return;
            _SamplesPerPixel = ote.Scalar_UInt16;
            _StripOffsets = Values(rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripOffsets));
            _StripByteCounts = Values(rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripByteCounts));
            // Offsets and byte counts must pair up one for one.
            if (_StripOffsets == null || _StripByteCounts == null || _StripOffsets.Length != _StripByteCounts.Length)
                return;

            for (int i = 0; i < _StripOffsets.Length; i++)
            {
                // The sum is computed as long, so a large offset plus count cannot wrap around 32
                // bits before the length check.
                if ((long)_HeaderOffset + _StripOffsets[i] + _StripByteCounts[i] > rTiffStream.Length)
                {
                    LastError = new FileError("TiffData: strip outside of the file");
                    return;
                }
            }
            Parent = rTiffDirectory.Parent;
        }

        /// <summary>The values of a SHORT or LONG entry (sizes, strip offsets and counts), null when it is missing.</summary>
        internal static uint[] Values(TiffDirectoryEntry vEntry)
        {
            if (vEntry == null || vEntry.ValueIsNull)
                return null;
            // SHORT values are widened to uint; every other type is read as LONG.
            return vEntry.Type == TiffDirectoryEntry.TiffDirectoryEntryType.SHORT ? vEntry.Array_UInt16.Select(x => (uint)x).ToArray() : vEntry.Array_UInt32;
        }

        public string ToDump()
        {
            string ret = "";
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                // The samples index comes before the bits in the text. For example, 160x120 with 3
                // samples of 8 bits shows as 160x120x3@8,8,8-bits, after the first strip's hex
                // offset.
                ret += string.Format("{0:X8}: Tiff data - {1:D}x{2:D}x{4:D}@{3}-bits"
                  , HeaderOffset + _StripOffsets[0]
                  , Width
                  , Height
                  , string.Join(",", _BitsPerSample)
                  , _SamplesPerPixel
                );
            }
            return ret;
        }
    }
}
