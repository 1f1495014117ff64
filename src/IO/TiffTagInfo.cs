/*
 * Gives each tag number of a TIFF, Exif, GPS, Interoperability or maker-note directory a name and,
 * for some tags, a decoder that turns the entry into text. Table builds each static table once
 * from a tag enum, and rows from Info replace the plain rows of the tags that need a decoder. A
 * directory reader finds a tag in its table with Lookup. The value enums name the compression,
 * photometric and CFA codes that readers such as NefData compare against. DefaultProc formats an
 * entry by its value type, and the Nikon procs read values with a fixed layout.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValteTra.IO
{
    /// <summary>Names, decoders and value formats of the tags of TIFF-based directories. Each table
    /// holds the members of its tag enum, named as the members are, with the decoders set below.</summary>
    public class TiffTagInfo
    {
        #region Tag enums

        /// <summary>TIFF 6.0, TIFF/EP, Exif 2.3 and DNG 1.4 tags of IFD0, Exif IFD, SubIFDs and thumbnail IFDs.</summary>
        public enum TiffTagEnum
        {
            /// <summary>
            /// Each member's number is the tag as stored in an entry, and its name becomes the
            /// row's name through Table.
            /// </summary>
            NewSubfileType = 254, SubfileType = 255, ImageWidth = 256, ImageLength = 257, BitsPerSample = 258,
            Compression = 259, PhotometricInterpretation = 262, Threshholding = 263, CellWidth = 264, CellLength = 265,
            FillOrder = 266, DocumentName = 269, ImageDescription = 270, Make = 271, Model = 272, StripOffsets = 273,
            Orientation = 274, SamplesPerPixel = 277, RowsPerStrip = 278, StripByteCounts = 279, MinSampleValue = 280,
            MaxSampleValue = 281, XResolution = 282, YResolution = 283, PlanarConfiguration = 284, PageName = 285,
            XPosition = 286, YPosition = 287, FreeOffsets = 288, FreeByteCounts = 289, GrayResponseUnit = 290,
            GrayResponseCurve = 291, T4Options = 292, T6Options = 293, ResolutionUnit = 296, PageNumber = 297,
            TransferFunction = 301, Software = 305, DateTime = 306, Artist = 315, HostComputer = 316, Predictor = 317,
            WhitePoint = 318, PrimaryChromaticities = 319, ColorMap = 320, HalftoneHints = 321, TileWidth = 322,
            TileLength = 323, TileOffsets = 324, TileByteCounts = 325, SubIFDs = 330, InkSet = 332, InkNames = 333,
            NumberOfInks = 334, DotRange = 336, TargetPrinter = 337, ExtraSamples = 338, SampleFormat = 339,
            SMinSampleValue = 340, SMaxSampleValue = 341, TransferRange = 342, JPEGTables = 347, JPEGProc = 512,
            JPEGInterchangeFormat = 513, JPEGInterchangeFormatLength = 514, JPEGRestartInterval = 515,
            JPEGLosslessPredictors = 517, JPEGPointTransforms = 518, JPEGQTables = 519, JPEGDCTables = 520,
            JPEGACTables = 521, YCbCrCoefficients = 529, YCbCrSubSampling = 530, YCbCrPositioning = 531,
            ReferenceBlackWhite = 532, XMP = 700, SonyRawFileType = 0x7000, Rating = 18246, RatingPercent = 18249,
            CFARepeatPatternDim = 33421, CFAPattern = 33422, BatteryLevel = 33423, Copyright = 33432,
            /// <summary>
            /// Enum.GetValues sorts by value, so rows follow the tag numbers rather than this
            /// listing; for example, ExifIFD comes before InterColorProfile.
            /// </summary>
            ExposureTime = 33434, FNumber = 33437, IPTC_NAA = 33723, InterColorProfile = 34675, ExifIFD = 34665,
            ExposureProgram = 34850, SpectralSensitivity = 34852, GPSInfoIFD = 34853, ISOSpeedRatings = 34855,
            OECF = 34856, Interlace = 34857, TimeZoneOffset = 34858, SelfTimerMode = 34859, SensitivityType = 34864,
            StandardOutputSensitivity = 34865, RecommendedExposureIndex = 34866, ISOSpeed = 34867,
            ISOSpeedLatitudeyyy = 34868, ISOSpeedLatitudezzz = 34869, ExifVersion = 36864, DateTimeOriginal = 36867,
            DateTimeDigitized = 36868, ComponentsConfiguration = 37121, CompressedBitsPerPixel = 37122,
            ShutterSpeedValue = 37377, ApertureValue = 37378, BrightnessValue = 37379, ExposureBiasValue = 37380,
            MaxApertureValue = 37381, SubjectDistance = 37382, MeteringMode = 37383, LightSource = 37384,
            Flash = 37385, FocalLength = 37386, FlashEnergyEP = 37387, SpatialFrequencyResponseEP = 37388,
            Noise = 37389, FocalPlaneXResolutionEP = 37390, FocalPlaneYResolutionEP = 37391,
            FocalPlaneResolutionUnitEP = 37392, ImageNumber = 37393, SecurityClassification = 37394,
            ImageHistory = 37395, SubjectArea = 37396, ExposureIndexEP = 37397, TIFF_EPStandardID = 37398,
            SensingMethodEP = 37399, MakerNote = 37500, UserComment = 37510, SubSecTime = 37520,
            SubSecTimeOriginal = 37521, SubSecTimeDigitized = 37522, FlashpixVersion = 40960, ColorSpace = 40961,
            PixelXDimension = 40962, PixelYDimension = 40963, RelatedSoundFile = 40964,
            InteroperabilityIFDPointer = 40965, FlashEnergy = 41483, SpatialFrequencyResponse = 41484,
            FocalPlaneXResolution = 41486, FocalPlaneYResolution = 41487, FocalPlaneResolutionUnit = 41488,
            SubjectLocation = 41492, ExposureIndex = 41493, SensingMethod = 41495, FileSource = 41728,
            SceneType = 41729, CFAPatternExif = 41730, CustomRendered = 41985, ExposureMode = 41986,
            WhiteBalance = 41987, DigitalZoomRatio = 41988, FocalLengthIn35mmFilm = 41989, SceneCaptureType = 41990,
            GainControl = 41991, Contrast = 41992, Saturation = 41993, Sharpness = 41994,
            DeviceSettingDescription = 41995, SubjectDistanceRange = 41996, ImageUniqueID = 42016,
            CameraOwnerName = 42032, BodySerialNumber = 42033, LensSpecification = 42034, LensMake = 42035,
            LensModel = 42036, LensSerialNumber = 42037, Gamma = 42240, PrintIM = 50341, DNGVersion = 50706,
            DNGBackwardVersion = 50707, UniqueCameraModel = 50708, LocalizedCameraModel = 50709, CFAPlaneColor = 50710,
            CFALayout = 50711, LinearizationTable = 50712, BlackLevelRepeatDim = 50713, BlackLevel = 50714,
            BlackLevelDeltaH = 50715, BlackLevelDeltaV = 50716, WhiteLevel = 50717, DefaultScale = 50718,
            DefaultCropOrigin = 50719, DefaultCropSize = 50720, ColorMatrix1 = 50721, ColorMatrix2 = 50722,
            CameraCalibration1 = 50723, CameraCalibration2 = 50724, ReductionMatrix1 = 50725,
            ReductionMatrix2 = 50726, AnalogBalance = 50727, AsShotNeutral = 50728, AsShotWhiteXY = 50729,
            BaselineExposure = 50730, BaselineNoise = 50731, BaselineSharpness = 50732, BayerGreenSplit = 50733,
            LinearResponseLimit = 50734, CameraSerialNumber = 50735, LensInfo = 50736, ChromaBlurRadius = 50737,
            AntiAliasStrength = 50738, ShadowScale = 50739, DngPrivateData = 50740, MakerNoteSafety = 50741,
            CalibrationIlluminant1 = 50778, CalibrationIlluminant2 = 50779, BestQualityScale = 50780,
            RawDataUniqueID = 50781, OriginalRawFileName = 50827, OriginalRawFileData = 50828, ActiveArea = 50829,
            MaskedAreas = 50830, AsShotICCProfile = 50831, AsShotPreProfileMatrix = 50832, CurrentICCProfile = 50833,
            CurrentPreProfileMatrix = 50834, ColorimetricReference = 50879, CameraCalibrationSignature = 50931,
            ProfileCalibrationSignature = 50932, ExtraCameraProfiles = 50933, AsShotProfileName = 50934,
            NoiseReductionApplied = 50935, ProfileName = 50936, ProfileHueSatMapDims = 50937,
            ProfileHueSatMapData1 = 50938, ProfileHueSatMapData2 = 50939, ProfileToneCurve = 50940,
            ProfileEmbedPolicy = 50941, ProfileCopyright = 50942, ForwardMatrix1 = 50964, ForwardMatrix2 = 50965,
            PreviewApplicationName = 50966, PreviewApplicationVersion = 50967, PreviewSettingsName = 50968,
            PreviewSettingsDigest = 50969, PreviewColorSpace = 50970, PreviewDateTime = 50971,
            RawImageDigest = 50972, OriginalRawFileDigest = 50973, SubTileBlockSize = 50974, RowInterleaveFactor = 50975,
            ProfileLookTableDims = 50981, ProfileLookTableData = 50982, OpcodeList1 = 51008, OpcodeList2 = 51009,
            OpcodeList3 = 51022, NoiseProfile = 51041, OriginalDefaultFinalSize = 51089,
            OriginalBestQualityFinalSize = 51090, OriginalDefaultCropSize = 51091, ProfileHueSatMapEncoding = 51107,
            ProfileLookTableEncoding = 51108, BaselineExposureOffset = 51109, DefaultBlackRender = 51110,
            NewRawImageDigest = 51111, RawToPreviewGain = 51112, DefaultUserCrop = 51125
        }

        /// <summary>Exif 2.3 GPS IFD.</summary>
        public enum GPSTagEnum
        {
            /// <summary>
            /// No explicit values are given, so members count from 0 in order: GPSVersionID is tag
            /// 0 and GPSHPositioningError tag 31. Inserting a member would shift every tag after
            /// it.
            /// </summary>
            GPSVersionID, GPSLatitudeRef, GPSLatitude, GPSLongitudeRef, GPSLongitude, GPSAltitudeRef, GPSAltitude,
            GPSTimeStamp, GPSSatellites, GPSStatus, GPSMeasureMode, GPSDOP, GPSSpeedRef, GPSSpeed, GPSTrackRef,
            GPSTrack, GPSImgDirectionRef, GPSImgDirection, GPSMapDatum, GPSDestLatitudeRef, GPSDestLatitude,
            GPSDestLongitudeRef, GPSDestLongitude, GPSDestBearingRef, GPSDestBearing, GPSDestDistanceRef,
            GPSDestDistance, GPSProcessingMethod, GPSAreaInformation, GPSDateStamp, GPSDifferential, GPSHPositioningError
        }

        /// <summary>Exif 2.3 Interoperability IFD.</summary>
        public enum InteroperabilityTagEnum
        {
            InteroperabilityIndex = 1, InteroperabilityVersion = 2, RelatedImageFileFormat = 0x1000,
            RelatedImageWidth = 0x1001, RelatedImageLength = 0x1002
        }

        /// <summary>Nikon maker note (type 2 and 3).</summary>
        public enum NikonTagEnum
        {
            /// <summary>
            /// Seven of these members get decoders in the Nikon table below; the rest are plain
            /// named rows.
            /// </summary>
            MakerNoteVersion = 0x0001, ISO = 0x0002, ColorMode = 0x0003, Quality = 0x0004, WhiteBalance = 0x0005,
            Sharpness = 0x0006, FocusMode = 0x0007, FlashSetting = 0x0008, FlashType = 0x0009,
            WhiteBalanceFineTune = 0x000B, WhiteBalanceRB = 0x000C, ProgramShift = 0x000D,
            ExposureDifference = 0x000E, ISOSelection = 0x000F, ThumbnailIFDOffset = 0x0011,
            FlashExposureComp = 0x0012, ISOSetting = 0x0013, ImageBoundary = 0x0016,
            ExternalFlashExposureComp = 0x0017, FlashExposureBracketValue = 0x0018, ExposureBracketValue = 0x0019,
            ImageProcessing = 0x001A, CropHiSpeed = 0x001B, ExposureTuning = 0x001C, SerialNumber = 0x001D,
            ColorSpace = 0x001E, VRInfo = 0x001F, ActiveDLighting = 0x0022, PictureControlData = 0x0023,
            WorldTime = 0x0024, ISOInfo = 0x0025, VignetteControl = 0x002A, BlackLevel = 0x003D,
            ImageAdjustment = 0x0080, ToneComp = 0x0081, AuxiliaryLens = 0x0082, LensType = 0x0083, Lens = 0x0084,
            ManualFocusDistance = 0x0085, DigitalZoom = 0x0086, FlashMode = 0x0087, AFInfo = 0x0088,
            ShootingMode = 0x0089, LensFStops = 0x008B, ContrastCurve = 0x008C, ColorHue = 0x008D,
            SceneMode = 0x008F, LightSource = 0x0090, ShotInfo = 0x0091, HueAdjustment = 0x0092,
            NEFCompression = 0x0093, SaturationAdj = 0x0094, NoiseReduction = 0x0095,
            NEFLinearizationTable = 0x0096, ColorBalance = 0x0097, LensData = 0x0098, RawImageCenter = 0x0099,
            SensorPixelSize = 0x009A, SerialNumber2 = 0x00A0, ImageDataSize = 0x00A2, ImageCount = 0x00A5,
            DeletedImageCount = 0x00A6, ShutterCount = 0x00A7, FlashInfo = 0x00A8, ImageOptimization = 0x00A9,
            Saturation = 0x00AA, VariProgram = 0x00AB, ImageStabilization = 0x00AC, AFResponse = 0x00AD,
            HighISONoiseReduction = 0x00B1, PowerUpTime = 0x00B6, AFInfo2 = 0x00B7, FileInfo = 0x00B8,
            AFTune = 0x00B9, PrintIM = 0x0E00, NikonCaptureData = 0x0E01, NikonCaptureVersion = 0x0E09,
            NikonCaptureOffsets = 0x0E0E, NikonScanIFD = 0x0E10, NikonICCProfile = 0x0E1D, NEFBitDepth = 0x0E22
        }

        /// <summary>Panasonic RW2 IFD0, with the TIFF tags it shares.</summary>
        public enum PanasonicTagEnum
        {
            PanasonicRawVersion = 0x0001, SensorWidth = 0x0002, SensorHeight = 0x0003, SensorTopBorder = 0x0004,
            SensorLeftBorder = 0x0005, SensorBottomBorder = 0x0006, SensorRightBorder = 0x0007,
            SamplesPerPixel = 0x0008, CFAPattern = 0x0009, BitsPerSample = 0x000A, Compression = 0x000B,
            LinearityLimitRed = 0x000E, LinearityLimitGreen = 0x000F, LinearityLimitBlue = 0x0010,
            RedBalance = 0x0011, BlueBalance = 0x0012, WBInfo = 0x0013, ISO = 0x0017,
            ISOSetting = 0x0017,    // No RW2 tag of this name is publicly listed; the ISO tag (0x0017) holds the setting.
            HighISOMultiplierRed = 0x0018, HighISOMultiplierGreen = 0x0019, HighISOMultiplierBlue = 0x001A,
            BlackLevelRed = 0x001C, BlackLevelGreen = 0x001D, BlackLevelBlue = 0x001E, WBRedLevel = 0x0024,
            WBGreenLevel = 0x0025, WBBlueLevel = 0x0026, WBInfo2 = 0x0027, JpgFromRaw = 0x002E,
            /// <summary>
            /// These carry the same numbers as the TIFF tags of the same name; for example, 0x010F
            /// is 271, Make.
            /// </summary>
            Make = 0x010F, Model = 0x0110, StripOffsets = 0x0111, Orientation = 0x0112, RowsPerStrip = 0x0116,
            StripByteCounts = 0x0117, RawDataOffset = 0x0118, DistortionInfo = 0x0119, XMP = 0x02BC,
            IPTC_NAA = 0x83BB, ExifIFD = 0x8769, GPSInfoIFD = 0x8825
        }

        /// <summary>Pentax maker note.</summary>
        public enum PentaxTagEnum { BlackPoint = 0x0200, DecodeInfo = 0x0220 }

        /// <summary>
        /// The two named Sony blocks. The Sony table adds the 0x94xx range without an enum.
        /// </summary>
        public enum SonyTagEnum { Tag2010 = 0x2010, Tag9050 = 0x9050 }

        /// <summary>
        /// Has no members, so any table built from it is empty.
        /// </summary>
        private enum NoTagEnum { }

        #endregion

        #region Value enums

        /// <summary>
        /// Values of the Compression entry; NefData checks for Nikon_NEF_Compressed to choose its
        /// decoder.
        /// </summary>
        public enum Compression
        {
            Uncompressed = 1, JPEG = 6, JPEG_Compressed = 7, Nikon_NEF_Compressed = 34713, Pentax_PEF_Compressed = 65535
        }

        public enum PhotometricInterpretation
        {
            BlackIsZero = 1, RGB = 2, Color_Filter_Array = 32803, Linear_Raw = 34892, Linear_Raw2 = 32892
        }

        /// <summary>
        /// Colour codes of the CFAPattern entry's bytes: NefData's default pattern 0,1,1,2 reads R,
        /// G, G, B.
        /// </summary>
        public enum CFAPattern { R = 0, G = 1, B = 2 }

        #endregion

        /// <summary>
        /// Turns one entry into text. vObject is the row's DecodeProcObject, such as a
        /// RationalFormatOption.
        /// </summary>
        public delegate string DecodeProcDelegate(ref TiffDirectoryEntry rTiffDirectoryEntry, object vObject);

        /// <summary>
        /// The tag number as stored in a directory entry; every number in these tables fits in 16
        /// bits.
        /// </summary>
        public readonly ushort Tag;
        public readonly string Name;
        public readonly DecodeProcDelegate DecodeProc;
        /// <summary>
        /// Extra argument for DecodeProc. Only the rows built by Info(TiffTagEnum, ...) set it;
        /// every other row leaves it null.
        /// </summary>
        public readonly object DecodeProcObject;

        /// <summary>
        /// Table's plain rows and the Sony range rows pass no decoder, so their DecodeProc is null.
        /// </summary>
        public TiffTagInfo(ushort vTag, string vName, DecodeProcDelegate vDecodeProc = null, object vDecodeProcObject = null)
        {
            Tag = vTag;
            Name = vName;
            DecodeProc = vDecodeProc;
            DecodeProcObject = vDecodeProcObject;
        }

        /// <summary>
        /// Searches the table row by row, and the first row with the tag wins. It returns null when
        /// no row has the tag, as it does for every tag in the empty tables.
        /// </summary>
        public static TiffTagInfo Lookup(ref TiffTagInfo[] rTable, ushort vTag)
        {
            return Array.Find(rTable, x => x.Tag == vTag);
        }

        /// <summary>The value as text: ASCII without its trailing NULs, several values joined with ',',
        /// rationals in the RationalFormatOption given (Normal when null), an unread value as its offset.</summary>
        public static string DefaultProc(ref TiffDirectoryEntry rTiffDirectoryEntry, object vObject)
        {
            TiffDirectoryEntry e = rTiffDirectoryEntry;
            // An entry whose value was not read shows as @ and its offset in 8 hex digits, such as
            // @0000A2C4.
            if (e.ValueIsNull)
            {
                return string.Format("@{0:X8}", e.ValueOrOffset);
            }
            // vObject must be a RationalFormatOption or null, because any other object makes this
            // cast throw.
            var vOption = vObject == null ? Utility.RationalFormatOption.Normal : (Utility.RationalFormatOption)vObject;
            // Dispatches on the runtime type of the value: text first, then each integer and float
            // array, then the two rational forms.
            Type t = e.ValueType;
            // Only trailing NULs are removed; any NUL earlier in the text stays.
            if (t == typeof(char[])) return new string(e.Array_char).TrimEnd('\0');
            // Arrays print as their decimal values joined with ',', such as 8,8,8.
            if (t == typeof(byte[])) return string.Join(",", e.Array_Byte);
            if (t == typeof(ushort[])) return string.Join(",", e.Array_UInt16);
            if (t == typeof(uint[])) return string.Join(",", e.Array_UInt32);
            if (t == typeof(short[])) return string.Join(",", e.Array_Int16);
            if (t == typeof(int[])) return string.Join(",", e.Array_Int32);
            if (t == typeof(float[])) return string.Join(",", e.Array_Single);
            if (t == typeof(uint[,]))
            {
                uint[,] r = e.Rational_UInt32;
                // Each row of the rational array is a numerator and denominator pair. The unsigned
                // numerator is cast to int for RationalFormat, and below the signed denominator is
                // cast to uint.
                return string.Join(",", Enumerable.Range(0, r.GetLength(0)).Select(i => Utility.RationalFormat((int)r[i, 0], r[i, 1], vOption)));
            }
            if (t == typeof(int[,]))
            {
                int[,] r = e.Rational_Int32;
                return string.Join(",", Enumerable.Range(0, r.GetLength(0)).Select(i => Utility.RationalFormat(r[i, 0], (uint)r[i, 1], vOption)));
            }
            // A value type with no case above prints as the Type enum name followed by the count
            // in brackets.
            return e.Type + "[" + e.Count + "]";
        }

        /// <summary>Nikon ISO: two SHORTs, the second being the ISO.</summary>
        public static string NikonISOProc(ref TiffDirectoryEntry rTiffDirectoryEntry, object vObject)
        {
            // The first SHORT is ignored, so a value of 0,200 shows as 200.
            return rTiffDirectoryEntry.Array_UInt16[1].ToString();
        }

        /// <summary>Nikon ISOInfo: its first byte v gives the ISO as 100 * 2^(v/12 - 5), rounded.</summary>
        public static string NikonISOInfoProc(ref TiffDirectoryEntry rTiffDirectoryEntry, object vObject)
        {
            // Byte 60 gives 2^0 times 100 = 100, 72 gives 200, and 66 gives 141.42, rounded to
            // 141; each step of 12 doubles the ISO.
            return Math.Round(100 * Math.Pow(2, rTiffDirectoryEntry.Array_Byte[0] / 12.0 - 5)).ToString();
        }

        /// <summary>Nikon AFInfo2: its ASCII version as FlashInfoProc prints one ("v01.00"), a space,
        /// then the values after the version joined with ','.</summary>
        public static string NikonAFInfo2Proc(ref TiffDirectoryEntry rTiffDirectoryEntry, object vObject)
        {
            byte[] b = rTiffDirectoryEntry.Array_Byte;
            // The first four bytes are the version digits: 0100 becomes v01.00, followed by the
            // remaining bytes as decimal numbers.
            string v = System.Text.Encoding.ASCII.GetString(b, 0, 4);
            return "v" + v.Substring(0, 2) + "." + v.Substring(2) + " " + string.Join(",", b.Skip(4));
        }

        #region Tables

        /// <summary>A table of every member of a tag enum, named as the member, with the decoders given by tag.</summary>
        private static TiffTagInfo[] Table(Type vTagEnum, Dictionary<int, TiffTagInfo> vDecoded = null)
        {
            var oList = new List<TiffTagInfo>();
            // Enum.GetValues lists a value once per member name, so Distinct keeps one row per
            // tag. ISO and ISOSetting, both 0x0017, give a single Panasonic row, named by
            // whichever of the two Enum.GetName returns.
            foreach (int vTag in Enum.GetValues(vTagEnum).Cast<int>().Distinct())
            {
                TiffTagInfo oInfo = null;
                // A tag found in vDecoded keeps its prepared row with its decoder; any other tag
                // gets a plain row with no decoder.
                if (vDecoded == null || !vDecoded.TryGetValue(vTag, out oInfo))
                {
                    oInfo = new TiffTagInfo((ushort)vTag, Enum.GetName(vTagEnum, vTag));
                }
                oList.Add(oInfo);
            }
            return oList.ToArray();
        }

        /// <summary>
        /// TIFF rows that need a format option use DefaultProc and carry the option, which
        /// DefaultProc applies to rationals.
        /// </summary>
        private static TiffTagInfo Info(TiffTagEnum vTag, object vDecodeProcObject)
        {
            return new TiffTagInfo((ushort)vTag, vTag.ToString(), DefaultProc, vDecodeProcObject);
        }

        /// <summary>
        /// Nikon rows get their own decoder and no extra argument.
        /// </summary>
        private static TiffTagInfo Info(NikonTagEnum vTag, DecodeProcDelegate vDecodeProc)
        {
            return new TiffTagInfo((ushort)vTag, vTag.ToString(), vDecodeProc);
        }

        /// <summary>
        /// Only FNumber, with the Decimal option, and ExposureTime, with Fraction, have decoders
        /// here; every other TIFF tag has none.
        /// </summary>
        public static TiffTagInfo[] Tiff = Table(typeof(TiffTagEnum), new[]
        {
            Info(TiffTagEnum.FNumber, Utility.RationalFormatOption.Decimal),
            Info(TiffTagEnum.ExposureTime, Utility.RationalFormatOption.Fraction),
        }.ToDictionary(x => (int)x.Tag));

        public static TiffTagInfo[] GPS = Table(typeof(GPSTagEnum));
        public static TiffTagInfo[] Interoperability = Table(typeof(InteroperabilityTagEnum));

        /// <summary>
        /// The decoders come from PictureControl, CameraData, LensData and FlashInfo, along with
        /// the three Nikon procs above.
        /// </summary>
        public static TiffTagInfo[] Nikon = Table(typeof(NikonTagEnum), new[]
        {
            Info(NikonTagEnum.PictureControlData, PictureControl.PictureControlProc),
            Info(NikonTagEnum.ShotInfo, CameraData.CameraDataProc),
            Info(NikonTagEnum.LensData, LensData.LensDataProc),
            Info(NikonTagEnum.FlashInfo, FlashInfo.FlashInfoProc),
            Info(NikonTagEnum.ISO, NikonISOProc),
            Info(NikonTagEnum.ISOInfo, NikonISOInfoProc),
            Info(NikonTagEnum.AFInfo2, NikonAFInfo2Proc),
        }.ToDictionary(x => (int)x.Tag));

        public static TiffTagInfo[] Panasonic = Table(typeof(PanasonicTagEnum));
        public static TiffTagInfo[] Pentax = Table(typeof(PentaxTagEnum));
        /// <summary>Sony maker note: the enciphered blocks that TiffDirectory.SonyDecrypt rewrites, 0x2010, 0x9050 and 0x94xx.</summary>
        public static TiffTagInfo[] Sony = Table(typeof(SonyTagEnum)).Concat(Enumerable.Range(0x9400, 0x100)
            .Select(x => new TiffTagInfo((ushort)x, string.Format("Tag{0:X4}", x)))).ToArray();
        /// <summary>
        /// These maker notes have no named tags, so their tables are empty and Lookup returns null
        /// for every tag.
        /// </summary>
        public static TiffTagInfo[] Canon = Table(typeof(NoTagEnum));
        public static TiffTagInfo[] Fuji = Table(typeof(NoTagEnum));
        public static TiffTagInfo[] Leica = Table(typeof(NoTagEnum));
        public static TiffTagInfo[] PhaseOne = Table(typeof(NoTagEnum));
        public static TiffTagInfo[] Ricoh = Table(typeof(NoTagEnum));
        public static TiffTagInfo[] Sigma = Table(typeof(NoTagEnum));

        #endregion
    }
}
