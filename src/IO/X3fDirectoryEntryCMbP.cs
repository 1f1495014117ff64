namespace ValteTra.IO {
    public partial class X3fDirectoryEntryC {
        public partial class X3fDirectoryEntryCMb {
            /// <summary>CAMF property list: at the value offset a count and the offset of the list's
            /// data, then a name offset and a value offset for each property, both from that data.</summary>
            public partial class X3fDirectoryEntryCMbP {
                public X3fDirectoryEntryCMbP (ref FileElement rParent, ref TiffStream oCamfStream, long vEntryOrigin, string vTag, uint vVersion, uint vEntrySize, uint vNameOffset, uint vValueOffset, string vName)
                    : base(ref rParent, ref oCamfStream, vEntryOrigin, vTag, vVersion, vEntrySize, vNameOffset, vValueOffset, vName) {
                    PropertyList = new string [0, 2];
                    oCamfStream.Position = EntryOrigin + vValueOffset;
                    uint Properties = 0;
                    uint DataOffset = 0;
                    if ((LastError = oCamfStream.Read(ref Properties)) != null || (LastError = oCamfStream.Read(ref DataOffset)) != null) {
                        return;
                    }
                    if ((long)Properties * 2 * 4 > oCamfStream.Length - oCamfStream.Position) {
                        LastError = new FileError("X3fDirectoryEntryCMbP: property count invalid");
                        return;
                    }
                    uint [,] OffsetList = new uint [Properties, 2];
                    if ((LastError = oCamfStream.Read(ref OffsetList)) != null) {
                        return;
                    }
                    PropertyList = new string [Properties, 2];
                    for (int Index = 0; Index < Properties; Index++) {
                        for (int Part = 0; Part < 2; Part++) {
                            oCamfStream.Position = EntryOrigin + DataOffset + OffsetList [Index, Part];
                            PropertyList [Index, Part] = "";
                            X3fFile.ReadString(ref oCamfStream, ref PropertyList [Index, Part], 0);
                        }
                    }
                }
            }
        }
    }
}
