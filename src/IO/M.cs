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
            _HeaderOffset = vHeaderOffset;

            TiffDirectoryEntry ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.Compression);
            if( ote == null)
                return;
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

            bool LargeSense = (ImageProperties.Get(ImageProperties.Property.Make) == "LargeSense LLC");

            if(!LargeSense) {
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
                if( ote.Scalar_UInt32 != (Width *Height *vSamplesPerPixel *vBitsPerSample /8)) {
                    return;
                }
            }

            bool vPlanarConfigurationIsOne = false;
            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.PlanarConfiguration);
            if( ote == null)
                return;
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
                if( (ote != null) && (ote.Scalar_UInt16 == 2)) {
                    CFAPatternSet(vCFAA, true);
                }
                else {
                    CFAPatternSet(vCFAA, false);
                }
            }
            else {
                CFARepeatPatternDimSet(new ushort[]{2, 2});
                CFAPatternSet(new byte[]{0, 1, 1, 2}, false);
            }
            RawSizeSet(Width, Height);

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.ActiveArea);
            if( (ote != null) && (ote.Array_UInt32 != null) && (ote.Array_UInt32.Length >= 4)) {
                ActiveRangeSet(ote.Array_UInt32[1], ote.Array_UInt32[3], ote.Array_UInt32[0], ote.Array_UInt32[2]);
            }

            ote = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.StripOffsets);
            if( ote == null)
                return;
            _StripOffsets = ote.Scalar_UInt32;
            if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.ReadRaw)) {
                TiffStream.EnumByteOrder vTemp = rTiffStream.ByteOrder;
                rTiffStream.ByteOrder = (rTiffDirectory.Parent as TiffHeader).ByteOrder;
                long vPositionTemp = rTiffStream.Position;
                rTiffStream.Position = _HeaderOffset + _StripOffsets;
                if( (vSamplesPerPixel == 2) && !vPlanarConfigurationIsOne) {
                    rTiffStream.Seek(Width *Height *2, SeekOrigin.Current);
                }
                _ImageData = new short[Height][];
                BitStream vbs = null;
                if( vBitsPerSample != 16)
                    vbs = new BitStream(rTiffStream, Width *Height *_BitsPerSample);

                ushort[] vBlackLevelDeltaH = null;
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

                if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PDR)) {
                    if(vBlackLevelDeltaH != null) {
                        for(int y = 0; y < Height; ++y) {
                            _ImageData[y] = new short[Width];
                            rTiffStream.Read(ref _ImageData[y]);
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
                            uint B = vbs.PeekBits((byte) vBitsPerSample);
                            vbs.SkipBits((byte) vBitsPerSample);
                            _ImageData[y][x] = (short) B;
                        }
                    }
                }
                rTiffStream.ByteOrder = vTemp;
            }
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
            ushort vBitsPerSample = 14;
            _BitsPerSample = vBitsPerSample;

            CFARepeatPatternDimSet(new ushort[] { 2, 2 });
            CFAPatternSet(new byte[] { 0, 1, 1, 2 }, false);
            RawSizeSet(Width, Height);

            if(ImageProperties.Get(ImageProperties.Property.Model) == "DC-GH5S") {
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

                long vPositionSaved = rTiffStream.Position;
                string vISO = ImageProperties.Get(ImageProperties.Property.ISO);
                rTiffStream.Position = RawDataOffset;
                rTiffStream.Seek(8, System.IO.SeekOrigin.Current);
                int vr = 0;
                int vc = 0;
                for(int vi = 0; vi < (Width *Height *14) /8/16 +6939; ++vi) {
                    if((vr + 1) >= Height) {
                        break;
                    }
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

                    ushrtN = (ushort) ((vp1 &0xFF00) >> 8
                                    | (vp2 &0x0003) << 8
                                    | (vp3 &0x0003) << 10
                                    | (vp4 &0x0003) << 12 );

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

    public class NdfHeader : FileElement {
        #region Constructors
        public NdfHeader(ref FileElement rParent, ref TiffStream rTiffStream) {
            rTiffStream.ByteOrder = TiffStream.EnumByteOrder.MAC;
            {
                char[] va = new char[4];
                if((LastError = rTiffStream.Read(ref va)) != null)
                    return;
                string vs = new string(va);
                if(vs != "NDF0") {
                    LastError= new FileError("NdfHeader signature error");
                    return;
                }
            }
            if((LastError = rTiffStream.Read(ref _JpegOffset)) != null)
                return;
            {
                char[] va = new char[4];
                if((LastError = rTiffStream.Read(ref va)) != null)
                    return;
                string vs = new string(va);
                if(vs != "Exif") {
                    LastError= new FileError("NdfHeader signature error");
                    return;
                }
            }
            ushort vmbz = 0;
            if((LastError = rTiffStream.Read(ref vmbz)) != null)
                return;
            if((int) vmbz != 0) {
                LastError= new FileError("NdfHeader signature error");
                return;
            }
            Parent = rParent;
        }
        #endregion
        #region Properties
        public uint JpegOffset {
            get {
                return _JpegOffset;
            }
        }
        #endregion
        #region Fields
        private ushort _JpegOffset;
        #endregion

        public string ToDump() {
            string ret = "";
            if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                ret += string.Format("{0:X8}: NDF header"
                  , 0
                );
            }
            return ret;
        }
    }

    public class IccDirectoryEntryValue : FileElement {
        #region Create
        static public IccDirectoryEntryValue Create(ref FileElement rParent, ref TiffStream rTiffStream, IccDirectoryEntry.icTagSignature vTagSignature, UInt32 vSize) {
            IccDirectoryEntryValue ret = null;
            UInt32 vEnd = (uint) (vSize+rTiffStream.Position);
            IccTagInfo.icTagBase vicTagBase = new IccTagInfo.icTagBase(ref rTiffStream);
            vEnd -= (uint)rTiffStream.Position;
            if(vicTagBase.LastError == null) {
                IccTagInfo vicTagInfo = IccTagInfo.Lookup((UInt32) vicTagBase.icTagTypeSignature);
                if (vicTagInfo != null) {
                    ret = vicTagInfo.Proc(ref rTiffStream, vEnd);
                }
                else {
                    ret = IccTagInfo.IccDirectoryUnknown.Create(ref rTiffStream, vEnd);
                }
                if(ret != null) {
                    ret._icTagBase = vicTagBase;
                    ret.Parent = rParent;
                }
            }
            return ret;
        }
        #endregion
        protected IccTagInfo.icTagBase _icTagBase;
    }

    public class X3fFile : FileElement {
        #region Fields
        private TiffStream _TiffStream;
        #endregion
        #region Constructors
        public X3fFile(ref Stream rStream) {
            _TiffStream = new TiffStream(ref rStream);
        }
        #endregion
        #region Public methods
        public FileError Read() {
            X3fHeader vX3fHeader = null;
            FileElement vFileElement = this;

            vX3fHeader = new X3fHeader(ref vFileElement, ref _TiffStream);
            if((LastError = vX3fHeader.LastError) == null) {
                X3fDirectory vX3fDirectory = new X3fDirectory(ref vFileElement, ref _TiffStream);
            }
            return LastError;
        }

        static public FileError ReadString(ref TiffStream rTiffStream, ref String rString, UInt32 vMaximumLength = 0, bool vFixedLength = false) {
            rString = null;
            FileError fe;
            UInt32 l = (vMaximumLength == 0) ?  (UInt32) 1024 : vMaximumLength;
            char[] va = new char[l];
            if((fe = rTiffStream.Read(ref va)) == null) {
                rString = new String(va);
                int i = rString.IndexOf('\0');
                if(i >= 0) {
                    rString = rString.Substring(0, i);
                }
                if(!vFixedLength) {
                    TiffStream tiffstream = rTiffStream;
                    long q = tiffstream.Position;
                    UInt32 z = l;
                    int y = rString.Length;
                    int x = (i == -1) ? 0 : 1;
                    tiffstream.Position = q -(z -(y +x));
                }
            }
            return fe;
        }
        public void Dump() {
            FileElement vFileElement = this;
            WalkTree(ref vFileElement, "ToDump");
        }
        #endregion
    }

}
