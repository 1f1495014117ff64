/*
 * Turns one X3F directory section into a list of named entries. The constructor reads a five-value
 * header. Method 2 then XORs the rest of the section byte by byte. Method 4 expands the section
 * with a Huffman table and per-column-parity deltas into packed 12-bit values, and other methods
 * leave the list empty. The resulting bytes are wrapped in a memory stream and walked by
 * NewX3fDirectoryEntryCMb, which reads each entry header and picks a matrix, property, text or
 * plain entry by its four-character tag. Find and the ToDump methods only read the finished list.
 */
using System.Collections.Generic;

using System.IO;

namespace ValteTra.IO {
    public partial class X3fDirectoryEntryC : X3fDirectoryEntry {
        public partial class X3fDirectoryEntryCMb : FileElement {
            /// <summary>
            /// Returns null when any of the five header fields cannot be read, without moving the
            /// stream back. Otherwise it always ends with the stream at EntryOrigin + EntrySize, so
            /// an EntrySize of zero leaves Position at the entry's start, which callers treat as
            /// the end of the list.
            /// </summary>
            public static X3fDirectoryEntryCMb NewX3fDirectoryEntryCMb(ref FileElement rParent, ref TiffStream oCamfStream) {
                X3fDirectoryEntryCMb rv = null;
                long EntryOrigin = oCamfStream.Position;
                string Tag = "";
                if ((X3fFile.ReadString(ref oCamfStream, ref Tag, 4)) == null) {
                    uint Version = 0;
                    if ((oCamfStream.Read(ref Version)) == null) {
                        uint EntrySize = 0;
                        if ((oCamfStream.Read(ref EntrySize)) == null) {
                            uint NameOffset = 0;
                            if ((oCamfStream.Read(ref NameOffset)) == null) {
                                uint ValueOffset = 0;
                                if ((oCamfStream.Read(ref ValueOffset)) == null) {
                                    // NameOffset and ValueOffset count from the entry's first
                                    // byte, not from the buffer start: an entry at 40 with
                                    // NameOffset 20 has its name at 60.
                                    oCamfStream.Position = EntryOrigin + NameOffset;
                                    string Name = "";
                                    X3fFile.ReadString(ref oCamfStream, ref Name, 0);
                                    // Tags other than the three listed still yield a base entry
                                    // that carries only the header fields and the name.
                                    switch (Tag) {
                                        case "CMbM":
                                            rv = new X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM(ref rParent, ref oCamfStream, EntryOrigin, Tag, Version, EntrySize, NameOffset, ValueOffset, Name);
                                        break;
                                        case "CMbP":
                                            rv = new X3fDirectoryEntryCMb.X3fDirectoryEntryCMbP(ref rParent, ref oCamfStream, EntryOrigin, Tag, Version, EntrySize, NameOffset, ValueOffset, Name);
                                        break;
                                        case "CMbT":
                                            rv = new X3fDirectoryEntryCMb.X3fDirectoryEntryCMbT(ref rParent, ref oCamfStream, EntryOrigin, Tag, Version, EntrySize, NameOffset, ValueOffset, Name);
                                        break;
                                        default:
                                            rv = new X3fDirectoryEntryCMb(ref rParent, ref oCamfStream, EntryOrigin, Tag, Version, EntrySize, NameOffset, ValueOffset, Name);
                                        break;
                                    }
                                    oCamfStream.Position = EntryOrigin + EntrySize;
                                }
                            }
                        }
                    }
                }
                return rv;
            }
            long EntryOrigin;
            string Tag;
            uint Version;
            uint EntrySize;
            uint NameOffset;
            uint ValueOffset;
            string _Name;
            public string Name { get { return _Name; } }
            /// <summary>
            /// Private, so entries come only from the factory or the subclass constructors; it
            /// stores the header fields and reads nothing itself.
            /// </summary>
            X3fDirectoryEntryCMb (ref FileElement rParent, ref TiffStream oCamfStream, long vEntryOrigin, string vTag, uint vVersion, uint vEntrySize, uint vNameOffset, uint vValueOffset, string vName) {
                Parent = rParent;
                EntryOrigin = vEntryOrigin;
                Tag = vTag;
                Version = vVersion;
                EntrySize = vEntrySize;
                NameOffset = vNameOffset;
                ValueOffset = vValueOffset;
                _Name = vName;
            }
            public string ToDump () {
                string rv = "";
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                    rv += string.Format("{0} {1}", Tag, _Name);
                }
                return (rv);
            }
            /// <summary>
            /// Matrix entry: at ValueOffset it holds Type, Order and DataOffset, then Order rows of
            /// three 32-bit values, whose first is a dimension length and second a name offset; the
            /// third is read but not kept.
            /// </summary>
            public class X3fDirectoryEntryCMbM : X3fDirectoryEntryCMb {
                uint Type;
                uint Order;
                int [] DimensionList = new int [0];
                string [] NameList = new string [0];
                object _MatrixData;
                public object MatrixData { get { return _MatrixData; } }
                public X3fDirectoryEntryCMbM (ref FileElement rParent, ref TiffStream oCamfStream, long vEntryOrigin, string vTag, uint vVersion, uint vEntrySize, uint vNameOffset, uint vValueOffset, string vName)
                    : base(ref rParent, ref oCamfStream, vEntryOrigin, vTag, vVersion, vEntrySize, vNameOffset, vValueOffset, vName) {
                    oCamfStream.Position = EntryOrigin + vValueOffset;
                    Type = 0;
                    if ((oCamfStream.Read(ref Type)) == null) {
                        Order = 0;
                        long MatrixSize = 1;
                        if ((oCamfStream.Read(ref Order)) == null) {
                            uint DataOffset = 0;
                            if ((oCamfStream.Read(ref DataOffset)) == null) {
                                // Each row is three 4-byte values, so Order 5 needs 60 bytes left
                                // in the stream; a larger count is refused before the array is
                                // allocated.
                                if ((long)Order * 3 * 4 > oCamfStream.Length - oCamfStream.Position) {
                                    LastError = new FileError("X3fDirectoryEntryCMbM: matrix order invalid");
                                    return;
                                }
                                uint [,] DimensionNameList = new uint [Order, 3];
                                if ((oCamfStream.Read(ref DimensionNameList)) == null) {
                                    DimensionList = new int [Order];
                                    NameList = new string [Order];
                                    for (int OrderIndex = 0; OrderIndex < Order; OrderIndex++) {
                                        DimensionList [OrderIndex] = (int)DimensionNameList [OrderIndex, 0];
                                        // MatrixSize is the running product of the lengths, so 3
                                        // then 4 gives 12 cells. A negative length, meaning a uint
                                        // above int.MaxValue after the cast, stops parsing, as
                                        // does a product larger than the stream length.
                                        if (DimensionList [OrderIndex] < 0 || (MatrixSize *= DimensionList [OrderIndex]) > oCamfStream.Length) {
                                            LastError = new FileError("X3fDirectoryEntryCMbM: matrix dimension invalid");
                                            return;
                                        }
                                        // Reading each name moves the stream, which is why the
                                        // position is set again from DataOffset after the loop.
                                        oCamfStream.Position = EntryOrigin + DimensionNameList [OrderIndex, 1];
                                        NameList [OrderIndex] = "";
                                        X3fFile.ReadString(ref oCamfStream, ref NameList [OrderIndex], 0);
                                    }
                                    oCamfStream.Position = EntryOrigin + DataOffset;
                                    // Type 4 reads nothing and skips this check; for the others a
                                    // product larger than the bytes left is refused before any
                                    // array is allocated.
                                    if (Type != 4 && MatrixSize > oCamfStream.Length - oCamfStream.Position) {
                                        LastError = new FileError("X3fDirectoryEntryCMbM: matrix data exceeds stream");
                                        return;
                                    }
                                    // Types 1 and 2 both become uint arrays, and an unlisted Type
                                    // leaves MatrixData null. _MatrixData is set before each read,
                                    // so a failed read still leaves the array in place, with the
                                    // error in LastError.
                                    switch (Type) {
                                        case 0:
                                            ushort[] PackedMatrix = new ushort [MatrixSize];
                                            _MatrixData = PackedMatrix;
                                            if ((LastError = oCamfStream.Read(ref PackedMatrix)) == null) {
                                            }
                                        break;
                                        case 1:
                                            uint [] Uint32Matrix = new uint [MatrixSize];
                                            _MatrixData = Uint32Matrix;
                                            if ((LastError = oCamfStream.Read(ref Uint32Matrix)) == null) {
                                            }
                                        break;
                                        case 2:
                                            uint [] Float16Matrix = new uint [MatrixSize];
                                            _MatrixData = Float16Matrix;
                                            if ((LastError = oCamfStream.Read(ref Float16Matrix)) == null) {
                                            }
                                        break;
                                        case 3:
                                            float [] FloatMatrix = new float [MatrixSize];
                                            _MatrixData = FloatMatrix;
                                            if ((LastError = oCamfStream.Read(ref FloatMatrix)) == null) {
                                            }
                                        break;
                                        case 5:
                                            byte [] ByteMatrix = new byte [MatrixSize];
                                            _MatrixData = ByteMatrix;
                                            if ((LastError = oCamfStream.Read(ref ByteMatrix)) == null) {
                                            }
                                        break;
                                        case 6:
                                            short [] Int16Matrix = new short [MatrixSize];
                                            _MatrixData = Int16Matrix;
                                            LastError = oCamfStream.Read(ref Int16Matrix);
                                        break;
                                        case 4:
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                /// <summary>
                /// Matches on the runtime array type name, so types 1 and 2 both print through the
                /// UInt32[] case; an unmatched type gives an empty string.
                /// </summary>
                string MatrixCellFormat (object oMatrixData, int vIndex) {
                    string rv = "";
                    switch (oMatrixData.GetType().Name) {
                        case "Byte[]":
                            rv = (((byte[]) oMatrixData) [vIndex]).ToString();
                        break;
                        case "Int16[]":
                            rv = (((short[]) oMatrixData) [vIndex]).ToString();
                        break;
                        case "Single[]":
                            rv = (((float[]) oMatrixData) [vIndex]).ToString();
                        break;
                        case "UInt16[]":
                            rv = (((ushort[]) oMatrixData) [vIndex]).ToString();
                        break;
                        case "UInt32[]":
                            rv = (((uint[]) oMatrixData) [vIndex]).ToString();
                        break;
                    }
                    return (rv);
                }
                /// <summary>
                /// Prints a row-major flat array as nested brackets. It walks the first dimension
                /// and recurses on the rest, each step offset by the product of the remaining
                /// lengths. For [2, 3], Divisor is 3, so the sublists start at cells 0 and 3 and
                /// print as "[[c0, c1, c2], [c3, c4, c5]]".
                /// </summary>
                string MatrixFormat (object oMatrixData, int [] vDimensionList, int vBaseIndex = 0) {
                    string rv = "";
                    int Dimensions = vDimensionList.Length;
                    if (Dimensions > 1) {
                        int Divisor = 1;
                        int [] DimensionSublist = new int [Dimensions - 1];
                        for (int Index = 1; Index < Dimensions; Index++) {
                            DimensionSublist [Index - 1] = vDimensionList [Index];
                            Divisor *= vDimensionList [Index];
                        }
                        for (int Index = 0; Index < vDimensionList [0]; Index++) {
                            string SublistContents = MatrixFormat(oMatrixData, DimensionSublist, vBaseIndex + Index * Divisor);
                            if (Index > 0) {
                                rv += ", ";
                            }
                            rv += "[" + SublistContents + "]";
                        }
                    } else {
                        string ListContents = "";
                        // Order zero holds a single value.
                        for (int Index = 0; Index < (Dimensions == 0 ? 1 : vDimensionList [0]); Index++) {
                            if (Index > 0) {
                                ListContents += ", ";
                            }
                            ListContents += MatrixCellFormat(oMatrixData, vBaseIndex + Index);
                        }
                        rv += "[" + ListContents + "]";
                    }
                    return (rv);
                }
                public string ToDump () {
                    string rv = "";
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                        // The name comes first and the tag after it, then each dimension as
                        // name=length, such as "M.CMbM[a=3, b=4]".
                        rv += string.Format("{1}.{0}[", Tag, _Name);
                        for (int Index = 0; Index < DimensionList.Length; Index++) {
                            if (Index > 0) {
                                rv += ", ";
                            }
                            rv += string.Format("{0}={1}", NameList [Index], DimensionList [Index]);
                        }
                        rv += string.Format("]");
                        // Recomputed here as an int product from the kept lengths.
                        int MatrixSize = 1;
                        for (int Index = 0; Index < DimensionList.Length; Index++) {
                            MatrixSize *= DimensionList [Index];
                        }
                        if (MatrixData == null) {
                            // Type 4, or a read that stopped early, holds no data.
                        } else if (MatrixSize <= 3060) {
                            string MatrixValue = MatrixFormat(MatrixData, DimensionList);
                            if (MatrixValue != "") {
                                rv += " = " + MatrixValue;
                            }
                        } else {
                            // Above 3060 cells only a placeholder is printed instead of the
                            // values.
                            rv += " = [ ... ]";
                        }
                    }
                    return (rv);
                }
            }
            public partial class X3fDirectoryEntryCMbP : X3fDirectoryEntryCMb {
                internal string [,] PropertyList;
                public string ToDump () {
                    string rv = "";
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                        // One line per row of PropertyList, with column 0 as the property name and
                        // column 1 as its value, each line ended by CR LF.
                        for (int Index = 0; Index <= PropertyList.GetUpperBound(0); Index++) {
                            rv += string.Format("{1}.{2}.{0}={3}\r\n", Tag, _Name, PropertyList [Index, 0], PropertyList [Index, 1]);
                        }
                    }
                    return (rv);
                }
            }
            /// <summary>
            /// Text entry: at ValueOffset a 32-bit length comes before the text and is passed to
            /// ReadString; if the length cannot be read, Text stays null.
            /// </summary>
            public class X3fDirectoryEntryCMbT : X3fDirectoryEntryCMb {
                string Text;
                public X3fDirectoryEntryCMbT (ref FileElement rParent, ref TiffStream oCamfStream, long vEntryOrigin, string vTag, uint vVersion, uint vEntrySize, uint vNameOffset, uint vValueOffset, string vName)
                    : base(ref rParent, ref oCamfStream, vEntryOrigin, vTag, vVersion, vEntrySize, vNameOffset, vValueOffset, vName) {
                    oCamfStream.Position = EntryOrigin + vValueOffset;
                    uint TextLength = 0;
                    if ((oCamfStream.Read(ref TextLength)) == null) {
                        Text = "";
                        X3fFile.ReadString(ref oCamfStream, ref Text, TextLength);
                    }
                }
                public string ToDump () {
                    string rv = "";
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                        rv += string.Format("{1}.{0}={2}", Tag, _Name, Text);
                    }
                    return (rv);
                }
            }
        }
        public X3fDirectoryEntryC (ref FileElement rParent, ref TiffStream rTiffStream, uint vOffset, uint vSize, string vType, string vIdentifier, uint vVersion) :
        base(ref rParent, ref rTiffStream, vOffset, vSize, vType, vIdentifier, vVersion) {
            // _EntryList is created before any header read, so an early return still leaves an
            // empty list for Find and EntryList.
            FileElement rThis = this;
            _EntryList = new List<X3fDirectoryEntryCMb>();
            uint CompressionMethod = 0;
            if ((LastError = rTiffStream.Read(ref CompressionMethod)) != null) {
                return;
            }
            uint ImageTexts = 0;
            if ((LastError = rTiffStream.Read(ref ImageTexts)) != null) {
                return;
            }
            uint HuffmanTableSize = 0;
            if ((LastError = rTiffStream.Read(ref HuffmanTableSize)) != null) {
                return;
            }
            uint DataRows = 0;
            if ((LastError = rTiffStream.Read(ref DataRows)) != null) {
                return;
            }
            uint DataColumns = 0;
            if ((LastError = rTiffStream.Read(ref DataColumns)) != null) {
                return;
            }
            if (CompressionMethod == 2) {
                // Bytes left in the section after the header: Size 1000 with 48 bytes already read
                // since Offset gives 952. A negative value or one beyond the stream is refused.
                long BufferLength = Size - (rTiffStream.Position - Offset);
                if (BufferLength < 0 || BufferLength > rTiffStream.Length - rTiffStream.Position) {
                    LastError = new FileError("X3fDirectoryEntryC: section size invalid");
                    return;
                }
                byte [] Buffer = new byte [BufferLength];
                if ((LastError = rTiffStream.Read(ref Buffer)) != null) {
                    return;
                }
                // Each byte is XORed with a byte derived from a running value that starts as the
                // header's DataColumns and is updated by the multiply, add and modulo before every
                // byte. The steps must run in order from the first byte for the output to match.
                // DataColumns is overwritten here and not used again on this path.
                for (int Index = 0; Index < Buffer.Length; Index++) {
                    DataColumns = (DataColumns * 1597 + 51749) % 244944;
                    uint MZKey = (uint)(((ulong) DataColumns * 301593171) >> 24);
                    Buffer [Index] ^= (byte)(((((DataColumns << 8) - MZKey) >> 1) + MZKey) >> 17);
                }
                Stream oBufferStream = new MemoryStream(Buffer);
                TiffStream oBufferTiffStream = new TiffStream(ref oBufferStream);
                // Entries are read back to back until the buffer ends, a header cannot be read, or
                // an entry fails to move the position forward, as an EntrySize of zero does.
                while (oBufferTiffStream.Position < oBufferTiffStream.Length) {
                    long EntryStart = oBufferTiffStream.Position;
                    X3fDirectoryEntryCMb Entry = X3fDirectoryEntryCMb.NewX3fDirectoryEntryCMb(ref rThis, ref oBufferTiffStream);
                    if (Entry == null || oBufferTiffStream.Position <= EntryStart) {
                        break;
                    }
                    _EntryList.Add(Entry);
                }
            } else if (CompressionMethod == 4) {
                int MaxLengthCode = 0;
                byte [] HuffChars = new byte [32];
                byte [] HuffCodes = new byte [32];
                int LastChar = 0;
                for (LastChar = 0; LastChar < HuffChars.Length; LastChar++) {
                    if ((LastError = rTiffStream.Read(ref HuffChars [LastChar])) != null) {
                        break;
                    }
                    if ((LastError = rTiffStream.Read(ref HuffCodes [LastChar])) != null) {
                        break;
                    }
                    if (HuffChars [LastChar] == 0) {
                        break;
                    }
                    if (HuffChars [LastChar] > 8) {
                        LastError = new FileError("X3fDirectoryEntryC: Huffman code length invalid");
                        break;
                    }
                    if (MaxLengthCode < HuffChars [LastChar]) {
                        MaxLengthCode = HuffChars [LastChar];
                    }
                }
                if (LastError != null) {
                    return;
                }
                // After a zero-length terminator LastChar is its index, so stepping back leaves
                // the index of the last real pair; after 32 pairs without one it becomes 31.
                LastChar--;
                int MaxLastChar = LastChar;
                int BitTableBits = 1 << MaxLengthCode;
                // A table of 2^MaxLengthCode slots lets one peek of MaxLengthCode bits find an
                // entry directly, with no bit-by-bit search.
                X3fData.X3fDecode [] BitTable = new X3fData.X3fDecode [BitTableBits];
                for (byte Entry = 0; Entry <= LastChar; Entry++) {
                    byte Length = HuffChars [Entry];
                    // Each code fills every slot whose top Length bits equal it. With
                    // MaxLengthCode 3, Length 2 and code byte 0x80, BitOffset is (0x80 >> 6) << 1
                    // = 4 and BitMask is 2, so slots 4 and 5 get the entry.
                    int BitOffset = HuffCodes [Entry] >> (8 - Length) << (MaxLengthCode - Length);
                    int BitMask = 1 << (MaxLengthCode - Length);
                    X3fData.X3fDecode NewDecode = new X3fData.X3fDecode(Length, Entry);
                    while (BitMask-- > 0) {
                        BitTable [BitOffset++] = NewDecode;
                    }
                }
                // Four bytes after the table are stepped over before the bit data begins.
                rTiffStream.Position += 4;
                BitStream BitStream = new BitStream(rTiffStream, Size * 8);
                // Every value takes at least one bit, so more values than bits in the section is
                // refused; this also bounds the buffer allocated next.
                if ((long)DataRows * DataColumns > (long)Size * 8) {
                    LastError = new FileError("X3fDirectoryEntryC: data dimensions invalid");
                    return;
                }
                // Values are packed at 12 bits each, two values to three bytes, so 4 by 6 values
                // need 36 bytes.
                byte [] Buffer = new byte [(long)DataRows * DataColumns * 12 / 8];
                int Ptr = 0;
                ushort [,] Color = new ushort [,] { {0, 0}, {0, 0} };
                // All four predictors, one per row parity and column parity, start at the header's
                // HuffmanTableSize value.
                Color [0, 0] = Color [0, 1] = Color [1, 0] = Color [1, 1] = (ushort)HuffmanTableSize;
                // Each row copies its parity's two predictors into CPtr. Only the first two
                // columns write back, so the next row of the same parity starts from this row's
                // first even and odd values.
                for (int Row = 0; Row < DataColumns; Row++) {
                    ushort [] CPtr = new ushort [2];
                    CPtr [0] = Color [Row & 1, 0];
                    CPtr [1] = Color [Row & 1, 1];
                    for (int Column = 0; Column < DataRows; Column++) {
                        int Bits = (int) BitStream.PeekBits((byte)(MaxLengthCode + MaxLastChar));
                        // The top MaxLengthCode bits of the peek pick the table slot; the lower
                        // MaxLastChar bits follow the code in the stream.
                        X3fData.X3fDecode Decode = BitTable [Bits >> MaxLastChar];
                        byte BitsToSkip = Decode.Bits;
                        byte Shift = Decode.Shift;
                        // A true result from SkipBits ends the current row early.
                        if (BitStream.SkipBits((byte)(BitsToSkip + Shift))) {
                            break;
                        }
                        // Shifting and masking keep the Shift bits that follow the first
                        // BitsToSkip bits of the peek.
                        Bits >>= (MaxLengthCode + MaxLastChar) - (BitsToSkip + Shift);
                        Bits &= (1 << Shift) - 1;
                        // A value whose top bit is clear is negative: with Shift 3, 0b010 (2)
                        // becomes 2 - 7 = -5, while 0b110 stays 6.
                        if ((Shift > 0) && ((Bits & (1 << (Shift - 1))) == 0)) {
                            Bits -= (1 << Shift) - 1;
                        }
                        // The delta is added to its column parity's predictor with 16-bit wrap, so
                        // a negative Bits cast to ushort subtracts.
                        CPtr [Column & 1] += (ushort)Bits;
                        if (Column < 2) {
                            Color [Row & 1, Column & 1] = CPtr [Column & 1];
                        }
                        // When fewer than two bytes are left, the column loop breaks; each later
                        // row then breaks at its first column as well.
                        if (Ptr + 1 >= Buffer.Length) {
                            break;
                        }
                        // Even columns write their high 8 bits and start the next byte with their
                        // low 4 bits. Odd columns fill that byte's low nibble and then add their
                        // low 8 bits, so 0xABC then 0x123 give AB C1 23.
                        if ((Column & 1) == 0) {
                            Buffer [Ptr++] = (byte)(CPtr [Column & 1] >> 4);
                            Buffer [Ptr] = (byte)((CPtr [Column & 1] << 4) & 0xf0);
                        } else {
                            Buffer [Ptr++] |= (byte)((CPtr [Column & 1] >> 8) & 0xf);
                            Buffer [Ptr++] = (byte)(CPtr [Column & 1] & 0xff);
                        }
                    }
                }
                Stream oBufferStream = new MemoryStream(Buffer);
                TiffStream oBufferTiffStream = new TiffStream(ref oBufferStream);
                // Here the header's ImageTexts value, not the buffer length, bounds how far
                // entries are read.
                while (oBufferTiffStream.Position < ImageTexts) {
                    long EntryStart = oBufferTiffStream.Position;
                    X3fDirectoryEntryCMb EntryCMb = X3fDirectoryEntryCMb.NewX3fDirectoryEntryCMb(ref rThis, ref oBufferTiffStream);
                    if (EntryCMb == null || oBufferTiffStream.Position <= EntryStart) {
                        break;
                    }
                    _EntryList.Add(EntryCMb);
                }
            }
        }
        public List<X3fDirectoryEntryCMb> EntryList { get { return _EntryList; } }
        List<X3fDirectoryEntryCMb> _EntryList;
        /// <summary>
        /// A linear scan in which a later entry with the same name replaces an earlier match, so
        /// the last one wins; null when none matches.
        /// </summary>
        public X3fDirectoryEntryCMb Find (string vName) {
            X3fDirectoryEntryCMb rv = null;
            foreach (X3fDirectoryEntryCMb MBEntry in EntryList) {
                if (MBEntry.Name == vName) {
                    rv = MBEntry;
                }
            }
            return (rv);
        }
        public string ToDump () {
            string rv = "";
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                // Offset is printed as eight hex digits, followed by Identifier and Type.
                rv += string.Format("{0:X8}: X3F directory entry {1} {2}", Offset, Identifier, Type);
            }
            return (rv);
        }
    }
}
