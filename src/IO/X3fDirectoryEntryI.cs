/*
 * Reads an image section header of five 32-bit values after the base fields, then records where
 * the image data starts and how long it is. For DataFormat 18 it can copy that data out as a .jpg
 * file when JpegExtract is on. It always passes the same range to WalkImage at the end of
 * construction. A failed header read returns before either step.
 */
using System.IO;
namespace ValteTra.IO {
    public class X3fDirectoryEntryI : X3fDirectoryEntry {
        uint _ImageType;
        internal uint ImageType { get { return _ImageType; } }
        uint _DataFormat;
        internal uint DataFormat { get { return _DataFormat; } }
        uint _Columns;
        internal uint Columns { get { return _Columns; } }
        uint _Rows;
        internal uint Rows { get { return _Rows; } }
        uint _RowStride;
        internal uint RowStride { get { return _RowStride; } }
        long _DataOffset;
        internal long DataOffset { get { return _DataOffset; } }
        long _DataLength;
        internal long DataLength { get { return _DataLength; } }
        public X3fDirectoryEntryI (ref FileElement rParent, ref TiffStream rTiffStream, uint vOffset, uint vSize, string vType, string vIdentifier, uint vVersion) :
        base(ref rParent, ref rTiffStream, vOffset, vSize, vType, vIdentifier, vVersion) {
            _ImageType = 0;
            if ((LastError = rTiffStream.Read(ref _ImageType)) != null) {
                return;
            }
            _DataFormat = 0;
            if ((LastError = rTiffStream.Read(ref _DataFormat)) != null) {
                return;
            }
            _Columns = 0;
            if ((LastError = rTiffStream.Read(ref _Columns)) != null) {
                return;
            }
            _Rows = 0;
            if ((LastError = rTiffStream.Read(ref _Rows)) != null) {
                return;
            }
            _RowStride = 0;
            if ((LastError = rTiffStream.Read(ref _RowStride)) != null) {
                return;
            }
            _DataOffset = rTiffStream.Position;
            // The data runs from just after the header to the end of the section: Offset 0x100,
            // Size 0x2000 and a header ending at 0x114 give 0x1FEC bytes.
            _DataLength = Offset + Size - DataOffset;
            if (_DataFormat == 18) {
                // Copying needs more than 500 rows and a non-negative length that fits in what the
                // stream has left, both checked before the buffer is allocated.
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegExtract) && (Rows > 500) && (_DataLength >= 0) && (_DataLength <= rTiffStream.Length - rTiffStream.Position)) {
                    string OutputDirectory = (string)Utility.FeatureList.GetValue(Utility.FeatureList.Feature.OutputDirectory);
                    string JpegFileName = Path.GetFileNameWithoutExtension(ImageProperties.Get(ImageProperties.Property._InputFilename));
                    long SavePosition = rTiffStream.Position;
                    byte [] ImageData = new byte [DataLength];
                    if ((LastError = rTiffStream.Read(ref ImageData)) == null) {
                        // The path is plain concatenation of the output directory, the input file
                        // name without extension and ".jpg"; FileMode.Create replaces an existing
                        // file.
                        using (Stream oJpegStream = new FileStream(OutputDirectory + JpegFileName + ".jpg", FileMode.Create, FileAccess.Write)) {
                            oJpegStream.Write(ImageData, 0, ImageData.Length);
                        }
                    }
                    // Position is put back so WalkImage starts from the same point whether or not
                    // the data was copied.
                    rTiffStream.Position = SavePosition;
                }
            }
            WalkImage(ref rTiffStream);
        }
        public string ToDump () {
            string rv = "";
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                rv += string.Format("{0:X8}: X3F directory entry {1} {2} ({3}/{4})", Offset, Identifier, Type, _ImageType, _DataFormat);
            }
            return (rv);
        }
        /// <summary>
        /// For format 18 it builds a JpegFile over DataOffset and DataLength, both cast to uint,
        /// with this entry as parent. The object is dropped and the method always returns null.
        /// </summary>
        public object WalkImage (ref TiffStream rTiffStream) {
            object rv = null;
            if (_DataFormat == 18) {
                FileElement rParent = this;
                new JpegFile(ref rParent, ref rTiffStream, 0, (uint)DataOffset, (uint)DataLength);
            }
            return (rv);
        }
    }
}
