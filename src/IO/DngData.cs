/*
 * Builds the raw sample grid of an uncompressed DNG-style image from one TIFF directory, and can
 * dump it. The constructor checks the directory's tags in a fixed order: compression, photometric
 * interpretation, sample layout, white level, size, strip layout, CFA pattern, crop, active area
 * and black level. It returns early as soon as any check fails. When the ReadRaw feature is on, it
 * then seeks the shared TiffStream to the header offset plus the first strip offset and fills
 * _ImageData row by row. Several branches depend on the Make and Model values in ImageProperties,
 * so those must be filled before construction. ToDump can write the samples back into a copy of
 * the input file, then runs Compute and appends the base class dump.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using System.IO;


#endregion

namespace ValteTra.IO
{
    public class DngData
        : RawData
    {
        #region Private Fields

        /// <summary>
        /// Offset of the TIFF header within the stream. Strip offsets from the directory count from
        /// it, so both reading and writing seek to this value plus _StripOffsets.
        /// </summary>
        private readonly uint _HeaderOffset;
        /// <summary>
        /// Holds only the first StripOffsets value. All samples are read as one run starting there.
        /// </summary>
        private readonly uint _StripOffsets;

        #endregion

        #region Public Properties

        public uint HeaderOffset
        {
            get { return _HeaderOffset; }
        }

        public uint StripOffsets
        {
            get { return _StripOffsets; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Any failed check returns at once, keeping whatever width, height, depth, CFA and crop
        /// values were already set. Parent is left unassigned on those paths, because it is only
        /// set on the constructor's last line.
        /// </summary>
        public DngData(ref TiffStream rTiffStream, uint vHeaderOffset, ref TiffDirectory rTiffDirectory)
        {
            _HeaderOffset = vHeaderOffset;

            TiffDirectoryEntry tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.Compression);
            if (tde == null)
            {
                return;
            }
            // Compression 1 means uncompressed in TIFF; any other scheme is rejected here.
            if (tde.Scalar_UInt16 != 1)
            {
                return;
            }

            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.PhotometricInterpretation);
            if (tde == null)
            {
                return;
            }

            TiffTagInfo.PhotometricInterpretation pi = (TiffTagInfo.PhotometricInterpretation)tde.Scalar_UInt16;
            // Only the CFA and the two linear-raw interpretations pass. The value also picks which
            // CFA pattern is set further down.
            if ((pi != TiffTagInfo.PhotometricInterpretation.Color_Filter_Array)
                && (pi != TiffTagInfo.PhotometricInterpretation.Linear_Raw)
                && (pi != TiffTagInfo.PhotometricInterpretation.Linear_Raw2))
            {
                return;
            }

            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.SamplesPerPixel);
            if (tde == null)
            {
                return;
            }
            UInt16 samplesPerPixel = tde.Scalar_UInt16;

            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BitsPerSample);
            if (tde == null)
            {
                return;
            }
            // BitsPerSample may hold one value for all samples or one per sample. In both cases
            // only the first value is used.
            if ((tde.Array_UInt16.Length != 1) && (tde.Array_UInt16.Length != samplesPerPixel))
            {
                return;
            }

            UInt16 bitsPerSample = tde.Array_UInt16[0];

            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.SonyRawFileType);
            // When the raw file type tag is present and equals 0, the storage width becomes 14
            // bits, which sends reading through the BitStream path below.
            if ((tde != null) && (tde.Scalar_UInt16 == 0))
            {
                // Lossless compressed
                bitsPerSample = 14;
            }

            // Only 16- or 12-bit storage is accepted, unless Make equals the one string compared
            // here; then any depth goes through. This local bitsPerSample is the storage width
            // used for reading and is kept apart from _BitsPerSample.
            if ((bitsPerSample != 16) && (bitsPerSample != 12) && (ImageProperties.Get(ImageProperties.Property.Make) != "SONY"))
            {
                // Not uncompressed.
                return;
            }

            // Get Bits-Per-Sample
            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.WhiteLevel);
            // _BitsPerSample is the significant depth, taken from WhiteLevel as the ceiling of
            // log2. A white level of 4095 gives log2 of about 11.9997, so the result is 12; 16383
            // gives 14. A LONG white level is cast to 16 bits first. Without WhiteLevel, the
            // storage width is used for the one make and every other make is rejected.
            if (tde != null)
            {
                UInt16 whiteLevel;
                if (tde.Type == TiffDirectoryEntry.TiffDirectoryEntryType.SHORT)
                {
                    whiteLevel = tde.Scalar_UInt16;
                }
                else // Must be LONG.
                {
                    whiteLevel = (UInt16)tde.Scalar_UInt32;
                }
                // Round up to nearest number of bits.
                _BitsPerSample = (UInt16)Math.Ceiling(Math.Log(whiteLevel) / Math.Log(2));
            }
            else if (ImageProperties.Get(ImageProperties.Property.Make) == "SONY")
            {
                // 14-bits is a guess!
                _BitsPerSample = bitsPerSample;
            }
            else
            {
                // Not uncompressed.  Return;
                return;
            }

            // Get the size.
            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageWidth);
            if (tde == null)
            {
                return;
            }
            // ImageWidth and ImageLength may be SHORT or LONG; any type other than SHORT is read
            // as a 32-bit value.
            if (tde.Type == TiffDirectoryEntry.TiffDirectoryEntryType.SHORT)
            {
                _Width = tde.Scalar_UInt16;
            }
            else
            {
                _Width = tde.Scalar_UInt32;
            }

            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ImageLength);
            if (tde == null)
            {
                return;
            }
            if (tde.Type == TiffDirectoryEntry.TiffDirectoryEntryType.SHORT)
            {
                _Height = tde.Scalar_UInt16;
            }
            else
            {
                _Height = tde.Scalar_UInt32;
            }

            // Check Strips-Stats
            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripByteCounts);
            if (tde == null)
            {
                return;
            }
            uint stripByteCountsCnt = tde.Count;
            // The first strip byte count times the number of strips must equal the packed pixel
            // size. For 6000 by 4000 pixels, 1 sample and 16 bits, that is 6000*4000*1*16/8 =
            // 48,000,000 bytes, so a single strip must report 48,000,000.
            if ((tde.Scalar_UInt32 * stripByteCountsCnt) != ((Width * Height * samplesPerPixel * bitsPerSample) / 8))
            {
                // Try assuming uncompressed even if MetaData lie.
                bitsPerSample = 16;
                // On a mismatch the depth is retried as 16 bits. That 16 then replaces the
                // declared depth for all reading below, including whether a BitStream is created.
                if ((tde.Scalar_UInt32 * stripByteCountsCnt) != ((Width * Height * samplesPerPixel * bitsPerSample) / 8))
                {
                    return;
                }
            }

            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.RowsPerStrip);
            if (tde == null)
            {
                return;
            }
            if (tde.Type == TiffDirectoryEntry.TiffDirectoryEntryType.SHORT)
            {
                // RowsPerStrip times the strip count must equal Height exactly. For example, 4000
                // rows in 4 strips needs RowsPerStrip to be 1000.
                if ((tde.Scalar_UInt16 * stripByteCountsCnt) != Height)
                {
                    return;
                }
            }
            else if ((tde.Scalar_UInt32 * stripByteCountsCnt) != Height)
            {
                return;
            }

            // Data counts as interleaved when PlanarConfiguration is missing or 1. Any other
            // value, including unknown ones, counts as planar.
            bool interleavedData = true;
            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.PlanarConfiguration);
            if (tde != null)
            {
                switch (tde.Scalar_UInt16)
                {
                    case 1: // Interleaved.
                        interleavedData = true;
                        break;
                    case 2: // Planar.
                        interleavedData = false;
                        break;
                    default: // Unknown.
                        interleavedData = false;
                        break;
                }
            }

            // Collect CFA Pattern information.
            if (pi == TiffTagInfo.PhotometricInterpretation.Color_Filter_Array)
            {
                // For a colour filter array, both the repeat dimensions and the pattern come from
                // the directory and both tags are required. The linear-raw cases below use fixed
                // patterns instead.
                tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.CFARepeatPatternDim);
                if (tde == null)
                {
                    return;
                }
                // Check CFARepeatPatternDim!
                CFARepeatPatternDimSet(tde.Array_UInt16);

                byte[] cfaPattern = null;
                tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.CFAPattern);
                if (tde == null)
                {
                    return;
                }
                cfaPattern = tde.Array_Byte;

                tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.CFALayout);
                // A CFALayout of 2 passes true as the second argument of CFAPatternSet; a missing
                // tag or any other layout passes false.
                if ((tde != null) && (tde.Scalar_UInt16 == 2))
                {
                    CFAPatternSet(cfaPattern, true);
                }
                else
                {
                    CFAPatternSet(cfaPattern, false);
                }
            }
            else if (pi == TiffTagInfo.PhotometricInterpretation.Linear_Raw)
            {
                // Linear_Raw gets a 2 by 2 repeat with colour indices 0, 1, 1, 2.
                CFARepeatPatternDimSet(new UInt16[2] { 2, 2, });
                CFAPatternSet(new byte[4] { 0, 1, 1, 2 }, false);
            }
            else if (pi == TiffTagInfo.PhotometricInterpretation.Linear_Raw2)
            {
                // Linear_Raw2 uses the same four indices laid out as a 4 by 1 repeat.
                CFARepeatPatternDimSet(new UInt16[2] { 4, 1, });
                CFAPatternSet(new byte[4] { 0, 1, 1, 2 }, false);
            }
            else
            {
                CFARepeatPatternDimSet(new UInt16[2] { 6, 1, });
                CFAPatternSet(new byte[6] { 0, 1, 2, 0, 1, 2, }, false);
            }

            // Save the dimensions before we replace with the Default Crop.
            RawSizeSet(Width, Height);

            // Get the Default Crop.
            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.DefaultCropOrigin);
            if (tde != null)
            {
                // The crop values are formatted as a comma-separated decimal string, split, parsed
                // as double and truncated to whole pixels, so "12.5,8" becomes 12 and 8. Without
                // the tag, only the one make continues, and CropOriginSet is not called.
                string[] defaultCropOrigin = TiffTagInfo.DefaultProc(ref tde, Utility.RationalFormatOption.Decimal).Split(new char[] { ',' });
                CropOriginSet((UInt32)Convert.ToDouble(defaultCropOrigin[0]), (UInt32)Convert.ToDouble(defaultCropOrigin[1]));
            }
            else if (ImageProperties.Get(ImageProperties.Property.Make) == "SONY")
            {
                // Not previously identified.
            }
            else
            {
                // Not previously identified.  Return;
                return;
            }

            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.DefaultCropSize);
            if (tde != null)
            {
                string[] defaultCropSize = TiffTagInfo.DefaultProc(ref tde, Utility.RationalFormatOption.Decimal).Split(new char[] { ',' });
                CropSizeSet((UInt32)Convert.ToDouble(defaultCropSize[0]), (UInt32)Convert.ToDouble(defaultCropSize[1]));
            }
            else if (ImageProperties.Get(ImageProperties.Property.Make) == "SONY")
            {
                // Not previously identified.
            }
            else
            {
                // Not previously identified.  Return;
                return;
            }

            // Add the Active Area, if applicable: the Default Crop Origin counts from its top-left corner.
            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ActiveArea);
            if (tde != null)
            {
                // DNG stores ActiveArea as top, left, bottom, right, so indices 1, 3, 0, 2 pass
                // left, right, top, bottom. The visible origin is then shifted by ActiveLft and
                // ActiveTop: VisibleLft 12 with ActiveLft 8 becomes 20.
                ActiveRangeSet(tde.Array_UInt32[1], tde.Array_UInt32[3], tde.Array_UInt32[0], tde.Array_UInt32[2]);
                CropOriginSet(VisibleLft + ActiveLft, VisibleTop + ActiveTop);
            }

            // Get the Strip-Data.
            tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripOffsets);
            if (tde == null)
            {
                return;
            }
            // Only the first strip offset is read; the strips are treated as one contiguous run
            // from here.
            _StripOffsets = tde.Scalar_UInt32;

            // Samples are read only when the ReadRaw feature is on; otherwise only the metadata
            // above is set.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.ReadRaw))
            {
                long oldPosition = rTiffStream.Position;
                rTiffStream.Position = _HeaderOffset + _StripOffsets;
                // With two samples per pixel stored planar, the first plane is skipped:
                // Width*Height samples of 2 bytes each, so 6000*4000*2 = 48,000,000 bytes.
                if ((samplesPerPixel == 2) && (!interleavedData))
                {
                    // Skip first (XMP/full-sized) image.
                    rTiffStream.Seek(Width * Height * 2, SeekOrigin.Current);
                }
                _ImageData = new short[Height][];
                BitStream bs = null;
                // Any storage width other than 16 bits is unpacked through a BitStream. 16-bit
                // data leaves bs null and is read as whole shorts, which selects the plain read
                // loops below.
                if (bitsPerSample != 16)
                {
                    bs = new BitStream(rTiffStream, Width * Height * _BitsPerSample);
                }

                // Grab BlackLevelDif values, if they exist.
                UInt16[] blackLevelDeltaH = null;
                tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BlackLevelDeltaV);
                if (tde != null)
                {
                    // Each BlackLevelDeltaV entry is a signed rational, one per active row.
                    // Even-indexed entries are averaged into channels 0 and 2 and odd-indexed ones
                    // into channels 1 and 3. Each entry is also rounded to the nearest integer for
                    // per-row subtraction, so 7/2 gives (7 + 1) / 2 = 4.
                    blackLevelDeltaH = new ushort[tde.Count];
                    int[] blackLevelCnt = new int[2] { 0, 0, };
                    double[] blackLevelSum = new double[2] { 0, 0, };

                    for (int i = 0; i < tde.Count; i++)
                    {
                        blackLevelSum[i % 2] += ((double)tde.Rational_Int32[i, 0] / (double)tde.Rational_Int32[i, 1]);
                        blackLevelCnt[i % 2]++;
                        blackLevelDeltaH[i] = (UInt16)((tde.Rational_Int32[i, 0] + (tde.Rational_Int32[i, 1] / 2)) / tde.Rational_Int32[i, 1]);
                    }

                    BlackLevel[0] = BlackLevel[2] = (double)blackLevelSum[0] / (double)blackLevelCnt[0];
                    BlackLevel[1] = BlackLevel[3] = (double)blackLevelSum[1] / (double)blackLevelCnt[1];
                }
                else
                {
                    // Grab BlackLevel values, if they exist.
                    tde = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.BlackLevel);
                    if (tde != null)
                    {
                        // Per-Channel BlackLevel
                        if ((tde.Count == 4) || (tde.Count == (4 * samplesPerPixel)))
                        {
                            // Four values, or four per sample, are treated as per-channel levels:
                            // integers for LONG, rationals otherwise. Only the first four values
                            // are used.
                            if (tde.Type == TiffDirectoryEntry.TiffDirectoryEntryType.LONG)
                            {
                                BlackLevel[0] = tde.Array_UInt32[0];
                                BlackLevel[1] = tde.Array_UInt32[1];
                                BlackLevel[2] = tde.Array_UInt32[2];
                                BlackLevel[3] = tde.Array_UInt32[3];
                            }
                            else
                            {
                                BlackLevel[0] = (double)tde.Rational_UInt32[0, 0] / (double)tde.Rational_UInt32[0, 1];
                                BlackLevel[1] = (double)tde.Rational_UInt32[1, 0] / (double)tde.Rational_UInt32[1, 1];
                                BlackLevel[2] = (double)tde.Rational_UInt32[2, 0] / (double)tde.Rational_UInt32[2, 1];
                                BlackLevel[3] = (double)tde.Rational_UInt32[3, 0] / (double)tde.Rational_UInt32[3, 1];
                            }

                            // A significant depth of 15 from WhiteLevel replaces whatever was just
                            // read with a fixed 0x0080 on all four channels.
                            if (BitsPerSample == 15)
                            {
                                BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] = 0x0080;
                            }
                        }
                        else if (tde.Count == 3)
                        {
                            // Three values fill channels 0 to 2 and leave channel 3 unchanged.
                            BlackLevel[0] = (double)tde.Rational_UInt32[0, 0] / (double)tde.Rational_UInt32[0, 1];
                            BlackLevel[1] = (double)tde.Rational_UInt32[1, 0] / (double)tde.Rational_UInt32[1, 1];
                            BlackLevel[2] = (double)tde.Rational_UInt32[2, 0] / (double)tde.Rational_UInt32[2, 1];
                        }
                        else if (tde.Count == 1)
                        {
                            // A single value, integer or rational, is copied to all four channels.
                            BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] =
                                tde.Type == TiffDirectoryEntry.TiffDirectoryEntryType.LONG ? tde.Scalar_UInt32 : (double)tde.Rational_UInt32[0, 0] / (double)tde.Rational_UInt32[0, 1];
                        }
                        else if (tde.Count == 12)
                        {
                            // Counts of 12 and 36 keep only their first four rationals, as in the
                            // branch below.
                            BlackLevel[0] = (double)tde.Rational_UInt32[0, 0] / (double)tde.Rational_UInt32[0, 1];
                            BlackLevel[1] = (double)tde.Rational_UInt32[1, 0] / (double)tde.Rational_UInt32[1, 1];
                            BlackLevel[2] = (double)tde.Rational_UInt32[2, 0] / (double)tde.Rational_UInt32[2, 1];
                            BlackLevel[3] = (double)tde.Rational_UInt32[3, 0] / (double)tde.Rational_UInt32[3, 1];
                        }
                        else if (tde.Count == 36)
                        {
                            BlackLevel[0] = (double)tde.Rational_UInt32[0, 0] / (double)tde.Rational_UInt32[0, 1];
                            BlackLevel[1] = (double)tde.Rational_UInt32[1, 0] / (double)tde.Rational_UInt32[1, 1];
                            BlackLevel[2] = (double)tde.Rational_UInt32[2, 0] / (double)tde.Rational_UInt32[2, 1];
                            BlackLevel[3] = (double)tde.Rational_UInt32[3, 0] / (double)tde.Rational_UInt32[3, 1];
                        }
                    }
                    else if ((ImageProperties.Get(ImageProperties.Property.Model) == "ILCE-9")
                        || (ImageProperties.Get(ImageProperties.Property.Model) == "ILCE-7RM2")
                        || (ImageProperties.Get(ImageProperties.Property.Model) == "ILCE-7RM3") 
                        || (ImageProperties.Get(ImageProperties.Property.Model) == "ILCE-7M3"))
                    {
                        // No <tde> exists,
                        // BlackLevel use black level value at the time of shooting
                        BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] = 0x0200;
                    }
                }

                // With C_PDR on, the branches are tried in this order: per-row deltas, interleaved
                // two-sample data, 16-bit data with bs null, then BitStream unpacking.
                if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PDR))
                {
                    if (blackLevelDeltaH != null) {
                        #region // Use the BlackLevelDeltaH to adjust each row "offset", then count-off 0x200 BlackLevel.

                        for (int row = 0; row < Height; row++)
                        {
                            _ImageData[row] = new short[Width];
                            rTiffStream.Read(ref _ImageData[row]);
                            // Only rows inside the active area that have a matching delta are
                            // adjusted. The delta index counts from ActiveTop, so row ActiveTop
                            // uses entry 0. Results are clamped at 0, so 300 minus a delta of 512
                            // becomes 0.
                            if ((row >= ActiveTop) && (row < ActiveBot) && ((row - ActiveTop) < blackLevelDeltaH.Length))
                            {
                                // In Active Area
                                Int16 blackLevelOffset = (short)blackLevelDeltaH[row - ActiveTop];
                                for (int col = 0; col < Width; col++)
                                {
                                    Int16 sample = _ImageData[row][col];
                                    sample -= blackLevelOffset;
                                    if (sample < 0)
                                    {
                                        sample = 0;
                                    }
                                    _ImageData[row][col] = sample;
                                }
                            }
                            else
                            {
                                // Out of Active Area, just pass the sample value.
                            }
                        }
                        // The deltas are already subtracted from the samples, so all four channel
                        // levels are set to 0 in place of the averages computed above.
                        BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] = 0;

                        #endregion
                    } else if (interleavedData && samplesPerPixel == 2) {
                        #region // Only care about second (DNG) image.

                        // uncompressed se interleaved raw
                        Int16 blackLevel = (Int16)BlackLevel[0];
                        // Each group of four 16-bit values gives four output samples, so each row
                        // holds Width*2 shorts. The first two outputs are differences shifted up
                        // by the black level; the last two are the second and fourth raw values.
                        // For 1000, 600, 900, 400 and a black level of 512, the outputs are 912,
                        // 1012, 600, 400.
                        for (int line = 0; line < Height; line++)
                        {
                            _ImageData[line] = new short[Width * 2];
                            for (int col2 = 0; col2 < Width * 2; col2 += 4)
                            {
                                UInt16 sample0 = 0;
                                UInt16 sample1 = 0;
                                rTiffStream.Read(ref sample0);
                                rTiffStream.Read(ref sample1);

                                UInt16 sample2 = 0;
                                UInt16 sample3 = 0;
                                rTiffStream.Read(ref sample2);
                                rTiffStream.Read(ref sample3);

                                _ImageData[line][col2] = (short)((sample0 - sample1) + blackLevel);
                                _ImageData[line][col2 + 1] = (short)((sample2 - sample3) + blackLevel);
                                _ImageData[line][col2 + 2] = (short)sample1;
                                _ImageData[line][col2 + 3] = (short)sample3;
                            }
                        }

                        // After this branch _BitsPerSample is fixed at 15, replacing the depth
                        // derived from WhiteLevel.
                        _BitsPerSample = 15;

                        #endregion
                    }
                    else if (bs == null)
                    {
                        if (samplesPerPixel == 3)
                        {
                            // Three samples per pixel fill four channels, so channel 3 reuses
                            // channel 2's black level.
                            BlackLevel[3] = BlackLevel[2];
                            #region // four-channel image.

                            // Lines are filled in pairs and columns in pairs, so Height and Width
                            // are taken to be even. For each column pair, the even line keeps the
                            // first two of three 16-bit values and the odd line keeps the last
                            // two. After each line, 3*(Width/2) values are skipped, which is 9000
                            // bytes for a width of 3000.
                            for (int line = 0; line < Height; line += 2)
                            {
                                _ImageData[line] = new short[Width];
                                for (int col = 0; col < Width; col += 2)
                                {
                                    rTiffStream.Read(ref _ImageData[line][col]);
                                    rTiffStream.Read(ref _ImageData[line][col + 1]);
                                    // Skip MSX?
                                    rTiffStream.Position += 2;
                                }

                                // Skip FSX
                                rTiffStream.Position += 2 * (Width / 2) * 3;

                                _ImageData[line + 1] = new Int16[Width];
                                // Skip MSX?
                                for (int col = 0; col < Width; col += 2)
                                {
                                    rTiffStream.Position += 2;
                                    rTiffStream.Read(ref _ImageData[line + 1][col]);
                                    rTiffStream.Read(ref _ImageData[line + 1][col + 1]);
                                }

                                // Skip XMP
                                rTiffStream.Position += 2 * (Width / 2) * 3;
                            }

                            #endregion
                        }
                        else
                        {
                            #region // Generic uncompressed image.

                            // Plain 16-bit data: each row is Width shorts read straight from the
                            // stream.
                            for (int row = 0; row < Height; row++)
                            {
                                _ImageData[row] = new short[Width];
                                rTiffStream.Read(ref _ImageData[row]);
                            }
                            
                            #endregion
                        }
                    }
                    else
                    {
                        // Each sample is peeked and then skipped as bitsPerSample bits, so samples
                        // are packed back to back across row ends with no padding. Two 14-bit
                        // samples use 28 bits.
                        for (int row = 0; row < Height; row++)
                        {
                            _ImageData[row] = new short[Width];
                            for (int col = 0; col < Width; col++)
                            {
                                uint sample = bs.PeekBits((byte)bitsPerSample);
                                bs.SkipBits((byte)bitsPerSample);

                                _ImageData[row][col] = (short)sample;
                            }
                        }
                    }
                }
                else
                {
                    // Without C_PDR, interleaved multi-sample rows keep every sample
                    // (Width*samplesPerPixel shorts per row) and no black-level adjustment is
                    // made. Other data is read as in the C_PDR path.
                    if (interleavedData && samplesPerPixel > 1)
                    {
                        for (int row = 0; row < Height; row++)
                        {
                            _ImageData[row] = new short[Width * samplesPerPixel];
                            rTiffStream.Read(ref _ImageData[row]);
                        }
                    }
                    else
                    {
                        if (bs == null)
                        {
                            for (int row = 0; row < Height; row++)
                            {
                                _ImageData[row] = new short[Width];
                                rTiffStream.Read(ref _ImageData[row]);
                            }
                        }
                        else
                        {
                            for (int row = 0; row < Height; row++)
                            {
                                _ImageData[row] = new short[Width];
                                for (int col = 0; col < Width; col++)
                                {
                                    uint sample = bs.PeekBits((byte)bitsPerSample);
                                    bs.SkipBits((byte)bitsPerSample);

                                    _ImageData[row][col] = (short)sample;
                                }
                            }
                        }
                    }
                }
            }

            // Parent is copied from the directory only when construction reaches this point.
            Parent = rTiffDirectory.Parent;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Builds the dump text in three separate steps: the metadata line, the optional
        /// write-back, and the statistics. A failure in one step does not stop the next.
        /// </summary>
        public override string ToDump()
        {
            string buffer = "";

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                // The first field is the absolute data offset in 8 hex digits: header 0 plus strip
                // offset 0x1000 prints 00001000.
                buffer += String.Format("{0:X8}: Dng data - {1:D}x{2:D}@{3:D}-bits", HeaderOffset + StripOffsets, Width, Height, BitsPerSample) + "\r\n";
            }

            try
            {
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Write))
                {
                    // Write out pseudo-compressed version.

                    // Save a copy of the original file.
                    string outputDirectory = (string)Utility.FeatureList.GetValue(Utility.FeatureList.Feature.OutputDirectory);
                    string originalFilePath = ImageProperties.Get(ImageProperties.Property._InputFilename);
                    string writePreface = (Utility.FeatureList.GetValue(Utility.FeatureList.Feature.Write) as string);
                    // The copy goes to the output directory under the input name plus the Write
                    // feature's value plus the input extension, so IMG.dng with value _w becomes
                    // IMG_w.dng.
                    string tmpFilePath = Path.Combine(outputDirectory, Path.GetFileNameWithoutExtension(originalFilePath) + writePreface + Path.GetExtension(originalFilePath));
                    // Overwrite is false, so an existing copy throws. The message is then added to
                    // the dump and no samples are written.
                    File.Copy(originalFilePath, tmpFilePath, false);

                    using (BinaryWriter bw = new BinaryWriter(File.Open(tmpFilePath, FileMode.Open, FileAccess.ReadWrite)))
                    {
                        // Samples are written back at the same absolute offset they were read
                        // from, overwriting the copy's strip data in place.
                        bw.BaseStream.Seek((long)(HeaderOffset + StripOffsets), SeekOrigin.Begin);

                        for (int row = 0; row < Height; row++)
                        {
                            // When a row has a column 4393, column 4391 is replaced by the mean of
                            // columns 4389 and 4393. This changes ImageData itself, so Compute
                            // below also sees the new value.
                            if (Width > 4393)
                            {
                                ImageData[row][4391] = (Int16)((ImageData[row][4389] + ImageData[row][4393]) / 2);
                            }
                            for (int col = 0; col < Width; col++)
                            {
                                UInt16 sample = (UInt16)ImageData[row][col];
                                // Each sample is written low byte first, two bytes per column.
                                byte lo = (byte)(sample & 0x00FF);
                                byte hi = (byte)((sample & 0xFF00) >> 8);

                                bw.Write(lo);
                                bw.Write(hi);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // A failed copy is reported, and the statistics below still run.
                buffer += e.Message + "\r\n";
            }

            try
            {
                // Compute runs before base.ToDump. Any exception from either is swallowed, and the
                // dump is returned without the statistics.
                Compute();

                buffer += "\r\n" + base.ToDump();
            }
            catch
            {
            }

            return buffer;
        }

        #endregion
    }
} // namespace IO
