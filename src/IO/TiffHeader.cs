/*
 * Reads a TIFF header from a TiffStream. The constructor rebases the stream origin, reads the
 * two-byte byte-order mark and switches the stream to that order. It then reads the 16-bit
 * signature and the 32-bit offset of the first IFD. A failed read or a bad mark is stored in
 * LastError and ends the constructor early, with Parent still unset. ToDump prints the header
 * offset only when metadata output is enabled.
 */
using System;

namespace ValteTra.IO {
    public class TiffHeader : FileElement {
        uint _HeaderOffset;
        public uint HeaderOffset { get { return (_HeaderOffset); } private set { _HeaderOffset = value; } }
        TiffStream.EnumByteOrder _ByteOrder;
        public TiffStream.EnumByteOrder ByteOrder { get { return (_ByteOrder); } private set { _ByteOrder = value; } }
        uint _IFDOffset;
        public uint IFDOffset { get { return (_IFDOffset); } }
        public TiffHeader (ref FileElement rParent, ref TiffStream rTiffStream, uint vOrigin = 0) {
            // HeaderOffset is the absolute position (Origin + Position) measured from vOrigin; for
            // example Origin 0x100, Position 0x20 and vOrigin 0x80 give 0xA0.
            HeaderOffset = (uint)((rTiffStream.Origin + rTiffStream.Position) - vOrigin);
            rTiffStream.Origin = vOrigin;
            rTiffStream.Position = _HeaderOffset;
            char [] ID = new char [2];
            if ((LastError = rTiffStream.Read(ref ID)) != null) {
                return;
            }
            // Both mark bytes must match, so only "II" or "MM" pass this test and the next one.
            if (ID [0] != ID [1]) {
                LastError = new FileError("TiffHeader: ByteOrder invalid");
                return;
            }
            if (ID [0] == 'I') {
                ByteOrder = TiffStream.EnumByteOrder.IBM;
            } else if (ID [0] == 'M') {
                ByteOrder = TiffStream.EnumByteOrder.MAC;
            } else {
                LastError = new FileError("TiffHeader: ByteOrder invalid");
                return;
            }
            // The stream's byte order has to be set before any multi-byte read, so that the
            // signature and IFD offset decode in the file's order.
            rTiffStream.ByteOrder = ByteOrder;
            UInt16 OrderSignature = 0;
            if ((LastError = rTiffStream.Read(ref OrderSignature)) != null) {
                return;
            }
            if ((LastError = rTiffStream.Read(ref _IFDOffset)) != null) {
                return;
            }
            Parent = rParent;
        }
        public string ToDump () {
            string rv = "";
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) {
                rv += string.Format("{0:X8}: TIFF header", HeaderOffset);
            }
            return (rv);
        }
    }
}
