/*
 * Decodes Sigma X3F raw image data into rows of interleaved three-plane shorts for the RawData
 * base class. The constructor first records the size and offset from the X3fDirectoryEntryI. Only
 * when the ReadRaw feature is on does it pick a decoder by image type and data format: a
 * table-driven decoder that reads each colour plane in turn, or a Huffman tree decoder that reads
 * all three planes pixel by pixel. Crop area, CFA layout, black and white levels come from named
 * entries looked up in the X3fDirectoryEntryC. ToDump later runs PreCompute, Compute and the base
 * dump, in that order, over the decoded data.
 */
using System;

namespace ValteTra
{
    namespace IO
    {
        // 
        // Raw image data from Sigma X3F files.
        //
        public class X3fData : RawData
        {
            /// <summary>
            /// This is an absolute stream offset: every seek to the image data uses it with
            /// SeekOrigin.Begin.
            /// </summary>
            private readonly uint _DataOffset;
            // Dark shield column, 2147483647 when there is none.
            private uint DarkShieldColumn;
            // White level of each color.
            private ushort[] WhiteLevel = new ushort[3];

            /// <summary>
            /// ToDump's metadata line shows this value as eight hex digits.
            /// </summary>
            public uint DataOffset
            {
                get
                {
                    return this._DataOffset;
                }
            }

            /// <summary>
            /// Constructor.
            /// </summary>
            /// <param name="rTiffStream"></param>
            /// <param name="rX3fDirectoryEntryI"></param>
            /// <param name="rX3fDirectoryEntryC"></param>
            public X3fData(ref TiffStream rTiffStream, ref X3fDirectoryEntryI rX3fDirectoryEntryI, ref X3fDirectoryEntryC rX3fDirectoryEntryC)
            {
                // The offset, width and height are recorded before the feature check, so they are
                // set even when no pixels are decoded.
                this._DataOffset = (uint)rX3fDirectoryEntryI.DataOffset;
                this._Width = rX3fDirectoryEntryI.Columns;
                this._Height = rX3fDirectoryEntryI.Rows;
                //
                // Check feature controlling larger overhead "deep" read data.
                if (!Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.ReadRaw)) ;
                else
                {
                    {
                        // In theory, the column just left of the "good" columns should be an "average" color.
                        // "the camera black level (dark noise)."
                        // It has been error prone in practice.
                        X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM x3fDirectoryEntryCMb = rX3fDirectoryEntryC.Find("DarkShieldColRange") as X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM;
                        // When the entry exists, its first matrix element is taken as the column
                        // index. PreCompute later samples that column in every row.
                        if (x3fDirectoryEntryCMb != null)
                        {
                            uint[] uints = x3fDirectoryEntryCMb.MatrixData as uint[];
                            this.DarkShieldColumn = uints[0];
                        }
                        else
                            this.DarkShieldColumn = 2147483647;
                    }
                    {
                        // True max white, saturation level, is this value or thereabout.
                        X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM x3fDirectoryEntryCMb = rX3fDirectoryEntryC.Find("SaturationLevel") as X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM;
                        if (x3fDirectoryEntryCMb != null)
                        {
                            // A scalar uint?
                            uint[] uints = x3fDirectoryEntryCMb.MatrixData as uint[];
                        }
                    }
                    // Image types 1 and 3 with data format 30 use the table-driven decoder below,
                    // which handles one plane at a time. Type 3 with format 6 uses the tree
                    // decoder further down.
                    if (((rX3fDirectoryEntryI.ImageType == 1) && (rX3fDirectoryEntryI.DataFormat == 30)) ||
                        ((rX3fDirectoryEntryI.ImageType == 3) && (rX3fDirectoryEntryI.DataFormat == 30)))
                    {
                        FileError rFileError;
                        // The data block starts with three ushort seed values, one per plane. Each
                        // seeds the running predictors for that plane.
                        rTiffStream.Seek((long)rX3fDirectoryEntryI.DataOffset, System.IO.SeekOrigin.Begin);
                        // Read the starting value of each color.
                        ushort[] rowDUShort = new ushort[3];
                        // Any read failure returns at once, with LastError set and no image rows
                        // or Parent assigned.
                        if ((LastError = rFileError = rTiffStream.Read(ref rowDUShort)) != null)
                            return;
                        // Skip 2 bytes to keep word alignment.
                        rTiffStream.Seek(2, System.IO.SeekOrigin.Current);
                        //
                        // Create huffman table.
                        //
                        int max_bits = 0;
                        {
                            // The data holds up to 32 byte pairs. th_len[k] is a code length in
                            // bits, and the top th_len[k] bits of th_max[k] are the code itself.
                            byte[] th_len = new byte[32];
                            byte[] th_max = new byte[32];
                            int k = 0;
                            //
                            for (k = 0; k < th_len.Length; k++)
                            {
                                // The length and code bytes alternate in the stream, so they are
                                // read as pairs within one loop pass.
                                if ((LastError = rFileError = rTiffStream.Read(ref th_len[k])) != null)
                                    break;
                                if ((LastError = rFileError = rTiffStream.Read(ref th_max[k])) != null)
                                    break;
                                // The zero-length terminator pair is still consumed, which leaves
                                // the stream just past it, where the plane sizes begin.
                                if (th_len[k] == 0) break;
                                if (max_bits < th_len[k]) max_bits = th_len[k];
                            }
                            if (LastError != null) return;
                            // After the loop, k points at the terminator, or is 32 when none was
                            // found. For example, lengths 2, 3, 3, 0 stop at k = 3, so huff_last_k
                            // becomes 2.
                            k--;
                            int huff_last_k = k; // last used subscript k.
                            // Code lengths cannot exceed the 8 bits of the th_max entries.
                            if ((max_bits > 8) || (huff_last_k < 0))
                                return;
                            // Create table of huffman decodings.
                            int huffTableSize = 1 << max_bits;
                            // The table is indexed by the next max_bits bits of the stream. Every
                            // slot whose index starts with a given code holds that code's decode
                            // entry.
                            X3fDecode[] x3fDecodes = new X3fDecode[huffTableSize];
                            for (byte i = 0; i <= huff_last_k; i++)
                            {
                                byte bits = th_len[i];
                                // This takes the top bits of th_max and left-aligns them to
                                // max_bits. For example, with max_bits 3, length 2 and th_max
                                // 0x80, code = (0x80 >> 6) << 1 = 4, count = 2, and slots 4 and 5
                                // receive the entry.
                                int code = (th_max[i] >> (8 - bits)) << (max_bits - bits);
                                int count = (1 << (max_bits - bits));
                                // Shift stores the table index i. The decoder uses it as the
                                // number of difference bits that follow the code, so entry 0
                                // carries no difference bits.
                                X3fDecode x3fDecode = new X3fDecode(bits, i);
                                while (count-- > 0)
                                    x3fDecodes[code++] = x3fDecode;
                            }
                            //
                            // Read the data size of each color plane.
                            //
                            uint[] dataOffset = new uint[3];
                            // Each entry is used below in two ways: multiplied by 8 as the plane's
                            // bit-stream length, and as the byte distance to the next plane.
                            if ((LastError = rFileError = rTiffStream.Read(ref dataOffset)) != null)
                                return;
                            //
                            // Decode.
                            //
                            this._BitsPerSample = 12;
                            base.RawSizeSet(this.Width, this.Height);
                            string model = ImageProperties.Get(ImageProperties.Property.Model);
                            X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM x3fDirectoryEntryCMb = rX3fDirectoryEntryC.Find("ActiveImageArea") as X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM;
                            if (x3fDirectoryEntryCMb != null)
                            {
                                uint[] uints = x3fDirectoryEntryCMb.MatrixData as uint[];
                                // The area is read as x0, y0, x1, y1, with inclusive ends. For
                                // example, 10, 20, 109, 219 gives origin (10, 20) and size 100 by
                                // 200.
                                this.CropOriginSet(uints[0], uints[1]);
                                this.CropSizeSet(uints[2] - uints[0] + 1, uints[3] - uints[1] + 1);
                                this.ActiveRangeSet(uints[0], uints[2], uints[1], uints[3]);
                            }
                            ushort[] x = new ushort[2];
                            x[0] = 6;
                            x[1] = 1;
                            // Dimensions 6 and 1 with pattern 0, 1, 2, 0, 1, 2 describe the
                            // interleaved layout: every three consecutive shorts in a row hold one
                            // pixel's three planes.
                            this.CFARepeatPatternDimSet(x);
                            // CFAPattern_Type_Each.
                            this.CFAPatternSet(new byte[] { 0, 1, 2, 0, 1, 2 }, false);
                            // Image. Color = 3 image planes.
                            this._ImageData = new short[this.Height][];
                            // Planes are decoded one after another, each into its own slot of
                            // every pixel. Plane 0 allocates the rows that planes 1 and 2 then
                            // fill.
                            for (int col = 0; col < 3; col++)
                            {
                                // The stream position is saved first, because the step to the next
                                // plane is measured from where this plane's bits begin.
                                long dataOffsetSave = rTiffStream.Position;
                                // The plane's byte size, multiplied by 8, is passed as the
                                // bit-stream length. For example, 1,000 bytes gives 8,000 bits.
                                BitStream bitStream = new BitStream(rTiffStream, (dataOffset[col] * 8));
                                // Store previous pixel.
                                ushort[,] grayPixelAverage = new ushort[2, 2] { { rowDUShort[col], rowDUShort[col] }, { rowDUShort[col], rowDUShort[col] } };
                                // grayPixelAverage holds, for each row parity, the first even and
                                // first odd pixel of the last row with that parity. Each row
                                // starts its two predictors from there, so row 5 continues from
                                // row 3's first two pixels.
                                for (int row = 0; row < rX3fDirectoryEntryI.Rows; row++)
                                {
                                    // Initialize pixel with value of previous row.
                                    // Or the initalized value at start.
                                    if (col == 0)
                                        this._ImageData[row] = new short[this.Width * 3];
                                    ushort[] columnPixel;
                                    // There are two running predictors per row: index 0 for even
                                    // columns and index 1 for odd columns. They are updated
                                    // alternately as columns advance.
                                    columnPixel = new ushort[] {
                                        grayPixelAverage[row & 1,0],
                                        grayPixelAverage[row & 1,1]
                                    };
                                    for (int column = 0 ; column < rX3fDirectoryEntryI.Columns ; column++)
                                    {
                                        // The peek takes max_bits plus huff_last_k bits, which
                                        // covers the longest code plus the largest difference
                                        // field. For example, 3 + 2 gives 5 bits, whose top 3 bits
                                        // index the table.
                                        int bits = (int)bitStream.PeekBits((byte)(max_bits + huff_last_k));
                                        X3fDecode x3fDecode = x3fDecodes[bits >> huff_last_k];
                                        byte huffBits = x3fDecode.Bits;
                                        byte huffShift = x3fDecode.Shift;
                                        // This consumes the code bits and the difference bits
                                        // together. A true result from SkipBits ends this row,
                                        // leaving its remaining slots for this plane at zero.
                                        if (bitStream.SkipBits((byte)(huffBits + huffShift)))
                                            break;
                                        // Example: the peeked bits are 10110, huff_last_k is 2,
                                        // and slot 5 holds 2 code bits and shift 2. Four bits are
                                        // consumed, bits >>= 1 gives 1011, and the mask leaves 11,
                                        // which is +3. A field of 01 instead has a clear top bit,
                                        // so it becomes 1 - 3 = -2.
                                        bits >>= (max_bits + huff_last_k - (huffBits + huffShift));
                                        bits &= ((1 << huffShift) - 1);
                                        if ((huffShift > 0) && ((bits & (1 << (huffShift - 1))) == 0))
                                            bits -= ((1 << huffShift) - 1); // Arithmetic right shift.
                                        // The ushort addition wraps, so a negative difference
                                        // lowers the predictor modulo 65536. The later cast to
                                        // short reinterprets the result.
                                        columnPixel[column & 1] += (ushort)bits;
                                        // Save average pixel.
                                        if (column < 2)
                                            grayPixelAverage[row & 1, column & 1] = columnPixel[column & 1];
                                        //
                                        this._ImageData[row][column * 3 + col] = (short)columnPixel[column & 1];
                                    }
                                }
                                // The next plane starts at this plane's size rounded up to a
                                // multiple of 16 bytes. For example, 1,000 bytes gives ((999 / 16)
                                // + 1) * 16 = 1,008.
                                dataOffsetSave += (((dataOffset[col] - 1) / 16) + 1) * 16; // Round up 16 multiple.
                                // The position comes from the saved start plus the rounded size,
                                // regardless of how far the bit reader actually advanced.
                                rTiffStream.Position = dataOffsetSave;
                            }
                            //
                            //
                            this.Parent = rX3fDirectoryEntryI.Parent;
                        }
                    }
                    else if ((rX3fDirectoryEntryI.ImageType == 2) && (rX3fDirectoryEntryI.DataFormat == 3))
                    {
                        rTiffStream.Seek((long)rX3fDirectoryEntryI.DataOffset, System.IO.SeekOrigin.Begin);
                        return;
                    }
                    else if ((rX3fDirectoryEntryI.ImageType == 2) && (rX3fDirectoryEntryI.DataFormat == 11)) { }
                    else if ((rX3fDirectoryEntryI.ImageType == 2) && (rX3fDirectoryEntryI.DataFormat == 18)) { }
                    else if ((rX3fDirectoryEntryI.ImageType == 3) && (rX3fDirectoryEntryI.DataFormat == 6))
                    {
                        // A format 6 block holds 1024 ushort values, then 1024 uint code words,
                        // then the packed image bits, and finally one uint per row giving where
                        // that row starts.
                        rTiffStream.Seek((long)rX3fDirectoryEntryI.DataOffset, System.IO.SeekOrigin.Begin);
                        FileError rFileError;
                        //
                        uint[] tHuffs;
                        ushort[] tHuffMax;
                        uint[] uRows;
                        //
                        tHuffMax = new ushort[1024];
                        if ((LastError = rFileError = rTiffStream.Read(ref tHuffMax)) != null)
                            return;
                        tHuffs = new uint[1024];
                        if ((LastError = rFileError = rTiffStream.Read(ref tHuffs)) != null)
                            return;
                        uRows = new uint[rX3fDirectoryEntryI.Rows];
                        long dataPosition;
                        dataPosition = rTiffStream.Position;
                        // The image bit length is the block length minus the tables already read
                        // and the row table. For example, 1,000,000 - (2,048 + 4,096) - 100 rows *
                        // 4 = 993,456 bytes.
                        long imageDataLength = rX3fDirectoryEntryI.DataLength - (rTiffStream.Position - rX3fDirectoryEntryI.DataOffset) - (uRows.Length * sizeof(uint));
                        // A negative length, or one beyond the stream length, abandons the decode
                        // before the buffer is allocated.
                        if ((imageDataLength < 0) || (imageDataLength > rTiffStream.Length))
                            return;
                        byte[] imageData = new byte[imageDataLength];
                        // This read carries the stream to the row table at the end of the block.
                        // Decoding later rereads the same bytes through BitStream from
                        // dataPosition.
                        if ((LastError = rFileError = rTiffStream.Read(ref imageData)) != null)
                            return;
                        if ((LastError = rFileError = rTiffStream.Read(ref uRows)) != null)
                            return;
                        //
                        HuffmanNode huffmanNode = new HuffmanNode();
                        for (int i = 0 ; i < tHuffs.Length ; i++)
                        {
                            // The top 5 bits of a code word give its length and the low 27 bits
                            // give the code. For example, 0x18000005 gives length 3 and code 101.
                            // Words with length 0 are skipped.
                            uint code = (tHuffs[i] & 0xf8000000) >> 27;
                            if (code != 0)
                            {
                                uint save = tHuffs[i] & 0x7ffffff;
                                uint value = tHuffMax[i];
                                // The code is paired with the ushort at the same index, which
                                // becomes the difference the tree returns for that code.
                                huffmanNode.Add(save, code, value);
                            }
                        }
                        rTiffStream.Position = dataPosition;
                        // The bit stream starts back at dataPosition and is limited to the image
                        // bit length computed above.
                        BitStream bitStream = new BitStream(rTiffStream, ((uint)imageData.Length * 8));
                        this._BitsPerSample = 15; // Affects floating point decoding.
                        base.RawSizeSet(this.Width, this.Height);
                        // Apparently there is a special x3f column and row that plain file readers are to discard.
                        uint[] keepColRow = null;
                        string model = ImageProperties.Get(ImageProperties.Property.Model);
                        // KeepImageArea, when present, supplies the column and row offsets that
                        // are subtracted from the active area below.
                        X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM x3fDirectoryEntryCMb = rX3fDirectoryEntryC.Find("KeepImageArea") as X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM;
                        if (x3fDirectoryEntryCMb != null)
                            keepColRow = x3fDirectoryEntryCMb.MatrixData as uint[];
                        x3fDirectoryEntryCMb = rX3fDirectoryEntryC.Find("ActiveImageArea") as X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM;
                        if (x3fDirectoryEntryCMb != null)
                        {
                            uint[] uints = x3fDirectoryEntryCMb.MatrixData as uint[];
                            // x3f has a special column & row at the beginning which plain readers are to eliminate.
                            if (keepColRow != null)
                            {
                                // Example: an active area of 10, 20, 109, 219 with keep offsets 1,
                                // 1 becomes 9, 19, 108, 218, so the crop is shifted but keeps the
                                // size 100 by 200.
                                uints[0] -= keepColRow[0];
                                uints[1] -= keepColRow[1];
                                uints[2] -= keepColRow[0];
                                uints[3] -= keepColRow[1];
                            }
                            this.CropOriginSet(uints[0], uints[1]);
                            this.CropSizeSet(uints[2] - uints[0] + 1, uints[3] - uints[1] + 1);
                            this.ActiveRangeSet(uints[0], uints[2], uints[1], uints[3]);
                        }
                        //
                        //
                        //
                        if (model == "SIGMA SD9")
                        {
                            // For the listed models the black level is zeroed here. Every branch
                            // leaves DarkShieldColumn at int.MaxValue, so PreCompute skips the
                            // dark column histograms for this format.
                            this.DarkShieldColumn = 2147483647;
                            this.BlackLevel[0] = this.BlackLevel[1] = this.BlackLevel[2] = this.BlackLevel[3] = 0.0;
                        }
                        else if (model == "SIGMA SD10")
                        {
                            this.DarkShieldColumn = 2147483647;
                            this.BlackLevel[0] = this.BlackLevel[1] = this.BlackLevel[2] = this.BlackLevel[3] = 0.0;
                        }
                        else if (model == "SIGMA SD14\0")
                        {
                            this.DarkShieldColumn = 2147483647;
                            this.BlackLevel[0] = this.BlackLevel[1] = this.BlackLevel[2] = this.BlackLevel[3] = 0.0;
                        }
                        else this.DarkShieldColumn = 2147483647; // No dark shield column.
                        ushort[] x = new ushort[2];
                        x[0] = 6;
                        x[1] = 1;
                        // This is the same interleaved three-plane layout as the format 30 path,
                        // so later processing treats both alike.
                        this.CFARepeatPatternDimSet(x);
                        // CFAPattern_Type_Each.
                        this.CFAPatternSet(new byte[] { 0, 1, 2, 0, 1, 2 }, false);
                        //
                        this._ImageData = new short[this.Height][];
                        //
                        // Depending on camera type, the (say) red lowest value will be
                        // some offset over zero, other cameras it may be substantilly negative.
                        //
                        short[] minimum = new short[] { 0x7fff, 0x7fff, 0x7fff };
                        // The seeds are short.MaxValue and -1, so the first row's extremes replace
                        // them.
                        short[] maximum = new short[] { -1, -1, -1 };
                        // camera to XYZ matricies.
                        X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM camToXYZ = rX3fDirectoryEntryC.Find("CamToXYZ_Flash") as X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM;
                        //
                        //
                        //
                        for (int row = 0; row < rX3fDirectoryEntryI.Rows; row++)
                        {
                            // Out of sync?
                            if (bitStream.Position < uRows[row] * 8)
                            {
                                // uRows gives each row's start in bytes, and the bit reader's
                                // position is in bits. When the reader lags, it skips forward to
                                // the row start; it never moves back.
                                uint askSkip = uRows[row] * 8 - bitStream.Position;
                                bitStream.SkipBits((byte)askSkip);
                            }
                            //
                            // Each row the color offset from previous starts at zero.
                            this._ImageData[row] = new short[this.Width * 3];
                            short[] huffSigned = new short[] { 0, 0, 0 };
                            short[] huffMin = new short[] { 0x7fff, 0x7fff, 0x7fff };
                            short[] huffMax = new short[] { -1, -1, -1 };
                            for (int col = 0; col < rX3fDirectoryEntryI.Columns; col++)
                            {
                                for (int c = 0; c < 3; c++)
                                {
                                    // Get returns a uint, and the cast keeps its low 16 bits, so a
                                    // table value such as 0xFFFE acts as a difference of -2.
                                    short get = (short)huffmanNode.Get(ref bitStream);
                                    // Each plane accumulates its own differences along the row.
                                    // For example, differences 100, -3 and 5 store 100, 97 and 102
                                    // in successive pixels of that plane.
                                    huffSigned[c] = (short)(huffSigned[c] + get);
                                    if (huffMin[c] > huffSigned[c])
                                        huffMin[c] = huffSigned[c];
                                    if (huffMax[c] < huffSigned[c])
                                        huffMax[c] = huffSigned[c];
                                    this._ImageData[row][col * 3 + c] = huffSigned[c];
                                }
                            }
                            //
                            for (int c = 0; c < 3; c++)
                            {
                                // The row's extremes are folded into the running minimum and
                                // maximum of each plane over the whole image.
                                if (minimum[c] > huffMin[c])
                                    minimum[c] = huffMin[c];
                                if (maximum[c] < huffMax[c])
                                    maximum[c] = huffMax[c];
                            }
                        }
                        short huffMinMin = minimum[0];
                        if (huffMinMin > minimum[1]) huffMinMin = minimum[1];
                        if (huffMinMin > minimum[2]) huffMinMin = minimum[2];
                        this._Signed = true; // Signed sample data.
                        //
                        {
                            // White level of each color from its linearization curve.
                            X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM linLUTSEntry = rX3fDirectoryEntryC.Find("LinLUTS") as X3fDirectoryEntryC.X3fDirectoryEntryCMb.X3fDirectoryEntryCMbM;
                            if (linLUTSEntry != null)
                            {
                                // The curves sit back to back, 0x1000 entries per colour. Checking
                                // for more than 0x2000 entries ensures the third curve has begun.
                                ushort[] linCurves = linLUTSEntry.MatrixData as ushort[];
                                // Greatest entry of each color's curve of 0x1000 entries.
                                if ((linCurves != null) && (linCurves.Length > 0x2000))
                                {
                                    // i / 0x1000 selects the colour. For example, index 0x1800
                                    // updates WhiteLevel[1]. Only the first 0x3000 entries are
                                    // scanned.
                                    for (int i = 0; i < linCurves.Length && i < 0x3000; i++)
                                    {
                                        if (this.WhiteLevel[i / 0x1000] < linCurves[i])
                                            this.WhiteLevel[i / 0x1000] = linCurves[i];
                                    }
                                }
                            }
                            //
                            //
                            this.Parent = rX3fDirectoryEntryI.Parent;
                        }
                    }
                }
                return;
            }

            /// <summary>
            /// Compute white level, dark shield column statistics and black level before the data dump.
            /// </summary>
            /// <returns></returns>
            public string PreCompute()
            {
                string ret = "";
                // The WL line appears only when the first white level is nonzero, which happens
                // only after the LinLUTS scan above has filled it.
                if(this.WhiteLevel[0]!=0)
                    ret += "WL\t"+this.WhiteLevel[0]+"\t"+
                    this.WhiteLevel[1]+"\t"+
                    this.WhiteLevel[2]+"\r\n";
                // int.MaxValue marks the absence of a dark shield column, so the histograms run
                // only when the format 30 path found one.
                if (DarkShieldColumn != 2147483647)
                {
                    RawData.Histogram[] histogramBL = new RawData.Histogram[3];
                    {
                        for (int i = 0; i < histogramBL.Length; i++)
                        {
                            // Histogram of the dark shield column for each color.
                            histogramBL[i] = new RawData.Histogram(this.BitsPerSample, false, false);
                            // Index DarkShieldColumn * 3 + i picks plane i of that column from
                            // each row's interleaved samples.
                            for (int y = 0; y < this.Height; y++)
                                histogramBL[i].Add(this._ImageData[y][DarkShieldColumn * 3 + i]);
                            histogramBL[i].ComputeCountAndRange(); // Statistics require the range first.
                            histogramBL[i].ComputeStatistics();
                        }
                    }
                    //
                    ret+="COLBL\t"+this.DarkShieldColumn.ToString()+"\r\n";
                    // The histograms and the statistics are appended under the labels HBL and
                    // STATBL, after the COLBL line naming the column.
                    ret += RawData.Histogram.DumpHistograms("HBL", ref histogramBL);
                    ret += RawData.Histogram.DumpStatistics("STATBL", new RawData.Histogram[][] { histogramBL });
                }
                //
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.BlackLevel))
                {
                    double fBlackLevel = (double)Utility.FeatureList.GetValue(Utility.FeatureList.Feature.BlackLevel);
                    // A NaN value leaves BlackLevel as the decoder set it and adds no BL line.
                    if (!double.IsNaN(fBlackLevel))
                    {
                        // The same black level is set for all four entries. Because ToDump runs
                        // PreCompute before Compute, this override affects the computation that
                        // follows.
                        this.BlackLevel[0] = this.BlackLevel[1] = this.BlackLevel[2] = this.BlackLevel[3]
                        = fBlackLevel;
                        ret += "BL\t" + fBlackLevel + "\r\n";
                    }
                }
                return ret;
            }

            // 
            // Public methods, constructors, voids, extensions, etc.
            // 

            /// <summary>
            /// Return a simple string for file "dump."
            /// </summary>
            /// <returns></returns>
            public override string ToDump()
            {
                string ret = "";
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
                {
                    // Example of the metadata line: offset 0x1A2B with a 2640 by 1760 image at 15
                    // bits prints as 00001A2B: X3f data - 2640x1760@15-bits.
                    ret += string.Format("{0:X8}: X3f data - {1:D}x{2:D}@{3:D}-bits", this.DataOffset, Width, Height, BitsPerSample) + "\r\n";
                }
                // Write dump of image buffer(s).
                try
                {
                    // The order matters: PreCompute may replace the black levels before Compute
                    // uses the data, and the base dump comes last.
                    ret += PreCompute();
                    Compute();
                    ret += "\r\n" + base.ToDump();
                }
                catch
                {
                    // Presumably an invalid-log or otherwise unsupported calculation?
                }
                // Text appended before an exception stays in ret. PreCompute's lines survive a
                // failing Compute, while the base dump is either added whole or not at all.
                return ret;
            }

            // 
            // Private classes, variables, voids, extensions, etc.
            // 

            public struct X3fDecode
            {
                /// <summary>
                /// Bits is the code length in bits. Shift is the table index, which the format 30
                /// decoder uses as the count of difference bits after the code.
                /// </summary>
                public byte Bits
                {
                    get
                    {
                        return this._Bits;
                    }
                }
                public byte Shift
                {
                    get
                    {
                        return this._Shift;
                    }
                }
                public X3fDecode(byte vBits, byte vShift)
                {
                    this._Bits = vBits;
                    this._Shift = vShift;
                }
                byte _Bits;
                byte _Shift;
            }

            /// <summary>
            /// A binary tree, walked from the most significant bit of a code. Each leaf holds the
            /// value for the path that leads to it, and Add and Get must use the same bit order.
            /// </summary>
            private class HuffmanNode
            {
                // One of two child nodes.
                HuffmanNode[] NodePair;
                /// <summary>
                /// Nodes that no code ends at keep the constructor's marker value. Get returns that
                /// marker if the stream bits leave the tree before reaching a leaf.
                /// </summary>
                private UInt32 Value;

                internal HuffmanNode()
                {
                    this.NodePair = new HuffmanNode[2];
                    this.Value = 0xdeadbeef;
                }

                /// <summary>
                /// Add a code of the given length with its decoded value.
                /// </summary>
                internal void Add(UInt32 vCode, UInt32 vCodeLength, UInt32 vValue)
                {
                    // The mask starts at the code's top bit. Callers pass lengths of at least 1,
                    // because the constructor skips words whose length field is 0.
                    UInt32 mask = (1u << ((int)vCodeLength - 1));
                    HuffmanNode next = this;
                    while (vCodeLength-- > 0)
                    {
                        // Example: code 101 with length 3 walks child 1, then child 0, then child
                        // 1, creating any missing nodes. It then stores the value at the final
                        // node.
                        int pair = (vCode & mask) == 0 ? 0 : 1;
                        mask >>= 1;
                        if (next.NodePair[pair] == null)
                            next.NodePair[pair] = new HuffmanNode();
                        next = next.NodePair[pair];
                    }
                    // Adding a code that is already present overwrites its value. A code that is a
                    // prefix of a longer one sits on an inner node, where Get's walk does not
                    // stop.
                    next.Value = vValue;
                }

                /// <summary>
                /// Decode the next value from the bit stream.
                /// </summary>
                /// <param name="rBitStream"></param>
                /// <returns></returns>
                internal UInt32 Get(ref BitStream rBitStream)
                {
                    UInt32 mask = 0x80000000;
                    // Peeking 32 bits bounds the longest code that can be decoded. The bits are
                    // consumed only after the walk, by the number of steps actually taken.
                    uint bits = rBitStream.PeekBits(32);
                    byte skip = 0;
                    HuffmanNode next = this;
                    // The walk stops at a node with no children, or where the next bit's branch is
                    // missing.
                    while (next.NodePair[0] != null || next.NodePair[1] != null)
                    {
                        int two = (bits & mask) == 0 ? 0 : 1;
                        if (next.NodePair[two] == null)
                            break;
                        mask >>= 1;
                        skip++;
                        next = next.NodePair[two];
                    }
                    // Only the bits used by the path are skipped. For example, reaching a leaf
                    // after 101 skips 3 bits and returns that leaf's value.
                    rBitStream.SkipBits(skip);
                    return next.Value;
                }
            }
        }
    }
}
