/*
 * Maps tag values of an Ntc directory to a display name and a parser delegate, and parses the
 * CurveData block. Every Proc gets the shared TiffStream by ref plus a tag and a length, and
 * returns an NtcDirectoryEntry or null. Only the CurveData and CurveDataChannel rows read
 * anything. CurveData reads a short header and a channel count, then builds that many channel
 * entries with NtcDirectoryEntry.Create on the same stream. Every other Proc returns null without
 * touching the stream. Both readers stop at the first read that sets LastError, leaving later
 * fields at their defaults, and their ToDump methods allow for that.
 */
using System;
using System.Windows;

namespace ValteTra.IO
{
    /// <summary>
    /// One row of the tag table: an NtcTag, the name shown for it, and the delegate that parses its
    /// payload. All three are readonly and set once by the constructor.
    /// </summary>
    public class NtcTagInfo
    {
        /// <summary>
        /// PhotoEffectsData and UNKNOWN1E have the same value, so they are one enum value. A switch
        /// cannot list both, and ToString of that value gives only one of the two names, which is
        /// why rows carry their own Name. The five CurveData values differ only in their top byte.
        /// CropDataInternal has no row in Ntc.
        /// </summary>
        public enum NtcTag : uint
        {
            UNKNOWN00 = 0xe55c1d00, //0
            UnsharpMask = 0x76a43200, //UnsharpMask
            Curves = 0x76a43201, //Curves
            ColorBalanceAdj = 0x76a43202, //ColorBalanceAdj
            AdvancedRaw = 0x76a43203, //AdvancedRaw
            WhiteBalanceAdj = 0x76a43204, //WhiteBalanceAdj
            VignetteControl = 0x76a43205, //VignetteControl
            FlipHorizontal = 0x76a43206, //FlipHorizontal
            Rotation = 0x76a43207, //Rotation
            PhotoEffectsData = 0xb0384e1e, //PhotoEffectsData/UNKNOWN1E
            UNKNOWN1E = 0xb0384e1e, //UNKNOWN1E
            WBAdjData = 0xbf3c6c20, //WBAdjData
            ColorBooster = 0x5f0e7d23, //ColorBooster
            UNKNOWN23 = 0x1c2ca023, //UNKNOWN23
            UNKNOWN28 = 0x8dbba428, //UNKNOWN28
            UNKNOWN2D = 0x237d932d, //UNKNOWN2D
            History = 0xe9651831, //History
            StraightenAngle = 0x2fc08431, //StraightenAngle
            BrightnessData = 0x84589434, //BrightnessData
            DLightingHSData = 0xe37b4337, //DLightingHSData
            Signature = 0x7a86a940, //Signature
            UNKNOWN41 = 0xf4b33c41, //UNKNOWN41
            ImageDustOff = 0xfe443a45, //ImageDustOff
            UNKNOWN45 = 0x770dd345, //UNKNOWN45
            UNKNOWN47 = 0xff8e1047, //UNKNOWN47
            ColorAberrationControl = 0x0c89224b, //ColorAberrationControl
            UNKNOWN4F = 0xfe28a44f, //UNKNOWN4F
            UNKNOWN51 = 0x7e085351, //UNKNOWN51
            UNKNOWN5C = 0xb160be5c, //UNKNOWN5C
            PhotoEffects = 0xab5eca5e, //PhotoEffects
            LCHEditor = 0x008ae85e, //LCHEditor
            UNKNOWN60 = 0x56a54260, //UNKNOWN60
            UnsharpData = 0xe42b5161, //UnsharpData
            UNKNOWN61 = 0xcf26fe61, //UNKNOWN61
            ColorBoostData = 0xb999a36f, //ColorBoostData
            UNKNOWN74 = 0xbff42e74, //UNKNOWN74
            DLightingHQ = 0x2175eb78, //DLightingHQ
            UNKNOWN79 = 0x66c74f79, //UNKNOWN79
            UNKNOWN7D = 0xf852757d, //UNKNOWN7D
            UNKNOWN8E = 0xaf62868e, //UNKNOWN8E
            DLightingHQData = 0x890ff591, //DLightingHQData
            CurveData = 0x007ddc9d, //CurveData
            CurveData02 = 0x027ddc9d, //CurveData02
            CurveDataChannel = 0x037ddc9d, //CurveDataChannel
            CurveData04 = 0x047ddc9d, //CurveData04
            CurveData05 = 0x057ddc9d, //CurveData05
            DLightingHS = 0xce5554aa, //DLightingHS
            DLightingHQSelected = 0x6a6e36b6, //DLightingHQSelected
            NoiseReduction = 0x753dcbc0, //NoiseReduction
            VignetteControlIntensity = 0xac6bd5c0, //VignetteControlIntensity
            RedEyeData = 0x3cfc73c6, //RedEyeData
            UNKNOWNCD = 0xd636c7cd, //UNKNOWNCD
            IPTCData = 0x9ef5f6e0, //IPTCData
            NoiseReductionData = 0x926f13e0, //NoiseReductionData
            CropData = 0x374233e0, //CropData
            UNKNOWNF5 = 0xf6dd16f5, //UNKNOWNF5
            CropDataInternal = 0xf4642a89, //CropDataInternal
        }

        /// <summary>
        /// Every Proc in the table must match this signature, which is why the nested Create
        /// methods take vTag and vLength even though they never use them.
        /// </summary>
        public delegate NtcDirectoryEntry ProcDelegate(ref TiffStream rTiffStream, NtcTag vTag, uint vLength)
		;

        public readonly NtcTag Tag;
        /// <summary>
        /// Kept apart from Tag because the UNKNOWN1E row reuses the PhotoEffectsData value, and
        /// only this string tells the two rows apart.
        /// </summary>
        public readonly string Name;
        /// <summary>
        /// Called with the stream; a null return means no entry was built.
        /// </summary>
        public readonly ProcDelegate Proc;

        public NtcTagInfo(NtcTag vTag, string vName, ProcDelegate vProc)
        {
            Tag = vTag;
            Name = vName;
            Proc = vProc;
        }

        /// <summary>
        /// Like the other ...Proc methods that forward to UnimplementedProc, this reads nothing
        /// from rTiffStream and returns null after the console line.
        /// </summary>
        public static NtcDirectoryEntry BrightnessDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry ColorBoostDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        /// <summary>
        /// Parsed CurveData payload: one byte, a uint channel count, six more bytes, then one
        /// CurveDataChannel per channel.
        /// </summary>
        public class CurveData : NtcDirectoryEntry
        {
            private byte _Unknown_00;
            /// <summary>
            /// Count read from the stream; it sizes the channel array and bounds both loops.
            /// </summary>
            private uint _Channels;
            public uint Channels { get { return _Channels; } }
            /// <summary>
            /// Allocated here so that Read fills an existing six-element array.
            /// </summary>
            private byte[] _Unknown_05 = new byte[6];
            /// <summary>
            /// Stays null unless all three header reads succeed.
            /// </summary>
            CurveDataChannel[] _CurveDataChannels;

            public CurveData(ref TiffStream rTiffStream)
            {
                // A class's this cannot be passed by ref, so Create gets this local copy instead.
                // If Create reassigns it, only the local changes, not the object.
                FileElement thisFileElement = this;

                LastError = rTiffStream.Read(ref _Unknown_00);
                // Each failed read returns at once, so later fields keep their defaults and
                // _CurveDataChannels stays null.
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _Channels);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _Unknown_05);
                if (LastError != null) return;

                // Example: Channels 3 gives slots 0 to 2, each filled in index order by one Create
                // call on the same stream.
                _CurveDataChannels = new CurveDataChannel[Channels];
                for (int i = 0; i < Channels; ++i)
                {
                    // The cast throws InvalidCastException if Create returns another entry type. A
                    // null result is stored as it is, and ToDump skips it.
                    _CurveDataChannels[i] = (CurveDataChannel)NtcDirectoryEntry.Create(ref thisFileElement, ref rTiffStream);
                }
            }

            /// <summary>
            /// Example: two channels give the line "CurveData Channels: 2" followed by each
            /// channel's own dump lines. GetType().Name reports the runtime class name.
            /// </summary>
            public string ToDump()
            {
                string s = "";
                s += GetType().Name + " Channels: " + Channels.ToString() + "\r\n";
                // Channels that were not read have no slot, or a null one.
                for (int i = 0; _CurveDataChannels != null && i < Channels; ++i)
                {
                    if (_CurveDataChannels[i] != null) s += _CurveDataChannels[i].ToDump();
                }
                return s;
            }

            /// <summary>
            /// Table entry point. vTag and vLength are ignored, so the bytes consumed depend only
            /// on the counts read from the stream.
            /// </summary>
            public static NtcDirectoryEntry Create(ref TiffStream rTiffStream, NtcTag vTag, uint vLength)
            {
                return new CurveData(ref rTiffStream);
            }
        }
        /// <summary>
        /// One curve channel: a byte, three three-element uint arrays, the doubles _InpLo, _InpHi,
        /// _Gamma, _OutLo and _OutHi in that order, a point count, that many pairs of doubles, and
        /// a trailing double.
        /// </summary>
        public class CurveDataChannel : NtcDirectoryEntry
        {
            private byte _Unknown_00;
            /// <summary>
            /// The three arrays are allocated with length 3 so that each Read fills an existing
            /// buffer.
            /// </summary>
            private uint[] _RGB1 = new uint[3];
            private uint[] _RGB2 = new uint[3];
            private uint[] _RGB3 = new uint[3];
            private double _InpLo;
            private double _InpHi;
            private double _Gamma;
            private double _OutLo;
            private double _OutHi;
            private uint _Points;
            public uint Points { get { return _Points; } }
            /// <summary>
            /// One two-element array per point; ToDump prints element 0 first and element 1 second.
            /// </summary>
            private double[][] _Point;
            /// <summary>
            /// Read last, and only when every point was read without error.
            /// </summary>
            private double _Unknown;

            public CurveDataChannel(ref TiffStream rTiffStream)
            {
                // Same early-return pattern as CurveData: any failure stops the constructor and
                // leaves later fields at their defaults.
                LastError = rTiffStream.Read(ref _Unknown_00);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _RGB1);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _RGB2);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _RGB3);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _InpLo);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _InpHi);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _Gamma);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _OutLo);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _OutHi);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref _Points);
                if (LastError != null) return;

                // Points comes from the stream. Zero gives an empty array, skips the loop and goes
                // straight to the trailing read.
                _Point = new double[Points][];
                for (int i = 0; i < Points; ++i)
                {
                    // Each pair is allocated before its read, so the point whose read failed is
                    // still non-null and shows up in ToDump with whatever it holds.
                    _Point[i] = new double[2];
                    LastError = rTiffStream.Read(ref _Point[i]);
                    // break rather than return, so the check below still runs and sees the error.
                    if (LastError != null) break;
                }
                // Skipped after a failure, so LastError keeps the first error instead of being
                // overwritten.
                if (LastError == null) LastError = rTiffStream.Read(ref _Unknown);
            }

            public string ToDump()
            {
                string s = "";
                s = s + " " + GetType().Name;
                // Example: _InpLo 0, _InpHi 255, _OutLo 0, _OutHi 255 and _Gamma 1 print as
                // (0.00,255.00)-(0.00,255.00)@1.00. F gives two decimals and uses the current
                // culture's decimal separator.
                s = s + " " + String.Format("({0:F},{1:F})-({2:F},{3:F})@{4:F}", _InpLo, _InpHi, _OutLo, _OutHi, _Gamma) + "\r\n";
                // A read that broke off leaves the later points unset.
                for (int i = 0; i < Points && _Point[i] != null; ++i)
                {
                    // Example: point 0 at (0, 0) prints as "  [0]:(0.00,0.00)".
                    s = s + "  " + String.Format("[{0:D}]:({1:F},{2:F})", i, _Point[i][0], _Point[i][1]) + "\r\n";
                }
                return s;
            }

            /// <summary>
            /// The CurveDataChannel row points here. The cast in CurveData requires every channel
            /// entry to be of this type.
            /// </summary>
            public static NtcDirectoryEntry Create(ref TiffStream rTiffStream, NtcTag vTag, uint vLength)
            {
                return new CurveDataChannel(ref rTiffStream);
            }
        }
        public static NtcDirectoryEntry CropDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry CurveData02Proc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry CurveData04Proc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry CurveData05Proc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry DLightingHQDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry DLightingHSDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry NoiseReductionDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        /// <summary>
        /// Shared by the many on/off rows in Ntc, including several UNKNOWN tags. It forwards to
        /// UnimplementedProc, so each call for such a tag writes one console line.
        /// </summary>
        public static NtcDirectoryEntry OnOffProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry PhotoEffectsDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry RedEyeDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry SignatureProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        /// <summary>
        /// The tag is written through Enum.ToString, which prints a name, or the number when no
        /// name matches. For the shared 1E value, either name may appear. Returns null and leaves
        /// rTiffStream unread.
        /// </summary>
        public static NtcDirectoryEntry UnimplementedProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            Console.WriteLine("Unimplemented: " + vTag);
            return null;
        }
        /// <summary>
        /// Silent counterpart of UnimplementedProc: it returns null with no output and no reads.
        /// Rows such as IPTCData, Rotation and History use it.
        /// </summary>
        public static NtcDirectoryEntry UnknownProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return null;
        }
        public static NtcDirectoryEntry UnsharpDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        public static NtcDirectoryEntry WBAdjDataProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }
        /// <summary>
        /// Used by the FlipHorizontal and DLightingHQSelected rows; forwards to UnimplementedProc.
        /// </summary>
        public static NtcDirectoryEntry YesNoProc(ref TiffStream rTiffStream, NtcTagInfo.NtcTag vTag, uint vLength)
        {
            return UnimplementedProc(ref rTiffStream, vTag, vLength);
        }

        /// <summary>
        /// Rows are not sorted by tag value. The PhotoEffectsData value appears in two rows: once
        /// as itself with PhotoEffectsDataProc, and once labelled UNKNOWN1E with UnknownProc. A
        /// lookup by Tag will find both rows for that value.
        /// </summary>
        public static NtcTagInfo[] Ntc =  new NtcTagInfo[] {
            new NtcTagInfo(NtcTagInfo.NtcTag.AdvancedRaw, "AdvancedRaw", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.BrightnessData, "BrightnessData", BrightnessDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.ColorAberrationControl, "ColorAberrationControl", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.ColorBalanceAdj, "ColorBalanceAdj", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.ColorBoostData, "ColorBoostData", ColorBoostDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.ColorBooster, "ColorBooster", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.CropData, "CropData", CropDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.CurveData, "CurveData", CurveData.Create)
			, new NtcTagInfo(NtcTagInfo.NtcTag.CurveData02, "CurveData02", CurveData02Proc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.CurveDataChannel, "CurveDataChannel", CurveDataChannel.Create)
			, new NtcTagInfo(NtcTagInfo.NtcTag.CurveData04, "CurveData04", CurveData04Proc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.CurveData05, "CurveData05", CurveData05Proc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.Curves, "Curves", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.DLightingHQ, "DLightingHQ", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.DLightingHQData, "DLightingHQData", DLightingHQDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.DLightingHQSelected, "DLightingHQSelected", YesNoProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.DLightingHS, "DLightingHS", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.DLightingHSData, "DLightingHSData", DLightingHSDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.FlipHorizontal, "FlipHorizontal", YesNoProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.ImageDustOff, "ImageDustOff", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.IPTCData, "IPTCData", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.LCHEditor, "LCHEditor", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.NoiseReduction, "NoiseReduction", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.NoiseReductionData, "NoiseReductionData", NoiseReductionDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.PhotoEffects, "PhotoEffects", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.PhotoEffectsData, "PhotoEffectsData", PhotoEffectsDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.RedEyeData, "RedEyeData", RedEyeDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.Rotation, "Rotation", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.Signature, "Signature", SignatureProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.StraightenAngle, "StraightenAngle", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.PhotoEffectsData, "UNKNOWN1E", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN23, "UNKNOWN23", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN28, "UNKNOWN28", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN00, "UNKNOWN00", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN2D, "UNKNOWN2D", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.History, "History", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN41, "UNKNOWN41", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN45, "UNKNOWN45", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN47, "UNKNOWN47", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN4F, "UNKNOWN4F", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN51, "UNKNOWN51", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN5C, "UNKNOWN5C", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN60, "UNKNOWN60", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN61, "UNKNOWN61", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN74, "UNKNOWN74", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN79, "UNKNOWN79", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN7D, "UNKNOWN7D", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWN8E, "UNKNOWN8E", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWNCD, "UNKNOWNCD", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UNKNOWNF5, "UNKNOWNF5", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UnsharpData, "UnsharpData", UnsharpDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.UnsharpMask, "UnsharpMask", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.VignetteControl, "VignetteControl", OnOffProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.VignetteControlIntensity, "VignetteControlIntensity", UnknownProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.WBAdjData, "WBAdjData", WBAdjDataProc)
			, new NtcTagInfo(NtcTagInfo.NtcTag.WhiteBalanceAdj, "WhiteBalanceAdj", OnOffProc)
		}
;
    }
}
