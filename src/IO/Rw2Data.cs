/*
 * Decodes packed 14-bit sensor data into rows of shorts. The constructor takes the sensor size
 * from the TIFF directory and sets a 2x2 CFA layout. Only for one model string does it go on to
 * read black levels from the maker note, allocate the image and unpack pixels from RawDataOffset.
 * Each group of eight 16-bit words gives nine samples, which fill 3708-wide rows and nine per-slot
 * histograms. ToDump summarises those histograms and then the statistics from RawData.
 */
using System;
using System.IO;

namespace ValteTra.IO {
    public class Rw2Data : RawData {

        System.Text.StringBuilder sbDump;
        RawData.Histogram[] h = new RawData.Histogram[9];
        #region Constructors
        public Rw2Data(ref TiffStream rTiffStream, uint vHeaderOffset, ref TiffDirectory rTiffDirectory, ref TiffDirectory rTiffDirectoryMakerNote) {
            TiffDirectoryEntry ote = rTiffDirectory.Find(TiffTagInfo.PanasonicTagEnum.SensorWidth);
            if(ote == null)
                return;
            _Width = ote.Scalar_UInt16;
            ote = rTiffDirectory.Find(TiffTagInfo.PanasonicTagEnum.SensorHeight);
            if(ote == null)
                return;
            _Height = ote.Scalar_UInt16;
            // Fixed at 14 rather than read from a tag, matching the 0x3FFF masks used when
            // unpacking.
            ushort vBitsPerSample = 14;
            _BitsPerSample = vBitsPerSample;

            CFARepeatPatternDimSet(new ushort[] { 2, 2 });
            CFAPatternSet(new byte[] { 0, 1, 1, 2 }, false);
            RawSizeSet(Width, Height);

            // Every other model stops here with size and pattern set but no image data.
            if(ImageProperties.Get(ImageProperties.Property.Model) == "DC-GH5S") {
                // Four values give one black level per channel, one value is copied to all four,
                // and any other count returns before the image is allocated. A missing tag leaves
                // the levels as they were.
                ote = rTiffDirectoryMakerNote.Find(TiffTagInfo.PanasonicTagEnum.BlackLevelGreen);
                if(ote != null) {
                    if(ote.Count == 4) {
                        BlackLevel[0] = ote.Array_UInt16[0];
                        BlackLevel[1] = ote.Array_UInt16[1];
                        BlackLevel[2] = ote.Array_UInt16[2];
                        BlackLevel[3] = ote.Array_UInt16[3];
                    }
                    else if(ote.Count == 1) {
                        BlackLevel[0] = BlackLevel[1] = BlackLevel[2] = BlackLevel[3] = ote.Array_UInt16[0];
                    }
                    else {
                        return;
                    }
                }
                ActiveRangeSet(0, 3707, 0, 2775);
                CropOriginSet(0, 64);

                // Rows are decoded at a fixed 3708 columns, so a narrower sensor width returns
                // before any row is allocated.
                if((Width < 3708) || (Height < 1)) {
                    return;
                }

                _ImageData = new short[Height][];
                for(int y = 0; y < Height; ++y) {
                    _ImageData[y] = new short[Width];
                }

                ote = rTiffDirectory.Find(TiffTagInfo.PanasonicTagEnum.RawDataOffset);
                if(ote == null)
                    return;
                _RawDataOffset = ote.Scalar_UInt32;

                int vBadPixelCheck = 0;
                int[] vaBadPixelCount = new int[3708];
                for( int vi = 0; vi < h.Length; ++vi) {
                    h[vi] = new RawData.Histogram(14, false, false);
                }

                // The caller's position is restored after decoding, so its own parsing carries on
                // from where it was.
                long vPositionSaved = rTiffStream.Position;
                string vISO = ImageProperties.Get(ImageProperties.Property.ISO);
                rTiffStream.Position = RawDataOffset;
                rTiffStream.Seek(8, System.IO.SeekOrigin.Current);
                int vr = 0;
                int vc = 0;
                // The bound is only a ceiling. Width*Height*14 bits divided by 8 gives bytes,
                // divided by 16 gives 16-byte groups, plus 6939. For 3708x2 that is 103824/8/16 =
                // 811 by integer division, plus 6939 = 7750. Decoding normally ends at the row
                // check below.
                for(int vi = 0; vi < (Width *Height *14) /8/16 +6939; ++vi) {
                    // A group writes up to nine samples and may cross into the next row, so
                    // decoding stops once the current row is the last one. That row keeps the
                    // zeros it was allocated with.
                    if((vr + 1) >= Height) {
                        break;
                    }
                    // When the stream's low address byte is 0xB8, the next 0x40 bytes are tested.
                    // If any is not 0xFF, the stream is rewound and they are decoded as pixels;
                    // otherwise they are skipped and counted.
                    if((rTiffStream.Position &0xFF) == 0xB8) {
                        long vPositionBlock = rTiffStream.Position;
                        byte[] va = new byte[0x40];
                        rTiffStream.Read(ref va);
                        bool vAnyBad = false;
                        for(int vj = 0; vj < va.Length; ++vj) {
                            vAnyBad = (va[vj] != 0xFF);
                            if(vAnyBad)
                                break;
                        }
                        if( vAnyBad) {
                            rTiffStream.Position = vPositionBlock;
                        }
                        else {
                            vBadPixelCheck++;
                            // On the (Height-1)th skipped block, the 0x1000 bytes after it are
                            // captured into sbDump as 256 lines of offset, hex and printable text,
                            // each tagged with the ISO value.
                            if(vBadPixelCheck == Height -1) {
                                rTiffStream.Position = vPositionBlock;
                                rTiffStream.Seek(0x40, SeekOrigin.Current);

                                sbDump = new System.Text.StringBuilder();
                                long r = rTiffStream.Position;
                                for(int q = 0x1000; q > 0; q -= 0x10) {
                                    r = rTiffStream.Position;
                                    string ss = r.ToString("X8") + " ";
                                    byte[] vab = new byte[0x10];
                                    rTiffStream.Read(ref vab);
                
                                    string vs = "";
                                    foreach(byte vb in vab) {
                                        ss += vb.ToString("X2") + " ";
                                        if(vb >= 0x20 && vb <= 0x7F) {
                                            vs = vs + (Char) vb;
                                        }
                                        else {
                                            vs = vs + ".";
                                        }
                                    }
                                    sbDump.AppendLine("D:\t" + vISO + "\t" + ss + vs);
                                }
                                // The dump only looks ahead; pixels go on after the bad block.
                                rTiffStream.Position = vPositionBlock + 0x40;
                            }
                        }
                    }

                    // Each group packs nine 14-bit samples into 128 bits. Samples 0, 4, 5, 6 and 7
                    // each come from one word, samples 1 to 3 join the top bits of one word to the
                    // low bits of the next, and sample 8 is built from leftover bits. The top two
                    // bits of the eighth word are not used. Every store advances the column and
                    // wraps to the next row at 3708.
                    UInt16 ushrt1 = 0, ushrtN = 0;
                    int vh = 0;

                    rTiffStream.Read(ref ushrt1);
                    ushort vp6 = ushrt1;
                    ushrt1 &= 0x3FFF;
                    h[vh++].Add(ushrt1);
                    _ImageData[vr][vc] = (short) ushrt1;
                    if(++vc >= 3708) { vc = 0; vr += 1; }

                    rTiffStream.Read(ref ushrtN);
                    ushort vp7 = ushrtN;
                    // Sample 1 puts the top 2 bits of word 0 below the low 12 bits of word 1. For
                    // example, word 0 = 0xC001 and word 1 = 0x0003 give 3 | 12 = 15.
                    ushrtN = (ushort) ((vp6 &0xC000) >>14 
                                    | (ushrtN &0x0FFF) << 2 );
                    h[vh++].Add(ushrtN);
                    _ImageData[vr][vc] = (short) ushrtN;
                    if(++vc >= 3708) { vc = 0; vr += 1; }

                    rTiffStream.Read(ref ushrtN);
                    ushort vp0 = ushrtN;
                    ushrtN = (ushort) ((vp7 &0xF000) >>12 
                                    | (ushrtN &0x03FF) << 4 );
                    h[vh++].Add(ushrtN);
                    _ImageData[vr][vc] = (short) ushrtN;
                    if(++vc >= 3708) { vc = 0; vr += 1; }

                    rTiffStream.Read(ref ushrtN);
                    ushort vp1 = ushrtN;
                    ushrtN = (ushort) ((vp0 &0xFC00) >>10
                                    | (ushrtN &0x00FF) << 6 );
                    h[vh++].Add(ushrtN);
                    _ImageData[vr][vc] = (short) ushrtN;
                    if(++vc >= 3708) { vc = 0; vr += 1; }

                    rTiffStream.Read(ref ushrtN);
                    ushort vp2 = ushrtN;
                    // Sample 4 moves bits 6 to 15 down to bits 0 to 9 and bits 2 to 5 up to bits
                    // 10 to 13, leaving bits 0 and 1 for sample 8. Samples 5 and 6 do the same
                    // with shifts of 4 and 2.
                    ushrtN = (ushort) ((ushrtN &0xFFC0) >> 6
                                    | (ushrtN &0x003C) << 8 );
                    h[vh++].Add(ushrtN);
                    _ImageData[vr][vc] = (short) ushrtN;
                    if(++vc >= 3708) { vc = 0; vr += 1; }

                    rTiffStream.Read(ref ushrtN);
                    ushort vp3 = ushrtN;
                    ushrtN = (ushort) ((ushrtN &0xFFF0) >> 4
                                    | (ushrtN &0x000C) << 10 );
                    h[vh++].Add(ushrtN);
                    _ImageData[vr][vc] = (short) ushrtN;
                    if(++vc >= 3708) { vc = 0; vr += 1; }

                    rTiffStream.Read(ref ushrtN);
                    ushort vp4 = ushrtN;
                    ushrtN = (ushort) ((ushrtN &0xFFFC) >> 2);
                    h[vh++].Add(ushrtN);
                    _ImageData[vr][vc] = (short) ushrtN;
                    if(++vc >= 3708) { vc = 0; vr += 1; }

                    rTiffStream.Read(ref ushrtN);
                    ushort vp5 = ushrtN;
                    ushrtN &= 0x3FFF;
                    h[vh++].Add(ushrtN);
                    _ImageData[vr][vc] = (short) ushrtN;
                    if(++vc >= 3708) { vc = 0; vr += 1; }

                    // Sample 8 is the high byte of word 3 with the low two bits of words 4, 5 and
                    // 6 stacked above it, giving 8+2+2+2 = 14 bits.
                    ushrtN = (ushort) ((vp1 &0xFF00) >> 8
                                    | (vp2 &0x0003) << 8
                                    | (vp3 &0x0003) << 10
                                    | (vp4 &0x0003) << 12 );

                    // Where vc+1 is a multiple of 288, or at the last column, sample 8 is replaced
                    // by its left neighbour and left out of the histograms; for example, vc = 287
                    // copies column 286. Everywhere else, values outside 300 to 700 are counted
                    // per column.
                    if(((vc +1) %288 == 0) || vc == (3708 -1)) { 
                        _ImageData[vr][vc] = _ImageData[vr][vc -1];
                    } 
                    else { 
                        h[vh++].Add(ushrtN); 
                        _ImageData[vr][vc] = (short) ushrtN;
                        if(ushrtN < 300 || ushrtN > 700) {
                            vaBadPixelCount[vc]++;
                        }
                    }
                    if(++vc >= 3708) { vc = 0; vr += 1; }
                }
                rTiffStream.Position = vPositionSaved;
                // Parent is set only on the decoding path.
                Parent = rTiffDirectory.Parent;
            }

            return;
        }
        #endregion
        #region Properties
        public uint RawDataOffset {
            get {
                return _RawDataOffset;
            }
        }
        #endregion
        #region Fields
        private readonly uint _RawDataOffset;
        #endregion

        /// <summary>
        /// ComputeCountAndRange runs on all nine histograms before any ComputeStatistics call.
        /// Exceptions from Compute or the base dump are discarded, so the header text is still
        /// returned.
        /// </summary>
        public override string ToDump() {
            string ret = "";
            if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                ret += string.Format("{0:X8}: RW2 data - {1:D}x{2:D}@{3:D}-bits"
                  , RawDataOffset
                  , Width
                  , Height
                  , BitsPerSample
                );
                ret += "\r\n";
                for(int vi = 0; vi < h.Length; ++vi) {
                    h[vi].ComputeCountAndRange();
                }
                for(int vi = 0; vi < h.Length; ++vi) {
                    h[vi].ComputeStatistics();
                }
                ret += Histogram.DumpHistograms("SecretH2:", ref h) + "\r\n";
                ret += Histogram.DumpStatistics("SecretSTATH2:", new RawData.Histogram[][] { h }) + "\r\n";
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
