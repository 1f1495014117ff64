/*
 * Parses a JPEG, either a standalone file or one embedded in a TIFF, into a tree of FileElement
 * children. The children are a JpegDirectory of markers, a JpegData element for the compressed
 * data and an EOI directory entry, built in that order. Each parsing path points the shared
 * TiffStream at the JPEG first: big-endian (MAC) byte order, origin at the header offset, position
 * at the JPEG's offset. The embedded constructors then restore the caller's stream state. When the
 * Grid feature is on, Read also decodes the image with WPF and bins every pixel into a grid of
 * cells, each holding R, G, B and luma histograms. ToDump prints the per-cell averages and
 * standard deviations.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using ValteTra.IO;


namespace ValteTra.IO
{

    public class JpegFile : FileElement
    {
        /// <summary>
        /// Set only by the stream constructor and used by Read; the embedded constructors work on
        /// the caller's TiffStream instead.
        /// </summary>
        private TiffStream _TiffStream = null;
        /// <summary>
        /// Byte count of the JPEG; for the stream constructor it is the whole stream length, and
        /// both offsets stay zero.
        /// </summary>
        private readonly UInt32 _Length;
        /// <summary>
        /// Becomes the stream Origin while parsing, so _Offset and directory offsets are taken
        /// relative to it.
        /// </summary>
        private readonly UInt32 _HeaderOffset;
        private readonly UInt32 _Offset;
        /// <summary>
        /// Width, height and pixels are filled only by DecodeGrid.
        /// </summary>
        private UInt32 _Height;
        private UInt32 _Width;
        private UInt32[] _ImageData;

        /// <summary>
        /// Stays null if parsing never ran; ToDump then prints an error text instead of a size.
        /// </summary>
        private JpegDirectory _JpegDirectory;

        public UInt32 HeaderOffset { get { return(_HeaderOffset); } }
        public UInt32 Offset { get { return(_Offset); } }
        public UInt32 Length { get { return(_Length); } }

        //  Given a Stream on the file containing the Jpeg.
        public JpegFile(ref System.IO.Stream rStream)
        {
            _TiffStream = new TiffStream(ref rStream);
            _Length = (UInt32)_TiffStream.Length;
        }

        //  EOI\0\0(ff d9) P d O\0 \0\0\0 grey(4) FFD8 (ff d8) Y\0\0\0\0\0
        //  ff db 00 84 ...
        //   Huffman tables...

        //    In embedded Jpeg, sometimes there are two images. The first image
        //    is to be inserted into the Thumbnail and the second image makes
        //    up the entire Jpeg file on its own. This happens with the Nikon
        //    CoolPix 885, for instance.

        public JpegFile(ref FileElement rParent, ref TiffStream rTiffStream, UInt32 vHeaderOffset, UInt32 vOffset, UInt32 vLength)
        {
            Parent = rParent;
            _HeaderOffset = vHeaderOffset;
            _Offset = vOffset;
            _Length = vLength;

            // The TiffStream is shared with the enclosing TIFF parse, so its byte order, origin
            // and position are saved here and restored at the end, even when the directory or data
            // step fails.
            TiffStream.EnumByteOrder saveByteOrder = rTiffStream.ByteOrder;
            long saveOrigin = rTiffStream.Origin;
            long savePosition = rTiffStream.Position;
            // JPEG marker fields are big-endian whatever byte order the surrounding TIFF uses.
            rTiffStream.ByteOrder = TiffStream.EnumByteOrder.MAC;
            rTiffStream.Origin = HeaderOffset;
            rTiffStream.Position = Offset;

            // A ref argument needs a variable, and this cannot be passed by ref, so it is held in
            // a local first.
            FileElement rHoldParent = this;
            _JpegDirectory = new JpegDirectory(ref rHoldParent, ref rTiffStream);
            if (_JpegDirectory.LastError == null)
            {
                // Data length is the total length minus the bytes the marker directory consumed;
                // e.g. Offset 100, Length 5000 and a directory ending at Position 700 give 5000 -
                // 600 = 4400 bytes starting at 700.
                JpegData rJpegData = new JpegData(ref rTiffStream, HeaderOffset, rTiffStream.Position, _Length - (rTiffStream.Position - Offset), ref _JpegDirectory);
                if (rJpegData.LastError == null)
                {
                    // The EOI entry is added only when the trailing two bytes could be read.
                    JpegDirectoryEntry.Create(ref rHoldParent, ref rTiffStream, (UInt16) JpegDirectoryEntry.JpegTag.EOI);
                }
            }

            rTiffStream.ByteOrder = saveByteOrder;
            rTiffStream.Origin = saveOrigin;
            rTiffStream.Position = savePosition;
        }

        public JpegFile(ref TiffStream rTiffStream, UInt32 vHeaderOffset, ref TiffDirectory rTiffDirectory)
        {
            // The JPEG is attached to the directory's parent, so it sits beside that directory in
            // the tree.
            Parent = rTiffDirectory.Parent;
            _HeaderOffset = vHeaderOffset;

            TiffStream.EnumByteOrder saveByteOrder = rTiffStream.ByteOrder;
            long saveOrigin = rTiffStream.Origin;
            long savePosition = rTiffStream.Position;

            //  If the compression is old style, proceed.
            TiffDirectoryEntry rTiffDirectoryEntry = rTiffDirectory.Find(TiffTagInfo.TiffTagEnum.Compression);
            if (rTiffDirectoryEntry != null)
            {
                // TIFF Compression 6 is old-style JPEG, located by the JPEGInterchangeFormat
                // offset and length tags; 7 is new-style JPEG stored in strips. Any other value,
                // or a missing tag, jumps to lEnd, leaving no children.
                if (rTiffDirectoryEntry.Scalar_UInt16 == 6)
                {
                    rTiffDirectoryEntry = rTiffDirectory.Find (TiffTagInfo.TiffTagEnum.JPEGInterchangeFormat);
                    if (rTiffDirectoryEntry == null) goto lEnd;
                    _Offset = rTiffDirectoryEntry.Scalar_UInt32;
                    rTiffDirectoryEntry = rTiffDirectory.Find (TiffTagInfo.TiffTagEnum.JPEGInterchangeFormatLength);
                    if (rTiffDirectoryEntry == null) goto lEnd;
                    _Length = rTiffDirectoryEntry.Scalar_UInt32;
                }
                else if (rTiffDirectoryEntry.Scalar_UInt16 == 7)
                {
                    rTiffDirectoryEntry = rTiffDirectory.Find (TiffTagInfo.TiffTagEnum.StripOffsets);
                    // Only single-strip images are taken; a strip count other than one ends
                    // parsing.
                    if (rTiffDirectoryEntry == null || rTiffDirectoryEntry.Count != 1) goto lEnd;
                    _Offset = rTiffDirectoryEntry.Scalar_UInt32;
                    rTiffDirectoryEntry = rTiffDirectory.Find (TiffTagInfo.TiffTagEnum.StripByteCounts);
                    if (rTiffDirectoryEntry == null || rTiffDirectoryEntry.Count != 1) goto lEnd;
                    _Length = rTiffDirectoryEntry.Scalar_UInt32;
                }
                else goto lEnd;

                rTiffStream.ByteOrder = TiffStream.EnumByteOrder.MAC;
                rTiffStream.Origin = HeaderOffset;
                rTiffStream.Position = Offset;

                //  Read Jpeg header
                FileElement rHoldParent = this;
                _JpegDirectory = new JpegDirectory(ref rHoldParent, ref rTiffStream);
                if (_JpegDirectory.LastError == null)
                {
                    JpegData rJpegData = new JpegData(ref rTiffStream, HeaderOffset, rTiffStream.Position, _Length - (rTiffStream.Position - Offset), ref _JpegDirectory);
                    if (rJpegData.LastError == null)
                    {
                        JpegDirectoryEntry.Create(ref rHoldParent, ref rTiffStream, (UInt16) JpegDirectoryEntry.JpegTag.EOI);
                    }
                }
            }

            // Every path, including each early goto, reaches this restore of the caller's stream
            // state.
            lEnd:
            rTiffStream.ByteOrder = saveByteOrder;
            rTiffStream.Origin = saveOrigin;
            rTiffStream.Position = savePosition;
        }


        /// <summary>
        /// Side of one grid cell, in half-resolution pixels (pixel coordinates are halved in
        /// GetGrid).
        /// </summary>
        private uint GridSide;
        private uint _ColOffset;
        private uint _RowOffset;

        /// <summary>
        /// Indexed [row][col][channel], with channels 0 to 3 being R, G, B and luma as filled by
        /// DecodeGrid.
        /// </summary>
        protected RawData.Histogram[][][] _HG;

        private void CreateGrid()
        {
            // Worked example 3000x2000: 6,000,000 / 11088 gives 541 by integer division, and
            // sqrt(541 / 1.5) gives a side of 18. Columns are (1499 / 18) + 1 = 84, made odd as
            // 85, and rows 56, made odd as 57. The offsets are (1530 - 1500) / 2 = 15 and (1026 -
            // 1000) / 2 = 13.
            uint PixelCount = _Width * _Height;
            double WidthHeightRatio = (double) _Width / (double) _Height;
            double DarkCount = PixelCount / 11088;
            GridSide = (UInt32) Math.Sqrt(DarkCount / WidthHeightRatio);

            uint ArrayWidth = ((_Width / 2 - 1) / GridSide) + 1;
            uint ArrayHeight = ((_Height / 2 - 1) / GridSide) + 1;
            // Odd counts give a middle cell, and the offsets split the grid's overhang evenly so
            // the grid is centred on the image.
            if (ArrayWidth % 2 == 0) ArrayWidth++;
            if (ArrayHeight % 2 == 0) ArrayHeight++;

            _ColOffset = ((ArrayWidth * GridSide) - (_Width / 2)) / 2;
            _RowOffset = ((ArrayHeight * GridSide) - (_Height / 2)) / 2;

            // An existing outer array is reused; each row array is created anew below.
            if (_HG == null) {_HG = new RawData.Histogram[ArrayHeight][][];}

            const byte BitsPerSample = 8;
            const bool Packed = false;
            const bool Sparse = false;
            for (int iRow = 0; iRow < (int) ArrayHeight; iRow++)
            {
                _HG[iRow] = new RawData.Histogram[ArrayWidth][];
                for (int iCol = 0; iCol < (int) ArrayWidth; iCol++)
                {
                    _HG[iRow][iCol] = new RawData.Histogram[]{ new RawData.Histogram(BitsPerSample, Packed, Sparse)
                                                              ,new RawData.Histogram(BitsPerSample, Packed, Sparse)
                                                              ,new RawData.Histogram(BitsPerSample, Packed, Sparse) 
                                                              ,new RawData.Histogram(BitsPerSample, Packed, Sparse)};
                }
            }
        }

        /// <summary>
        /// Maps a full-resolution pixel to its cell: halve, shift by the centring offset, divide by
        /// the side. With the example above, pixel (1999, 2999) lands in cell (1012 / 18, 1514 /
        /// 18) = (56, 84), the last row and column.
        /// </summary>
        private RawData.Histogram[] GetGrid(int vRow, int vCol)
        {
            return (_HG[((vRow / 2) + (int) _RowOffset) / (int) GridSide][((vCol / 2) + (int) _ColOffset) / (int) GridSide]);
        }

        /// <summary>
        /// For every histogram, ComputeCountAndRange runs before ComputeStatistics.
        /// </summary>
        private void ComputeGrids()
        {
            for (int i = 0; i < 4; i++)
            {
                for (int row = 0; row < _HG.Length; row++)
                {
                    for (int col = 0; col < _HG[row].Length; col++)
                    {
                        _HG[row][col][i].ComputeCountAndRange();
                        _HG[row][col][i].ComputeStatistics();
                    }
                }
            }
        }

        /// <summary>
        /// Builds two tab-separated tables, averages first and then standard deviations. Each line
        /// holds the channel index, the grid row and one three-decimal value per column.
        /// </summary>
        private string DumpGrid()
        {
            string Out = "";
            string I = "";
            string nl = "";

            for (int i = 0; i < 4; i++)
            {
                for (int row = 0; row < _HG.Length; row++)
                {
                    Out += nl + "\t" + i + "\t" + row;
                    I   += nl + "\t" + i + "\t" + row;
                    for (int col = 0; col < _HG[row].Length; col++)
                    {
                        Out += "\t" + _HG[row][col][i].Ave.ToString("F3");
                        I   += "\t" + _HG[row][col][i].Std.ToString("F3");
                    }
                    Out += "\r\n";
                    I   += "\r\n";
                }
            }
            return (Out + I);
        }

        /// <summary>
        /// Passes the method name ToDump to WalkTree, starting at this element.
        /// </summary>
        public void Dump()
        {
            FileElement rParent = this;
            WalkTree(ref rParent, "ToDump");
        }

        /// <summary>
        /// Parses a JPEG opened through the stream constructor. A directory error is stored in
        /// LastError and returned; a JpegData failure only skips the EOI entry.
        /// </summary>
        public FileError Read()
        {
            _TiffStream.ByteOrder = TiffStream.EnumByteOrder.MAC;
            _TiffStream.Origin = HeaderOffset;
            _TiffStream.Position = Offset;

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Grid))
            {
                // The grid decode reads the whole stream from position 0, not from Offset, then
                // puts the position back before marker parsing.
                long savePosition = _TiffStream.Position;
                _TiffStream.Position = 0;
                byte[] vValue = new byte[_TiffStream.Length];
	            _TiffStream.Read(ref vValue);
                _TiffStream.Position = savePosition;

                if (vValue != null)
                {
                    using (MemoryStream ms = new MemoryStream(vValue))
                    {
                        try
                        {
                            DecodeGrid(ms);
                        }
                        catch (Exception) {}
                    }
                }
            }

            FileElement rParent = this;
            _JpegDirectory = new JpegDirectory(ref rParent, ref _TiffStream);
            if ((LastError = _JpegDirectory.LastError) != null) return (LastError);

            JpegData rJpegData = new JpegData(ref _TiffStream, HeaderOffset, _TiffStream.Position, _Length - (_TiffStream.Position - Offset), ref _JpegDirectory);
            if (rJpegData.LastError == null)
            {
                JpegDirectoryEntry.Create(ref rParent, ref _TiffStream, (UInt16) JpegDirectoryEntry.JpegTag.EOI);
            }

            return (LastError);
        }

        /// <summary>Decodes the JPEG with WPF and fills the grid; in a method of its own so that
        /// Read runs where WPF is missing (the caller catches the failure).</summary>
        private void DecodeGrid(MemoryStream ms)
        {
            BitmapFrame bf = null;
            // OnLoad decodes everything now, so the frame stays usable after the MemoryStream is
            // disposed.
            bf = BitmapFrame.Create(ms, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
            bf.Freeze();
            // Any other format (Bgr32, Bgr24, Gray8, ...) is converted to Bgra32 so each
            // pixel is one UInt32 in the layout B, G, R, A from the low byte up. The stride
            // below assumes 4 bytes per pixel.
            if (bf.Format != PixelFormats.Bgra32)
            {
                FormatConvertedBitmap oTemp = new FormatConvertedBitmap(bf, System.Windows.Media.PixelFormats.Bgra32, null, 0.0);
                oTemp.Freeze();
                bf = BitmapFrame.Create(oTemp);
            }
            else
            {
                bf = BitmapFrame.Create(bf);
            }
            bf.Freeze();

            _Width = (UInt32) bf.PixelWidth;
            _Height = (UInt32) bf.PixelHeight;
            _ImageData = new UInt32[bf.PixelHeight * bf.PixelWidth];
            // The stride is width * 4 bytes, and rows are copied top to bottom, so index i below
            // walks each row left to right.
            bf.CopyPixels(_ImageData, (bf.PixelWidth * 4), 0);
            CreateGrid();

            int i = 0;
            for (int row = 0; row < _Height; row++)
            {
                for (int col = 0; col < _Width; col++)
                {
                    RawData.Histogram[] HGs = GetGrid(row, col);
                    UInt32 Value = _ImageData[i++];

                    byte B = (byte) (Value & 0x000000FF);
                    byte G = (byte) ((Value & 0x0000FF00) >> 8);
                    byte R = (byte) ((Value & 0x00FF0000) >> 16);
                    // Luma uses the BT.601 weights, which sum to 1, so the result never exceeds
                    // 255 and fits a byte after truncation. The alpha byte is ignored.
                    byte V = (byte) ((0.299 * R + 0.587 * G + 0.114 * B));

                    HGs[0].Add(R);
                    HGs[1].Add(G);
                    HGs[2].Add(B);
                    HGs[3].Add(V);
                }
            }
            ComputeGrids();
        }

        public string ToDump()
        {
            string Out = "";

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                // Prints the absolute position HeaderOffset + Offset in hex.
                Out = Out + string.Format("{0:X8}: Jpeg File", HeaderOffset + Offset);

                if (_JpegDirectory != null)
                {
                    // A size is printed only when a SOF0 entry is found in the directory.
                    JpegDirectoryEntry_SOFn rSOFn = (JpegDirectoryEntry_SOFn) _JpegDirectory.Find(JpegDirectoryEntry.JpegTag.SOF0);
                    if (rSOFn != null)
                    {
                        Out = Out + " - " + rSOFn.X + "x" + rSOFn.Y;              //	width x height
                    }
                }
                else
                {
                    Out = Out + " " + "ERROR JpegDirectory == null" + " ";
                }
            }

            // The grid tables are appended only after a successful DecodeGrid has created _HG.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Grid) && _HG != null)
            {
                Out += DumpGrid();
            }

            return (Out);
        }

    }


    /// <summary>
    /// Records where the compressed data of a JPEG lies and checks that its last two bytes can be
    /// read.
    /// </summary>
    public class JpegData : FileElement
    {
        private long _HeaderOffset;
        private long _DataOffset;
        private long _DataLength;

        public JpegData(ref TiffStream rTiffStream, long vHeaderOffset, long vDataOffset, long vDataLength, ref JpegDirectory rJpegDirectory)
        {
            Parent = rJpegDirectory.Parent;
            _HeaderOffset = vHeaderOffset;
            _DataOffset = vDataOffset;
            _DataLength = vDataLength;

            // Position moves to the last two bytes of the data, where a well-formed stream has its
            // EOI marker (FF D9).
            rTiffStream.Position = _DataOffset + _DataLength - 2; //  Back up two bytes to the Jpeg End of Image marker at end of data.
            UInt16 CheckValue = 0;
            // LastError records whether those bytes could be read; callers add the EOI entry only
            // when it stays null.
            if ((LastError = rTiffStream.Read(ref CheckValue)) != null) return;
        }

        public string ToDump()
        {
            string Out = "";

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                // Printed only when the Metadata feature is on; the offset is shown in hex.
                Out = Out + string.Format("{0:X8}: Jpeg data", _DataOffset);
            }
            return (Out);
        }
    }
}
