/*
 * Reads one TIFF image file directory and chooses a reader for the image data it describes. The
 * constructor switches the shared TiffStream to the header's byte order, sets the header as origin
 * and seeks to the directory. It then reads the entry count, creates the entries one after
 * another, reads the next-directory offset and records it as a child TiffDirectoryNextIFD. Only
 * the byte order is restored afterwards; origin and position stay where this read left them. Find
 * looks entries up by tag, SonyDecrypt rewrites chosen entry bytes in place, and WalkImage picks a
 * data reader from the Compression and PhotometricInterpretation tags.
 */
using System;
using System.IO;


using System.Windows;

namespace ValteTra.IO
{
    public class TiffDirectory : FileElement
    {
        /// <summary>
        /// Directory offsets are relative to the TIFF header, and ToDump prints HeaderOffset +
        /// IFDOffset; a header at 0x0C with a directory at 0x08 prints as 00000014.
        /// </summary>
        private uint _HeaderOffset = 0;
        private uint _IFDOffset = 0;
        private uint _NextIFDOffset = 0;
        ushort _Entries = 0;

        public UInt16 Entries
        {
            get { return _Entries; }
            protected set { _Entries = value; }
        }

        public uint HeaderOffset
        {
            get { return _HeaderOffset; }
            protected set { _HeaderOffset = value; }
        }

        public uint IFDOffset
        {
            get { return _IFDOffset; }
            protected set { _IFDOffset = value; }
        }

        public uint NextIFDOffset
        {
            get { return _NextIFDOffset; }
            private set { _NextIFDOffset = value; }
        }

        /// <summary>
        /// Starts empty so Find, SonyDecrypt and WalkImage see no entries when the constructor
        /// fails before allocating.
        /// </summary>
        protected TiffDirectoryEntry[] _TiffDirectoryEntry = new TiffDirectoryEntry[0];

        /// <summary>
        /// Leaves every field at its default; because it is protected, only derived types can call
        /// it.
        /// </summary>
        protected TiffDirectory()
        { }

        public TiffDirectory(
            ref FileElement rParent,
            ref TiffStream rTiffStream,
            ref TiffHeader rTiffHeader,
            uint vIFDOffset,
            ref TiffTagInfo[] rTiffTagInfo)
        {
            Parent                              = rParent;
            FileElement thisTiffDirectory       = this;

            HeaderOffset                        = rTiffHeader.HeaderOffset;
            IFDOffset                           = vIFDOffset;

            TiffStream.EnumByteOrder oldByteOrder = rTiffStream.ByteOrder;
            rTiffStream.ByteOrder               = rTiffHeader.ByteOrder;
            // With the origin at the header, the relative IFDOffset can be used directly as the
            // stream position.
            rTiffStream.Origin                  = HeaderOffset;
            rTiffStream.Position                = IFDOffset;

            ushort entries = 0;

            if (null == (LastError = rTiffStream.Read(ref entries)))
            {
                // A count above 255 is treated as a corrupt directory: a message is printed and no
                // entries are read, but the next-directory offset is still read from just after
                // the count.
                if (entries > 0xFF)
                {
                    Console.WriteLine("Error: invalid TIFF directory.");
                    entries = 0;
                }
                Entries = entries;

                _TiffDirectoryEntry = new TiffDirectoryEntry[Entries];
                for (ushort entry=0; entry < this.Entries; entry++)
                {
                    _TiffDirectoryEntry[entry] = TiffDirectoryEntry.Create(ref thisTiffDirectory,
                        ref rTiffStream, ref rTiffTagInfo);
                    // A null entry is dropped: the count and array shrink by one and the index
                    // steps back, so the next entry from the stream fills this slot. With 5
                    // entries and entry 2 null, Create is called five times and 4 entries are
                    // kept. At index 0 the ushort wraps to 65535 and back to 0 under C#'s default
                    // unchecked arithmetic.
                    if (null == _TiffDirectoryEntry[entry])
                    {
                        this.Entries -= 1;
                        System.Array.Resize(ref _TiffDirectoryEntry, this.Entries);
                        entry--;
                        continue;
                    }

                    // The failing entry stays as the last element, and its error ends the loop.
                    if (null != (LastError = _TiffDirectoryEntry[entry].LastError))
                    {
                        // The entries not read leave no empty slots, and the error is kept.
                        this.Entries = (ushort)(entry + 1);
                        System.Array.Resize(ref _TiffDirectoryEntry, this.Entries);
                        break;
                    }
                }

                // The next-directory offset is read only when every entry succeeded. The child
                // element gets this directory as parent, and no field here keeps a reference to
                // it.
                if (null == LastError && null == (LastError = rTiffStream.Read(ref _NextIFDOffset)))
                {
                    new TiffDirectoryNextIFD(ref thisTiffDirectory,
                        HeaderOffset,
                        _NextIFDOffset);
                }
            }

            rTiffStream.ByteOrder = oldByteOrder;
        }

        /// <summary>
        /// Linear search on the numeric tag: with duplicate tags the first entry wins, and null
        /// means the tag is absent.
        /// </summary>
        public TiffDirectoryEntry Find(TiffTagInfo.TiffTagEnum vTag)
        {
            TiffDirectoryEntry Entry = null;
            foreach(var KeyValue in _TiffDirectoryEntry)
            {
                if ((int)vTag == KeyValue.Tag)
                {
                    Entry = KeyValue;
                    break;
                }
            }
            return Entry;
        }

        /// <summary>
        /// Same search, for maker-note tag numbers.
        /// </summary>
        public TiffDirectoryEntry Find(TiffTagInfo.NikonTagEnum vTag)
        {
            TiffDirectoryEntry Entry = null;
            foreach (var KeyValue in _TiffDirectoryEntry)
            {
                if ((int)vTag == KeyValue.Tag)
                {
                    Entry = KeyValue;
                    break;
                }
            }
            return Entry;
        }

        /// <summary>
        /// Reuses the standard search through a cast, since only the numeric value is compared.
        /// </summary>
        public TiffDirectoryEntry Find(TiffTagInfo.PanasonicTagEnum vTag)
        {
            return Find((TiffTagInfo.TiffTagEnum) vTag);
        }

        public TiffDirectoryEntry Find(TiffTagInfo.PentaxTagEnum vTag)
        {
            TiffDirectoryEntry Entry = null;
            foreach (var KeyValue in _TiffDirectoryEntry)
            {
                if ((int)vTag == KeyValue.Tag)
                {
                    Entry = KeyValue;
                    break;
                }
            }
            return Entry;
        }

        public TiffDirectoryEntry Find(TiffTagInfo.SonyTagEnum vTag)
        {
            return Find((TiffTagInfo.TiffTagEnum)vTag);
        }

        /// <summary>
        /// Substitution table with 256 entries, so every byte value is a valid index; SonyDecrypt
        /// replaces each byte b with the entry at index b.
        /// </summary>
        private byte[] SonyDecryptArray = new byte[]
        {
		    0x00 , 0x01 , 0x32 , 0xb1 , 0x0a , 0x0e , 0x87 , 0x28 , 0x02 , 0xcc , 0xca , 0xad ,
		    0x1b , 0xdc , 0x08 , 0xed , 0x64 , 0x86 , 0xf0 , 0x4f , 0x8c , 0x6c , 0xb8 , 0xcb ,
		    0x69 , 0xc4 , 0x2c , 0x03 , 0x97 , 0xb6 , 0x93 , 0x7c , 0x14 , 0xf3 , 0xe2 , 0x3e ,
		    0x30 , 0x8e , 0xd7 , 0x60 , 0x1c , 0xa1 , 0xab , 0x37 , 0xec , 0x75 , 0xbe , 0x23 ,
		    0x15 , 0x6a , 0x59 , 0x3f , 0xd0 , 0xb9 , 0x96 , 0xb5 , 0x50 , 0x27 , 0x88 , 0xe3 ,
		    0x81 , 0x94 , 0xe0 , 0xc0 , 0x04 , 0x5c , 0xc6 , 0xe8 , 0x5f , 0x4b , 0x70 , 0x38 ,
		    0x9f , 0x82 , 0x80 , 0x51 , 0x2b , 0xc5 , 0x45 , 0x49 , 0x9b , 0x21 , 0x52 , 0x53 ,
		    0x54 , 0x85 , 0x0b , 0x5d , 0x61 , 0xda , 0x7b , 0x55 , 0x26 , 0x24 , 0x07 , 0x6e ,
		    0x36 , 0x5b , 0x47 , 0xb7 , 0xd9 , 0x4a , 0xa2 , 0xdf , 0xbf , 0x12 , 0x25 , 0xbc ,
		    0x1e , 0x7f , 0x56 , 0xea , 0x10 , 0xe6 , 0xcf , 0x67 , 0x4d , 0x3c , 0x91 , 0x83 ,
		    0xe1 , 0x31 , 0xb3 , 0x6f , 0xf4 , 0x05 , 0x8a , 0x46 , 0xc8 , 0x18 , 0x76 , 0x68 ,
		    0xbd , 0xac , 0x92 , 0x2a , 0x13 , 0xe9 , 0x0f , 0xa3 , 0x7a , 0xdb , 0x3d , 0xd4 ,
		    0xe7 , 0x3a , 0x1a , 0x57 , 0xaf , 0x20 , 0x42 , 0xb2 , 0x9e , 0xc3 , 0x8b , 0xf2 ,
		    0xd5 , 0xd3 , 0xa4 , 0x7e , 0x1f , 0x98 , 0x9c , 0xee , 0x74 , 0xa5 , 0xa6 , 0xa7 ,
		    0xd8 , 0x5e , 0xb0 , 0xb4 , 0x34 , 0xce , 0xa8 , 0x79 , 0x77 , 0x5a , 0xc1 , 0x89 ,
		    0xae , 0x9a , 0x11 , 0x33 , 0x9d , 0xf5 , 0x39 , 0x19 , 0x65 , 0x78 , 0x16 , 0x71 ,
		    0xd2 , 0xa9 , 0x44 , 0x63 , 0x40 , 0x29 , 0xba , 0xa0 , 0x8f , 0xe4 , 0xd6 , 0x3b ,
		    0x84 , 0x0d , 0xc2 , 0x4e , 0x58 , 0xdd , 0x99 , 0x22 , 0x6b , 0xc9 , 0xbb , 0x17 ,
		    0x06 , 0xe5 , 0x7d , 0x66 , 0x43 , 0x62 , 0xf6 , 0xcd , 0x35 , 0x90 , 0x2e , 0x41 ,
		    0x8d , 0x6d , 0xaa , 0x09 , 0x73 , 0x95 , 0x0c , 0xf1 , 0x1d , 0xde , 0x4c , 0x2f ,
		    0x2d , 0xf7 , 0xd1 , 0x72 , 0xeb , 0xef , 0x48 , 0xc7 , 0xf8 , 0xf9 , 0xfa , 0xfb ,
		    0xfc , 0xfd , 0xfe , 0xff
        };

        /// <summary>
        /// Only UNDEFINED-type entries with tag 0x2010, tag 0x9050 or a high byte of 0x94 (0x9400
        /// to 0x94FF) are rewritten, in place in their Array_Byte. The mapping is applied on every
        /// call, so running it twice maps the bytes twice.
        /// </summary>
        internal void SonyDecrypt()
        {
            foreach (TiffDirectoryEntry Entry in _TiffDirectoryEntry)
            {
                if (Entry.Type != TiffDirectoryEntry.TiffDirectoryEntryType.UNDEFINED)
                {
                    continue;
                }
                bool found = false;
                found |= Entry.Tag == 0x2010;
                // Shift binds tighter than ==, so this tests the tag's high byte.
                found |= Entry.Tag >> 8 == 0x94;
                found |= Entry.Tag == 0x9050;

                if (!found)
                {
                    continue;
                }
                for (int i = 0; i < Entry.Array_Byte.Length; i++)
                {
                    Entry.Array_Byte[i] = SonyDecryptArray[Entry.Array_Byte[i]];
                }
            }
        }

        /// <summary>
        /// Returns null when the Compression tag is missing, its value has no branch, or a tag
        /// needed below is missing; otherwise returns a reader object built on this directory.
        /// </summary>
        public object WalkImage(
            ref TiffStream rTiffStream,
            uint vHeaderOffset,
            ref TiffDirectory rTiffDirectoryMakerNote)
        {
            object rTiffData = null;

            TiffDirectoryEntry tmpTiffDirectoryEntry = Find(TiffTagInfo.TiffTagEnum.Compression);

            if (null != tmpTiffDirectoryEntry)
            {
                var Compression = (TiffTagInfo.Compression)tmpTiffDirectoryEntry.Scalar_UInt16;
                TiffDirectory thisTiffDirectory = this;

                switch (Compression)
                {
                    case TiffTagInfo.Compression.Uncompressed:
                        // Uncompressed data is split by PhotometricInterpretation; without that
                        // tag no reader is built.
                        tmpTiffDirectoryEntry = Find(TiffTagInfo.TiffTagEnum.PhotometricInterpretation);
                        if (null == tmpTiffDirectoryEntry)
                        {
                            break;
                        }
                        var PhotometricInterpretation = (TiffTagInfo.PhotometricInterpretation)tmpTiffDirectoryEntry.Scalar_UInt16;
                        if (PhotometricInterpretation == TiffTagInfo.PhotometricInterpretation.RGB)
                        {
                            rTiffData = new TiffData(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory);
                        }
                        else if (PhotometricInterpretation == TiffTagInfo.PhotometricInterpretation.Color_Filter_Array)
                        {
                            tmpTiffDirectoryEntry = Find(TiffTagInfo.TiffTagEnum.BitsPerSample);
                            if (null == tmpTiffDirectoryEntry)
                            {
                                break;
                            }
                            ushort BitsPerSample = tmpTiffDirectoryEntry.Scalar_UInt16;
                            // A file name ending in .nef, in any letter case, forces 8 here, so
                            // the NefData branch is taken unless the Make property matches the
                            // literal tested below.
                            if (ImageProperties.Get(ImageProperties.Property._InputFilename).ToLower().EndsWith(".nef"))
                            {
                                BitsPerSample = 8;
                            }
                            // 12- or 16-bit samples, or that Make value, go to DngData; other
                            // sample sizes go to NefData together with the maker-note directory.
                            if ((BitsPerSample != 16) && (BitsPerSample != 12) &&
                                (ImageProperties.Get(ImageProperties.Property.Make) != "SONY"))
                            {
                                rTiffData = new NefData(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory, ref rTiffDirectoryMakerNote);
                            }
                            else
                            {
                                tmpTiffDirectoryEntry = Find(TiffTagInfo.TiffTagEnum.SonyRawFileType);
                                if (null != tmpTiffDirectoryEntry)
                                {
                                    if (tmpTiffDirectoryEntry.Scalar_UInt16 == 0)
                                    {
                                        BitsPerSample = 14;
                                    }
                                }
                                rTiffData = new DngData(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory);
                            }
                        }
                        else if (PhotometricInterpretation == TiffTagInfo.PhotometricInterpretation.Linear_Raw)
                        {
                            rTiffData = new DngData(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory);
                        }
                        else if (PhotometricInterpretation == TiffTagInfo.PhotometricInterpretation.Linear_Raw2)
                        {
                            rTiffData = new DngData(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory);
                        }
                        else if (PhotometricInterpretation == TiffTagInfo.PhotometricInterpretation.BlackIsZero)
                        {
                            rTiffData = new TifData(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory);
                        }
                        break;
                    // Both JPEG compression codes use the same reader.
                    case TiffTagInfo.Compression.JPEG:
                    case TiffTagInfo.Compression.JPEG_Compressed:
                        rTiffData = new JpegFile(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory);
                        break;
                    case TiffTagInfo.Compression.Nikon_NEF_Compressed:
                        rTiffData = new NefData(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory, ref rTiffDirectoryMakerNote);
                        break;
                    case TiffTagInfo.Compression.Pentax_PEF_Compressed:
                        rTiffData = new PefData(ref rTiffStream, vHeaderOffset, ref thisTiffDirectory, ref rTiffDirectoryMakerNote);
                        break;
                    default:
                        break;
                }
            }
            return rTiffData;
        }

        public string ToDump()
        {
            string strDump = "";
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                strDump += String.Format("{0:X8}: TIFF directory #={1:D}", HeaderOffset + IFDOffset, Entries);
            }
            return strDump;
        }
    }

    /// <summary>
    /// Holds the link to the next directory, kept only for dumping.
    /// </summary>
    public class TiffDirectoryNextIFD : FileElement
    {
        readonly uint _HeaderOffset = 0;
        readonly uint _NextIFDOffset = 0;

        public TiffDirectoryNextIFD(ref FileElement rParent, uint vHeaderOffset, uint vNextIFDOffset)
        {
            Parent = rParent;

            _HeaderOffset = vHeaderOffset;
            _NextIFDOffset = vNextIFDOffset;
        }

        public string ToDump()
        {
            string strDump = "";

            // In TIFF an offset of zero ends the directory chain, so nothing is printed for it.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) && _NextIFDOffset != 0)
            {
                strDump += String.Format("{0:X8}: Next TIFF directory", _HeaderOffset + _NextIFDOffset);
            }

            return strDump;
        }
    }
}
