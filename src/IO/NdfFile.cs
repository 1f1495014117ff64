/*
 * Wraps a stream as a TiffStream and reads an NDF container. The container is a header, then a
 * TIFF structure parented to that header, then JPEG data running from the header's JPEG offset to
 * the end of the stream. Dump walks the resulting element tree.
 */
using System.IO;

namespace ValteTra
{
    namespace IO
    {
        public class NdfFile : FileElement
        {
            private TiffStream _TiffStream;

            /// <summary>
            /// Open file.
            /// </summary>
            /// <param name="rStream"></param>
            public NdfFile(ref Stream rStream)
            {
                _TiffStream = new TiffStream(ref rStream);
            }
            /// <summary>
            /// Read and validate TIFF filetype.
            /// </summary>
            public FileError Read()
            {
                NdfHeader rNdfHeader = null;
                FileElement rFileElement = this;
                // The header is parented to this file, and both the TIFF and JPEG elements are
                // parented to the header. The tree walk in Dump therefore reaches them through it.
                rNdfHeader = new NdfHeader(ref rFileElement, ref this._TiffStream);
                if (rNdfHeader.LastError == null)
                {
                    FileElement parent = rNdfHeader;
                    TiffFile rTiffFile = new TiffFile(ref parent,
                        ref this._TiffStream, false);
                    // After the TIFF read, a JpegFile is created over the rest of the stream. For
                    // example, a 50,000-byte stream with JpegOffset 30,000 gives a length of
                    // 20,000 bytes.
                    rTiffFile.Read();
                    //
                    new JpegFile(ref parent,
                        ref _TiffStream,
                        4,
                        rNdfHeader.JpegOffset,
                        (uint)(this._TiffStream.Length - rNdfHeader.JpegOffset));
                }
                return this.LastError;
            }

            /// <summary>
            /// Recurse through file structure dumping each item.
            /// </summary>
            public void Dump()
            {
                FileElement thisFileElement = this;
                // The member name ToDump is handed to WalkTree as the action to apply to each
                // element, starting from this file.
                WalkTree(ref thisFileElement, "ToDump");
            }
        }
    }
}
