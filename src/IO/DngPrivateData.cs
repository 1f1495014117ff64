/*
 * Reads DNG private data at a given offset. After the "Adobe\0" and "MakN" signatures it builds a
 * nested TIFF header, switches to IBM byte order, checks for "FUJIFILM" and reads a directory with
 * the Fuji tag table. Any signature mismatch jumps to the end, where the saved position and byte
 * order are restored.
 */
using System;
using System.IO;
using static ValteTra.IO.Utility;

namespace ValteTra.IO
{
    public class DngPrivateData : FileElement
    {
        private         UInt32                _HeaderOffset;  // Relative to start of file
        private         UInt32                _IFDOffset;     // Relative to start of namespace
        
        public UInt32  HeaderOffset            { get { return _HeaderOffset;  } private set { _HeaderOffset  = value; } }
        public UInt32  IFDOffset               { get { return _IFDOffset;     } private set { _IFDOffset     = value; } }
        
        public DngPrivateData(ref FileElement rParent, ref TiffStream rTiffStream, ref TiffHeader rTiffHeader, UInt32 vIFDOffset)
        {
            Parent = rParent;

            HeaderOffset = rTiffHeader.HeaderOffset;                    // Relative to start of file
            IFDOffset    = vIFDOffset;

            // Position and byte order are saved so that every exit, including the early jumps,
            // leaves the stream as the caller had it.
            var SavePosition = rTiffStream.Position;
            
            var SaveByteOrder = rTiffStream.ByteOrder;
            rTiffStream.Seek(IFDOffset, SeekOrigin.Begin);

            var nAdobe = new Char[6];
            rTiffStream.Read(ref nAdobe);
            var sAdobe = new String(nAdobe);
            if (sAdobe != "Adobe\0") { goto StopProcessing; }
            
            var nMakerNote = new Char[4];
            rTiffStream.Read(ref nMakerNote);
            var sMakerNote = new String(nMakerNote);
            if (sMakerNote != "MakN")                           { goto StopProcessing; }
            
            var vOffset = 0u;
            rTiffStream.Read(ref vOffset);
            
            // this cannot be passed by ref inside a class, so a local variable carries it, and it
            // is reset before the second call in case the first call replaced it.
            FileElement X = this;
            var MakerNoteTiffHeader = new TiffHeader(ref X, ref rTiffStream, HeaderOffset);
            // Discards any error the nested header parse stored.
            MakerNoteTiffHeader.LastError = null;
            rTiffStream.Seek(-2, SeekOrigin.Current);                       // Sign of '4949' or 'MM'
            rTiffStream.ByteOrder = TiffStream.EnumByteOrder.IBM;
            var nFUJIFILM = new Char[8];
            rTiffStream.Read(ref nFUJIFILM);
            var sFUJIFILM = new String(nFUJIFILM);
            if (sFUJIFILM != "FUJIFILM") { goto StopProcessing; }
            var vFUJIFILM = 0u;
            rTiffStream.Read(ref vFUJIFILM);
            X = this;
            // The directory offset is the current position minus the nested header's offset, e.g.
            // position 0x2020 with header offset 0x0C gives 0x2014.
            var MakerNoteTiffDirectory = new TiffDirectory(ref X, ref rTiffStream, ref MakerNoteTiffHeader, (UInt32)(rTiffStream.Position - MakerNoteTiffHeader.HeaderOffset), ref TiffTagInfo.Fuji);
            
            StopProcessing: ;

            rTiffStream.ByteOrder = SaveByteOrder;
            rTiffStream.Position = SavePosition;
        }
        
        public String ToDump()
        {
            var S = "";

            if (FeatureList.HasFeature(FeatureList.Feature.Metadata))
            {
                        // Returns an empty string unless Metadata is enabled; otherwise shows the
                        // absolute position, e.g. header offset 0x0C and IFD offset 0x1000 print
                        // "0000100C: DngPrivateData".
                        S += String.Format("{0:X8}: DngPrivateData", HeaderOffset + IFDOffset);
            }

            return S;
        }
    }
}
