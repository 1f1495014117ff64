/*
 * Loads uncompressed raw sensor data held in one TIFF strip. The constructor checks the
 * directory's tags in a fixed order: compression, photometric type, samples and bits per sample,
 * size, strip layout and planar configuration. It returns at the first mismatch with no image
 * loaded. It then sets the CFA pattern, active area and black levels, and when the ReadRaw feature
 * is on it reads the rows by one of several paths chosen by features, sample layout and bit depth.
 * ToDump prints the data start and size, then the statistics from RawData.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;

using System.IO;
using ValteTra.IO;

namespace ValteTra.IO {
    public class TifData : RawData {
        #region Constructors
        public TifData(ref TiffStream rTiffStream, uint vHeaderOffset, ref TiffDirectory rTiffDirectory) {
            // Kept before any check so ToDump can report the data start even when loading stops
            // early; the strip offset is relative to it.
            _HeaderOffset = vHeaderOffset;

            TiffDirectoryEntry ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.Compression);
            if( ote == null)
                return;
            // Only value 1, meaning no compression, is accepted. Any other value or a missing tag
            // leaves the object without image data.
            if( ote.Scalar_UInt16 != 1)
                return;

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.PhotometricInterpretation);
            if( ote == null)
                return;
            TiffTagInfo.PhotometricInterpretation vPhotometricInterpretation = (TiffTagInfo.PhotometricInterpretation) ote.Scalar_UInt16;
            if( (vPhotometricInterpretation != TiffTagInfo.PhotometricInterpretation.BlackIsZero) &&
                (vPhotometricInterpretation != TiffTagInfo.PhotometricInterpretation.Color_Filter_Array) )
                return;

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.SamplesPerPixel);
            if( ote == null)
                return;
            ushort vSamplesPerPixel = ote.Scalar_UInt16;

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BitsPerSample);
            if( ote == null)
                return;
            // BitsPerSample needs one entry per sample; only the first is used, and it must be 12
            // or 16.
            if((vSamplesPerPixel == 0) || (ote.Array_UInt16.Length != vSamplesPerPixel)) {
                return;
            }
            ushort vBitsPerSample = ote.Array_UInt16[0];
            if( (vBitsPerSample != 16) &&
                (vBitsPerSample != 12) ) {
                return;
            }
            _BitsPerSample = vBitsPerSample;

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageWidth);
            if( ote == null)
                return;
            // Width and height may be stored as SHORT or LONG, so the accessor matching the entry
            // type is used.
            if(ote.Type == TiffDirectoryEntry.TiffDirectoryEntryType.SHORT) {
                _Width = ote.Scalar_UInt16;
            }
            else {
                _Width = ote.Scalar_UInt32;
            }
            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageLength);
            if( ote == null)
                return;
            if(ote.Type == TiffDirectoryEntry.TiffDirectoryEntryType.SHORT) {
                _Height = ote.Scalar_UInt16;
            }
            else {
                _Height = ote.Scalar_UInt32;
            }

            // For this Make the single-strip checks below are skipped, and 280 becomes the black
            // level when no BlackLevel tag exists.
            bool LargeSense = (ImageProperties.Get(ImageProperties.Property.Make) == "LargeSense LLC");

            if(!LargeSense) {
                // RowsPerStrip must equal the height, so the whole image is one strip and a single
                // StripOffsets value locates it.
                ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.RowsPerStrip);
                if( ote == null)
                    return;
                if(ote.Type == TiffDirectoryEntry.TiffDirectoryEntryType.SHORT) {
                    if(ote.Scalar_UInt16 != Height) {
                        return;
                    }
                }
                else {
                    if(ote.Scalar_UInt32 != Height) {
                        return;
                    }
                }
            }

            if(!LargeSense) {
                ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripByteCounts);
                if( ote == null)
                    return;
                // The strip must hold exactly the packed pixels. For example, 100x50 with one
                // 12-bit sample needs 100*50*1*12/8 = 7500 bytes.
                if( ote.Scalar_UInt32 != (Width *Height *vSamplesPerPixel *vBitsPerSample /8)) {
                    return;
                }
            }

            bool vPlanarConfigurationIsOne = false;
            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.PlanarConfiguration);
            if( ote == null)
                return;
            // Value 1 stores the samples of each pixel together; any other value is treated as
            // separate planes below.
            if( ote.Scalar_UInt16 == 1) {
                vPlanarConfigurationIsOne = true;
            }
            
            if(vPhotometricInterpretation == TiffTagInfo.PhotometricInterpretation.Color_Filter_Array) {
                ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.CFARepeatPatternDim);
                if( ote == null)
                    return;
                CFARepeatPatternDimSet(ote.Array_UInt16);

                byte[] vCFAA = null;
                ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.CFAPattern);
                if( ote == null)
                    return;
                vCFAA = ote.Array_Byte;

                ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.CFALayout);
                // CFALayout 2 passes true to CFAPatternSet; a missing tag or any other value
                // passes false.
                if( (ote != null) && (ote.Scalar_UInt16 == 2)) {
                    CFAPatternSet(vCFAA, true);
                }
                else {
                    CFAPatternSet(vCFAA, false);
                }
            }
            else {
                // Images without a CFA get a fixed 2x2 pattern with indices 0, 1, 1, 2.
                CFARepeatPatternDimSet(new ushort[]{2, 2});
                CFAPatternSet(new byte[]{0, 1, 1, 2}, false);
            }
            RawSizeSet(Width, Height);

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ActiveArea);
            if( (ote != null) && (ote.Array_UInt32 != null) && (ote.Array_UInt32.Length >= 4)) {
                // ActiveArea holds top, left, bottom and right, and its elements are passed in the
                // order 1, 3, 0, 2. A short or missing tag keeps the earlier range.
                ActiveRangeSet(ote.Array_UInt32[1], ote.Array_UInt32[3], ote.Array_UInt32[0], ote.Array_UInt32[2]);
            }

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripOffsets);
            if( ote == null)
                return;
            _StripOffsets = ote.Scalar_UInt32;
            if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.ReadRaw)) {
                // Pixels are read in the byte order of the TIFF header that owns this directory.
                // The stream's previous order is put back once all rows are read.
                TiffStream.EnumByteOrder vTemp = rTiffStream.ByteOrder;
                rTiffStream.ByteOrder = (rTiffDirectory.Parent as TiffHeader).ByteOrder;
                long vPositionTemp = rTiffStream.Position;
                rTiffStream.Position = _HeaderOffset + _StripOffsets;
                // With two samples stored as separate planes, the first plane of Width*Height
                // two-byte samples is skipped so that reading starts at the second.
                if( (vSamplesPerPixel == 2) && !vPlanarConfigurationIsOne) {
                    rTiffStream.Seek(Width *Height *2, SeekOrigin.Current);
                }
                _ImageData = new short[Height][];
                BitStream vbs = null;
                // Only 12-bit data goes through a BitStream; 16-bit samples are read as whole
                // shorts.
                if( vBitsPerSample != 16)
                    vbs = new BitStream(rTiffStream, Width *Height *_BitsPerSample);

                ushort[] vBlackLevelDeltaH = null;
                // Each BlackLevelDeltaV rational is averaged into BlackLevel by index parity: 10,
                // 20, 12, 22 give 11 for channels 0 and 2 and 21 for channels 1 and 3. Each one is
                // also rounded to the nearest integer for per-row use, so 1001/2 gives (1001+1)/2
                // = 501.
                ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BlackLevelDeltaV);
                if( ote != null) {
                    vBlackLevelDeltaH = new ushort[ote.Count];
                    int[] vca = new int[2];
                    double[] vbd = new double[2];
                    for(int vi = 0; vi < (int) ote.Count; ++vi) {
                        vbd[vi %2] += (double) ote.Rational_Int32[vi, 0] / (double) ote.Rational_Int32[vi, 1];
                        vca[vi %2]++;
                        vBlackLevelDeltaH[vi] = (ushort) ((ote.Rational_Int32[vi, 0] +(ote.Rational_Int32[vi, 1] /2)) /ote.Rational_Int32[vi, 1]);
                    }
                    BlackLevel[0] = BlackLevel[2] = vbd[0] /vca[0];
                    BlackLevel[1] = BlackLevel[3] = vbd[1] /vca[1];
                }
                else {
                    ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BlackLevel);
                    if( ote != null) {
                        if(ote.Count == 4) {
                            // LONG entries are read as integers, and any other type as rationals.
                            if(ote.Type == TiffDirectoryEntry.TiffDirectoryEntryType.LONG) {
                                BlackLevel[0] = ote.Array_UInt32[0];
                                BlackLevel[1] = ote.Array_UInt32[1];
                                BlackLevel[2] = ote.Array_UInt32[2];
                                BlackLevel[3] = ote.Array_UInt32[3];
                            }
                            else {
                                BlackLevel[0] = (double) ote.Rational_UInt32[0, 0] /(double) ote.Rational_UInt32[0, 1];
                                BlackLevel[1] = (double) ote.Rational_UInt32[1, 0] /(double) ote.Rational_UInt32[1, 1];
                                BlackLevel[2] = (double) ote.Rational_UInt32[2, 0] /(double) ote.Rational_UInt32[2, 1];
                                BlackLevel[3] = (double) ote.Rational_UInt32[3, 0] /(double) ote.Rational_UInt32[3, 1];
                            }
                            if(BitsPerSample == 15) {
                                BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] = 128;
                            }
                        }
                        else if(ote.Count == 3) {
                            // Three values set channels 0 to 2 only; channel 3 keeps its previous
                            // level.
                            BlackLevel[0] = (double) ote.Rational_UInt32[0, 0] /(double) ote.Rational_UInt32[0, 1];
                            BlackLevel[1] = (double) ote.Rational_UInt32[1, 0] /(double) ote.Rational_UInt32[1, 1];
                            BlackLevel[2] = (double) ote.Rational_UInt32[2, 0] /(double) ote.Rational_UInt32[2, 1];
                        }
                        else if(ote.Count == 1) {
                            BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] = (double) ote.Rational_UInt32[0, 0] /(double) ote.Rational_UInt32[0, 1];
                        }
                    }
                    else if(LargeSense) {
                        BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] = 280;
                    }
                }

                // This path reads every row as 16-bit shorts, whatever the bit depth or planar
                // layout.
                if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PDR)) {
                    if(vBlackLevelDeltaH != null) {
                        for(int y = 0; y < Height; ++y) {
                            _ImageData[y] = new short[Width];
                            rTiffStream.Read(ref _ImageData[y]);
                            // Only rows inside the active range that have a delta are corrected;
                            // for example, 450 minus a delta of 501 clamps to 0. Other rows stay
                            // as read.
                            if((y >= ActiveTop) && (y < ActiveBot) && ((y - ActiveTop) < vBlackLevelDeltaH.Length)) {
                                short vBlackLevelH = (short) vBlackLevelDeltaH[y - ActiveTop];
                                for(int x = 0; x < Width; ++x) {
                                    short vp = _ImageData[y][x];
                                    vp -= vBlackLevelH;
                                    if(vp < 0) {
                                        vp = 0;
                                    }
                                    _ImageData[y][x] = vp;
                                }
                            }
                        }
                        // The per-row deltas are already subtracted from the pixels, so every
                        // black level is set to 0.
                        BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] = 0;
                    }
                    else {
                        ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BlackLevel);
                        if( ote != null) {
                            for(int y = 0; y < Height; ++y) {
                                _ImageData[y] = new short[Width];
                                rTiffStream.Read(ref _ImageData[y]);
                                for(int x = 0; x < Width; ++x) {
                                    short vp = _ImageData[y][x];
                                    // Stored values of 0x8000 or more read as negative shorts and
                                    // are clamped to 0. No black level is subtracted here.
                                    if(vp < 0) {
                                        vp = 0;
                                    }
                                    _ImageData[y][x] = vp;
                                }
                            }
                        }
                        else {
                            for(int y = 0; y < Height; ++y) {
                                _ImageData[y] = new short[Width];
                                rTiffStream.Read(ref _ImageData[y]);
                            }
                        }
                    }
                }
                else if(vPlanarConfigurationIsOne && (vSamplesPerPixel > 1)) {
                    // Only the first sample of each pixel is kept, and the rest are skipped at two
                    // bytes each; with three samples, four bytes are skipped after each read.
                    for(int y = 0; y < Height; ++y) {
                        _ImageData[y] = new short[Width];
                        for(int x = 0; x < Width; ++x) {
                            rTiffStream.Read(ref _ImageData[y][x]);
                            rTiffStream.Position += 2 *(vSamplesPerPixel -1);
                        }
                    }
                }
                else if(vbs == null) {
                    for(int y = 0; y < Height; ++y) {
                        _ImageData[y] = new short[Width];
                        rTiffStream.Read(ref _ImageData[y]);
                    }
                }
                else {
                    for(int y = 0; y < Height; ++y) {
                        _ImageData[y] = new short[Width];
                        for(int x = 0; x < Width; ++x) {
                            // Each pixel takes the next vBitsPerSample bits: PeekBits returns them
                            // and SkipBits moves past them.
                            uint B = vbs.PeekBits((byte) vBitsPerSample);
                            vbs.SkipBits((byte) vBitsPerSample);
                            _ImageData[y][x] = (short) B;
                        }
                    }
                }
                rTiffStream.ByteOrder = vTemp;
            }
            // Parent is set even when raw reading is off, but never after an early return.
            Parent = rTiffDirectory.Parent;
        }
        #endregion
        #region Properties
        public uint HeaderOffset {
            get {
                return _HeaderOffset;
            }
        }
        public uint StripOffsets {
            get {
                return _StripOffsets;
            }
        }
        #endregion
        #region Fields
        private readonly uint _HeaderOffset;
        private readonly uint _StripOffsets;
        #endregion

        /// <summary>
        /// The first value is the absolute data start; for example, HeaderOffset 0x10 plus
        /// StripOffsets 0x2000 prints 00002010. Errors from Compute or the base dump are dropped,
        /// so this text is still returned.
        /// </summary>
        public override string ToDump() {
            string ret = "";
            if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                ret += string.Format("{0:X8}: Tif data - {1:D}x{2:D}@{3:D}-bits"
                  , HeaderOffset + StripOffsets
                  , Width
                  , Height
                  , BitsPerSample
                );
                ret += "\r\n";
            }
            try {
                Compute();
                ret += "\r\n" + base.ToDump();
            }
            catch {

            }
            return ret;
        }
    }
}
