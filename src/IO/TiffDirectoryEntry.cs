/*
 * Parses one TIFF directory entry from a TiffStream and exposes its decoded value. Create reads
 * the tag, type code, count and the four-byte value-or-offset field in that order. It looks the
 * tag up in a TiffTagInfo table and has a TiffDirectoryEntryValue read the typed payload, seeking
 * away and back when the payload lies elsewhere in the file. The typed accessors forward to that
 * value object, and ToDump and ToProperty turn the entry into text through the tag's decode
 * procedure or the default one.
 */
using System;
namespace ValteTra.IO
{
    public class TiffDirectoryEntry : FileElement
    {
        /// <summary>
        /// Members are numbered from 1 in order, so a raw type code from the stream casts straight
        /// to a member and the same number indexes Bytes.
        /// </summary>
        public enum TiffDirectoryEntryType
        {
            BYTE = 1, 
            ASCII, 
            SHORT, 
            LONG, 
            RATIONAL, 
            SBYTE, 
            UNDEFINED, 
            SSHORT, 
            SLONG, 
            SRATIONAL, 
            FLOAT, 
            DOUBLE
        }

        private ushort _Tag;

        private uint _Count;

        private TiffDirectoryEntryType _Type;

        /// <summary>
        /// Set only when the four-byte field is read as a number: for out-of-line payloads and for
        /// skipped tags. It stays 0 when the value fits inline.
        /// </summary>
        private uint _ValueOrOffset;

        /// <summary>
        /// Null when the tag is not in the lookup table or is MakerNote or DngPrivateData, since
        /// Create then builds no value object.
        /// </summary>
        private TiffDirectoryEntryValue _Value;

        private TiffTagInfo _Info;

        public uint Count
        {
            get
            {
                return _Count;
            }
            protected set
            {
                _Count = value;
            }
        }

        public ushort Tag
        {
            get
            {
                return _Tag;
            }
            protected set
            {
                _Tag = value;
            }
        }

        public TiffDirectoryEntryType Type
        {
            get
            {
                return _Type;
            }
            protected set
            {
                _Type = value;
            }
        }

        public uint ValueOrOffset
        {
            get
            {
                return _ValueOrOffset;
            }
            protected set
            {
                _ValueOrOffset = value;
            }
        }

        public bool ValueIsNull
        {
            get
            {
                return Value == null;
            }
        }

        /// <summary>
        /// The typed accessors and ValueCount and ValueType forward to Value and throw
        /// NullReferenceException when it is null, so callers check ValueIsNull first.
        /// </summary>
        public byte[] Array_Byte
        {
            get
            {
                return Value.Array_Byte;
            }
        }

        public char[] Array_char
        {
            get
            {
                return Value.Array_char;
            }
        }

        public short[] Array_Int16
        {
            get
            {
                return Value.Array_Int16;
            }
        }

        public int[] Array_Int32
        {
            get
            {
                return Value.Array_Int32;
            }
        }

        public ushort[] Array_UInt16
        {
            get
            {
                return Value.Array_UInt16;
            }
        }

        public uint[] Array_UInt32
        {
            get
            {
                return Value.Array_UInt32;
            }
        }

        public float[] Array_Single
        {
            get
            {
                return Value.Array_Single;
            }
        }

        public int[,] Rational_Int32
        {
            get
            {
                return Value.Rational_Int32;
            }
        }

        public uint[,] Rational_UInt32
        {
            get
            {
                return Value.Rational_UInt32;
            }
        }

        public byte Scalar_byte
        {
            get
            {
                return Value.Scalar_byte;
            }
        }

        public ushort Scalar_UInt16
        {
            get
            {
                return Value.Scalar_UInt16;
            }
        }

        public uint Scalar_UInt32
        {
            get
            {
                return Value.Scalar_UInt32;
            }
        }

        public uint ValueCount
        {
            get
            {
                return Value.ValueCount;
            }
        }

        public Type ValueType
        {
            get
            {
                return Value.ValueType;
            }
        }

        protected TiffDirectoryEntryValue Value
        {
            get
            {
                return _Value;
            }
            set
            {
                _Value = value;
            }
        }

        public TiffTagInfo Info
        {
            get
            {
                return _Info;
            }
            protected set
            {
                _Info = value;
            }
        }

        /// <summary>
        /// Returns null on any failed read or rejected type code. On success the stream sits just
        /// after the entry's four-byte field, so a following call starts at the next bytes.
        /// </summary>
        public static TiffDirectoryEntry Create(ref FileElement rParent, ref TiffStream rTiffStream, ref TiffTagInfo[] rTiffTagInfo)
        {
            TiffDirectoryEntry tifddret = null;

            ushort utag = 0;
            // Read returning null is treated as success. Any non-null result stops parsing, and
            // Create returns null.
            if (rTiffStream.Read(ref utag) == null)
            {
                // Lookup may give null for an unrecognized tag, which later routes the entry down
                // the path that skips value decoding.
                TiffTagInfo ttitag = TiffTagInfo.Lookup(ref rTiffTagInfo, utag);

                ushort utype = 0;
                if (rTiffStream.Read(ref utype) == null)
                {
                    TiffDirectoryEntryType ttde;
                    try
                    {
                        ttde = (TiffDirectoryEntryType)utype;
                    }
                    catch
                    {
                        return tifddret;
                    }
                    uint ucount = 0;
                    if (rTiffStream.Read(ref ucount) == null)
                    {
                        uint uvalueoroffset = 0;

                        TiffDirectoryEntryValue ttdev = null;
                        // Unknown tags and these two named tags get no value object. Their
                        // four-byte field is kept only as the raw ValueOrOffset.
                        if (ttitag != null && ttitag.Name != "MakerNote" && ttitag.Name != "DngPrivateData")
                        {
                            // Type code 13 is stored as LONG before the range check, so it passes
                            // that check and is sized as LONG.
                            if (ttde == (TiffDirectoryEntryType)13)
                            {
                                ttde = TiffDirectoryEntryType.LONG;
                            }

                            // Rejects code 0 and any code from 13 up, since Bytes.Length is 13.
                            // Without this, Bytes[(int)ttde] below would go out of range.
                            if ((int)ttde < (int)TiffDirectoryEntryType.BYTE || (int)ttde >= Bytes.Length)
                            {
                                return tifddret;
                            }

                            ttdev = TiffDirectoryEntryValue.Create(ttde, ucount);
                            // The payload is read in place when its total size fits in four bytes.
                            // For SHORT (code 3) Bytes gives 2, so a count of 2 makes 4 bytes and
                            // is read inline, while a count of 3 makes 6 bytes and is read at the
                            // offset.
                            if (Bytes[(int)ttde] * ucount <= 4)
                            {
                                long lpos = rTiffStream.Position;
                                if (ttdev.Read(ref rTiffStream) != null)
                                {
                                    return tifddret;
                                }
                                // Moves to four bytes past the field's start, whatever the read
                                // consumed. A single BYTE value reads one byte, yet the stream
                                // still ends after all four.
                                rTiffStream.Position = lpos + 4;
                            }
                            else
                            {
                                if (rTiffStream.Read(ref uvalueoroffset) != null)
                                {
                                    return tifddret;
                                }
                                long lpos = rTiffStream.Position;
                                // Jumps to the stored offset for the payload. The saved position
                                // is restored afterwards so parsing resumes right after the offset
                                // field.
                                rTiffStream.Position = uvalueoroffset;

                                if (ttdev.Read(ref rTiffStream) != null)
                                {
                                    return tifddret;
                                }
                                rTiffStream.Position = lpos;
                            }
                        }
                        else
                        {
                            // Skipped tags only consume the four-byte field, which keeps the
                            // stream aligned for the next entry.
                            if (rTiffStream.Read(ref uvalueoroffset) != null)
                            {
                                return tifddret;
                            }
                        }

                        // ttde may be the remapped LONG rather than the code read. ttdev is null
                        // on the skipped-tag path.
                        tifddret = new TiffDirectoryEntry(ref rParent, ref rTiffStream, utag, ttde, ucount, uvalueoroffset, ttdev, ref ttitag);
                    }
                }
            }

            return tifddret;
        }

        protected TiffDirectoryEntry()
        {
        }

        public TiffDirectoryEntry(ref FileElement rParent, ref TiffStream rTiffStream, ushort vTag, TiffDirectoryEntryType vType, uint vCount, uint vValueOrOffset, TiffDirectoryEntryValue vValue, ref TiffTagInfo rTiffTagInfo)
        {
            Parent = rParent;

            Tag = vTag;
            Type = vType;
            Count = vCount;
            ValueOrOffset = vValueOrOffset;
            Value = vValue;
            Info = rTiffTagInfo;
        }

        /// <summary>
        /// Returns an empty string unless the Metadata feature is enabled.
        /// </summary>
        public string ToDump()
        {
            string sRet = "";

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                if (Info == null)
                {
                    // With tag 0x1234, type SHORT, count 1 and field 0, this line gives "1234 0003
                    // 00000001 00000000 UNKNOWN", and the next line appends " SHORT[1]".
                    sRet += string.Format("{0:X4} {1:X4} {2:X8} {3:X8} UNKNOWN", Tag, (ushort)Type, Count, ValueOrOffset);

                    sRet += " " + Type + "[" + Count + "]";
                }
                else
                {
                    sRet += Info.Name;

                    TiffDirectoryEntry tifde = this;
                    // Without a tag-specific decoder, DefaultProc formats the entry and receives
                    // null as its extra object.
                    if (Info.DecodeProc == null)
                    {
                        sRet += "\t" + TiffTagInfo.DefaultProc(ref tifde, null);
                    }
                    else
                    {
                        sRet += "\t" + Info.DecodeProc(ref tifde, Info.DecodeProcObject);
                    }
                }
            }

            return sRet;
        }

        /// <summary>
        /// Yields only the decoded text, without the tag name and without the feature check. The
        /// result is empty for tags missing from the lookup table.
        /// </summary>
        public string ToProperty()
        {
            string sRet = "";

            if (Info != null)
            {
                TiffDirectoryEntry tifde = this;
                if (Info.DecodeProc == null)
                {
                    sRet += TiffTagInfo.DefaultProc(ref tifde, null);
                }
                else
                {
                    sRet += Info.DecodeProc(ref tifde, Info.DecodeProcObject);
                }
            }

            return sRet;
        }

        /// <summary>
        /// Indexed by type code and multiplied by the count in Create to choose inline or offset
        /// reading. Index 0 is never used because codes below 1 are rejected.
        /// </summary>
        protected static int[] Bytes = {  0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };
    }
}
