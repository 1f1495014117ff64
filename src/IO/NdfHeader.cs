/*
 * Checks a fixed-layout header at the current stream position by reading, in order, a
 * four-character signature, a JPEG offset, a second four-character tag and a 16-bit word that must
 * be zero. A failed read or check stores a FileError in LastError and returns at once. Parent is
 * therefore set only when every step passes, and callers must test LastError.
 */
namespace ValteTra.IO {
    public class NdfHeader : FileElement {
        #region Constructors
        public NdfHeader(ref FileElement rParent, ref TiffStream rTiffStream) {
            // The byte order is set before the first read and is never restored, so later readers
            // of the same stream keep it.
            rTiffStream.ByteOrder = TiffStream.EnumByteOrder.MAC;
            {
                char[] va = new char[4];
                if((LastError = rTiffStream.Read(ref va)) != null)
                    return;
                string vs = new string(va);
                if(vs != "NDF0") {
                    LastError= new FileError("NdfHeader signature error");
                    return;
                }
            }
            if((LastError = rTiffStream.Read(ref _JpegOffset)) != null)
                return;
            {
                char[] va = new char[4];
                if((LastError = rTiffStream.Read(ref va)) != null)
                    return;
                string vs = new string(va);
                if(vs != "Exif") {
                    LastError= new FileError("NdfHeader signature error");
                    return;
                }
            }
            ushort vmbz = 0;
            if((LastError = rTiffStream.Read(ref vmbz)) != null)
                return;
            if((int) vmbz != 0) {
                LastError= new FileError("NdfHeader signature error");
                return;
            }
            Parent = rParent;
        }
        #endregion
        #region Properties
        public uint JpegOffset {
            get {
                return _JpegOffset;
            }
        }
        #endregion
        #region Fields
        private ushort _JpegOffset;
        #endregion

        /// <summary>
        /// The dump shows offset zero rather than a stream position, and it is empty unless the
        /// Metadata feature is on.
        /// </summary>
        public string ToDump() {
            string ret = "";
            if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                ret += string.Format("{0:X8}: NDF header"
                  , 0
                );
            }
            return ret;
        }
    }
}
