/*
 * Reads one Phase One flavoured TIFF directory. The shared stream is switched to the header's byte
 * order and positioned at the directory. The entry count, six further bytes and then each entry
 * are read in that order. Entries come from TiffDirectoryEntryPhaseOne.Create with the tag info
 * table passed in, each parented to this directory, and the first failing read or entry sets
 * LastError and stops the loop. The caller's byte order is restored on exit, while Origin and
 * Position are left as the reads leave them.
 */
using System;
using System.IO;

namespace ValteTra
{
    namespace IO
    {
        /// <summary>
        /// Tiff directories are linked lists, i.e. all the way down to zeros if not set next pointers.
        /// If the next directory is zero it is the end of the list.
        /// This TIFF "flavor" looks to contain raw-camera-maker (Phase One Photo) specific tags not covered by
        /// the public TiffTagInfo[] rTiffTagInfo that TIFF readers are passed when created.
        /// </summary>
        public class TiffDirectoryPhaseOne : TiffDirectory
        {
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="rTiffStream"></param>
            public TiffDirectoryPhaseOne(ref FileElement rParent,
                ref TiffStream rTiffStream, ref TiffHeader rTiffHeader, uint vIFDOffset, ref TiffTagInfo[] rTiffTagInfo)
            {
                this.Parent = rParent;
                FileElement rFileElement = this;
                this.HeaderOffset = rTiffHeader.HeaderOffset;
                this.IFDOffset = vIFDOffset;
                //
                // Save off current flavor.
                TiffStream.EnumByteOrder rSaveTiffStreamByteOrder = rTiffStream.ByteOrder;
                // All following Reads use this flavor.
                rTiffStream.ByteOrder = rTiffHeader.ByteOrder;
                // Origin and Position are set before any read. The directory offset is applied
                // after the origin has been moved to the header offset.
                rTiffStream.Origin = this.HeaderOffset;
                rTiffStream.Position = (long)this.IFDOffset;
                //
                ushort readUShort = 0;
                // The directory begins with a ushort entry count. A count above 255, such as 300,
                // is reported as an invalid directory, and nothing more is read.
                if ((LastError = rTiffStream.Read(ref readUShort)) != null)
                    ;
                else if (readUShort > 255)
                {
                    LastError = new FileError("Error: invalid TIFF directory.");
                }
                else
                {
                    this.Entries = readUShort;
                    // The array is sized from the count. Slots after a failing entry stay null,
                    // because the loop breaks at the first entry with LastError set.
                    this._TiffDirectoryEntry = new TiffDirectoryEntry[this.Entries];
                    byte[] bytes = new byte[6];
                    // Read the six bytes following the entry count.
                    if ((LastError = rTiffStream.Read(ref bytes)) != null)
                        ;
                    else
                    {
                        //
                        // Read tags.
                        //
                        for (ushort entry = 0; entry < this.Entries; entry++)
                        {
                            // Create reads from the current stream position, so each entry starts
                            // where the previous one left the stream. Entries must therefore be
                            // read in this order.
                            this._TiffDirectoryEntry[entry] = TiffDirectoryEntryPhaseOne.Create(ref rFileElement, ref rTiffStream, ref rTiffTagInfo);
                            if ((LastError = this._TiffDirectoryEntry[entry].LastError) != null)
                                break;
                        }
                    }
                }
                // Restore.
                rTiffStream.ByteOrder = rSaveTiffStreamByteOrder;
            }
       }
    }
}
