/*
 * Reads a TIFF-structured image file into a tree of FileElement nodes that all share one
 * TiffStream. Read finds the main TiffHeader, optionally scanning in 0x1000-byte steps past
 * leading junk, then builds the main IFD and follows pointer tags to private data, the Exif IFD
 * and its maker note, the interoperability and GPS IFDs, the next IFD and any SubIFDs, passing
 * several of these directories to ImageProperties.Gather. WalkImage on image-bearing directories
 * returns objects; PefData frames among them are collected and, when exactly four arrive, averaged
 * into the first, and optional features write embedded JPEG streams to disk. Every read uses the
 * TiffStream's shared Origin and Position, so any side trip saves and restores both, and a failing
 * step stores its error in LastError and jumps to the single exit that returns it.
 */
using System;
using System.IO;

namespace ValteTra.IO
{
    /// <summary>
    /// A Tiff file is a tree starting with a TiffStream
    /// </summary>
    public class TiffFile : FileElement
    {
        /// <summary>
        /// The stream that every header and directory built by Read reads through; its Origin and
        /// Position are shared state for the whole parse.
        /// </summary>
        private TiffStream _TiffStream;
        /// <summary>
        /// When true, Read skips the maker-note thumbnail directory and the scan-IFD entry count.
        /// </summary>
        private Boolean _Nested;
        protected Boolean Nested { get { return (_Nested); } }

        /// <summary>
        /// Wraps the caller's raw Stream in a new TiffStream; Parent is not assigned here.
        /// </summary>
        public TiffFile(ref Stream rStream, Boolean vNested)
        {
            _TiffStream = new TiffStream(ref rStream);
            _Nested = vNested;
        }
        /// <summary>
        /// Used when a TIFF lives inside another element: the caller's TiffStream is reused rather
        /// than wrapped again, and the new node is attached under rParent.
        /// </summary>
        public TiffFile(ref FileElement rParent, ref TiffStream rTiffStream, Boolean vNested)
        {
            Parent = rParent;
            _TiffStream = rTiffStream;
            _Nested = vNested;
        }

        /// <summary>
        /// A class instance cannot pass this by ref, so the root is first placed in a FileElement
        /// local.
        /// </summary>
        public void Dump()
        {
            FileElement Element = this;
            // The walk starts here, so it reaches the headers and directories that Read created
            // with this element, or with one of its descendants, as Parent.
            WalkTree(ref Element, "ToDump");
        } // TiffFile.Dump()

        /// <summary>
        /// Returns null on success or the FileError of the first failing step; each stage copies
        /// its object's LastError into this.LastError before testing it, so the value returned is
        /// always the most recent assignment.
        /// </summary>
        public FileError Read()
        {
            // Reused by both JPEG extraction sites and sized to the stored length each time.
            Byte[] Buffer;
            // Only used to pre-fill the SubIFD array.
            Int32 Index;
            TiffHeader rMainHeader = null;
            // Constructors take their parent by ref, so a FileElement-typed local is needed; it
            // starts as this and becomes the main header once that is found.
            FileElement Parent = this;

            // Some raw files have garbage with embedded TIFF signature at head of file.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_Corrupt))
            {
                // Each attempt moves Origin to the next 0x1000 boundary and reads a header at
                // relative position 0. If the signature sits at 0x3000, attempts at 0, 0x1000 and
                // 0x2000 fail, the fourth succeeds, and Origin stays at 0x3000, so every later
                // offset is relative to it. A zero-length stream runs no attempts and leaves
                // rMainHeader null.
                for (long Origin = 0; Origin < _TiffStream.Length; Origin += 0x1000)
                {
                    _TiffStream.Origin = Origin;
                    _TiffStream.Position = 0;
                    rMainHeader = new TiffHeader(ref Parent, ref _TiffStream, 0);
                    if ((LastError = rMainHeader.LastError) == null)
                    {
                        break;
                    }
                }
                // A failed scan is detected by the last header read failing (or none being made).
                if (rMainHeader == null || rMainHeader.LastError != null)
                {
                    // This replaces the error from the last failed attempt with one general
                    // message.
                    LastError = new FileError("Could not locate a TiffHeader");
                    goto TiffFile_Read_Exit;
                }
            }
            else
            {
                // Without the scanning feature, the header must sit at position 0 of the stream's
                // current Origin.
                rMainHeader = new TiffHeader(ref Parent, ref _TiffStream, 0);
                if ((LastError = rMainHeader.LastError) != null)
                {
                    goto TiffFile_Read_Exit;
                }
            }

            // Every directory created from here on with Parent hangs under the main header rather
            // than directly under this file.
            Parent = rMainHeader;
            // The main IFD is located by the header's IFDOffset and decoded with the standard TIFF
            // tag table.
            TiffDirectory rMainDirectory = new TiffDirectory(ref Parent, ref _TiffStream, ref rMainHeader, rMainHeader.IFDOffset, ref TiffTagInfo.Tiff);
            // Gather runs before the directory's error is checked, so properties are gathered even
            // from a directory that then ends the read.
            ValteTra.IO.ImageProperties.Gather(ref rMainDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);

            if ((LastError = rMainDirectory.LastError) != null)
            {
                goto TiffFile_Read_Exit;
            }

            // Digital Negative (.DNG) files may carry private data
            TiffDirectoryEntry tRawFileIFD = rMainDirectory.Find(TiffTagInfo.TiffTagEnum.DngPrivateData);
            if (tRawFileIFD != null)
            {
                // The tag's ValueOrOffset is taken as the start of the private block.
                UInt32 RawFileIFDOffset = tRawFileIFD.ValueOrOffset;
                DngPrivateData DngPrivatedata = new DngPrivateData(ref Parent, ref _TiffStream, ref rMainHeader, RawFileIFDOffset);
                if ((LastError = DngPrivatedata.LastError) != null)
                {
                    goto TiffFile_Read_Exit;
                }
            }

            // Look for the ExifIFD.  The Nikon MakerNotes contains the offset to the
            // preview JPG file(s).
            TiffDirectory rSubDirectory = null;
            TiffDirectoryEntry ExifIFD = rMainDirectory.Find(TiffTagInfo.TiffTagEnum.ExifIFD);
            if (ExifIFD != null)
            {
                // The Exif IFD tag's scalar value is the directory's offset relative to the main
                // header.
                UInt32 ExifIFDOffset = ExifIFD.Scalar_UInt32;

                // Decoded with the same header as the main IFD, so it inherits that header's byte
                // order.
                TiffDirectory rExifDirectory = new TiffDirectory(ref Parent, ref _TiffStream, ref rMainHeader, ExifIFDOffset, ref TiffTagInfo.Tiff);
                if ((LastError=rExifDirectory.LastError)!=null)
                {
                    goto TiffFile_Read_Exit;
                }
                // The ExifIFD does not record byte order (endianness).  According to the Exif spec
                // (http://www.exif.org/Exif2-2.PDF), the byte order must match the main header tag,
                // hence, the inherit our tag info from the Parent.
                ValteTra.IO.ImageProperties.Gather(ref rExifDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                // ExifIFD is reused as a scratch variable for each tag lookup that follows.
                ExifIFD = rExifDirectory.Find(TiffTagInfo.TiffTagEnum.MakerNote);
                if (ExifIFD != null)
                {
                    // The MakerNoteHeader is given an absolute file position: Origin plus the
                    // tag's offset. With Origin 0x1000 and ValueOrOffset 0x200 it reads at 0x1200.
                    // Several branches below take their directory start from the stream Position
                    // that this constructor leaves behind, so nothing may move the stream between
                    // here and those branches.
                    MakerNoteHeader rMakerNoteHeader = new MakerNoteHeader(ref Parent, ref _TiffStream, (UInt32)(_TiffStream.Origin + (long)ExifIFD.ValueOrOffset));

                    if ((LastError = rMakerNoteHeader.LastError) == null)
                    {
                        // Only this branch uses a MakerNoteDirectory and may read a second
                        // TIFF-like header of its own; the later branches build ordinary
                        // TiffDirectory objects.
                        if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.Nikon)
                        {
                            MakerNoteDirectory rMakerNoteDirectory = null;

                            TiffHeader rSubHeader = null;
                            UInt32 SubOffset;
                            // In every case of a Nikon Maker Note I can find, the version number comes after "Nikon",
                            // then pad bytes, then a Tiff-like header, complete with signature.
                            if (rMakerNoteHeader.Version != "")
                            {
                                // With a version present, a nested TIFF header is read, and its
                                // IFDOffset becomes the directory start, relative to that header.
                                rSubHeader = new TiffHeader(ref Parent, ref _TiffStream, 0);
                                if ((LastError = rSubHeader.LastError) != null)
                                {
                                    goto TiffFile_Read_Exit;
                                }
                                // SubOffset is relative to rSubHeader, whichever header that turns
                                // out to be.
                                SubOffset = rSubHeader.IFDOffset;
                            }
                            else
                            {
                                // Without a version, the main header's byte order is reused and
                                // the directory is taken to start at the current stream position.
                                rSubHeader = rMainHeader;
                                SubOffset = (UInt32)_TiffStream.Position;
                            }
                            // Typed as FileElement because the constructor takes its parent by
                            // ref, which requires an exact type match.
                            FileElement MakerNoteParent = rSubHeader;
                            rMakerNoteDirectory = new MakerNoteDirectory(ref MakerNoteParent, ref _TiffStream, ref rSubHeader, SubOffset, ref TiffTagInfo.Nikon);
                            // rSubDirectory is set before the error check, so even a failed
                            // directory is the one later WalkImage calls receive.
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            // Gather takes a TiffDirectory by ref; a MakerNoteDirectory variable
                            // cannot be passed there, so a TiffDirectory-typed copy is made.
                            TiffDirectory rGatherDirectory = rSubDirectory;
                            ValteTra.IO.ImageProperties.Gather(ref rGatherDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);

                            rSubDirectory = rMakerNoteDirectory;
                            // The thumbnail IFD offset is read from the maker-note directory but
                            // resolved against rSubHeader below.
                            ExifIFD = rMakerNoteDirectory.Find(TiffTagInfo.NikonTagEnum.ThumbnailIFDOffset);
                            if (ExifIFD != null && !this.Nested)
                            {
                                ExifIFDOffset = ExifIFD.Scalar_UInt32;

                                // Decoded with the standard TIFF table; this directory describes
                                // the thumbnail image.
                                TiffDirectory ThumbnailDirectory = new TiffDirectory(ref Parent, ref _TiffStream, ref rSubHeader, ExifIFDOffset, ref TiffTagInfo.Tiff);
                                if ((LastError = ThumbnailDirectory.LastError) != null)
                                {
                                    goto TiffFile_Read_Exit;
                                }
                                // WalkImage takes this argument by ref, so a separate local keeps
                                // rMakerNoteDirectory's own variable unchanged.
                                TiffDirectory ThumbnailSubDirectory = rMakerNoteDirectory;
                                Object ThumbnailRawFile = ThumbnailDirectory.WalkImage(ref _TiffStream, rSubHeader.HeaderOffset, ref ThumbnailSubDirectory);
                                if (ThumbnailRawFile == null)
                                {
                                    Console.WriteLine("Warning: unsupported image format: MakerNote.ThumbnailIFDOffset");
                                    // LastError is null at this point, so Read returns success
                                    // while skipping every step that follows, including GPS, the
                                    // next IFD, SubIFDs and frame averaging.
                                    goto TiffFile_Read_Exit;
                                }
                                else
                                {
                                    if (ValteTra.IO.Utility.FeatureList.HasFeature(ValteTra.IO.Utility.FeatureList.Feature.JpegExtractThumbnail))
                                    {
                                        ExifIFD = ThumbnailDirectory.Find(TiffTagInfo.TiffTagEnum.JPEGInterchangeFormat);
                                        // A missing offset or length tag yields 0, which the
                                        // bounds test below rejects.
                                        UInt32 Offset = (ExifIFD != null ? ExifIFD.Scalar_UInt32 : 0);
                                        ExifIFD = ThumbnailDirectory.Find(TiffTagInfo.TiffTagEnum.JPEGInterchangeFormatLength);
                                        UInt32 Length = (ExifIFD != null ? ExifIFD.Scalar_UInt32 : 0);

                                        // The end of the JPEG, HeaderOffset + Offset + Length, is
                                        // computed in Int64 so that UInt32 values cannot wrap. For
                                        // example, 0x100 + 0x2000 + 0x800 = 0x2900 must not exceed
                                        // the stream length.
                                        if (Offset != 0 && Length != 0 && (Int64)rSubHeader.HeaderOffset + (Int64)Offset + (Int64)Length <= (Int64)_TiffStream.Length)
                                        {
                                            // The directory string is joined directly to the file
                                            // name, so it needs its own trailing separator.
                                            String OutputDirectory = (String)(ValteTra.IO.Utility.FeatureList.GetValue(ValteTra.IO.Utility.FeatureList.Feature.OutputDirectory));
                                            String OutputFilename = Path.GetFileNameWithoutExtension(ValteTra.IO.ImageProperties.Get(ValteTra.IO.ImageProperties.Property._InputFilename));
                                            // Origin and Position are saved so that the reads that
                                            // follow resume exactly where the maker-note parse
                                            // left the stream.
                                            Int64 OldOrigin = _TiffStream.Origin;
                                            Int64 OldPosition = _TiffStream.Position;
                                            // Moving Origin to the sub-header makes Offset, which
                                            // is relative to that header, usable directly as a
                                            // Position.
                                            _TiffStream.Origin = rSubHeader.HeaderOffset;
                                            _TiffStream.Position = Offset;
                                            Buffer = new Byte[Length];
                                            // If the read fails, no file is written, but LastError
                                            // keeps the failure until a later step assigns it
                                            // again.
                                            if ((LastError = _TiffStream.Read(ref Buffer)) == null)
                                            {
                                                // FileMode.Create overwrites, so a JPEG extracted
                                                // later in the SubIFD loop under the same name
                                                // replaces this one.
                                                using (Stream tStream = new FileStream(OutputDirectory + OutputFilename + ".jpg", FileMode.Create, FileAccess.Write))
                                                {
                                                    tStream.Write(Buffer, 0, Buffer.Length);
                                                }
                                            }
                                            // Restored whether or not the read succeeded.
                                            _TiffStream.Origin = OldOrigin;
                                            _TiffStream.Position = OldPosition;
                                        }
                                    }
                                }
                            }
                            ExifIFD = rMakerNoteDirectory.Find(TiffTagInfo.NikonTagEnum.NikonScanIFD);
                            if (ExifIFD != null && !this.Nested)
                            {
                                Int64 OldOrigin = _TiffStream.Origin;
                                Int64 OldPosition = _TiffStream.Position;
                                // The scan IFD offset is relative to the maker-note directory's
                                // own HeaderOffset.
                                _TiffStream.Origin = rMakerNoteDirectory.HeaderOffset;
                                _TiffStream.Position = ExifIFD.Scalar_UInt32;
                                UInt16 cEntries = 0;
                                // Only the leading 16-bit entry count is read; it is printed when
                                // nonzero, and the entries themselves are not parsed.
                                _TiffStream.Read(ref cEntries);
                                if (cEntries > 0)
                                {
                                    Console.WriteLine("Nikon Scan IFD entries = " + cEntries.ToString());
                                }
                                // Restores the stream so the interoperability lookup below reads
                                // from the original location.
                                _TiffStream.Origin = OldOrigin;
                                _TiffStream.Position = OldPosition;
                            }
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.Canon)
                        {
                            TiffDirectory rMakerNoteDirectory = null;

                            // I don't believe Canon ever has a Tiff-like wrapper
                            TiffHeader rSubHeader = rMainHeader;
                            // The directory start is the stream position converted into an offset
                            // relative to the main header, minus 6. With HeaderOffset 0 and
                            // Position 0x1234, SubOffset becomes 0x122E.
                            UInt32 SubOffset = (UInt32)(_TiffStream.Position - rSubHeader.HeaderOffset) - 6;
                            FileElement MakerNoteParent = rSubHeader;
                            // This branch and the similar ones below each choose their own tag
                            // table, which decides how the entries are named and decoded.
                            rMakerNoteDirectory = new TiffDirectory(ref MakerNoteParent, ref _TiffStream, ref rSubHeader, SubOffset, ref TiffTagInfo.Canon);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.Sigma)
                        {
                            TiffDirectory rMakerNoteDirectory = null;

                            // I don't believe Sigma ever has a Tiff-like wrapper
                            TiffHeader rSubHeader = rMainHeader;
                            // Here the offset is simply Position minus HeaderOffset, with no
                            // further adjustment. With HeaderOffset 0x10 and Position 0x400 it is
                            // 0x3F0.
                            UInt32 SubOffset = (UInt32)(_TiffStream.Position - rSubHeader.HeaderOffset);
                            FileElement MakerNoteParent = rSubHeader;
                            rMakerNoteDirectory = new TiffDirectory(ref MakerNoteParent, ref _TiffStream, ref rSubHeader, SubOffset, ref TiffTagInfo.Sigma);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.FujiFilm)
                        {
                            TiffDirectory rMakerNoteDirectory = null;

                            // I don't believe Fuji ever has a Tiff-like wrapper
                            TiffHeader rSubHeader = rMainHeader;
                            UInt32 SubOffset = (UInt32)(_TiffStream.Position - rSubHeader.HeaderOffset);
                            FileElement MakerNoteParent = rSubHeader;
                            rMakerNoteDirectory = new TiffDirectory(ref MakerNoteParent, ref _TiffStream, ref rSubHeader, SubOffset, ref TiffTagInfo.Fuji);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.Leica)
                        {
                            TiffDirectory rMakerNoteDirectory = null;

                            // I don't believe Leica ever has a Tiff-like wrapper
                            TiffHeader rSubHeader = rMainHeader;
                            UInt32 SubOffset = (UInt32)(_TiffStream.Position - rSubHeader.HeaderOffset);
                            FileElement MakerNoteParent = rSubHeader;
                            rMakerNoteDirectory = new TiffDirectory(ref MakerNoteParent, ref _TiffStream, ref rSubHeader, SubOffset, ref TiffTagInfo.Leica);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.Pentax)
                        {
                            TiffDirectory rMakerNoteDirectory = null;
                            // Devious!  The Pentax directory embedded in the Maker Note uses the HeaderOffset of the adjacent
                            // Exif IFD as the Zero address.  Need a tiff-like header so that TiffDictionary.WalkImage works correctly. 
                            // First two bytes determine endian-ness.
                            UInt32 SubOffset = 10;
                            // A fixed SubOffset of 10 puts the byte-order header at 8, and the
                            // directory at 10 is resolved against that header, not the main one.
                            TiffHeader cSubtiffHeader = new TiffHeader(ref Parent, ref _TiffStream, SubOffset - 2); // The last ushort does not count.
                            if ((LastError = cSubtiffHeader.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            FileElement MakerNoteParent = cSubtiffHeader;
                            rMakerNoteDirectory = new TiffDirectory(ref MakerNoteParent, ref _TiffStream, ref cSubtiffHeader, SubOffset, ref TiffTagInfo.Pentax);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.PentaxAOC)
                        {
                            TiffDirectory rMakerNoteDirectory = null;
                            // The header is read at the current stream Position and the directory
                            // starts two bytes later. With Position 0x300, the header is at 0x300
                            // and the directory at 0x302.
                            UInt32 SubOffset = (UInt32)(_TiffStream.Position) + 2;
                            TiffHeader cSubtiffHeader = new TiffHeader(ref Parent, ref _TiffStream, SubOffset - 2); // The last ushort does not count.
                            if ((LastError = cSubtiffHeader.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            FileElement MakerNoteParent = cSubtiffHeader;
                            rMakerNoteDirectory = new TiffDirectory(ref MakerNoteParent, ref _TiffStream, ref cSubtiffHeader, SubOffset, ref TiffTagInfo.Pentax);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.PhaseOne)
                        {
                            TiffDirectory rMakerNoteDirectory = null;

                            // I don't believe PhaseOne ever has a Tiff-like wrapper
                            TiffHeader rSubHeader = rMainHeader;
                            UInt32 SubOffset = (UInt32)(_TiffStream.Position - rSubHeader.HeaderOffset);
                            FileElement MakerNoteParent = rSubHeader;
                            // This branch uses a dedicated TiffDirectory subclass for its entries
                            // instead of the base class.
                            rMakerNoteDirectory = new TiffDirectoryPhaseOne(ref MakerNoteParent, ref _TiffStream, ref rSubHeader, SubOffset, ref TiffTagInfo.PhaseOne);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.Ricoh)
                        {
                            TiffDirectory rMakerNoteDirectory = null;

                            // I don't believe Ricoh ever has a Tiff-like wrapper
                            TiffHeader rSubHeader = rMainHeader;
                            UInt32 SubOffset = (UInt32)(_TiffStream.Position - rSubHeader.HeaderOffset);
                            FileElement MakerNoteParent = rSubHeader;
                            rMakerNoteDirectory = new TiffDirectory(ref MakerNoteParent, ref _TiffStream, ref rSubHeader, SubOffset, ref TiffTagInfo.Ricoh);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                        else if (rMakerNoteHeader.MakerNote == MakerNoteHeader.MakerNoteEnum.Sony)
                        {
                            TiffDirectory rMakerNoteDirectory = null;

                            // I don't believe Sony ever has a Tiff-like wrapper
                            TiffHeader rSubHeader = rMainHeader;
                            UInt32 SubOffset = (UInt32)(_TiffStream.Position - rSubHeader.HeaderOffset);
                            FileElement MakerNoteParent = rSubHeader;
                            rMakerNoteDirectory = new TiffDirectory(ref MakerNoteParent, ref _TiffStream, ref rSubHeader, SubOffset, ref TiffTagInfo.Sony);
                            if ((LastError = rMakerNoteDirectory.LastError) != null)
                            {
                                goto TiffFile_Read_Exit;
                            }
                            // Decryption runs on the decoded directory before Gather, so the
                            // properties gathered come from the decrypted values.
                            rMakerNoteDirectory.SonyDecrypt();
                            rSubDirectory = rMakerNoteDirectory; // So, one will be dumped
                            ValteTra.IO.ImageProperties.Gather(ref rMakerNoteDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
                        }
                    }
                    else if (LastError.Error != "Unknown MakerNote signature")
                    {
                        goto TiffFile_Read_Exit;
                    }
                }
                // Tag InteroperabilityIFDPointer(40965) Has directory of decoding indicators
                ExifIFD = rExifDirectory.Find(TiffTagInfo.TiffTagEnum.InteroperabilityIFDPointer);
                if (ExifIFD != null)
                {
                    // ExifIFDOffset is reused for the interoperability IFD offset.
                    ExifIFDOffset = ExifIFD.Scalar_UInt32;

                    // Resolved against the main header, like the Exif IFD that points to it.
                    TiffDirectory rInteroperabilityDirectory = new TiffDirectory(ref Parent, ref _TiffStream, ref rMainHeader, ExifIFDOffset, ref TiffTagInfo.Interoperability);
                    if ((LastError = rInteroperabilityDirectory.LastError) != null)
                    {
                        goto TiffFile_Read_Exit;
                    }
                }
            }

            // Other common Exif Tags... Tag GPSInfoIFD(34853) Has Global positioning system
            // http://www.exif.org/Exif2-2.PDF   (Page 45)
            ExifIFD = rMainDirectory.Find(TiffTagInfo.TiffTagEnum.GPSInfoIFD);
            // The GPS pointer is looked up in the main IFD, not in the Exif IFD, and it runs
            // whether or not an Exif IFD exists.
            if (ExifIFD != null)
            {
                UInt32 GPSIFDOffset = ExifIFD.Scalar_UInt32;

                TiffDirectory rGPSDirectory = new TiffDirectory(ref Parent, ref _TiffStream, ref rMainHeader, GPSIFDOffset, ref TiffTagInfo.GPS);
                if ((LastError = rGPSDirectory.LastError) != null)
                {
                    goto TiffFile_Read_Exit;
                }
                ValteTra.IO.ImageProperties.Gather(ref rGPSDirectory, MakerNoteHeader.MakerNoteEnum.Unknown);
            }

            // A nonzero NextIFDOffset chains a second top-level IFD. Its WalkImage result is
            // discarded and it is not gathered.
            if (rMainDirectory.NextIFDOffset != 0)
            {
                TiffDirectory rMainDirectory2 = new TiffDirectory(ref Parent, ref _TiffStream, ref rMainHeader, rMainDirectory.NextIFDOffset, ref TiffTagInfo.Tiff);
                if ((LastError = rMainDirectory2.LastError) != null)
                {
                    goto TiffFile_Read_Exit;
                }
                // A copy is passed by ref, so whatever WalkImage does with the argument leaves
                // rSubDirectory unchanged.
                TiffDirectory rDataDirectory = rSubDirectory;
                rMainDirectory2.WalkImage(ref _TiffStream, rMainHeader.HeaderOffset, ref rDataDirectory);
            }

            // Holds at most four PefData frames; the PEFIndex bound keeps any further frames from
            // being stored.
            RawData[] PEFData = new RawData[4];
            int PEFIndex = 0;

            // The main IFD's image is walked with the maker-note directory, or null when none was
            // built, as its companion data directory.
            Object RawFile = rMainDirectory.WalkImage(ref _TiffStream, rMainHeader.HeaderOffset, ref rSubDirectory);
            // The returned object's type is tested by its name string before the cast.
            if (RawFile != null && RawFile.GetType().Name == "PefData" && PEFIndex < PEFData.Length)
            {
                PEFData[PEFIndex++] = (PefData)RawFile;
            }
            // Tag SubIFDs(330) If SubIFDs Present, all IFDs except the first are SubIFDs
            // http://www.exif.org/dcf21.pdf
            ExifIFD = rMainDirectory.Find(TiffTagInfo.TiffTagEnum.SubIFDs);
            if (ExifIFD != null)
            {
                // Each element is the offset of one SubIFD, relative to the main header.
                UInt32[] SubIFDArray = ExifIFD.Array_UInt32; 

                TiffDirectory[] SubIFD = new TiffDirectory[SubIFDArray.Length];
                for (Index = 0; Index < SubIFDArray.Length; Index++)
                {
                    SubIFD[Index]=null;
                }

                // Every SubIFD is built before any image is walked; the first failing one stops
                // the loop, and Read exits.
                for (int k = 0; k < SubIFDArray.Length; k++)
                {
                    SubIFD[k] = new TiffDirectory(ref Parent, ref _TiffStream, ref rMainHeader, SubIFDArray[k], ref TiffTagInfo.Tiff);
                    if ((LastError = SubIFD[k].LastError) != null)
                    {
                        break;
                    }
                }
                if (LastError != null)
                {
                    goto TiffFile_Read_Exit;
                }
                for (int k = 0; k < SubIFDArray.Length; k++)
                {
                    // A fresh copy for each SubIFD, because WalkImage takes it by ref.
                    TiffDirectory rDataDirectory2 = rSubDirectory;
                    // SubIFDs with zero entries are skipped entirely.
                    if (SubIFD[k].Entries != 0)
                    {
                        // WalkImage returns Object; an explicit cast to FileElement lets null
                        // through but throws if the object is some other type.
                        FileElement RawFile2 = (FileElement)SubIFD[k].WalkImage(ref _TiffStream, rMainHeader.HeaderOffset, ref rDataDirectory2);

                        if (RawFile2 == null)
                        {
                            Console.WriteLine("Warning: unsupported image format");
                        }
                        else
                        {
                            // A walked image that reports an error stops the loop over the
                            // remaining SubIFDs, and that error stays in LastError.
                            if ((LastError = RawFile2.LastError) != null)
                            {
                                break;
                            }
                            if (RawFile2 != null)
                            {
                                if (RawFile2.GetType().Name == "PefData" && PEFIndex < PEFData.Length)
                                {
                                    PEFData[PEFIndex++] = (PefData)RawFile2;
                                }
                                // Only JpegFile results are considered for extraction, and only
                                // while the extraction feature is enabled.
                                if (RawFile2.GetType().Name == "JpegFile" && ValteTra.IO.Utility.FeatureList.HasFeature(ValteTra.IO.Utility.FeatureList.Feature.JpegExtract))
                                {
                                    ExifIFD = SubIFD[k].Find(TiffTagInfo.TiffTagEnum.JPEGInterchangeFormat);
                                    UInt32 Offset = (ExifIFD != null ? ExifIFD.Scalar_UInt32 : 0);
                                    ExifIFD = SubIFD[k].Find(TiffTagInfo.TiffTagEnum.JPEGInterchangeFormatLength);
                                    UInt32 Length = (ExifIFD != null ? ExifIFD.Scalar_UInt32 : 0);

                                    // This bounds test adds Offset and Length only, in Int64.
                                    if (Offset != 0 && Length != 0 && (Int64)Offset + (Int64)Length <= (Int64)_TiffStream.Length)
                                    {
                                        // Finds the JPEG's frame header among the descendants of
                                        // the parsed JpegFile; with no frame header, nothing is
                                        // written.
                                        JpegDirectoryEntry_SOFn mySOF = (JpegDirectoryEntry_SOFn)((JpegFile)RawFile2).LocateDescendant("JpegDirectoryEntry_SOFn");
                                        // A frame whose SOF Y value is 1080 is not written out.
                                        if (mySOF != null && mySOF.Y != 1080)
                                        {
                                            String OutputDirectory = (String)(ValteTra.IO.Utility.FeatureList.GetValue(ValteTra.IO.Utility.FeatureList.Feature.OutputDirectory));
                                            String OutputFilename = Path.GetFileNameWithoutExtension(ValteTra.IO.ImageProperties.Get(ValteTra.IO.ImageProperties.Property._InputFilename));
                                            Int64 OldOrigin = _TiffStream.Origin;
                                            Int64 OldPosition = _TiffStream.Position;
                                            // Offset is relative to the main header, so Origin is
                                            // moved there for the read and restored afterwards.
                                            _TiffStream.Origin = rMainHeader.HeaderOffset;
                                            _TiffStream.Position = Offset; // Main Camera Image
                                            Buffer = new Byte[Length];
                                            if ((LastError = _TiffStream.Read(ref Buffer)) == null)
                                            {
                                                // Uses the same output name as the thumbnail
                                                // extraction and overwrites it.
                                                using (Stream tStream = new FileStream(OutputDirectory + OutputFilename + ".jpg", FileMode.Create, FileAccess.Write))
                                                {
                                                    tStream.Write(Buffer, 0, Buffer.Length);
                                                }
                                            }
                                            _TiffStream.Origin = OldOrigin;
                                            _TiffStream.Position = OldPosition;
                                        }
                                    }
                                }
                            }
                        }
                    } // if SubIFD has entries
                } // for Each SubIFD
            } // If SubIFD != null
            // With four raw frames, average them into the first one
            if (PEFIndex == 4)
            {
                // Requires exactly four collected frames. Rows run to frame 0's Height and columns
                // to each of its row lengths, so the other three frames are indexed with frame 0's
                // dimensions.
                for (int Row = 0; Row < PEFData[0].Height; Row++)
                {
                    for (int Col = 0; Col < PEFData[0].ImageData[Row].Length; Col++)
                    {
                        // The sum is built in a UInt16 starting from frame 0's sample.
                        UInt16 Average = (UInt16)(PEFData[0].ImageData[Row][Col]);
                        Average += (ushort)(PEFData[1].ImageData[Row][Col]);
                        Average += (ushort)(PEFData[2].ImageData[Row][Col]);
                        Average += (ushort)(PEFData[3].ImageData[Row][Col]);

                        // Round the average to the nearest integer.
                        PEFData[0].ImageData[Row][Col] = (Int16)((Average + 2) / 4);
                    }
                }
            }

        // The single exit that every failing step jumps to, with LastError already set.
        TiffFile_Read_Exit:
            return (LastError);
        } // TiffFile.Read()
    } // class TiffFile
} // namespace ValteTra.IO
