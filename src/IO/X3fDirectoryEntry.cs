/*
 * Reads one X3F directory entry from the stream: a 32-bit section offset, a 32-bit size and a
 * 4-character type. It then seeks to that section and reads its 4-character identifier and
 * version. The identifier picks the subclass: SECc, SECi and SECp get their own types, and any
 * other value gets the base class. Subclass constructors go on reading the section body from the
 * stream's current position. When every read succeeds, the factory restores the position so the
 * caller can read the next entry in sequence; any failed read yields null.
 */
namespace ValteTra.IO {
    public class X3fDirectoryEntry : FileElement {
        public static X3fDirectoryEntry NewX3fDirectoryEntry(ref FileElement rParent, ref TiffStream rTiffStream) {
            X3fDirectoryEntry rv = null;
            uint DirectoryOffset = 0;
            // Each read runs only if the one before it succeeded. If a read fails after the seek,
            // the method returns null and leaves the stream inside the section, not at the next
            // entry.
            if ((rTiffStream.Read(ref DirectoryOffset)) == null) {
                uint Size = 0;
                if ((rTiffStream.Read(ref Size)) == null) {
                    string Type = "";
                    if ((X3fFile.ReadString(ref rTiffStream, ref Type, 4)) == null) {
                        long PositionSave = rTiffStream.Position;
                        rTiffStream.Seek(DirectoryOffset, System.IO.SeekOrigin.Begin);
                        string SectionIdentifier = "";
                        if ((X3fFile.ReadString(ref rTiffStream, ref SectionIdentifier, 4)) == null) {
                            uint SectionVersion = 0;
                            if ((rTiffStream.Read(ref SectionVersion)) == null) {
                                // At this point the stream sits just past the section version,
                                // which is where the subclass constructors expect to start
                                // reading.
                                switch (SectionIdentifier) {
                                    case "SECc":
                                        rv = new X3fDirectoryEntryC(ref rParent, ref rTiffStream, DirectoryOffset, Size, Type, SectionIdentifier, SectionVersion);
                                    break;
                                    case "SECi":
                                        rv = new X3fDirectoryEntryI(ref rParent, ref rTiffStream, DirectoryOffset, Size, Type, SectionIdentifier, SectionVersion);
                                    break;
                                    case "SECp":
                                        rv = new X3fDirectoryEntryP(ref rParent, ref rTiffStream, DirectoryOffset, Size, Type, SectionIdentifier, SectionVersion);
                                    break;
                                    default:
                                        rv = new X3fDirectoryEntry(ref rParent, ref rTiffStream, DirectoryOffset, Size, Type, SectionIdentifier, SectionVersion);
                                    break;
                                }
                                // Going back to the saved position puts the stream right after
                                // this entry's type field, ready for the next directory entry.
                                rTiffStream.Position = PositionSave;
                            }
                        }
                    }
                }
            }
            return rv;
        }
        uint _Offset;
        public uint Offset { get { return _Offset; } protected set { _Offset = value; } }
        uint _Size;
        public uint Size { get { return _Size; } protected set { _Size = value; } }
        string _Type;
        public string Type { get { return _Type; } protected set { _Type = value; } }
        string _SectionIdentifier;
        public string Identifier { get { return _SectionIdentifier; } protected set { _SectionIdentifier = value; } }
        uint _SectionVersion;
        public uint Version { get { return _SectionVersion; } protected set { _SectionVersion = value; } }
        /// <summary>
        /// The base constructor reads nothing from the stream. It only stores the values the
        /// factory has already parsed.
        /// </summary>
        public X3fDirectoryEntry (ref FileElement rParent, ref TiffStream rTiffStream, uint vOffset, uint vSize, string vType, string vIdentifier, uint vVersion) {
            Parent = rParent;
            Type = vType;
            Offset = vOffset;
            Size = vSize;
            Identifier = vIdentifier;
            Version = vVersion;
        }
    }
}
