/*
 * Turns the byte array of a picture-control metadata entry into readable text. PictureControlProc
 * reads the first four bytes as an ASCII version string and picks a layout class for it. That
 * class's constructor reads fixed-width fields in order from a TiffStream over an in-memory copy
 * of the bytes, and fails unless the fields use up the buffer exactly. The caller prints the
 * version, names and adjust mode from the shared base properties, then appends the layout's own
 * ToDump lines. In those lines each setting byte is centred on 0x80, and 0xFF marks an unset
 * value.
 */
using System;

namespace ValteTra.IO
{
    public class PictureControl : FileElement
    {
        // https://exiftool.org/TagNames/Nikon.html

        public class PictureControlStruct : FileElement
        {
            /// <summary>
            /// The constructors read into these arrays as whole fields, so their lengths are part
            /// of the layout. Changing one shifts every later field and changes the final length
            /// check.
            /// </summary>
            protected char[] _PictureControlVersion = new char[4];
            protected char[] _PictureControlName = new char[20];
            protected char[] _PictureControlBase = new char[20];
            /// <summary>
            /// Setting bytes are kept raw; the derived ToDump methods subtract 0x80 and treat 0xFF
            /// as unset.
            /// </summary>
            protected byte _PictureControlAdjust;
            protected byte _PictureControlQuickAdjust;
            protected byte _Sharpness;
            protected byte _Contrast;
            protected byte _Brightness;
            protected byte _Saturation;
            protected byte _HueAdjustment;
            protected byte _FilterEffect;
            protected byte _ToningEffect;
            protected byte _ToningSaturation;

            public string Version
            {
                // Returned untrimmed with all four characters; PictureControlProc splits it after
                // two, so "0100" prints as "v01.00".
                get { return new string(_PictureControlVersion); }
            }

            public string PictureControlName
            {
                // Trailing NUL padding of the 20-character field is cut, so "ABC" followed by 17
                // NULs becomes "ABC" and compares equal to a base name padded the same way.
                get { return new string(_PictureControlName).TrimEnd('\0'); }
            }

            public string PictureControlBase
            {
                get { return new string(_PictureControlBase).TrimEnd('\0'); }
            }

            public PictureControlAdjust PictureControlAdjust
            {
                // The cast has no range check, so a byte other than 0, 1 or 2 becomes an unnamed
                // enum value that prints as its number.
                get { return (PictureControlAdjust) _PictureControlAdjust; }
            }

            public byte PictureControlQuickAdjust
            {
                get { return _PictureControlQuickAdjust; }
            }

            public byte Sharpness
            {
                get { return _Sharpness; }
            }

            public byte Contrast
            {
                get { return _Contrast; }
            }

            public byte Brightness
            {
                get { return _Brightness; }
            }

            public byte Saturation
            {
                get { return _Saturation; }
            }

            public byte HueAdjustment
            {
                get { return _HueAdjustment; }
            }

            public FilterEffect FilterEffect
            {
                get { return (FilterEffect) _FilterEffect; }
            }

            public ToningEffect ToningEffect
            {
                get { return (ToningEffect) _ToningEffect; }
            }

            public byte ToningSaturation
            {
                get { return _ToningSaturation; }
            }


            /// <summary>
            /// Layouts without their own formatting return only a placeholder, and only when the
            /// Metadata feature is on. Both layouts shown here override this.
            /// </summary>
            public virtual string ToDump()
            {
                string strDump = "";
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
                {
                    strDump += "UNIMPLEMENTED";
                }
                return strDump;
            }
        }

        /// <summary>
        /// Layout for versions 0100 to 0104: version, name and base name, then ten one-byte
        /// settings read straight into the base-class fields.
        /// </summary>
        private class PictureControlStruct_0100 : PictureControlStruct
        {
            private bool _valid;

            public bool Valid
            {
                get { return _valid; }
            }

            /// <summary>
            /// These four bytes sit between the base name and the adjust byte; reading them keeps
            /// the following fields aligned.
            /// </summary>
            private readonly byte[] _U = new byte[4];

            /// <summary>
            /// Each read stores its result in LastError. The do/while(false) block lets the first
            /// failure break out to the common check at the end, so LastError holds that first
            /// error and later fields keep their default zero.
            /// </summary>
            public PictureControlStruct_0100(byte[] byteBuffer)
            {
                System.IO.Stream strm = new System.IO.MemoryStream(byteBuffer);
                TiffStream tiffStm = new TiffStream(ref strm);

                do
                {
                    if (null != (LastError = tiffStm.Read(ref _PictureControlVersion)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _PictureControlName)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _PictureControlBase)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _U)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _PictureControlAdjust)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _PictureControlQuickAdjust)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Sharpness)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Contrast)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Brightness)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Saturation)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _HueAdjustment)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _FilterEffect)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _ToningEffect)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _ToningSaturation)))
                    {
                        break;
                    }

                    // Valid only when the reads end exactly at the buffer end; a buffer with extra
                    // trailing bytes leaves Position below Length and is rejected.
                    _valid = strm.Position == strm.Length;
                } while (false);

                // The length error is added only when no read failed, so it never replaces a read
                // error.
                if (!Valid && LastError == null)
                {
                    LastError = new FileError("ERROR: Length mismatch for PictureControlStruct_0100");
                }
            }


            /// <summary>
            /// Settings are signed values stored with 0x80 added: Sharpness 0x83 prints as 3 and
            /// 0x7E as -2, while 0xFF is skipped as unset.
            /// </summary>
            public override string ToDump()
            {
                string strDump = "";

                if (PictureControlQuickAdjust != 0xFF)
                {
                    strDump += "\r\n " + String.Format("PictureControlQuickAdjust: {0:D}",
                        (PictureControlQuickAdjust - 0x80));
                }

                if (Sharpness != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Sharpness: {0:D}", (Sharpness - 0x80));
                }

                if (Contrast != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Contrast: {0:D}", (Contrast - 0x80));
                }

                if (Brightness != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Brightness: {0:D}", (Brightness - 0x80));
                }

                if (Saturation != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Saturation: {0:D}", (Saturation - 0x80));
                }

                if (HueAdjustment != 0xFF)
                {
                    strDump += "\r\n " + String.Format("HueAdjustment: {0:D}", (HueAdjustment - 0x80));
                }

                // The filter and toning bytes share the 0xFF unset marker, named n_slash_a and
                // None. Other values print as enum member names, or as numbers when undefined.
                if (FilterEffect != FilterEffect.n_slash_a)
                {
                    strDump += "\r\n " + "FilterEffect: " + FilterEffect;
                }

                if (ToningEffect != ToningEffect.None)
                {
                    strDump += "\r\n " + "Toning: " + ToningEffect;
                }

                if (ToningSaturation != 0xFF)
                {
                    // No line break is added, so the saturation follows the Toning text; a byte of
                    // 0x82 after Sepia gives "Toning: Sepia,(2)".
                    strDump += String.Format(",({0:D})", ToningSaturation - 0x80);
                }


                return strDump;
            }
        }

        /// <summary>
        /// Layout for version 0200: each setting byte is followed by a _Den byte that ToDump uses
        /// as its divisor. Clarity is added after Sharpness, four unknown bytes are skipped after
        /// the base name, and one is skipped at the end.
        /// </summary>
        private class PictureControlStruct_0200 : PictureControlStruct
        {
            /// <summary>
            /// Each _Den byte is read right after its setting byte, so settings and denominators
            /// alternate in the buffer.
            /// </summary>
            protected byte _PictureControlQuickAdjust_Den;

            protected byte _Sharpness_Den;
            protected byte _Clarity;
            protected byte _Clarity_Den;

            protected byte _Contrast_Den;

            protected byte _Brightness_Den;

            protected byte _Saturation_Den;

            protected byte _HueAdjustment_Den;

            protected byte _ToningSaturation_Den;

            public byte Clarity
            {
                get { return _Clarity; }
            }

            private bool _valid;

            public bool Valid
            {
                get { return _valid; }
            }

            public PictureControlStruct_0200(byte[] byteBuffer)
            {
                // Uses the same do/while(false) scheme as the 0100 layout. The skipping Seek calls
                // are not checked for errors, so only the reads and the final position test can
                // reject a buffer of the wrong size.
                System.IO.Stream strm = new System.IO.MemoryStream(byteBuffer);
                TiffStream tiffStm = new TiffStream(ref strm);

                do
                {
                    if (null != (LastError = tiffStm.Read(ref _PictureControlVersion)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _PictureControlName)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _PictureControlBase)))
                    {
                        break;
                    }

                    // Unknown0
                    tiffStm.Seek(1, System.IO.SeekOrigin.Current);
                    // Unknown1
                    tiffStm.Seek(1, System.IO.SeekOrigin.Current);
                    // Unknown2
                    tiffStm.Seek(1, System.IO.SeekOrigin.Current);
                    // Unknown3
                    tiffStm.Seek(1, System.IO.SeekOrigin.Current);

                    // After the four skipped bytes come the adjust byte, then setting and
                    // denominator pairs.
                    if (null != (LastError = tiffStm.Read(ref _PictureControlAdjust)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _PictureControlQuickAdjust)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _PictureControlQuickAdjust_Den)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Sharpness)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Sharpness_Den)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Clarity)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Clarity_Den)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Contrast)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Contrast_Den)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Brightness)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Brightness_Den)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Saturation)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _Saturation_Den)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _HueAdjustment)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _HueAdjustment_Den)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _FilterEffect)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _ToningEffect)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _ToningSaturation)))
                    {
                        break;
                    }

                    if (null != (LastError = tiffStm.Read(ref _ToningSaturation_Den)))
                    {
                        break;
                    }

                    // NikonCaptureVersion
                    tiffStm.Seek(1, System.IO.SeekOrigin.Current);

                    // The final skipped byte counts toward Position. A seek past the end of the
                    // in-memory stream leaves Position above Length, which also fails this test.
                    _valid = strm.Position == strm.Length;
                } while (false);

                if (!Valid && LastError == null)
                {
                    LastError = new FileError("ERROR: Length mismatch for PictureControlStruct_0200");
                }
            }

            /// <summary>
            /// Each setting is shifted by 0x80, divided in double by its denominator and printed
            /// with two decimals; Sharpness 0x8A with denominator 4 gives 10 / 4 = 2.50. A zero
            /// denominator gives Infinity or NaN text rather than an exception, because the
            /// division is floating point.
            /// </summary>
            public override string ToDump()
            {
                string strDump = "";

                if (PictureControlQuickAdjust != 0xFF)
                {
                    // QuickAdjust uses a fixed divisor: 0x84 gives (0x84 - 0x80) / 4.0 = 1.00.
                    strDump += "\r\n " + String.Format("PictureControlQuickAdjust: {0:F2}",
                        (PictureControlQuickAdjust - 0x80) / 4.0);
                }

                if (Sharpness != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Sharpness: {0:F2}",
                        (double) (Sharpness - 0x80) / _Sharpness_Den);
                }

                if (Clarity != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Clarity: {0:F2}",
                        (double) (Clarity - 0x80) / _Clarity_Den);
                }

                if (Contrast != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Contrast: {0:F2}",
                        (double) (Contrast - 0x80) / _Contrast_Den);
                }

                if (Brightness != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Brightness: {0:F2}",
                        (double) (Brightness - 0x80) / _Brightness_Den);
                }

                if (Saturation != 0xFF)
                {
                    strDump += "\r\n " + String.Format("Saturation: {0:F2}",
                        (double) (Saturation - 0x80) / _Saturation_Den);
                }

                if (HueAdjustment != 0xFF)
                {
                    strDump += "\r\n " + String.Format("HueAdjustment: {0:F2}",
                        (double) (HueAdjustment - 0x80) / _HueAdjustment_Den);
                }

                if (FilterEffect != FilterEffect.n_slash_a)
                {
                    strDump += "\r\n " + "FilterEffect: " + FilterEffect;
                }

                if (ToningEffect != ToningEffect.None)
                {
                    strDump += "\r\n " + "Toning: " + ToningEffect;
                }

                if (ToningSaturation != 0xFF)
                {
                    // Also appended without a line break; 0x86 with denominator 4 gives ",(1.50)".
                    strDump += String.Format(",({0:F2})", (double) (ToningSaturation - 0x80) / _ToningSaturation_Den);
                }

                return strDump;
            }
        }

        /// <summary>
        /// Values match the raw adjust byte read from the buffer.
        /// </summary>
        public enum PictureControlAdjust
        {
            Default_Settings = 0,
            Quick_Adjust = 1,
            Full_Control = 2
        }

        /// <summary>
        /// Members equal the raw bytes, so the cast in the FilterEffect property maps them
        /// directly; 0xFF is the unset marker.
        /// </summary>
        public enum FilterEffect
        {
            OFff = 0x80,
            Yellow = 0x81,
            Orange = 0x82,
            Red = 0x83,
            Green = 0x84,
            [Utility.StringValue("n/a")] n_slash_a = 0xFF
        }

        /// <summary>
        /// Raw toning bytes start at 0x80. The StringValue attributes carry display text containing
        /// characters that member names cannot hold.
        /// </summary>
        public enum ToningEffect
        {
            [Utility.StringValue("B&W")] B_amp_W = 0x80,
            Sepia = 0x81,
            Cyanotype = 0x82,
            Red = 0x83,
            Yellow = 0x84,
            Green = 0x85,
            [Utility.StringValue("Blue-Green")] Blue_dash_Green = 0x86,
            Blue = 0x87,
            [Utility.StringValue("Purple-Blue")] Purple_dash_Blue = 0x88,
            [Utility.StringValue("Red-Purple")] Red_dash_Purple = 0x89,
            None = 0xFF
        }

        /// <summary>
        /// The version switch expects the first four bytes to be ASCII digits; an array shorter
        /// than four bytes makes GetChars throw before any parsing. Versions 0100 to 0104 share one
        /// layout, 0200 has another, and any other version gets only a fallback line.
        /// </summary>
        public static String PictureControlProc(ref TiffDirectoryEntry rTiffDirectoryEntry, object vObject)
        {
            string strDump = "";

            byte[] Array_Byte = rTiffDirectoryEntry.Array_Byte;
            string tag4byte = new string(System.Text.Encoding.ASCII.GetChars(Array_Byte, 0, 4));

            PictureControlStruct PictureControlStruct = null;

            // Matching is exact on all four characters; any other string falls through with the
            // struct left null.
            switch (tag4byte)
            {
                case "0104":
                case "0103":
                case "0102":
                case "0101":
                case "0100":
                    PictureControlStruct = new PictureControlStruct_0100(Array_Byte);
                    break;
                case "0200":
                    PictureControlStruct = new PictureControlStruct_0200(Array_Byte);
                    break;
            }

            if (null != PictureControlStruct)
            {
                strDump +=
                    "v" + PictureControlStruct.Version.Substring(0, 2) +
                    "." +
                    PictureControlStruct.Version.Substring(2);

                strDump +=
                    "\r\n Picture Control: " +
                    PictureControlStruct.PictureControlName;

                // Base is printed only when it differs from the name after NUL trimming.
                if (PictureControlStruct.PictureControlBase != PictureControlStruct.PictureControlName)
                {
                    strDump += "\r\nBase: " + PictureControlStruct.PictureControlBase;
                }

                strDump +=
                    "\r\n PictureControlAdjust: " +
                    PictureControlStruct.PictureControlAdjust;

                strDump += PictureControlStruct.ToDump();
            }
            else
            {
                strDump += "Unimplemented FlashInfo " + tag4byte;
                strDump +=
                    "v" + tag4byte.Substring(0, 2) +
                    "." +
                    tag4byte.Substring(2);
            }

            // With the Development feature on, appends one tab-separated line of model, software,
            // tag name, version and byte count, the count written as "L" followed by the array
            // length.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Development))
            {
                strDump += "\r\n" + "_Versions";
                strDump += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                strDump += "\t" + ImageProperties.Get(ImageProperties.Property.Software);
                strDump += "\t" + rTiffDirectoryEntry.Info.Name;
                strDump += "\t" + "v" + tag4byte.Substring(0, 2) + "." + tag4byte.Substring(2);
                strDump += "\t" + "L" + rTiffDirectoryEntry.Array_Byte.Length;
            }

            return strDump;
        }
    }
}
