/*
 * Reads the value of an ICC profile tag. icTagBase reads the 4-byte type signature and 4 reserved
 * bytes, and Lookup finds the table row for that signature. The row's Proc reads the rest of the
 * value into an IccValue subclass, which dumps it after its directory entry's name. Each reader
 * gets the count of the value's bytes still unread and, after successful reads, leaves the stream
 * just past them. IccDirectoryUnknown.Create has the same signature as Proc and only skips the
 * bytes.
 */
using System;
using System.Linq;

namespace ValteTra.IO
{
    /// <summary>ICC tag types: the type signature that starts every tag value, and the reader of each
    /// known type. A value leaves the stream past its bytes.</summary>
    public class IccTagInfo
    {
        public enum icTagTypeSignature : uint
        {
            textDescriptionType = 0x64657363,   // 'desc'
            XYZType = 0x58595A20,               // 'XYZ '
            curveType = 0x63757276,             // 'curv'
            textType = 0x74657874,              // 'text'
        }

        /// <summary>The type signature and the 4 reserved bytes that start every tag value.</summary>
        public class icTagBase : FileElement
        {
            private uint _Signature;
            private uint _Reserved;
            /// <summary>
            /// The signature is cast as read, even when it matches no member of the enum; an
            /// unknown type then prints as its number.
            /// </summary>
            public icTagTypeSignature icTagTypeSignature { get { return (icTagTypeSignature)_Signature; } }

            public icTagBase(ref TiffStream rTiffStream)
            {
                // The reserved word is read only after the signature read succeeds. LastError
                // therefore holds the first failure, or null after both reads.
                if ((LastError = rTiffStream.Read(ref _Signature)) == null)
                {
                    LastError = rTiffStream.Read(ref _Reserved);
                }
            }

            public override string ToString()
            {
                // Turns the signature into four characters in file order. On a little-endian host
                // GetBytes puts the low byte first, and Reverse puts the high byte first, so
                // 0x64657363 reads back as desc.
                return new string(BitConverter.GetBytes(_Signature).Reverse().Select(b => (char)b).ToArray());
            }
        }

        public delegate IccDirectoryEntryValue ProcDelegate(ref TiffStream rTiffStream, UInt32 vBytesLeft);

        public readonly icTagTypeSignature TypeSignature;
        public readonly string Name;
        public readonly ProcDelegate Proc;

        public IccTagInfo(icTagTypeSignature vTypeSignature, string vName, ProcDelegate vProc)
        {
            TypeSignature = vTypeSignature;
            Name = vName;
            Proc = vProc;
        }

        /// <summary>
        /// Compares the raw 32-bit signature with each row in turn; Array.Find returns null when no
        /// row has it.
        /// </summary>
        public static IccTagInfo Lookup(UInt32 vTypeSignature)
        {
            return Array.Find(Table, x => (UInt32)x.TypeSignature == vTypeSignature);
        }

        /// <summary>
        /// One row per known type. The two text types share IccDirectoryText and differ only in
        /// whether a count comes first.
        /// </summary>
        private static IccTagInfo[] Table =
        {
            new IccTagInfo(icTagTypeSignature.textDescriptionType, "textDescriptionType", (ref TiffStream s, UInt32 n) => new IccDirectoryText(ref s, n, true)),
            new IccTagInfo(icTagTypeSignature.textType, "textType", (ref TiffStream s, UInt32 n) => new IccDirectoryText(ref s, n, false)),
            new IccTagInfo(icTagTypeSignature.XYZType, "XYZType", (ref TiffStream s, UInt32 n) => new IccDirectoryXYZ(ref s, n)),
            new IccTagInfo(icTagTypeSignature.curveType, "curveType", (ref TiffStream s, UInt32 n) => new IccDirectoryCurve(ref s, n)),
        };

        /// <summary>A tag value: the tag's name (its directory entry) then the value, as one dump line.</summary>
        public abstract class IccValue : IccDirectoryEntryValue
        {
            /// <summary>
            /// Text of the parsed value, which ToDump appends after the tab.
            /// </summary>
            protected abstract string Value { get; }

            public string ToDump()
            {
                return (Parent == null ? "" : Parent.ToString()) + "\t" + Value;
            }
        }

        /// <summary>textType, or the ASCII part of textDescriptionType (a count first).</summary>
        public class IccDirectoryText : IccValue
        {
            private string _Text = "";
            protected override string Value { get { return _Text; } }

            public IccDirectoryText(ref TiffStream rTiffStream, UInt32 vBytesLeft, bool vCounted)
            {
                // The end is fixed before any read, so the stream can be set past the whole value
                // whatever the count says.
                long vEnd = rTiffStream.Position + vBytesLeft;
                uint vCount = vBytesLeft;
                if (vCounted && (LastError = rTiffStream.Read(ref vCount)) != null) return;
                // The count is clamped to the bytes left after it. With 20 bytes, a counted value
                // has 16 left, so a count of 30 reads 16 characters.
                char[] va = new char[Math.Min(vCount, (uint)(vEnd - rTiffStream.Position))];
                if ((LastError = rTiffStream.Read(ref va)) != null) return;
                _Text = new string(va).TrimEnd('\0');
                rTiffStream.Position = vEnd;
            }
        }

        public class IccDirectoryXYZ : IccValue
        {
            private icXYZNumber[] _XYZ;
            protected override string Value { get { return string.Join(",", _XYZ); } }

            public IccDirectoryXYZ(ref TiffStream rTiffStream, UInt32 vBytesLeft)
            {
                long vEnd = rTiffStream.Position + vBytesLeft;
                // Each XYZ number takes 12 bytes. With 20 bytes there is one number, and the final
                // seek skips the 8 left over.
                _XYZ = new icXYZNumber[vBytesLeft / 12];
                for (int i = 0; i < _XYZ.Length; i++)
                {
                    _XYZ[i] = new icXYZNumber(ref rTiffStream);
                }
                rTiffStream.Position = vEnd;
            }
        }

        /// <summary>curveType: no entry is the identity, one entry a gamma (u8Fixed8), more a table.</summary>
        public class IccDirectoryCurve : IccValue
        {
            private ushort[] _Curve = new ushort[0];
            protected override string Value
            {
                get
                {
                    if (_Curve.Length == 0) return "identity";
                    // A u8Fixed8 gamma is the word divided by 256: 0x01CD gives 461 / 256, shown
                    // as gamma 1.8008.
                    if (_Curve.Length == 1) return "gamma " + (_Curve[0] / 256.0).ToString("F4");
                    return _Curve.Length + " points: " + string.Join(",", _Curve);
                }
            }

            public IccDirectoryCurve(ref TiffStream rTiffStream, UInt32 vBytesLeft)
            {
                long vEnd = rTiffStream.Position + vBytesLeft;
                uint vCount = 0;
                if ((LastError = rTiffStream.Read(ref vCount)) != null) return;
                // The 4-byte count has already been read, and the table is clamped to the words
                // that fit in the rest. With 12 bytes, a count of 10 reads 4 entries.
                _Curve = new ushort[Math.Min(vCount, (vBytesLeft - 4) / 2)];
                if ((LastError = rTiffStream.Read(ref _Curve)) != null) return;
                rTiffStream.Position = vEnd;
            }
        }

        /// <summary>A type this reader does not know: skipped, dumped as its type and size.</summary>
        public class IccDirectoryUnknown : IccValue
        {
            private UInt32 _Size;
            protected override string Value { get { return _icTagBase + " type, " + _Size + " bytes"; } }

            /// <summary>
            /// Fits ProcDelegate. It reads nothing, moves the stream past the value's bytes and
            /// records only how many there were.
            /// </summary>
            public static IccDirectoryEntryValue Create(ref TiffStream rTiffStream, UInt32 vBytesLeft)
            {
                rTiffStream.Position += vBytesLeft;
                return new IccDirectoryUnknown { _Size = vBytesLeft };
            }
        }
    }
}
