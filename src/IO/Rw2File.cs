/*
 * Parses a raw file as a chain of elements, each created with the previous one as parent. The
 * chain is a maker-note header at offset 0 and a TIFF header also at offset 0. Then comes the root
 * directory, decoded with the TiffTagInfo.Panasonic table, and, when the root has an ExifIFD tag,
 * an Exif directory decoded with the TiffTagInfo.Tiff table. Properties are gathered from each
 * directory before an Rw2Data element is built from the root directory. Processing stops at the
 * first element whose LastError is set, and that error is returned.
 */
using System;
using System.IO;

namespace ValteTra.IO
{
    public class Rw2File : FileElement
    {   
        private         TiffStream            _TiffStream;

        public Rw2File(ref Stream rStream)
        {
            _TiffStream = new TiffStream(ref rStream);
        }
        
        public FileError Read()
        {
            MakerNoteHeader oMakerNoteHeader = null;
            
            FileElement X = this;
            oMakerNoteHeader = new MakerNoteHeader(ref X, ref _TiffStream, 0);

            if ((LastError = oMakerNoteHeader.LastError) == null)
            {
                X = oMakerNoteHeader;
                
                var oTiffHeader    = new TiffHeader(ref X, ref _TiffStream, 0);
                if ((LastError = oTiffHeader.LastError) == null)
                {
                    X = oTiffHeader;

                    var oRootDirectory = new TiffDirectory(ref X, ref _TiffStream, ref oTiffHeader, oTiffHeader.IFDOffset, ref TiffTagInfo.Panasonic);
                    if ((LastError = oRootDirectory.LastError) == null)
                    {
                        ImageProperties.Gather(ref oRootDirectory, MakerNoteHeader.MakerNoteEnum.Panasonic);
                        
                        var oExifDirectoryEntry = oRootDirectory.Find(TiffTagInfo.TiffTagEnum.ExifIFD);
                        if (oExifDirectoryEntry != null)
                        {
                            X = oRootDirectory;
                            // The ExifIFD entry's value is the offset of the Exif directory.
                            var vExifOffset = oExifDirectoryEntry.Scalar_UInt32;
                            var oExifDirectory = new TiffDirectory(ref X, ref _TiffStream, ref oTiffHeader, vExifOffset, ref TiffTagInfo.Tiff);
                            // An Exif failure jumps past Rw2Data, so it is built only when every
                            // directory read succeeded.
                            if ((LastError = oExifDirectory.LastError) != null) { goto StopProcessing; }
                            ImageProperties.Gather(ref oExifDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        
                        new Rw2Data(ref _TiffStream, 0, ref oRootDirectory, ref oRootDirectory);
                    }
                }
            }
            StopProcessing: ;
            
            return LastError;
        }

        public void Dump()
        {
            FileElement X = this;

                   WalkTree(ref X, "ToDump");
        }
    }
}
