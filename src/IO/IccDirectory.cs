/*
 * Reads a directory whose first 32-bit value, found at Offset after the stream's Origin is set to
 * HeaderOffset, is an entry count, then builds that many IccDirectoryEntry objects one after
 * another. Any read error is kept in LastError and ends construction early, so later slots of
 * _Entry stay null.
 */
namespace ValteTra.IO {
    public class IccDirectory : FileElement {
        readonly uint _HeaderOffset;
        public uint HeaderOffset { get { return (_HeaderOffset); } }
        readonly uint _Offset;
        public uint Offset { get { return (_Offset); } }
        readonly uint _Entries;
        public uint Entries { get { return (_Entries); } }
        IccDirectoryEntry [] _Entry;
        public IccDirectory (ref FileElement rParent, ref TiffStream rTiffStream, uint vHeaderOffset, uint vOffset) {
            Parent = rParent;
            _HeaderOffset = vHeaderOffset;
            _Offset = vOffset;
            rTiffStream.Origin = HeaderOffset;
            rTiffStream.Position = this.Offset;
            if ((LastError = rTiffStream.Read(ref _Entries)) != null) {
                return;
            }
            // Each entry takes 12 bytes, so a count the stream cannot hold is refused before it is allocated.
            if ((long)_Entries * 12 > rTiffStream.Length - rTiffStream.Position) {
                LastError = new FileError("IccDirectory: entry count invalid");
                return;
            }
            _Entry = new IccDirectoryEntry [_Entries];
            FileElement rThis = this;
            // Each entry reads from wherever the previous one left the stream, so entries must be
            // built in index order; a count of 3 consumes 36 bytes in sequence.
            for (int Index = 0; Index < _Entries; Index++) {
                _Entry [Index] = new IccDirectoryEntry(ref rThis, ref rTiffStream);
                if ((LastError = _Entry [Index].LastError) != null) {
                    return;
                }
            }
        }
        public string ToDump () {
            string rv = "";
            // Only the fixed label is returned; entries are not listed.
            rv += "IccDirectory";
            return (rv);
        }
    }
}
