/*
 * Decodes a property-list section. After the common header it reads the property count, a format
 * value, a total character count and the number of 16-bit characters to read. Next comes a table
 * of name/value offset pairs, followed by a shared pool of characters. The constructor reads the
 * pool first by skipping over the table, then returns to the table and builds one X3fPropertyEntry
 * per pair by cutting zero-terminated strings from the pool. Any read error stops parsing and is
 * kept in LastError, so PropertyEntryList may be null or only partly filled.
 */
using System.IO;

namespace ValteTra.IO {
    public class X3fDirectoryEntryP : X3fDirectoryEntry {
        uint _Properties;
        public uint Properties { get { return _Properties; } }
        X3fPropertyEntry [] _PropertyEntryList;
        public X3fPropertyEntry [] PropertyEntryList { get { return _PropertyEntryList; } }
        public X3fDirectoryEntryP (ref FileElement rParent, ref TiffStream rTiffStream, uint vOffset, uint vSize, string vType, string vIdentifier, uint vVersion) :
        base(ref rParent, ref rTiffStream, vOffset, vSize, vType, vIdentifier, vVersion) {
            if ((LastError = rTiffStream.Read(ref _Properties)) != null) {
                return;
            }
            uint Format = 0;
            if ((LastError = rTiffStream.Read(ref Format)) != null) {
                return;
            }
            uint TotalCharacters = 0;
            if ((LastError = rTiffStream.Read(ref TotalCharacters)) != null) {
                return;
            }
            uint CharactersToRead = 0;
            if ((LastError = rTiffStream.Read(ref CharactersToRead)) != null) {
                return;
            }
            // This check makes sure the table (8 bytes per property) and the pool (2 bytes per
            // character) both fit in the rest of the stream before anything is allocated. The long
            // casts keep the products from overflowing. For example, 10 properties and 100
            // characters need 80 + 200 = 280 bytes.
            if ((long)_Properties * 2 * 4 + (long)CharactersToRead * 2 > rTiffStream.Length - rTiffStream.Position) {
                LastError = new FileError("X3fDirectoryEntryP: property data exceeds stream");
                return;
            }
            ushort [] PropertyCharacter = new ushort [CharactersToRead];
            long SavePosition = rTiffStream.Position;
            // The seek skips the whole offset table, 4 bytes for each of the two offsets per
            // property, so the next read lands on the character pool.
            rTiffStream.Seek(_Properties * 2 * 4, SeekOrigin.Current);
            if ((LastError = rTiffStream.Read(ref PropertyCharacter)) != null) {
                return;
            }
            // Going back to the start of the table lets the loop read the offset pairs in order.
            rTiffStream.Position = SavePosition;
            _PropertyEntryList = new X3fPropertyEntry [_Properties];
            for (int PropertyIndex = 0; PropertyIndex < _Properties; PropertyIndex++) {
                uint NameLocation = 0;
                if ((LastError = rTiffStream.Read(ref NameLocation)) != null) {
                    return;
                }
                // The scan runs from the offset to the first zero or the end of the pool, and the
                // string is everything in between. For example, NameLocation 5 with a zero at 9
                // gives four characters (indices 5 to 8). An offset at or past the end of the pool
                // gives an empty string.
                uint Index = NameLocation;
                while (Index < PropertyCharacter.Length && PropertyCharacter [Index] != 0) {
                    Index++;
                }
                char [] PropertyName = new char [Index - NameLocation];
                for (uint i = 0; i < PropertyName.Length; i++) {
                    // Each 16-bit pool unit becomes one char as it stands.
                    PropertyName [i] = (char)PropertyCharacter [NameLocation + i];
                }
                string NameString = new string(PropertyName);
                uint ValueLocation = 0;
                if ((LastError = rTiffStream.Read(ref ValueLocation)) != null) {
                    return;
                }
                Index = ValueLocation;
                while (Index < PropertyCharacter.Length && PropertyCharacter [Index] != 0) {
                    Index++;
                }
                char [] PropertyValue = new char [Index - ValueLocation];
                for (uint i = 0; i < PropertyValue.Length; i++) {
                    PropertyValue [i] = (char)PropertyCharacter [ValueLocation + i];
                }
                string ValueString = new string(PropertyValue);
                // Each entry is given the section's parent as its Parent, not this directory
                // entry.
                _PropertyEntryList [PropertyIndex] = new X3fPropertyEntry(ref rParent, NameString, ValueString);
            }
        }
        public string ToDump () {
            string rv = "";
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                rv += string.Format("{0:X8}: X3F directory entry {1} {2}", Offset, Identifier, Type) + "\r\n";
            }
            return (rv);
        }
    }
    /// <summary>
    /// Holds one decoded name/value pair. ToDump prints the pair separated by a tab, but only when
    /// metadata output is enabled.
    /// </summary>
    public class X3fPropertyEntry : FileElement {
        string _Name;
        public string Name { get { return (_Name); } private set { _Name = value; } }
        string _Value;
        public string Value { get { return (_Value); } private set { _Value = value; } }
        public X3fPropertyEntry (ref FileElement rParent, string vName, string vValue) {
            Parent = rParent;
            Name = vName;
            Value = vValue;
        }
        public string ToDump () {
            string rv = "";
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                rv += string.Format("{0}\t{1}", Name, Value) + "\r\n";
            }
            return (rv);
        }
    }
}
