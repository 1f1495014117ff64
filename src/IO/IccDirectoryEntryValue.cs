/*
 * Reads one ICC tag value. It reads the common tag base, picks a reader by the base's type
 * signature, falls back to the unknown-type reader, and attaches the base and parent to the
 * result.
 */
using System;

namespace ValteTra.IO {
    public class IccDirectoryEntryValue : FileElement {
        #region Create
        static public IccDirectoryEntryValue Create(ref FileElement rParent, ref TiffStream rTiffStream, IccDirectoryEntry.icTagSignature vTagSignature, UInt32 vSize) {
            IccDirectoryEntryValue ret = null;
            // vEnd starts as the tag's absolute end and, once the base is read, becomes the bytes
            // left for the body: size 20 at position 100 with an 8-byte base leaves 12.
            UInt32 vEnd = (uint) (vSize+rTiffStream.Position);
            IccTagInfo.icTagBase vicTagBase = new IccTagInfo.icTagBase(ref rTiffStream);
            vEnd -= (uint)rTiffStream.Position;
            if(vicTagBase.LastError == null) {
                IccTagInfo vicTagInfo = IccTagInfo.Lookup((UInt32) vicTagBase.icTagTypeSignature);
                if (vicTagInfo != null) {
                    ret = vicTagInfo.Proc(ref rTiffStream, vEnd);
                }
                else {
                    ret = IccTagInfo.IccDirectoryUnknown.Create(ref rTiffStream, vEnd);
                }
                if(ret != null) {
                    ret._icTagBase = vicTagBase;
                    ret.Parent = rParent;
                }
            }
            return ret;
        }
        #endregion
        protected IccTagInfo.icTagBase _icTagBase;
    }
}
