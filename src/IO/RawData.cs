/*
 * Holds one raw sensor image as rows of 16-bit samples, together with its color filter pattern,
 * crop rectangles and per-plane black levels. It turns that image into histograms, statistics,
 * bad-photosite reports, photon-transfer and dynamic-range estimates, uniformity figures and PGM
 * extracts. The pattern and crop values must be in place first, because every pass sorts a
 * photosite by its pattern color (plane 0 to 3) and by whether it lies in a dark margin or in the
 * visible area. Compute fills the histograms chosen by the feature switches, plus the local grid
 * and the bad-photosite list, and ToDump turns them into tab-separated text lines. Photon-transfer
 * points, dynamic-range settings and the IssZScore tally are static, so they are shared by all
 * instances in one run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;

namespace ValteTra.IO
{
    /// <summary>
    /// Nothing in this class assigns the size, bit depth or sample rows, and the pattern and crop
    /// setters are protected. All of them must therefore be set before Compute or ToDump runs.
    /// Within this class only Add, Sub2 and IssZScore change samples.
    /// </summary>
    public class RawData : FileElement
    {
        #region Protected variables set by IfdStripOffset().
        /// <summary>
        /// Read back through BitsPerSample, which narrows it to a byte. It sizes every Histogram,
        /// sets the maximum value in PGM headers and sets the dynamic-range ceiling in CreateGrid.
        /// </summary>
        protected ushort _BitsPerSample;
        protected uint _Height;
        public uint Height { get { return _Height; } }
        protected uint _Width;
        public uint Width { get { return _Width; } }
        /// <summary>
        /// One array per row. A row may hold more entries than Width; Compute then treats each
        /// group of (row length / Width) entries as one column, so 8000 entries over a Width of
        /// 4000 give two entries per column.
        /// </summary>
        protected short[][] _ImageData;
        public short[][] ImageData { get { return _ImageData; } }
        #endregion

        /// <summary>
        /// Set by Add and Sub2. Every Histogram built afterwards gets one more bit of range.
        /// </summary>
        protected bool _Combined; // This is only uses mode is merging paired images
        /// <summary>
        /// Set only by Sub2. It makes each Histogram reserve a negative half of its counters,
        /// centred on its Zero offset.
        /// </summary>
        protected bool _Signed; // This is only uses mode is subtracting unpaired images

        #region Protected variables set by ApplyCropCorrections().
        protected double _CropFactor;
        protected uint _VisibleLft;
        // But not VisibleRht
        // That's calculated, see below.
        protected uint _VisibleTop;
        /// <summary>
        /// Width and height of the visible area. VisibleRht and VisibleBot add them to the origin,
        /// so those bounds are exclusive: an origin of 8 and a width of 6000 cover columns 8 to
        /// 6007.
        /// </summary>
        protected uint _VisibleWidth;
        protected uint _VisibleHeight;
        /// <summary>
        /// The active range lies between the dark margins. In Compute, columns below _ActiveLft or
        /// at and above _ActiveRht are left and right dark columns, and rows outside _ActiveTop to
        /// _ActiveBot are dark rows. The upper bounds are exclusive.
        /// </summary>
        protected uint _ActiveLft;
        protected uint _ActiveRht;
        protected uint _ActiveTop;
        protected uint _ActiveBot;
        #endregion

        /// <summary>
        /// Indexed by plane number (0 R, 1 Gr, 2 Gb, 3 B). CollectPTC subtracts it from each grid
        /// cell's mean, and CreateGrid subtracts it from the full-scale value, so it must be set
        /// before CreateGrid runs.
        /// </summary>
        public double[] BlackLevel = new double[4];

        #region Cropping methods and properties

        /// <summary>
        /// The narrowing cast keeps only the low eight bits of _BitsPerSample.
        /// </summary>
        public byte BitsPerSample                   { get { return (byte)_BitsPerSample; } }
        public bool Combined                        { get { return _Combined; } }

        public bool Signed                          { get { return _Signed; } }


        // Standard crop (not counting potential attempts to meddle with the canvas or visible parameters)
        protected double CropFactor                 { get { return _CropFactor; } }

        // Visible dimensions after cropping and our closely guarded dark edge
        protected uint VisibleLft                   { get { return _VisibleLft; } }
        protected uint VisibleTop                   { get { return _VisibleTop; } }
        /// <summary>
        /// Exclusive bound. Compute, DetectBadPhotosites and CreateGrid test col &lt; VisibleRht
        /// and row &lt; VisibleBot, and CreateGrid takes the visible size as the difference between
        /// the bounds.
        /// </summary>
        protected uint VisibleRht                   { get { return _VisibleLft + _VisibleWidth; } }
        protected uint VisibleBot                   { get { return _VisibleTop + _VisibleHeight; } }

        // Used for black levels
        protected uint ActiveLft                    { get { return _ActiveLft; } }
        protected uint ActiveRht                    { get { return _ActiveRht; } }
        protected uint ActiveTop                    { get { return _ActiveTop; } }
        protected uint ActiveBot                    { get { return _ActiveBot; } }


        /// <summary>
        /// Sets VisibleLft and VisibleTop only.
        /// </summary>
        /// <param name="vLeft"> new VisibleLft </param>
        /// <param name="vTop"> new VisibleTop </param>
        protected void CropOriginSet(uint vLeft, uint vTop)
        {
            // The size is left untouched, so moving the origin shifts VisibleRht and VisibleBot by
            // the same amount.
            _VisibleLft = vLeft;
            _VisibleTop = vTop;
        }

        /// <summary>
        /// Sets ActiveLft, ActiveRht, ActiveTop and ActiveBot only.
        /// </summary>
        /// <param name="vActiveLft"> new ActiveLft </param>
        /// <param name="vActiveRht"> new ActiveRht </param>
        /// <param name="vActiveTop"> new ActiveTop </param>
        /// <param name="vActiveBot"> new ActiveBot </param>
        protected void ActiveRangeSet(uint vActiveLft, uint vActiveRht, uint vActiveTop, uint vActiveBot)
        {
            // No ordering is checked here. Compute counts dark columns as ActiveLft + (Width -
            // ActiveRht) in unsigned arithmetic, so it expects ActiveLft ≤ ActiveRht ≤ Width.
            _ActiveLft = vActiveLft;
            _ActiveRht = vActiveRht;
            _ActiveTop = vActiveTop;
            _ActiveBot = vActiveBot;
        }

        /// <summary>
        /// Sets only _CropFactor
        /// </summary>
        /// <param name="vCropFactor"> New _CropFactor </param>
        protected void CropFactorSet(double vCropFactor)
        {
            _CropFactor = vCropFactor;
        }

        /// <summary>
        /// Sets VisibleWidth and VisibleHeight only.
        /// </summary>
        /// <param name="vWidth"> new VisibleWidth </param>
        /// <param name="vHeight"> new VisibleHeight </param>
        protected void CropSizeSet(uint vWidth, uint vHeight)
        {
            _VisibleWidth = vWidth;
            _VisibleHeight = vHeight;
        }

        /// <summary>
        /// Clear crop boundaries to allow full image to be saved.
        /// </summary>
        /// <param name="vWidth"> new Width </param>
        /// <param name="vHeight"> new Height </param>
        protected void RawSizeSet(uint vWidth, uint vHeight)
        {
            // When vWidth and vHeight equal the image size, the active range covers every row and
            // column. Compute then finds no dark margins, leaves _HB null, and files every
            // photosite under the visible-area branch.
            CropOriginSet(0, 0);
            CropFactorSet(1);
            CropSizeSet(vWidth, vHeight);
            _ActiveLft = 0;
            _ActiveRht = vWidth;
            _ActiveTop = 0;
            _ActiveBot = vHeight;
        }

        #endregion

        #region Implement the PMAP tag(s) in RawData files and extract subimages for PGM files

        #region Enums for CFA plus related arrays and functions

        /// <summary>
        /// Each member's numeric value is the plane number used throughout the class (R 0, Gr 1, Gb
        /// 2, B 3), so the many casts between int planes and this enum depend on this order. Both
        /// greens carry the string value "Green", which DumpBadPhotositesToHtml parses as an
        /// RGBHtmlColor name.
        /// </summary>
        private enum CFAColor
        {
            [Utility.StringValue("Red")]
            R,
            [Utility.StringValue("Green")]
            Gr,
            [Utility.StringValue("Green")]
            Gb,
            [Utility.StringValue("Blue")]
            B
        }

        /// <summary>
        /// Member names must match the CFAColor string values exactly, because
        /// DumpBadPhotositesToHtml finds a member with Enum.Parse on those strings. Each member's
        /// own string value becomes the table cell's BGCOLOR.
        /// </summary>
        private enum RGBHtmlColor
        {
            [Utility.StringValue("FF0000")]
            Red,
            [Utility.StringValue("00FF00")]
            Green,
            [Utility.StringValue("8080FF")]
            Blue
        }

        private int[] _CFAColorGetChannel = new int[(int)CFAColor.B + 1];
        private int CFAColorGetChannel(CFAColor vCFAColor)
        {
            return _CFAColorGetChannel[(int)vCFAColor];
        }

        /// <summary>
        /// Wraps the position into the repeat tile. With a 2×2 tile, row 5 and column 2 read entry
        /// [1, 0]. CFARows and CFACols must be nonzero, or the modulo throws DivideByZeroException.
        /// </summary>
        private CFAColor RowColGetCFAColor(int vRow, int vCol)
        {
            return _CFAArray[vRow % CFARows, vCol % CFACols];
        }

        /// <summary>
        /// To access the color filter array elements outside of this class
        /// </summary>
        /// <returns> A copy of the color filter array cast to ints </returns>
        internal int[,] GetCFAArray()
        {
            // The result is indexed [row, col] like the pattern and holds the plane numbers of the
            // CFAColor members. It is a new array, so changing it does not touch the pattern.
            int[,] result = new int[_CFAArray.GetLength(0), _CFAArray.GetLength(1)];
            for (int col = 0; col < CFACols; ++col)
            {
                for (int row = 0; row < CFARows; ++row)
                {
                    result[row, col] = (int)_CFAArray[row, col];
                }
            }
            return (result);
        }

        #endregion

        #region Variables to hold color filter array

        /// <summary>
        /// Tile size of the color filter pattern. CFARepeatPatternDimSet sets it, and CFAPatternSet
        /// may swap it.
        /// </summary>
        private int CFACols;
        private int CFARows;
        /// <summary>
        /// _CFAArray[row, col] gives the color of each position in one repeat tile.
        /// </summary>
        private CFAColor[,] _CFAArray;

        #endregion

        #region Variables and functions to set and use the color filter array

        /// <summary>
        /// vDim[0] is the column count and vDim[1] the row count. This must run before
        /// CFAPatternSet, which sizes the pattern from these two fields.
        /// </summary>
        protected void CFARepeatPatternDimSet(ushort[] vDim)
        {
            CFACols = vDim[0];
            CFARows = vDim[1];
        }

        /// <remarks>
        /// The TIFF tag 0x828E cfapattern is for an idealized sensor
        /// The NEF tag 0x002d cfaPlaneColor is for how the pixels are arranged on the sensor
        /// I had to make a couple of guesses about missing green/magenta differentiation in some of the cfapattern arrays
        /// </remarks>
        protected void CFAPatternSet(byte[] vPattern, bool vTranspose = false)
        {
            // Transposing swaps the stored dimensions themselves, so RowColGetCFAColor and later
            // callers see the swapped shape. The pattern bytes are still read in row order for the
            // new shape.
            if (vTranspose)
            {
                int swap = CFACols;
                CFACols = CFARows;
                CFARows = swap;
            }
            _CFAArray = new CFAColor[CFARows, CFACols];

            // Pattern bytes are consumed row by row, so vPattern needs at least CFARows × CFACols
            // entries. Codes other than R, G and B leave the slot at the enum default, which is R.
            // Every green starts as Gr here, and the next pass decides which ones become Gb.
            int slot = 0;
            for (int row = 0; row < CFARows; ++row)
            {
                for (int col = 0; col < CFACols; ++col, ++slot)
                {
                    switch ((TiffTagInfo.CFAPattern)vPattern[slot])
                    {
                        case TiffTagInfo.CFAPattern.R: _CFAArray[row, col] = CFAColor.R; break;
                        case TiffTagInfo.CFAPattern.G: _CFAArray[row, col] = CFAColor.Gr; break;
                        case TiffTagInfo.CFAPattern.B: _CFAArray[row, col] = CFAColor.B; break;
                    }
                }
            }

            // Splits the greens by their neighbours, wrapping at tile edges. A green with a Gr
            // above becomes Gb only if blue is below; any other green becomes Gb if blue is to its
            // right. Changes are made in place, top row first, so the check above can see a green
            // already turned into Gb. Trace for the tile R G / G B: the top green has blue above
            // (wrapped) and red to its right (wrapped), so it stays Gr. The bottom green has red
            // above and blue to its right, so it becomes Gb.
            for (int row = 0; row < CFARows; ++row)
            {
                for (int col = 0; col < CFACols; ++col)
                {
                    if (_CFAArray[row, col] == CFAColor.Gr)
                    {
                        int row_up, row_down;

                        row_up = row - 1;
                        if (row_up < 0) { row_up = CFARows - 1; }

                        if (_CFAArray[row_up, col] == CFAColor.Gr)
                        {
                            row_down = row + 1;
                            if (row_down == CFARows) { row_down = 0; }
                            if ((_CFAArray[row_down, col] != CFAColor.Gr) && (_CFAArray[row_down, col] == CFAColor.B))
                            {
                                _CFAArray[row, col] = CFAColor.Gb;
                            }
                        }
                        else if (_CFAArray[row, (col + 1) % CFACols] == CFAColor.B)
                        {
                            // Green beside blue sits on a blue row, so it is the Gb green.
                            _CFAArray[row, col] = CFAColor.Gb;
                        }
                    }
                }
            }

            // These three tile shapes get fixed Gb positions after the neighbour pass. Only the
            // named cells are overwritten; other greens keep what the pass decided.
            if ((CFARows == 1) && (CFACols == 6)) { _CFAArray[0, 4] = CFAColor.Gb; }
            if ((CFARows == 1) && (CFACols == 4)) { _CFAArray[0, 1] = CFAColor.Gb; }
            if ((CFARows == 2) && (CFACols == 4))
            {
                _CFAArray[0, 3] = CFAColor.Gb;
                _CFAArray[1, 1] = CFAColor.Gb;
            }
        }


        // Mapping code to convert non-Bayer format to 4 plane data
        public struct PgmMapEntry
        {
            /// <summary>
            /// One copy instruction: the photosite at (SrcRow, SrcCol) inside a source repeat tile
            /// goes to (DstRow, DstCol) inside the matching output tile.
            /// </summary>
            internal readonly int SrcRow;
            internal readonly int SrcCol;
            internal readonly int DstRow;
            internal readonly int DstCol;

            internal PgmMapEntry(int vSrcRow, int vSrcCol, int vDstRow, int vDstCol)
            {
                SrcRow = vSrcRow;
                SrcCol = vSrcCol;
                DstRow = vDstRow;
                DstCol = vDstCol;
            }
        }

        /// <summary>
        /// A list of copy instructions for one output plane, plus the source tile size. DstRows and
        /// DstCols grow to cover the highest destination index added. Because it is a struct
        /// holding a List reference, copies share one entry list, and a default-constructed value
        /// has a null list.
        /// </summary>
        public struct PgmMap
        {
            internal readonly int SrcRows;
            internal readonly int SrcCols;
            internal List<PgmMapEntry> PgmMapEntryList; // Initialized through constructor

            private int _DstRows;
            internal int DstRows { get { return _DstRows; } }
            private int _DstCols;
            internal int DstCols { get { return _DstCols; } }

            internal PgmMap(int vSrcRows, int vSrcCols)
            {
                SrcRows = vSrcRows;
                SrcCols = vSrcCols;
                _DstRows = 0;
                _DstCols = 0;
                PgmMapEntryList = new List<PgmMapEntry>();
            }


            /// <summary>
            /// Adding destinations (0,0) and then (1,0) leaves DstRows at 2 and DstCols at 1.
            /// </summary>
            internal void Add(int vSrcRow, int vSrcCol, int vDstRow, int vDstCol)
            {
                PgmMapEntryList.Add(new PgmMapEntry(vSrcRow, vSrcCol, vDstRow, vDstCol));
                if (_DstRows < vDstRow + 1) { _DstRows = vDstRow + 1; }
                if (_DstCols < vDstCol + 1) { _DstCols = vDstCol + 1; }
            }
        }

        private PgmMap[] _PgmMapList;
        /// <summary>
        /// Built on first read from the pattern current at that moment and then kept, so a later
        /// CFAPatternSet does not rebuild it. Index 0 holds a fixed 2×2 copy map, and indices 1 to
        /// 4 hold the maps for planes 0 to 3.
        /// </summary>
        public PgmMap[] PgmMapList
        {
            get
            {
                if (_PgmMapList == null)
                {
                    _PgmMapList = new PgmMap[5];     // We will always have four principal components plus one whose combination should give us either the initial image (if the CFA has a repeat pattern smaller than 4x4) or the center (if the design is irregular)
                    // _PgmMapList is assigned before this loop because the loop stores each map
                    // through the PgmMapList property. With the field already set, that nested
                    // getter call just returns the same array.
                    for (int plane = -1; plane < 4; ++plane)
                    {
                        PgmMap pgmMap = new PgmMap(CFARows, CFACols);


                        // For a plane, each source tile row holding at least one photosite of that
                        // plane becomes one output row, with its matching photosites packed to the
                        // left. Trace for the tile R G / G B and plane 1 (Gr): only (0,1) matches,
                        // giving entry (0,1)→(0,0) and a 1×1 output tile. Plane 0 (R) likewise
                        // gives (0,0)→(0,0).
                        if (plane != -1)
                        {
                            int dstRow = 0;
                            for (int srcRow = 0; srcRow < CFARows; ++srcRow)
                            {
                                int dstCol = 0;
                                for (int srcCol = 0; srcCol < CFACols; ++srcCol)
                                {
                                    if ((int)RowColGetCFAColor(srcRow, srcCol) == plane)
                                    {
                                        pgmMap.Add(srcRow, srcCol, dstRow, dstCol);
                                        ++dstCol;
                                    }
                                }
                                if (dstCol != 0) { ++dstRow; }
                            }
                        }
                        else  // We will need the 2x2 array in the center only if not every 16th photosite is the same color (that would require a 16x16 or larger array, such as Canon 5D Mark II, Nikon D3X, Nikon D700)
                        {
                            // Copies the top-left 2×2 block of each source tile unchanged. SrcRows
                            // and SrcCols stay at the full tile size, so the extractors still step
                            // one whole tile per output block. For a 2×2 tile this reproduces the
                            // mosaic as it is.
                            pgmMap.Add(0, 0, 0, 0);
                            pgmMap.Add(0, 1, 0, 1);
                            pgmMap.Add(1, 0, 1, 0);
                            pgmMap.Add(1, 1, 1, 1);
                        }

                        PgmMapList[1 + plane] = pgmMap;
                    }
                }
                return (_PgmMapList);
            }
            private set { _PgmMapList = value; }
        }

        #endregion

        #endregion

        #region Histogram and Statistics

        #region Statistics class

        /// <summary>
        /// Fixed summary of a set of values: count, minimum, maximum, mean and population standard
        /// deviation (divided by n, not n − 1).
        /// </summary>
        public struct Statistics
        {
            #region Public read-only properties

            private readonly uint _Count;
            public uint Count { get { return _Count; } }

            private readonly double _Min;
            public double Min { get { return _Min; } }

            private readonly double _Max;
            public double Max { get { return _Max; } }

            private readonly double _Ave;
            public double Ave { get { return _Ave; } }

            private readonly double _Std;
            public double Std { get { return _Std; } }

            #endregion


            public Statistics(double[] vData)
            {
                // S[0], S[1] and S[2] hold the count, the sum and the sum of squares. The variance
                // is (Σx² − (Σx)²/n)/n, with Math.Abs guarding against a slightly negative result
                // from rounding. For values 2 and 4 it is (20 − 36/2)/2 = 1, a deviation of 1. An
                // empty array throws at vData[0].
                double[] S = new double[3];

                S[0] = vData.Length;
                _Min = _Max = vData[0];
                double X;
                foreach (double v in vData)
                {
                    X = (double)v;
                    if (_Min > X) { _Min = X; }
                    if (_Max < X) { _Max = X; }
                    S[1] += X;
                    S[2] += X * X;
                }
                _Count = (uint)S[0];
                _Ave = S[1] / S[0];
                _Std = Math.Sqrt(Math.Abs(S[2] - S[1] * S[1] / S[0]) / S[0]);
            }

            /// <summary>
            /// Merges summaries. The mean is weighted by count, and the deviation is the square
            /// root of the count-weighted mean of the variances, so the spread between the parts'
            /// means is not added. For counts 10 and 30, means 2 and 6 and deviations 1 and 3, the
            /// result is mean 200/40 = 5 and deviation √(280/40) ≈ 2.646. At least one argument is
            /// needed for pS[0].
            /// </summary>
            public Statistics(params Statistics[] pS)
            {
                double[] S = new double[3];

                _Min = pS[0].Min;
                _Max = pS[0].Max;
                foreach (Statistics s in pS)
                {
                    _Min = Math.Min(_Min, s.Min);
                    _Max = Math.Max(_Max, s.Max);
                    S[0] += s.Count;
                    S[1] += s.Count * s.Ave;
                    S[2] += s.Count * s.Std * s.Std;
                }
                _Count = (uint)S[0];
                _Ave = S[1] / S[0];
                _Std = Math.Sqrt(S[2] / S[0]);
            }

            /// <summary>
            /// Writes one tab-separated line: the label, then every argument's minimum, then all
            /// maxima, means and deviations, each group in argument order with three decimals.
            /// </summary>
            public static string DumpStatistics(string vLabel, params Statistics[] pS)
            {
                string result = "";

                StringBuilder sb = new StringBuilder(result, result.Length + 1024);
                sb.Append(vLabel);
                foreach (Statistics s in pS) { sb.Append("\t" + s.Min.ToString("F3")); }
                foreach (Statistics s in pS) { sb.Append("\t" + s.Max.ToString("F3")); }
                foreach (Statistics s in pS) { sb.Append("\t" + s.Ave.ToString("F3")); }
                foreach (Statistics s in pS) { sb.Append("\t" + s.Std.ToString("F3")); }
                sb.Append("\r\n");
                result = sb.ToString();

                return (result);
            }
        }

        #endregion

        #region Histogram classes

        /// <summary>
        /// Integer histogram with one counter per possible sample value. Signed histograms are
        /// offset by Zero, so value v lives at index Zero + v. Min, Max and TotalCount are valid
        /// only after ComputeCountAndRange, and Ave and Std only after ComputeStatistics runs next.
        /// </summary>
        public class Histogram
        {
            private uint[] _H;
            private int _AccumulationCount;
            private uint _Bits;
            private bool _Signed;
            private int _Zero;
            private int _Min;
            private int _Max;
            private uint _TotalCount;
            private double _Ave;
            private double _Std;

            protected bool Signed { get { return _Signed; } }
            protected int Zero { get { return _Zero; } }

            #region Histogram Constructors

            public Histogram(byte vBits, bool vSigned, bool vCombined)
            {
                _Bits = vBits;
                _Signed = vSigned;

                // Bits is read here, so _Bits must be assigned first. A combined image gets one
                // extra bit. At 12 bits, signed and combined, that is 13 bits: 1 << 14 = 16384
                // counters, Zero 8192, range −8192 to 8191. Unsigned and not combined gives 4096
                // counters for 0 to 4095.
                byte bits = (byte)(vCombined ? Bits + 1 : Bits);
                // Separate histograms and statistics for "combined" vs original

                if (Signed)
                {
                    _H = new uint[1 << (bits + 1)];
                    _Zero = (1 << bits);
                    _Min = -_Zero;
                    _Max = _Zero - 1;
                }
                else
                {
                    _H = new uint[(1 << bits)];
                    _Zero = 0;
                    _Min = 0;
                    _Max = (1 << bits) - 1;
                }
                _TotalCount = 0;
            }

            #endregion

            #region Histogram Accumulation methods

            /// <summary>
            /// No bounds check: a value outside the histogram's range indexes outside the array and
            /// throws. Callers loop between Min and Max, which stay inside the range.
            /// </summary>
            public uint Count(int vValue) { return _H[Zero + vValue]; }

            /// <summary>
            /// Values below the range pass through the ushort cast and are then clamped, so they
            /// land in the top counter instead of throwing. For an unsigned 12-bit histogram, −3
            /// gives index −3, then 65533 through the cast, then 4095, the last counter. A value
            /// above the range is clamped to that counter directly.
            /// </summary>
            public void Add(int vValue)
            {
                int i;

                i = Zero + vValue;           // As an int we could end up with a negative value
                if (i < 0) { i = Zero + (ushort)vValue; } // Detour through ushort to create an overflowed value
                if (i > _H.GetUpperBound(0)) { i = _H.GetUpperBound(0); } // Just in case it overflows instead of underflowing
                _H[i]++;
            }

            /// <summary>
            /// Empties the counters and resets the range to the full span. Ave and Std keep their
            /// old values until ComputeStatistics runs again.
            /// </summary>
            public void Clear()
            {
                _H = new uint[_H.Length];
                _TotalCount = 0;
                _Min = -Zero;           // 0 - Zero
                _Max = _H.GetUpperBound(0) - Zero;
            }

            // These need to be called in sequence

            public uint TotalCount { get { return _TotalCount; } }

            public int Min { get { return _Min; } }
            public int Max { get { return _Max; } }

            /// <summary>
            /// Scans every counter once. Min becomes the first occupied value, Max the last, and
            /// TotalCount their sum. With no data the range stays inverted (Min at the top value,
            /// Max at the bottom), so the statistics loop does nothing and Ave and Std come out as
            /// 0/0, which is NaN. The inverted range also lets the dump methods merge ranges with
            /// plain min and max comparisons.
            /// </summary>
            public void ComputeCountAndRange()
            {
                _TotalCount = 0;
                _Min = _H.GetUpperBound(0) - Zero;
                _Max = -Zero;
                for (int value = 0; value < _H.Length; value++)
                {
                    if (_H[value] > 0)
                    {
                        if (_TotalCount == 0) { _Min = value - Zero; }
                        _TotalCount += _H[value];
                        _Max = value - Zero;
                    }
                }
            }

            #endregion

            #region Statistics methods

            public double Ave { get { return _Ave; } }
            public double Std { get { return _Std; } }

            /// <summary>
            /// This method computes Ave and Std of the histogram values.
            /// </summary>
            public void ComputeStatistics()
            {
                double[] S = new double[3];

                // Walks only from Min to Max, so ComputeCountAndRange must run first. It uses the
                // same population formula as Statistics: counts of 1 at values 2 and 4 give Ave 3
                // and Std 1.
                S[0] = TotalCount;
                for (int value = Min; value <= Max; ++value)
                {
                    uint v = this.Count(value);
                    if (v > 0)
                    {
                        double dv = value;
                        S[1] += v * dv;
                        dv *= dv;
                        S[2] += v * dv;
                    }
                }
                _Ave = S[1] / S[0];
                _Std = Math.Sqrt(Math.Abs(S[2] - S[1] * S[1] / S[0]) / S[0]);
            }

            #endregion

            #region Accumulate Histograms and Statistics

            /// <summary>
            /// Folds another finished histogram into this one. Ave and Std are averaged with equal
            /// weight per accumulated histogram, not per sample, so means of 10 and 20 give 15
            /// whatever the counts. On the first call Min and Max are taken from rH outright.
            /// Counters are summed only across rH's Min to Max, so rH needs ComputeCountAndRange
            /// first.
            /// </summary>
            public void Accumulate(Histogram rH)
            {
                _Ave = (Ave * _AccumulationCount + rH.Ave) / (_AccumulationCount + 1);
                if ((_Max < rH.Max) || (_AccumulationCount == 0)) { _Max = rH.Max; }
                if ((_Min > rH.Min) || (_AccumulationCount == 0)) { _Min = rH.Min; }
                _Std = Math.Sqrt((Std * Std * _AccumulationCount + rH.Std * rH.Std) / (_AccumulationCount + 1));
                _TotalCount += rH.TotalCount;
                _AccumulationCount++;
                for (int value = rH.Min; value <= rH.Max; value++) { _H[value] += rH._H[value]; }
            }


            internal int AccumulationCount { get { return _AccumulationCount; } }
            internal uint Bits { get { return _Bits; } }

            #endregion

            #region Dump histograms and statistics

            /// <summary>
            /// Writes one line per value in the merged range where at least one plane has a count:
            /// label, model, bits, ISO, the value, then each plane's count. The merged range starts
            /// from rH[0] even when it is empty, which works because an empty histogram's range is
            /// inverted. With no data anywhere the result is empty. All histograms must share one
            /// value range, since Count is called across the whole merged range.
            /// </summary>
            public static string DumpHistograms(string vLabel, ref Histogram[] rH)
            {
                StringBuilder dump = new StringBuilder("", 65536);
                string label = vLabel;
                label += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                label += "\t" + rH[0].Bits.ToString();
                label += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);
                int min = rH[0].Min;
                int max = rH[0].Max;

                bool anyData = rH[0].TotalCount != 0;
                for (int plane = 1; plane < rH.Length; ++plane)
                {
                    if (rH[plane].TotalCount != 0)
                    {
                        anyData = true;
                        if (min > rH[plane].Min) { min = rH[plane].Min; }
                        if (max < rH[plane].Max) { max = rH[plane].Max; }
                    }
                }
                if (anyData)
                {
                    uint[] uia = new uint[rH.Length];
                    for (int value = min; value <= max; ++value)
                    {
                        bool anyNonZero = false;
                        for (int plane = 0; plane < uia.Length; ++plane)
                        {
                            uia[plane] = rH[plane].Count(value);
                            anyNonZero |= (uia[plane] != 0);
                        }
                        if (anyNonZero)
                        {
                            dump.Append(label);
                            dump.Append("\t" + value.ToString());
                            for (int plane = 0; plane < uia.Length; ++plane) { dump.Append("\t" + uia[plane].ToString("D")); }
                            dump.Append("\r\n");
                        }
                    }
                }
                string result = dump.ToString();
                return (result);
            }


            /// <summary>
            /// Uses the same layout as the one-dimensional form, with the outer index written after
            /// the label. Each outer entry gets one line per value that has a count in any of its
            /// inner histograms. For _HB the outer index is the pattern row and the inner index the
            /// dark column.
            /// </summary>
            public static string DumpHistograms(string vLabel, ref Histogram[][] rH)
            {
                StringBuilder dump = new StringBuilder("", 65536);
                string label = vLabel;
                label += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                label += "\t" + rH[0][0].Bits.ToString();
                label += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);
                int min = rH[0][0].Min;
                int max = rH[0][0].Max;

                bool anyData = false;

                for (int plane = 0; plane < rH.Length; plane++)
                {
                    for (int pass = 0; pass < rH[plane].Length; ++pass)
                    {
                        if (rH[plane][pass].TotalCount != 0)
                        {
                            anyData = true;
                            if (min > rH[plane][pass].Min) { min = rH[plane][pass].Min; }
                            if (max < rH[plane][pass].Max) { max = rH[plane][pass].Max; }
                        }
                    }
                }

                if (anyData)
                {
                    for (int plane = 0; plane < rH.Length; ++plane)
                    {
                        uint[] uia = new uint[rH[plane].Length];
                        for (int value = min; value <= max; ++value)
                        {
                            bool anyNonZero = false;
                            for (int pass = 0; pass < uia.Length; ++pass)
                            {
                                uia[pass] = rH[plane][pass].Count(value);
                                anyNonZero |= (uia[pass] != 0);
                            }
                            if (anyNonZero)
                            {
                                dump.Append(label);
                                dump.Append("\t" + plane.ToString());
                                dump.Append("\t" + value.ToString());
                                for (int pass = 0; pass < uia.Length; ++pass) { dump.Append("\t" + uia[pass].ToString("D")); }
                                dump.Append("\r\n");
                            }
                        }
                    }
                }
                string result = dump.ToString();
                return (result);
            }

            #region STATH1 & STATHB

            /// <summary>
            /// Writes one line for all groups. After label, model, bits and ISO, each group adds
            /// its minima, maxima, means and deviations in turn. STATH2 passes _H2 and then _HC, so
            /// the visible-area figures come before the centre-disk figures. The bit depth is read
            /// from pH[0][0], so the first group must not be empty.
            /// </summary>
            public static string DumpStatistics(string vLabel, params Histogram[][] pH)
            {
                string result = "";

                string lab = vLabel;
                lab += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                lab += "\t" + pH[0][0].Bits.ToString();
                lab += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);

                StringBuilder sb = new StringBuilder(result, result.Length + 1024);
                sb.Append(lab);
                foreach (Histogram[] pH1 in pH)
                {
                    for (int plane = 0; plane < pH1.Length; ++plane) { sb.Append("\t" + pH1[plane].Min.ToString()); }
                    for (int plane = 0; plane < pH1.Length; ++plane) { sb.Append("\t" + pH1[plane].Max.ToString()); }
                    for (int plane = 0; plane < pH1.Length; ++plane) { sb.Append("\t" + pH1[plane].Ave.ToString("F3")); }
                    for (int plane = 0; plane < pH1.Length; ++plane) { sb.Append("\t" + pH1[plane].Std.ToString("F3")); }
                }
                sb.Append("\r\n");
                result = sb.ToString();
                return (result);
            }

            #endregion

            #region STAT_PM, STAT_PS and STATHG

            /// <summary>
            /// Uses the same line layout for HistogramFloat groups. Minima and maxima are written
            /// with three decimals and shown relative to each histogram's black level.
            /// </summary>
            public static string DumpStatistics(string vLabel, params HistogramFloat[][] pH)    // STATPM
            {
                string result = "";

                string lab = vLabel;
                lab += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                lab += "\t" + pH[0][0].Bits.ToString();
                lab += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);

                StringBuilder sb = new StringBuilder(result, result.Length + 1024);
                sb.Append(lab);
                foreach (HistogramFloat[] pH1 in pH)
                {
                    for (int plane = 0; plane < pH1.Length; ++plane) { sb.Append("\t" + pH1[plane].Min.ToString("F3")); }
                    for (int plane = 0; plane < pH1.Length; ++plane) { sb.Append("\t" + pH1[plane].Max.ToString("F3")); }
                    for (int plane = 0; plane < pH1.Length; ++plane) { sb.Append("\t" + pH1[plane].Ave.ToString("F3")); }
                    for (int plane = 0; plane < pH1.Length; ++plane) { sb.Append("\t" + pH1[plane].Std.ToString("F3")); }
                }
                sb.Append("\r\n");
                result = sb.ToString();
                return (result);
            }

            /// <summary>
            /// Writes one line per histogram instead of one line overall: outer index n, the inner
            /// position, then min, max, mean and deviation. For _HB these indices are the pattern
            /// row and the dark column.
            /// </summary>
            public static string DumpStatisticsN(string vLabel, Histogram[][] pH) // STATHG
            {
                string result = "";

                string lab = vLabel;
                lab += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                lab += "\t" + pH[0][0].Bits.ToString();
                lab += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);

                StringBuilder sb = new StringBuilder(result, result.Length + 1024);

                for (int n = 0; n < pH.Length; ++n)
                {
                    int plane = 0;
                    foreach (Histogram pH2 in pH[n])
                    {
                        sb.Append(lab);
                        sb.Append("\t" + n.ToString());
                        sb.Append("\t" + plane.ToString());
                        ++plane;
                        sb.Append("\t" + pH2.Min.ToString());
                        sb.Append("\t" + pH2.Max.ToString());
                        sb.Append("\t" + pH2.Ave.ToString("F3"));
                        sb.Append("\t" + pH2.Std.ToString("F3"));
                        sb.Append("\r\n");
                    }
                }
                result = sb.ToString();

                return (result);
            }

            #endregion

            #region STAT_HX and STAT_HY

            /// <summary>
            /// Lines are grouped by plane (pass 0 to 3) first, then by outer index, and histograms
            /// without data are skipped. Every inner array needs at least four entries. For the
            /// per-column _HX and per-row _HY arrays, n is the column or row.
            /// </summary>
            public static string DumpStatistics1(string vLabel, params Histogram[][] pH)
            {
                string result = "";

                string lab = vLabel;
                lab += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                lab += "\t" + pH[0][0].Bits.ToString();
                lab += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);

                StringBuilder sb = new StringBuilder(result, result.Length + 1024);

                for (int pass = 0; pass < 4; ++pass)
                {
                    for (int n = 0; n < pH.Length; ++n)
                    {
                        Histogram[] h1 = pH[n];
                        if (h1[pass].TotalCount != 0)
                        {
                            sb.Append(lab + "\t" + n.ToString() + "\t" + pass.ToString());
                            sb.Append("\t" + h1[pass].Min.ToString());
                            sb.Append("\t" + h1[pass].Max.ToString());
                            sb.Append("\t" + h1[pass].Ave.ToString("F3"));
                            sb.Append("\t" + h1[pass].Std.ToString("F3"));
                            sb.Append("\r\n");
                        }
                    }
                }
                result = sb.ToString();
                return (result);
            }

            #endregion

            #endregion
        }

        /// <summary>
        /// Keeps running sums, not counters: count, minimum, maximum, and the sums of values and of
        /// squares. Min, Max and Ave are reported minus the black level given to the constructor.
        /// Std is not shifted, because a constant offset does not change the spread.
        /// </summary>
        public class HistogramFloat
        {
            private uint _Bits;
            private float _BlackLevel;
            private float _Min;
            private float _Max;
            private uint _TotalCount;
            private double[] Sum;
            private double _Ave;
            private double _Std;

            #region Properties

            internal uint Bits { get { return _Bits; } }
            internal float BlackLevel { get { return _BlackLevel; } }
            public uint TotalCount { get { return _TotalCount; } }

            public float Min { get { return _Min - _BlackLevel; } }
            public float Max { get { return _Max - _BlackLevel; } }

            public double Ave { get { return _Ave - _BlackLevel; } }
            public double Std { get { return _Std; } }

            #endregion

            public HistogramFloat(uint vBits, double vBlackLevel)
            {
                _Bits = vBits;
                _BlackLevel = (float)vBlackLevel;
                this.Clear();
            }

            public void Add(float vValue)
            {
                // Clear starts Min at float.MaxValue and Max at float.MinValue, so the first Add
                // sets both. With no Adds, those extremes are what Min and Max report.
                if (_Min > vValue) { _Min = vValue; }
                if (_Max < vValue) { _Max = vValue; }
                _TotalCount++;
                Sum[0]++; Sum[1] += vValue; Sum[2] += (double)vValue * vValue;
            }

            public void Clear()
            {
                _Min = float.MaxValue;
                _Max = float.MinValue;
                _TotalCount = 0;
                Sum = new double[3];
                _Ave = double.NaN;
                _Std = double.NaN;
            }

            /// <summary>
            /// Call this after the last Add. With no values Sum[0] is 0, and both results are NaN,
            /// the same values Clear leaves.
            /// </summary>
            public void ComputeStatistics()
            {
                _Ave = Sum[1] / Sum[0];
                _Std = Math.Sqrt(Math.Abs(Sum[2] - Sum[1] * Sum[1] / Sum[0]) / Sum[0]);
            }
        }

        #endregion

        #region HistogramScaled class

        /// <summary>
        /// Histogram over doubles with fixed-width bins of Step, starting at Lo. Values round to
        /// the nearest bin centre Lo + i·Step, and anything beyond either end is counted in the end
        /// bin.
        /// </summary>
        protected class HistogramScaled
        {
            private uint[] _H;

            private double _Lo;
            private double _Step;

            private double _Min;
            private double _Max;

            private uint _TotalCount;

            private double _Ave;
            private double _Std;

            #region Histogram Constructors

            public HistogramScaled(double vLo, double vHi, double vStep)
            {
                _Lo = vLo;
                _Step = vStep;

                int i, j;
                // The bin count comes from the truncated quotients of both ends by the step. For
                // (−40, 1000, 1), i = −40 and j = 1000, giving 1041 bins with centres −40 to 1000.
                // Clear is not called, so Min, Max and the totals start at zero.
                i = (int)(vLo / vStep);
                j = (int)(vHi / vStep);

                _H = new uint[j - i + 1];
            }
            #endregion

            #region Histogram Accumulation methods

            /// <summary>
            /// Uses the same rounding and clamping as Add, so any value returns its bin's count.
            /// With Lo −40 and Step 1, 2.4 gives 42.4 + 0.5 → 42, the bin centred at 2.
            /// </summary>
            public uint Count(double vValue)
            {
                int i = (int)((vValue - Lo) / Step + 0.5);
                if (i < 0) { i = 0; }
                if (i > _H.GetUpperBound(0)) { i = _H.GetUpperBound(0); }
                return (_H[i]);
            }

            protected double Lo { get { return _Lo; } }
            protected double Step { get { return _Step; } }

            public void Add(double vValue)
            {
                // Adding 0.5 before the truncating cast rounds to the nearest bin for values at or
                // above Lo. Below Lo the cast truncates toward zero and the index is then clamped:
                // −100 gives −59.5 → −59 → 0.
                int i = (int)((vValue - Lo) / Step + 0.5);
                if (i < 0) { i = 0; }
                if (i > _H.GetUpperBound(0)) { i = _H.GetUpperBound(0); }
                _H[i]++;
            }

            public void Clear()
            {
                _H = new uint[_H.Length];
                _TotalCount = 0;
                _Min = _Lo;
                // After Clear the range reaches one step past the last bin centre, until
                // ComputeCountAndRange narrows it.
                _Max = _Lo + _H.Length * Step;
            }

            // These need to be called in sequence

            public uint TotalCount { get { return _TotalCount; } }

            public double Min { get { return _Min; } }
            public double Max { get { return _Max; } }

            /// <summary>
            /// Same scan as Histogram.ComputeCountAndRange, but Min and Max are bin centres. With
            /// no data they stay inverted (last centre, Lo), so ComputeStatistics skips its loop
            /// and gives NaN.
            /// </summary>
            public void ComputeCountAndRange()
            {
                _TotalCount = 0;
                _Min = _Lo + _H.GetUpperBound(0) * Step;
                _Max = _Lo;
                for (int i = 0; i < (uint)_H.Length; i++)
                {
                    if (_H[i] > 0)
                    {
                        if (_TotalCount == 0) { _Min = _Lo + i * Step; }
                        _TotalCount += _H[i];
                        _Max = _Lo + i * Step;
                    }
                }
            }

            #endregion

            #region Statistics methods

            public double Ave { get { return _Ave; } }
            public double Std { get { return _Std; } }

            /// <summary>
            /// This method computes Ave and Std of the histogram values.
            /// </summary>
            public void ComputeStatistics()
            {
                double[] S = new double[3];

                S[0] = TotalCount;
                // Steps through bin centres by adding Step repeatedly, and looks each value up
                // through Count. Count's rounding maps the value back to its bin even after small
                // floating-point drift. Each bin contributes count × centre, so the mean and
                // deviation are those of the rounded values.
                for (double value = Min; value <= Max; value += Step)
                {
                    uint v = this.Count(value);
                    if (v > 0)
                    {
                        S[1] += v * value;
                        S[2] += v * value * value;
                    }
                }
                _Ave = S[1] / S[0];
                _Std = Math.Sqrt(Math.Abs(S[2] - S[1] * S[1] / S[0]) / S[0]);
            }
            #endregion

            public string DumpHistogram(string vLabel)
            {
                string result = "";

                // Walks the bin indices from Min to Max and writes one line per non-empty bin: the
                // label, the bin centre with one decimal, and the count.
                for (int i = (int)((Min - Lo) / Step + 0.5); i <= (int)((this.Max - Lo) / Step + 0.5); i++)
                {
                    double f;
                    uint v;

                    f = Lo + i * Step;
                    v = Count(f);
                    if (v > 0)
                    {
                        result += vLabel;
                        result += "\t" + f.ToString("F1");
                        result += "\t" + v.ToString();
                        result += "\r\n";
                    }
                }
                return (result);
            }

            /// <summary>
            /// Writes one line: the label, Min and Max with one decimal, then Ave and Std with
            /// three.
            /// </summary>
            public string DumpStatistics(string vLabel)
            {
                string result = "";

                StringBuilder sb = new StringBuilder(result, result.Length + 1024);
                sb.Append(vLabel);
                sb.Append("\t" + Min.ToString("F1"));
                sb.Append("\t" + Max.ToString("F1"));
                sb.Append("\t" + Ave.ToString("F3"));
                sb.Append("\t" + Std.ToString("F3"));
                sb.Append("\r\n");
                result = sb.ToString();

                return (result);

            }
        }

        #endregion

        #region protected HistogramScaled _HZ & Statistics _SG

        /// <summary>
        /// z-scores of visible photosites against their grid cell. DetectBadPhotosites builds it
        /// only when BadPhotositesZScore is on, and ToDump writes it out.
        /// </summary>
        private HistogramScaled _HZ;

        /// <summary>
        /// Per-plane summaries of the grid cells' mean-to-deviation ratios, plus their merge, both
        /// made by DetectBadPhotosites. The merged minimum decides whether detection runs, and
        /// DumpBadPhotosites prints the per-plane summaries.
        /// </summary>
        private Statistics[] _SG;
        private Statistics _SGsummary;

        #endregion

        #region protected _H? & computations, data structures and utilities for D._A._N._D._E._L.

        /// <summary>
        /// _HX holds four plane histograms per photosite column and _HY four per row. Both cover
        /// every photosite of the frame, dark margins included.
        /// </summary>
        protected Histogram[][] _HX; // STAT_HX
        protected Histogram[][] _HY; // STAT_HY

        /// <summary>
        /// _H1 has one histogram per plane for the dark columns and dark rows. _HB has one per
        /// pattern row and dark column, for the left and right margins only. Zero samples are left
        /// out of both in the dark columns but kept in _H1 for the dark rows.
        /// </summary>
        protected Histogram[] _H1; // STAT_H1
        protected Histogram[][] _HB; // STAT_HB

        /// <summary>
        /// _H2 has one histogram per plane over the visible area. _HC holds the same restricted to
        /// a disk around the frame centre (see Compute).
        /// </summary>
        protected Histogram[] _H2; // STAT_H2
        public Histogram[] H2 { get { return (_H2); } } // For Bad Photosite Statistics Summary only
        protected Histogram[] _HC; // STAT_H2[1]
        public Histogram[] HC { get { return (_HC); } }

        #region Method Compute() with supporting methods and data structures for DANDEL1()

        /// <summary>
        /// Allocates the histograms chosen by the feature switches and creates the grid if asked.
        /// It then scans the image once per plane and finalizes that plane's histograms after its
        /// scan. Finally it finalizes _HB and runs bad-photosite detection. Histograms left null
        /// are skipped throughout, so later readers must check for null.
        /// </summary>
        public void Compute()
        {
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_FPN) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_Gain))
            {
                _H2 = new Histogram[] { new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined) };
            }
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_FPN) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_Gain))
            {
                _HC = new Histogram[] { new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined) };
            }
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms))
            {
                _HX = new Histogram[Width][];
                for (int col = 0; col < Width; ++col) { _HX[col] = new Histogram[] { new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined) }; }
                _HY = new Histogram[Height][];
                for (int row = 0; row < Height; ++row) { _HY[row] = new Histogram[] { new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined) }; }
            }
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics))
            {
                _H1 = new Histogram[] { new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined) };
                // The left dark columns, then the right ones; one histogram row per CFA row.
                uint darkColumns = ActiveLft + (Width - ActiveRht);
                // For Width 4000, ActiveLft 8 and ActiveRht 3990 there are 8 + 10 = 18 dark
                // columns. Left columns 0–7 map to slots 0–7, and right columns 3990–3999 map to
                // slots 8–17. When there are none, _HB stays null.
                if (darkColumns > 0)
                {
                    _HB = new Histogram[CFARows][];
                    for (int row = 0; row < _HB.Length; ++row)
                    {
                        _HB[row] = new Histogram[darkColumns];
                        for (int col = 0; col < darkColumns; ++col) { _HB[row][col] = new Histogram(BitsPerSample, Signed, Combined); }
                    }
                }
            }
            // CreateGrid must run before the scan, because the visible-area branch files each
            // photosite into its cell through GetGrid.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Grid))
            { this.CreateGrid(); }

            // Number of sample entries per column; a row with exactly Width entries gives 1. The
            // column loop runs over every entry, and colCFA divides back to the column used for
            // the crop tests and _HX. The pattern color is looked up with the raw entry index.
            int pixelWidth = (int)(_ImageData[0].Length / Width);
            // Each pass reads the whole image but keeps only one plane's photosites. Each plane's
            // histograms are therefore complete at the end of its pass and are finalized there,
            // before the next plane starts.
            for (int plane = 0; plane < 4; ++plane)
            {
                CFAColor color = (CFAColor)plane;
                for (int row = 0; row < Height; ++row)
                {
                    for (int col = 0; col < Width * pixelWidth; ++col)
                    {
                        if (RowColGetCFAColor(row, col) == color)
                        {
                            int v = _ImageData[row][col];
                            int colCFA = col / pixelWidth;

                            if (_HX != null) { _HX[colCFA][plane].Add(v); }
                            if (_HY != null) { _HY[row][plane].Add(v); }
                            // Classification order matters: left and right dark columns first,
                            // then dark rows within the active columns, then the visible area.
                            // Photosites inside the active area but outside the visible rectangle
                            // reach only _HX and _HY.
                            if ((colCFA < ActiveLft) || (colCFA >= ActiveRht))
                            {
                                // This range holds black photosites to left and right of the sensor
                                if (v != 0)
                                {
                                    if (_H1 != null) { _H1[plane].Add(v); }
                                    if (_HB != null)
                                    {
                                        // The row's position in the pattern tile picks the
                                        // histogram row, so rows with the same pattern phase share
                                        // histograms.
                                        int rowCFA = row % _HB.Length;
                                        if (colCFA < ActiveLft)
                                        {
                                            _HB[rowCFA][colCFA].Add(v);
                                        }
                                        else
                                        {
                                            _HB[rowCFA][ActiveLft + colCFA - ActiveRht].Add(v);
                                        }
                                    }
                                }
                            }
                            else if ((row < ActiveTop) || (row >= ActiveBot))
                            {
                                // This range holds black photosites above and below the sensor
                                if (_H1 != null) { _H1[plane].Add(v); }
                            }
                            else if ((colCFA >= VisibleLft) && (colCFA < VisibleRht) && (row >= VisibleTop) && (row < VisibleBot))
                            {
                                // This range holds the visible sensor
                                if (_H2 != null) { _H2[plane].Add(v); }
                                if (_HC != null)
                                {
                                    // drow and dcol are distances from the frame centre in units
                                    // of two photosites, and the test keeps a disk of radius 36
                                    // such units. For Height 4000 and Width 6000, row 2050 and
                                    // column 3040 give drow = 1025 − 1000 = 25 and dcol = 1520 −
                                    // 1500 = 20. Since 625 + 400 = 1025 ≤ 1296, the photosite
                                    // counts.
                                    int drow = row / 2 - (int)(Height / 4);
                                    int dcol = colCFA / 2 - (int)(Width / 4);
                                    if (drow * drow + dcol * dcol <= 36 * 36)
                                    { _HC[plane].Add(v); }
                                }
                                if (_HG != null)
                                {
                                    this.GetGrid(row, colCFA)[plane].Add(v);
                                }
                            }
                        }
                    }
                }
                if (_H1 != null)
                {
                    _H1[plane].ComputeCountAndRange();
                    _H1[plane].ComputeStatistics();
                }
                if (_H2 != null)
                {
                    _H2[plane].ComputeCountAndRange();
                    _H2[plane].ComputeStatistics();
                }
                if (_HC != null)
                {
                    _HC[plane].ComputeCountAndRange();
                    _HC[plane].ComputeStatistics();
                }
                if (_HG != null)
                {
                    this.ComputeGrid(plane);
                }
            }
            // _HB is not split by plane, so it is finalized once, after all four passes.
            if (_HB != null)
            {
                for (int rowcfa = 0; rowcfa < _HB.Length; ++rowcfa)
                {
                    for (int colcfa = 0; colcfa < _HB[rowcfa].Length; ++colcfa)
                    {
                        _HB[rowcfa][colcfa].ComputeCountAndRange();
                        _HB[rowcfa][colcfa].ComputeStatistics();
                    }
                }
            }

            // Detection reads the finished grid, so it must follow the per-plane ComputeGrid calls
            // above. It also needs the Grid feature, since without it _HG is null.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.BadPhotosites)) { DetectBadPhotosites(); }
        }

        #endregion

        #endregion

        #region DANDEL2() bad photosite statistics and supporting methods

        /// <summary>
        /// Works in two stages. First, each grid cell's mean-to-deviation ratio is summarized per
        /// plane; if the smallest ratio over all cells and planes is below 16, only a message is
        /// stored. Otherwise every visible photosite is scored against its cell as z = (value −
        /// cell mean) / cell deviation, and the outliers are collected and sorted by z.
        /// </summary>
        protected void DetectBadPhotosites()
        {
            _BadPhotositesMessage = "";

            _SG = new Statistics[4];
            for (int plane = 0; plane < 4; ++plane)
            {
                // Assumes a rectangular grid, with every grid row as long as _HG[0].
                double[] DA = new double[_HG.Length * _HG[0].Length];
                for (int row = 0; row < _HG.Length; ++row)
                {
                    for (int col = 0; col < _HG[row].Length; ++col)
                    {
                        double d = (double)(_HG[row][col][plane].Ave / _HG[row][col][plane].Std);
                        DA[row * _HG[row].Length + col] = d;
                    }
                }
                _SG[plane] = new Statistics(DA);
            }
            _SGsummary = new Statistics(_SG[0], _SG[1], _SG[2], _SG[3]);
            if (_SGsummary.Min < 16.0) { _BadPhotositesMessage = "The image quality is not good enough to perform bad photosite detection."; }

            if (_BadPhotositesMessage == "")
            {
                _BadPhotosites = null;

                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.BadPhotositesZScore))
                { _HZ = new HistogramScaled(-80, 80, .1); }

                // The feature value is unboxed straight to double, so it must be stored as a boxed
                // double.
                double threshhold = (double)Utility.FeatureList.GetValue(Utility.FeatureList.Feature.BadPhotositesThreshhold);

                List<double> lDA = new List<double>();
                List<BadPhotosite> lS = new List<BadPhotosite>();


                for (int plane = 0; plane < 4; ++plane)
                {
                    CFAColor color = (CFAColor)plane;
                    for (int row = 0; row < Height; ++row)
                    {
                        for (int col = 0; col < Width; ++col)
                        {
                            if ((RowColGetCFAColor(row, col) == color) // Correct pass
                                && (col >= VisibleLft) && (col < VisibleRht) && (row >= VisibleTop) && (row < VisibleBot) // In the visible area
                                )
                            {
                                Histogram h = GetGrid(row, col)[plane];
                                // A NaN deviation, which an empty cell produces, skips the
                                // photosite, so it is neither scored nor flagged.
                                if (!double.IsNaN(h.Std))
                                {
                                    int v = _ImageData[row][col];
                                    double dv = ((double)(v - h.Ave)) / h.Std;
                                    if (_HZ != null)
                                    {
                                        _HZ.Add(dv);
                                    }
                                    // When v is nonzero the second clause is always true. A
                                    // photosite is kept when v is nonzero and z is at or above the
                                    // threshold, or at or below minus twice the threshold. With
                                    // threshold 5, z = 6 and z = −11 are kept, and z = −8 is not.
                                    // Zero-valued photosites are never kept.
                                    if ((v == 0 || !(dv < threshhold) || !(dv > -2 * threshhold))
                                        && (v != 0 || !(h.Ave < 1))
                                        )
                                    {
                                        if (v != 0)
                                        {
                                            lDA.Add(dv);
                                            lS.Add(new BadPhotosite(row, col, dv, h.Ave));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                double[] DA = lDA.ToArray(); // Z-score
                _BadPhotosites = lS.ToArray();

                // Sorts the z-scores ascending and moves the photosite records with them, so
                // _BadPhotosites ends up ordered by z. The dump methods walk it backwards, listing
                // the highest first.
                Array.Sort(DA, _BadPhotosites);

                // The range is always computed, but the statistics only with the Statistics
                // feature, matching what ToDump prints.
                if (_HZ != null)
                {
                    _HZ.ComputeCountAndRange();
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics)) { _HZ.ComputeStatistics(); }
                }
            }
        }

        protected struct BadPhotosite
        {
            public int _Row; public int _Col; public double _ZScore; public double _Ave;
            public BadPhotosite(int vRow, int vCol, double vZScore, double vAve)
            {
                _Row = vRow; _Col = vCol; _ZScore = vZScore; _Ave = vAve;
            }
        }

        protected BadPhotosite[] _BadPhotosites;

        /// <summary>
        /// Empty when detection ran on a good enough grid; otherwise it holds the reason detection
        /// was skipped.
        /// </summary>
        private string _BadPhotositesMessage;

        /// <summary>
        /// Set by CreateGrid so that GetGrid centres the grid over the visible area.
        /// </summary>
        private uint _ColOffset;
        private uint _RowOffset;

        /// <summary>
        /// Writes one fixed-width line per flagged photosite, highest z first: current sample
        /// value, column, row, z, pattern color name and grid-cell mean. Without a list it writes
        /// the stored message or a no-bad-photosites line. A STATGRID line follows when Statistics
        /// is on and detection ran.
        /// </summary>
        protected string DumpBadPhotosites()
        {
            string result = "";

            if (_BadPhotosites != null && _BadPhotosites.Length != 0)
            {
                for (int n = _BadPhotosites.GetUpperBound(0); n >= 0; --n)
                {
                    BadPhotosite bp = _BadPhotosites[n];
                    result += "Bad photosite: ";
                    // The value is read from _ImageData at dump time, so any change to the samples
                    // after detection shows up here.
                    result += _ImageData[bp._Row][bp._Col].ToString().PadLeft(6);
                    result += bp._Col.ToString().PadLeft(5);
                    result += bp._Row.ToString().PadLeft(5);
                    result += bp._ZScore.ToString("F1").PadLeft(5);
                    result += " " + RowColGetCFAColor(bp._Row, bp._Col).ToString().PadRight(2);
                    result += bp._Ave.ToString("F0").PadLeft(5);
                    result += "\r\n";
                }
            }
            else if (_BadPhotositesMessage != "")
            {
                result = result + _BadPhotositesMessage + "\r\n";
            }
            else
            {
                result += "No bad photosites\r\n";
            }

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics) && (_SG != null))
            {
                result += Statistics.DumpStatistics("STATGRID:", _SG[0], _SG[1], _SG[2], _SG[3]);
            }
            return (result);
        }

        /// <summary>
        /// Writes an HTML page named after the input file into the output directory, with one 5×5
        /// table per flagged photosite, highest z first. It always returns an empty string, so
        /// ToDump's text is unchanged. The path is built by plain concatenation, so the output
        /// directory value must end with a path separator.
        /// </summary>
        protected string DumpBadPhotositesToHtml() // This is BADPSDOUT
        {
            string result = "";

            if (_BadPhotosites != null && _BadPhotosites.Length != 0)
            {
                string outputDirectory = (string)Utility.FeatureList.GetValue(Utility.FeatureList.Feature.OutputDirectory);
                string inputFilename = Path.GetFileNameWithoutExtension(ImageProperties.Get(ImageProperties.Property._InputFilename));

                System.IO.Stream o = new System.IO.FileStream(outputDirectory + inputFilename + ".htm", FileMode.Create, FileAccess.Write);
                string message = "";
                message += "<HTML><BODY>\r\n";
                string model = ImageProperties.Get(ImageProperties.Property.Model);
                string isoSpeed = ImageProperties.Get(ImageProperties.Property.ISO);
                message += model + " tested at ISO " + isoSpeed + ".<BR>";
                message += "x and y are in the image; row and col are on the sensor.<BR>";
                if ((VisibleLft == 0) || (VisibleRht == 0)) { message += "(For your sensor x and y are not really known. Contact me via e-mail.)<BR>"; }
                message += "Notice that the center photosite ";
                message += ((_BadPhotosites.Length == 1) ? "value is" : "values are");
                message += " too high compared to the neighbors of the same color.<BR>";

                for (int n = _BadPhotosites.GetUpperBound(0); n >= 0; --n)
                {
                    BadPhotosite bp = _BadPhotosites[n];
                    int row = bp._Row;
                    // Photosites closer than two to any image edge are skipped, since their 5×5
                    // neighbourhood would run outside the sample arrays.
                    if (row - 2 < 0 || row + 2 >= _ImageData.Length) { continue; }
                    int col = bp._Col;
                    if (col - 2 < 0 || col + 2 >= _ImageData[0].Length) { continue; }

                    message += "<BR>\r\n<TABLE>";
                    message += "<TR ALIGN='RIGHT'><TD><TD><TD>x";
                    // The x header is the column relative to the visible origin, and the col
                    // header is the raw sensor column. The y and row cells below do the same for
                    // rows.
                    for (int colcfa = -2; colcfa <= 2; ++colcfa) { message += "<TD>" + (col - VisibleLft + colcfa).ToString(); }
                    message += "</TR>";
                    message += "<TR ALIGN='RIGHT'><TD><TD><TD>col";
                    for (int cfaCol = -2; cfaCol <= 2; ++cfaCol) { message += "<TD>" + (col + cfaCol).ToString(); }
                    message += "</TR>";
                    message += "<TR ALIGN='RIGHT'><TD>y<TD>row<TD><TD><TD><TD><TD><TD></TR>";
                    // colnocfa is the row offset and rowcfa the column offset of each cell from
                    // the flagged photosite.
                    for (int colnocfa = -2; colnocfa <= 2; ++colnocfa)
                    {
                        message += "<TR ALIGN='RIGHT'>";
                        message += "<TD>" + (row - VisibleTop + colnocfa).ToString();
                        message += "<TD>" + (row + colnocfa).ToString() + "<TD>";
                        for (int rowcfa = -2; rowcfa <= 2; ++rowcfa)
                        {
                            message += "<TD BGCOLOR=";
                            // The cell colour goes from pattern color to its string value (R →
                            // Red, both greens → Green, B → Blue). That name selects the
                            // RGBHtmlColor member, whose string value becomes BGCOLOR.
                            string colorName = Utility.EnumGetStringValue(RowColGetCFAColor(row + colnocfa, col + rowcfa));
                            message += Utility.EnumGetStringValue(Enum.Parse(typeof(RGBHtmlColor), colorName));
                            message += ">" + _ImageData[row + colnocfa][col + rowcfa].ToString();
                        }
                        message += "</TR>";
                    }
                    message += "</TABLE>\r\n";
                    message += _ImageData[bp._Row][bp._Col].ToString();
                    message += " is ";
                    message += bp._ZScore.ToString("F1");
                    message += " standard deviations above it's ";
                    message += Utility.EnumGetStringValue(RowColGetCFAColor(bp._Row, bp._Col));
                    message += " neighbors who average ";
                    message += bp._Ave.ToString("F0");
                    message += "<BR>\r\n";
                }
                message += "</BODY></HTML>\r\n";

                // ASCII encoding. The stream was opened with FileMode.Create, so an existing page
                // of the same name is replaced.
                byte[] ba = System.Text.Encoding.ASCII.GetBytes(message);
                o.Write(ba, 0, ba.Length);
                o.Close();
            }
            return (result);
        }

        #endregion

        #region Support methods for Grid()

        /// <summary>
        /// Indexed [grid row][grid column][plane]. CreateGrid builds the local histograms and
        /// Compute fills them; bad-photosite detection, PTC collection and DumpGrid read them.
        /// </summary>
        protected Histogram[][][] _HG;
        public Histogram[][][] HG { get { return _HG; } }

        /// <summary>
        /// Finalizes one plane in every cell. Compute calls it after that plane's scan.
        /// </summary>
        protected void ComputeGrid(int vCFAColor)
        {
            for (int row = 0; row < _HG.Length; ++row)
            {
                for (int col = 0; col < _HG[row].Length; ++col)
                {
                    _HG[row][col][vCFAColor].ComputeCountAndRange();
                    _HG[row][col][vCFAColor].ComputeStatistics();
                }
            }
        }

        /// <summary>
        /// Turns each grid cell into one photon-transfer point per plane: signal = cell mean minus
        /// the plane's black level, and SNR = signal / cell deviation. Points are sorted by signal,
        /// and only those whose SNR beats every earlier one are kept, so (10, 3), (20, 2), (30, 5)
        /// keeps (10, 3) and (30, 5). They are appended to the static lists CreateGrid prepared, so
        /// Compute must already have run with Grid and with C_PDR or C_PTC on.
        /// </summary>
        protected void CollectPTC()
        {
            double[][] DA0 = new double[4][];
            double[][] DA1 = new double[4][];
            for (int plane = 0; plane < 4; ++plane)
            {
                DA0[plane] = new double[_HG.Length * _HG[0].Length];
                DA1[plane] = new double[_HG.Length * _HG[0].Length];
                int n;

                n = 0;
                double bL = BlackLevel[plane];
                for (int row = 0; row < _HG.Length; ++row)
                {
                    for (int col = 0; col < _HG[row].Length; ++col)
                    {
                        DA0[plane][n] = _HG[row][col][plane].Ave - bL;
                        DA1[plane][n] = DA0[plane][n] / _HG[row][col][plane].Std;
                        n++;
                    }
                }

                // Sorting the signals reorders the SNR array with them, keeping each pair
                // together.
                Array.Sort(DA0[plane], DA1[plane]);

                double v1 = 0;
                n = 0;
                for (; n < DA0[plane].Length; ++n)
                {
                    if (v1 < DA1[plane][n])
                    {
                        v1 = DA1[plane][n];
                        _Signal[plane].Add(DA0[plane][n]);
                        _SNR[plane].Add(DA1[plane][n]);
                    }
                }
            }
        }

        #endregion

        #region Variables and computations for PGridW(), PGridH() and PDRate() 

        /// <summary>
        /// Cell side in units of two photosites. CreateGrid replaces this default.
        /// </summary>
        private uint GridSide = 64;

        /// <summary>
        /// Sizes the grid so its cells are roughly square and scale with the visible area, uses an
        /// odd number of cells each way, and centres it on the visible area. Example, visible 6000
        /// × 4000: area / 11088 = 2164 (integer division), × √2 with Grid on ≈ 3060.4, / 1.5 ≈
        /// 2040.3, so GridSide = 45. The 3000 × 2000 half-resolution area then needs 67 × 45 cells,
        /// and the offsets are (3015 − 3000)/2 = 7 and (2025 − 2000)/2 = 12.
        /// </summary>
        protected void CreateGrid()
        {
            uint area = (VisibleRht - VisibleLft) * (VisibleBot - VisibleTop);
            double aspectRatio = (double)(VisibleRht - VisibleLft) / (VisibleBot - VisibleTop);
            double gridArea = area / 11088;
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Grid)) { gridArea *= Math.Sqrt(2); }

            GridSide = (uint)Math.Sqrt(gridArea / aspectRatio);

            uint gridWidth = ((VisibleRht - VisibleLft) / 2 - 1) / GridSide + 1;
            uint gridHeight = ((VisibleBot - VisibleTop) / 2 - 1) / GridSide + 1;

            // An odd count puts one cell at the centre of the visible area.
            if (gridWidth % 2 == 0) { ++gridWidth; }
            if (gridHeight % 2 == 0) { ++gridHeight; }

            _ColOffset = (gridWidth * GridSide - (VisibleRht - VisibleLft) / 2) / 2;
            _RowOffset = (gridHeight * GridSide - (VisibleBot - VisibleTop) / 2) / 2;
            // The outer array is kept if it already exists, but every row is rebuilt with fresh
            // histograms.
            if (_HG == null) { _HG = new Histogram[gridHeight][][]; }
            for (int row = 0; row < gridHeight; ++row)
            {
                _HG[row] = new Histogram[gridWidth][];
                for (int col = 0; col < gridWidth; ++col)
                {
                    _HG[row][col] = new Histogram[] { new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined), new Histogram(BitsPerSample, Signed, Combined) };
                }
            }
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PDR) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PTC))
            {
                // The PTC lists and settings are static and set up only while _Signal is null,
                // which lasts until DumpPTC clears them. Later images therefore add to the same
                // lists.
                if (_Signal == null)
                {
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PDR))
                    {
                        _SNRfactor = Convert.ToDouble(Utility.FeatureList.GetValue(Utility.FeatureList.Feature.C_PDR));
                        if (_SNRfactor == 0) { _SNRfactor = 1; }
                    }
                    else { _SNRfactor = 1; }

                    // Minimum SNR for the dynamic-range figure, scaled by the visible height. With
                    // factor 1 and a visible height of 4000 rows it is 20 / (4000 / 800) = 4.
                    _SNR20 = _SNRfactor * 20.0 / ((VisibleBot - VisibleTop) / 800.0);
                    if ((CFARows == 1) && (CFACols == 6)) { _SNR20 /= Math.Sqrt(3); } // Compensation for non-standard Fuji pattern
                    if ((CFARows == 2) && (CFACols == 4)) { _SNR20 /= 2; } // Compensation for Pentax K-5

                    _DRBits = BitsPerSample; // Saves time in the loop
                    _Signal = new List<double>[4];
                    _SNR = new List<double>[4];
                    for (int plane = 0; plane < 4; ++plane)
                    {
                        // Full-scale signal above black, in stops. With 14 bits and a black level
                        // of 600 it is log2(16384 − 600) ≈ 13.946.
                        _DRMax[plane] = Math.Log(Math.Pow(2, _DRBits) - BlackLevel[plane]) / Math.Log(2);
                        _Signal[plane] = new List<double>();
                        _SNR[plane] = new List<double>();
                    }
                }
            }
        }

        /// <summary>
        /// Maps a visible photosite to its cell: halve its offset from the visible origin, add the
        /// centring offset, and divide by GridSide. In the CreateGrid example, row VisibleTop +
        /// 3999 gives (1999 + 12) / 45 = 44, the last of 45 rows. Callers pass only visible
        /// positions.
        /// </summary>
        protected Histogram[] GetGrid(int vRow, int vCol)
        {
            return (_HG[((vRow - VisibleTop) / 2 + _RowOffset) / GridSide][((vCol - VisibleLft) / 2 + _ColOffset) / GridSide]);
        }

        /// <summary>
        /// Writes all mean lines (per plane and grid row, one value per cell), then all deviation
        /// lines in the same order. Each line starts with ISO, plane and grid row.
        /// </summary>
        public string DumpGrid()
        {
            string result = "";
            string result2 = "";
            string iso = ImageProperties.Get(ImageProperties.Property.ISO);
            for (int plane = 0; plane < 4; plane++)
            {
                for (int row = 0; row < _HG.Length; row++)
                {
                    result += iso + "\t" + plane.ToString() + "\t" + row.ToString();
                    result2 += iso + "\t" + plane.ToString() + "\t" + row.ToString();
                    for (int col = 0; col < _HG[row].Length; col++)
                    {
                        result += "\t" + _HG[row][col][plane].Ave.ToString("F3");
                        result2 += "\t" + _HG[row][col][plane].Std.ToString("F3");
                    }
                    result += "\r\n";
                    result2 += "\r\n";
                }
            }
            return (result + result2);
        }

        #endregion

        #endregion

        #region Utility methods that belong here

        #region Extraction of PGM data

        /// <summary>
        /// Same extraction as ExtractUInt16, with samples converted to float.
        /// </summary>
        public static float[,] ExtractFloat(uint vWidth, uint vHeight, Func<int, int, float> vGetPixel, PgmMap vPgmMap, int vSide)
        {
            float[,] fa = new float[vSide, vSide];

            #region Initialize some stuff

            int centerC0 = (int)vWidth / 2 / vPgmMap.SrcCols; // Center column in CFA
            int colC0 = centerC0 - vSide / vPgmMap.DstCols / 2; // First column in CFA
            int colC9 = colC0 + vSide / vPgmMap.DstCols; // Column to stop
            int centerR0 = (int)vHeight / 2 / vPgmMap.SrcRows; // Center row in CFA
            int rowR0 = centerR0 - vSide / vPgmMap.DstRows / 2; // First row in CFA
            int rowR9 = rowR0 + vSide / vPgmMap.DstRows; // Row to stop

            #endregion

            for (int cfaRow = rowR0; cfaRow < rowR9; ++cfaRow)
            {
                int srcRow = cfaRow * vPgmMap.SrcRows;
                int dstRow = (cfaRow - rowR0) * vPgmMap.DstRows;
                for (int cfaCol = colC0; cfaCol < colC9; ++cfaCol)
                {
                    int srcCol = cfaCol * vPgmMap.SrcCols;
                    int dstCol = (cfaCol - colC0) * vPgmMap.DstCols;
                    foreach (PgmMapEntry pgmMapEntry in vPgmMap.PgmMapEntryList)
                    {
                        float v = (float)vGetPixel(srcRow + pgmMapEntry.SrcRow, srcCol + pgmMapEntry.SrcCol);

                        try
                        {
                            fa[dstRow + pgmMapEntry.DstRow, dstCol + pgmMapEntry.DstCol] = v;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return (fa);
        }


        /// <summary>
        /// Cuts a vSide × vSide window around the frame centre, one source tile at a time,
        /// following the copy instructions of vPgmMap.
        /// </summary>
        public static UInt16[,] ExtractUInt16(uint vWidth, uint vHeight, Func<int, int, ushort> vGetPixel, PgmMap vPgmMap, int vSide)
        {
            ushort[,] ia = new ushort[vSide, vSide];

            #region Initialize some stuff

            // Computes tile coordinates: the tile holding the centre, then as many tiles on either
            // side as fit the output. For Width 6000 and the red map of a 2×2 tile (SrcCols 2,
            // DstCols 1) with vSide 256: centre 3000 / 2 = 1500, first 1500 − 128 = 1372, stop
            // 1628. The resulting 256 tiles give 256 output columns from source columns 2744 to
            // 3254.
            int centerC0 = (int)vWidth / 2 / vPgmMap.SrcCols; // Center column in CFA
            int colC0 = centerC0 - vSide / vPgmMap.DstCols / 2; // First column in CFA
            int colC9 = colC0 + vSide / vPgmMap.DstCols; // Column to stop
            int centerR0 = (int)vHeight / 2 / vPgmMap.SrcRows; // Center row in CFA
            int rowR0 = centerR0 - vSide / vPgmMap.DstRows / 2; // First row in CFA
            int rowR9 = rowR0 + vSide / vPgmMap.DstRows; // Row to stop

            #endregion

            for (int cfaRow = rowR0; cfaRow < rowR9; ++cfaRow)
            {
                int srcRow = cfaRow * vPgmMap.SrcRows;
                int dstRow = (cfaRow - rowR0) * vPgmMap.DstRows;
                for (int cfaCol = colC0; cfaCol < colC9; ++cfaCol)
                {
                    int srcCol = cfaCol * vPgmMap.SrcCols;
                    int dstCol = (cfaCol - colC0) * vPgmMap.DstCols;
                    foreach (PgmMapEntry pgmMapEntry in vPgmMap.PgmMapEntryList)
                    {
                        ushort v = vGetPixel(srcRow + pgmMapEntry.SrcRow, srcCol + pgmMapEntry.SrcCol);

                        // The empty catch drops any write that falls outside the output array
                        // instead of ending the extraction. Reads through vGetPixel sit outside
                        // the try and are not covered.
                        try
                        {
                            ia[dstRow + pgmMapEntry.DstRow, dstCol + pgmMapEntry.DstCol] = v;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            return (ia);
        }

        /// <summary>
        /// Writes a plain-text PGM (P2) file named vOutputFilename + ".pgm". It holds a header line
        /// with width, height and maximum value 2^bits − 1 (16383 for 14 bits), optional '#'
        /// comment lines, then the samples eight per text line.
        /// </summary>
        public static void DumpPgm(uint vWidth, uint vHeight, Func<int, int, ushort> vGetPixel, byte vBitsPerSample, PgmMap vPgmMap, string vOutputFilename, int vSide = 256, List<string> vCommentList = null)
        {
            ushort[,] ui = ExtractUInt16(vWidth, vHeight, vGetPixel, vPgmMap, vSide);

            StreamWriter f = new StreamWriter(vOutputFilename + ".pgm");
            f.WriteLine("P2 {0} {1} {2}", vSide.ToString(), vSide.ToString(), ((1 << vBitsPerSample) - 1).ToString());
            if (vCommentList != null)
            {
                foreach (string comment in vCommentList)
                {
                    f.WriteLine("# {0}", comment);
                }
            }


            for (int row = 0; row < vSide; ++row) // For each row
            {
                // place restarts on each image row. When vSide is not a multiple of 8, a row's
                // last sample ends with a space and the next row continues on the same text line;
                // PGM readers accept any whitespace between samples.
                uint place = 0;
                for (int col = 0; col < vSide; ++col)
                {
                    ushort v = ui[row, col];
                    place = (place + 1) % 8;
                    f.Write(v.ToString());
                    if (place == 0) { f.WriteLine(); } else { f.Write(" "); }
                }
            }
            f.Close();
        }


        /// <summary>
        /// Reads a sample as unsigned, so a negative sample such as −1 in Sub2 data becomes 65535.
        /// </summary>
        private ushort GetPixel(int vRow, int vCol)
        {
            return ((ushort)ImageData[vRow][vCol]);
        }

        /// <summary>
        /// Writes five PGM files named after the input. _0 to _3 hold planes R, Gr, Gb and B (map
        /// indices 1 to 4), and _4 holds the fixed 2×2 map at index 0.
        /// </summary>
        private void DumpPgm()
        {
            string outputDirectory = (string)Utility.FeatureList.GetValue(Utility.FeatureList.Feature.OutputDirectory);
            string inputFilename = Path.GetFileNameWithoutExtension(ImageProperties.Get(ImageProperties.Property._InputFilename));

            DumpPgm(Width, Height, GetPixel, BitsPerSample, PgmMapList[1], outputDirectory + inputFilename + "_0");
            DumpPgm(Width, Height, GetPixel, BitsPerSample, PgmMapList[2], outputDirectory + inputFilename + "_1");
            DumpPgm(Width, Height, GetPixel, BitsPerSample, PgmMapList[3], outputDirectory + inputFilename + "_2");
            DumpPgm(Width, Height, GetPixel, BitsPerSample, PgmMapList[4], outputDirectory + inputFilename + "_3");
            DumpPgm(Width, Height, GetPixel, BitsPerSample, PgmMapList[0], outputDirectory + inputFilename + "_4");
        }


        #endregion

        #region C_PTC & STATPDR - Calucations related to photon transfer curves and dynamic range

        /// <summary>
        /// Static, so points collected from every RawData build up here until DumpPTC sets them to
        /// null. Each array index is a plane.
        /// </summary>
        private static List<double>[] _Signal = null; // So we can sort SNR pairs
        private static List<double>[] _SNR = null;
        private static double _SNR20 = 0;
        private static uint _DRBits = 0;
        private static double[] _DRMax = new double[4];

        /// <summary>
        /// Reports the photon-transfer points and estimates dynamic range per plane as full scale
        /// minus the signal where SNR crosses _SNR20, both in stops. _Signal and _SNR must hold
        /// data from CollectPTC. At the end they are set to null, so the next CreateGrid starts new
        /// lists, and a second call without new data would throw on the null lists.
        /// </summary>
        public static string DumpPTC()
        {
            string result = "";
            double[] SNR20 = new double[4];

            string model = ImageProperties.Get(ImageProperties.Property.Model);
            uint bits = _DRBits;
            string iso = ImageProperties.Get(ImageProperties.Property.ISO);

            #region Photon Transfer Curve Data

            for (int plane = 0; plane < 4; ++plane)
            {
                // Points from several images were appended as separate rising runs. The merged
                // lists are therefore sorted again and filtered again, keeping only points whose
                // SNR is above all earlier ones.
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PTC)) // Don't do this twice if we have both options
                {
                    double[] DA0 = _Signal[plane].ToArray();
                    double[] DA1 = _SNR[plane].ToArray();

                    Array.Sort(DA0, DA1);
                    _Signal[plane].Clear();
                    _SNR[plane].Clear();
                    double SNR = 0;
                    for (int n = 0; n < DA0.Length; ++n)
                    {
                        if (SNR < DA1[n])
                        {
                            SNR = DA1[n];
                            _Signal[plane].Add(DA0[n]);
                            _SNR[plane].Add(DA1[n]);
                        }
                    }
                }
                bool k = false;
                for (int n = 0; n < _Signal[plane].Count; ++n) // Report _Signals between 20 dB and 0 dB and calculate SNR20 at the same time
                {
                    double f0 = _Signal[plane][n];
                    double f1 = _SNR[plane][n];
                    // Each PTC line gives the plane, the signal and signal / SNR. The last value
                    // is the cell's deviation, because SNR was computed as signal / deviation.
                    result = result + "PTC:\t" + model + "\t" + bits.ToString() + "\t" + iso + "\t" + String.Format("{0:D}\t{1:F}\t{2:F}", plane, f0, f0 / f1) + "\r\n";

                    if (f1 > _SNR20)
                    {
                        // At the first point with SNR above _SNR20, interpolates linearly from the
                        // previous point to the signal where SNR equals _SNR20. Previous (100, 3),
                        // current (200, 5) and _SNR20 4 give 100 + 100 × 1 / 2 = 150. If the very
                        // first point is already above, nothing is interpolated and SNR20 stays 0.
                        if (!k) { k = true; if (n > 0) { double v0, v1; v0 = _Signal[plane][n - 1]; v1 = _SNR[plane][n - 1]; SNR20[plane] = v0 + (f0 - v0) * (_SNR20 - v1) / (f1 - v1); } }
                    }
                }
            }

            #endregion

            #region STATPDR - Dynamic range estimates

            string result1 = "";

            result1 += _SNRfactor == 1 ? "STATPDR:" : "STATPDRDX:";

            result1 += "\t" + model + "\t" + bits.ToString() + "\t" + iso;
            double sum0 = 0;
            int k0 = 0;
            for (int plane = 0; plane < 4; ++plane)
            {
                if (SNR20[plane] > 0)
                {
                    // Dynamic range in stops: _DRMax 13.946 and a crossing signal of 150 give
                    // 13.946 − log2(150) ≈ 6.72.
                    double s = _DRMax[plane] - (Math.Log(SNR20[plane]) / Math.Log(2));
                    sum0 += s;
                    k0++;
                    result1 = result1 + "\t" + s.ToString("F2");
                }
                else
                {
                    // Without a crossing, the plane gets '?' when it has no points, 'Lo' when its
                    // first point is below _SNR20, and 'Hi' otherwise.
                    if (_SNR[plane].Count == 0)
                    {
                        result1 += "\t?";
                    }
                    else if (_SNR[plane][0] < _SNR20)
                    {
                        result1 += "\tLo";
                    }
                    else
                    {
                        result1 += "\tHi";
                    }
                }
            }
            // The last column is the mean over the planes that had a crossing, or n/a when none
            // did.
            if (k0 > 0)
            {
                result1 = result1 + "\t" + (sum0 / k0).ToString("F2");
            }
            else
                result1 += "\tn/a";

            result1 += "\r\n";

            // Besides being returned, the STATPDR line is written ASCII-encoded to the program's
            // shared output stream when one is open.
            if (ValteTra.NEFUtil.Program._OutputStream != null)
            {
                byte[] ba = System.Text.Encoding.ASCII.GetBytes(result1);
                ValteTra.NEFUtil.Program._OutputStream.Write(ba, 0, ba.Length);
            }
            result += result1;

            #endregion
            _Signal = null;
            _SNR = null;
            return (result);
        }

        #endregion

        #region ISStar zscore

        /// <summary>
        /// Set in CreateGrid from the C_PDR value, with 0 becoming 1. DumpPTC labels its line
        /// STATPDRDX when the factor is not 1.
        /// </summary>
        private static double _SNRfactor = 0;

        /// <summary>
        /// Static tally of how many IssZScore calls flagged each (row, column). DumpIss prints it.
        /// </summary>
        private static Dictionary<Tuple<int, int>, int> IssBadMap = null;

        /// <summary>
        /// Estimates each photosite from its eight neighbours with a noise model chosen by camera
        /// model and ISO. It flags photosites whose z-score reaches the threshold or whose
        /// estimated SNR is below 1, replaces flagged samples with the estimate, and writes all
        /// samples into a copy of the input file. It returns the z-score histogram text, or a
        /// message when the model or ISO has no table entry. The instance must be a DngData.
        /// </summary>
        public string IssZScore()
        {
            string result = "";

            if (IssBadMap == null) { IssBadMap = new Dictionary<Tuple<int, int>, int>(); }

            string issThreshhold = (string)Utility.FeatureList.Value(Utility.FeatureList.Feature.C_ISS);
            // Only the first comma-separated field is read in this method.
            string[] split = issThreshhold.Split(new char[] { ',' });

            // An empty setting takes the default of 8.
            double threshhold = split[0] != "" ? double.Parse(split[0]) : 8;

            double issNoise = double.NaN;
            double issAdjust = double.NaN;
            string model = ImageProperties.Get(ImageProperties.Property.Model);
            // int.Parse throws if the ISO property is not a whole number.
            int iso = int.Parse(ImageProperties.Get(ImageProperties.Property.ISO));
            // Each supported model gives a fixed term issAdjust per ISO and a signal term issNoise
            // that is inversely proportional to ISO. An ISO missing from the table leaves
            // issAdjust NaN, and the method returns before touching the image.
            switch (model)
            {
                case "NIKON D3S":
                    switch (iso)
                    {
                        case 200: issAdjust = 5.134; break;
                        case 251: issAdjust = 6.409; break;
                        case 318: issAdjust = 8.112; break;
                        case 400: issAdjust = 5.389; break;
                        case 503: issAdjust = 6.727; break;
                        case 636: issAdjust = 8.515; break;
                        case 800: issAdjust = 6.063; break;
                        case 1006: issAdjust = 7.568; break;
                        case 1273: issAdjust = 9.514; break;
                        case 1600: issAdjust = 8.225; break;
                        case 2011: issAdjust = 10.339; break;
                        case 2546: issAdjust = 13.086; break;
                        case 3200: issAdjust = 11.713; break;
                        case 4022: issAdjust = 14.621; break;
                        case 5091: issAdjust = 18.507; break;
                        case 6400: issAdjust = 19.562; break;
                        case 8045: issAdjust = 24.59; break;
                        case 10183: issAdjust = 31.125; break;
                        case 12800: issAdjust = 39.124; break;
                        case 16090: issAdjust = 34.535; break;
                        case 20366: issAdjust = 43.411; break;
                        case 25600: issAdjust = 54.569; break;
                        case 51200: issAdjust = 109.137; break;
                        case 65535:
                        case 102400:
                            issAdjust = 216.767; break;
                    }
                    issNoise = 974.3 / iso;
                    break;
                case "NIKON D4":
                    switch (iso)
                    {
                        case 100: issAdjust = 2.25; break;
                        case 126: issAdjust = 2.235; break;
                        case 159: issAdjust = 2.479; break;
                        case 200: issAdjust = 2.313; break;
                        case 251: issAdjust = 2.445; break;
                        case 318: issAdjust = 2.603; break;
                        case 400: issAdjust = 2.928; break;
                        case 503: issAdjust = 3.249; break;
                        case 636: issAdjust = 3.837; break;
                        case 800: issAdjust = 4.317; break;
                        case 1006: issAdjust = 5.169; break;
                        case 1273: issAdjust = 6.233; break;
                        case 1600: issAdjust = 6.774; break;
                        case 2011: issAdjust = 8.056; break;
                        case 2546: issAdjust = 9.58; break;
                        case 3200: issAdjust = 12.126; break;
                        case 4022: issAdjust = 14.723; break;
                        case 5091: issAdjust = 18.765; break;
                        case 6400: issAdjust = 21.112; break;
                        case 8045: issAdjust = 26.909; break;
                        case 10183: issAdjust = 30.91; break;
                        case 12800: issAdjust = 38.854; break;
                        case 16090: issAdjust = 46.206; break;
                        case 20366: issAdjust = 53.446; break;
                        case 25600: issAdjust = 67.649; break;
                        case 51200: issAdjust = 134.364; break;
                        case 102400: issAdjust = 268.727; break;
                        case 204800:
                            issAdjust = 537.455; break;
                    }
                    issNoise = 711.9 / iso;
                    break;
            }
            if (double.IsNaN(issAdjust))
            {
                return ("Unsupported model or ISO:" + model + "@" + iso.ToString());
            }
            // Rescales the table values for the bit depth. At 14 bits the ratio is 1; at 12 bits
            // it is 4, so issNoise is multiplied and issAdjust divided by 4.
            double ratio = Math.Pow(2, 14 - BitsPerSample);
            issNoise *= ratio;
            issAdjust /= ratio;
            int n0, n9;
            n0 = 0;
            n9 = 0;
            List<short> LV = new List<short>();
            // h1 bins z-scores in steps of 1 from −40 to 1000, and h2 bins the estimated SNR in
            // steps of 0.1 from 0 to 100. Values out of range land in the end bins.
            HistogramScaled h1 = new HistogramScaled(-40, 1000, 1);
            HistogramScaled h2 = new HistogramScaled(0, 100, .1);
            List<Tuple<int, int, int, double, double>> it = new List<Tuple<int, int, int, double, double>>();
            for (int row = 2; row < Height - 2; ++row)
            {
                short[] rowDataR2 = _ImageData[row - 2];
                short[] rowDataL0 = _ImageData[row];
                short[] rowDataR2p = _ImageData[row + 2];
                // The two-photosite margin keeps every neighbour read inside the arrays. The
                // neighbours are the eight photosites two rows and/or two columns away, which
                // share the centre's color in a pattern that repeats every two rows and columns.
                for (int col = 2; col < _ImageData[row].Length - 2; ++col)
                {
                    short DA = rowDataL0[col];
                    LV.Add(rowDataR2[col - 2]);
                    LV.Add(rowDataR2[col]);
                    LV.Add(rowDataR2[col + 2]);
                    LV.Add(rowDataL0[col - 2]);
                    LV.Add(rowDataL0[col + 2]);
                    LV.Add(rowDataR2p[col - 2]);
                    LV.Add(rowDataR2p[col]);
                    LV.Add(rowDataR2p[col + 2]);
                    // The two extreme values sort to positions 0 and 9, leaving the eight
                    // neighbours in order at positions 1 to 8. The walk below starts from position
                    // 4 and grows outward.
                    LV.Add((short)-32768);
                    LV.Add((short)32767);
                    LV.Sort();
                    int lo, hi; // Keep track of the range
                    double n;
                    double ave, std;
                    lo = hi = 4;
                    n = 1;
                    ave = LV[hi];
                    // Expected deviation at a level, from the noise model: sqrt(issAdjust² + level
                    // / issNoise).
                    std = Math.Sqrt(issAdjust * issAdjust + ave / issNoise);
                    short z;
                    double s;
                    do
                    {
                        // Discard outliers and recompute statistics
                        if (Math.Abs(LV[lo - 1] - ave) < Math.Abs(LV[hi + 1] - ave)) { z = LV[lo - 1]; --lo; } else { z = LV[hi + 1]; ++hi; }
                        // Each step takes whichever next value, just below or just above the
                        // current range, is closer to the running mean. It compares that value
                        // with the mean, using the current deviation scaled by √(n/(n+1)). If the
                        // value is more than one such deviation away the walk stops; otherwise it
                        // joins the mean, and its modelled deviation is folded into the running
                        // RMS deviation.
                        double std0 = Math.Sqrt(issAdjust * issAdjust + z / issNoise);
                        double t = std * Math.Sqrt(n) / Math.Sqrt(n + 1);
                        s = (z - ave) / t;
                        if (Math.Abs(s) > 1) { break; }
                        ave = (ave * n + z) / (n + 1);
                        std = Math.Sqrt((std * std * n + std0 * std0) / (n + 1));
                        n++;
                    }
                    while (lo > 0 || hi < 9);

                    // z compares the centre sample with the neighbours' mean in units of the
                    // modelled deviation. noise is that mean divided by the deviation.
                    double zscore = (DA - ave) / std;
                    h1.Add(zscore);
                    double noise = ave / std; // Zero photon noise when pixel bright is zero
                    h2.Add(noise);
                    // A photosite is recorded when |z| reaches the threshold, and counted in n0 or
                    // n9 by sign. Otherwise it is recorded, but not counted, when the estimated
                    // SNR is below 1.
                    if (Math.Abs(zscore) >= threshhold)
                    {
                        if (zscore < 0) { ++n0; } else { ++n9; }

                        Tuple<int, int, int, double, double> x = new Tuple<int, int, int, double, double>(row, col, DA, ave, zscore);
                        it.Add(x);
                    }
                    else if (noise < 1)
                    {
                        Tuple<int, int, int, double, double> x = new Tuple<int, int, int, double, double>(row, col, DA, ave, zscore);
                        it.Add(x);
                    }
                    LV.Clear();
                }
            }
            // Prints a COUNTS line on the console: threshold, negative and positive outlier
            // counts, and the number of recorded photosites.
            Console.WriteLine("COUNTS\t{0}\t{1}\t{2}\t{3}", threshhold, n0, n9, it.Count);
            h1.ComputeCountAndRange();
            h1.ComputeStatistics();
            result = h1.DumpHistogram("z");
            h2.ComputeCountAndRange();
            h2.ComputeStatistics();
            // Replacement happens only after the whole scan, so a corrected sample never changes
            // the neighbour estimates of other photosites in this call. The estimate is truncated
            // to short, and TryGetValue leaves flagged at 0 for a new key.
            foreach (Tuple<int, int, int, double, double> t in it)
            {
                int row = t.Item1;
                int col = t.Item2;
                double ave = t.Item4;
                _ImageData[row][col] = (short)ave;
                Tuple<int, int> key = new Tuple<int, int>(row, col);
                int flagged;
                IssBadMap.TryGetValue(key, out flagged);
                IssBadMap[key] = flagged + 1;
            }

            #region Here's the code that slaps the PixelCorrected data into the NEF file and destroys any chance of checksuming it
            // The cast requires this object to be a DngData. StripOffsets is the file position
            // where the samples are written back.
            uint v = ((DngData)this).StripOffsets;
            string inputFilename = ImageProperties.Get(ImageProperties.Property._InputFilename);
            string inputDirectory = System.IO.Path.GetDirectoryName(inputFilename);
            string outputDirectory = System.IO.Path.Combine(inputDirectory, "out");
            if (!System.IO.Directory.Exists(outputDirectory)) { System.IO.Directory.CreateDirectory(outputDirectory); }
            // Output goes to an 'out' folder beside the input, named <input>_out_NN<extension>
            // where NN is the truncated threshold; a threshold of 8 gives _out_08.
            string outputFilename = System.IO.Path.Combine(outputDirectory, System.IO.Path.GetFileNameWithoutExtension(inputFilename) + "_out" + ((int)threshhold).ToString("_00") + System.IO.Path.GetExtension(inputFilename));

            // File.Copy with overwrite set to false throws when the target exists, so the old copy
            // is deleted first.
            if (System.IO.File.Exists(outputFilename)) { System.IO.File.Delete(outputFilename); } // Keep Windows 7 happy
            System.IO.File.Copy(inputFilename, outputFilename, false);

            System.IO.Stream o = new System.IO.FileStream(outputFilename, FileMode.Open);
            o.Position = v;
            // Overwrites the copy from StripOffsets onward with every sample, two bytes each, low
            // byte first, rows in order. The result matches the file layout only where the strip
            // holds the samples that way, uncompressed and contiguous.
            for (int row = 0; row < Height; ++row)
            {
                for (int col = 0; col < _ImageData[row].Length; ++col)
                {
                    int DA = _ImageData[row][col];
                    o.WriteByte((byte)(DA & 0x00FF));
                    o.WriteByte((byte)(DA >> 8));
                }
            }
            o.Close();
            #endregion

            return (result);

        }

        #endregion

        #endregion

        #region ToDump()

        /// <summary>
        /// Builds the text report from what Compute prepared, in a fixed order: bad photosites, the
        /// CIE table, PGM files, PTC and dynamic range, uniformity, histogram and statistics dumps,
        /// then the grid. Sections whose feature is off or whose data is null add nothing, and some
        /// sections write files instead of text.
        /// </summary>
        public virtual string ToDump()
        {
            string result = "";

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.BadPhotosites))
            {
                result += this.DumpBadPhotosites();
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.BadPhotositesVerbose))
                { result += this.DumpBadPhotositesToHtml(); }

                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.BadPhotositesZScore))
                {
                    if (_HZ != null)
                    {
                        result += _HZ.DumpHistogram("ZSCORE:");
                        if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics))
                        { result += _HZ.DumpStatistics("STATZSCORE:"); }
                    }
                }
            }

            #region Another CIE Experiment

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_CIE))
            {
                // For each red photosite, v1 is the mean of its right and lower neighbours and v2
                // the diagonal one. Photosites whose three values sum below 4096 are skipped. The
                // shares v0 / sum and v1 / sum, scaled to 0–255, index a 256 × 256 table, and
                // out-of-range indices are dropped by the catch.
                int[,] X = new int[256, 256];
                for (int row = 0; row < Height; ++row)
                {
                    for (int col = 0; col < _ImageData[row].Length; ++col)
                    {
                        CFAColor color = RowColGetCFAColor(row, col);
                        if (color == CFAColor.R) // Red channel 
                        {
                            int v0 = _ImageData[row][col];
                            int v1 = (_ImageData[row][col + 1] + _ImageData[row + 1][col]) / 2;
                            int v2 = _ImageData[row + 1][col + 1];
                            double dv = (double)(v0 + v1 + v2);
                            if (dv < 4096) { continue; }
                            double X0 = (double)v0 / dv;
                            double X1 = (double)v1 / dv;

                            try
                            {
                                ++X[(int)(X0 * 255), (int)(X1 * 255)];
                            }
                            catch (Exception)
                            {
                            }
                        }
                    }
                }
            }
            #endregion

            #region STAT_IMG - CCDImageStats

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PGM)) { this.DumpPgm(); }

            #region C_PDR amd C_PTC - CCDImageStats code to generate photon transfer curve and estimate dynamic range

            // CollectPTC appends this image's points, but DumpPTC is called only with C_PDR. With
            // C_PTC alone, the points stay in the static lists after this call.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PDR) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PTC))
            {
                this.CollectPTC(); // CollectPTC() before DumpPTC()
                if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_PDR)) { result += DumpPTC(); }
            }

            #endregion

            #region C_SC - Diagonal Uniformity
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.C_SC))
            {
                // Uniformity check on a 512 × 512 window centred on the visible area. Visible
                // columns 0 to 6000 give window columns 2744 to 3255.
                const int rectSide = 512;
                int colStart = (int)(VisibleLft + VisibleRht - rectSide) / 2;
                int colStop = colStart + rectSide;
                int rowStart = (int)(VisibleTop + VisibleBot - rectSide) / 2;
                int rowStop = rowStart + rectSide;
                Histogram[] histo = new Histogram[4];
                // These histograms are built unsigned and not combined, whatever the image's
                // flags. Each plane gets one overall histogram plus one per window row and one per
                // window column.
                for (int plane = 0; plane < histo.Length; ++plane) { histo[plane] = new Histogram(BitsPerSample, false, false); }
                Histogram[][] histoRow = new Histogram[4][];
                for (int plane = 0; plane < histoRow.Length; ++plane)
                {
                    histoRow[plane] = new Histogram[(rectSide)];
                    for (int n = 0; n < histoRow[plane].Length; ++n) { histoRow[plane][n] = new Histogram(BitsPerSample, false, false); }
                }
                Histogram[][] histoCol = new Histogram[4][];
                for (int plane = 0; plane < histoCol.Length; ++plane)
                {
                    histoCol[plane] = new Histogram[(rectSide)];
                    for (int n = 0; n < histoCol[plane].Length; ++n) { histoCol[plane][n] = new Histogram(BitsPerSample, false, false); }
                }

                for (int row = rowStart; row < rowStop; ++row)
                {
                    for (int col = colStart; col < colStop; ++col)
                    {
                        int plane = (int)RowColGetCFAColor(row, col);

                        int d = _ImageData[row][col];

                        histo[plane].Add(d);
                        histoRow[plane][row - rowStart].Add(d);
                        histoCol[plane][col - colStart].Add(d);
                    }
                }

                for (int plane = 0; plane < histo.Length; ++plane)
                {
                    histo[plane].ComputeCountAndRange();
                    histo[plane].ComputeStatistics();
                }

                // The means of the row and column histograms that hold data become samples of a
                // HistogramFloat with black level 0. Its deviation measures how far row and column
                // averages wander.
                HistogramFloat[] hRow = new HistogramFloat[4];
                for (int plane = 0; plane < hRow.Length; ++plane) { hRow[plane] = new HistogramFloat(BitsPerSample, 0); }
                for (int plane = 0; plane < histoRow.Length; ++plane)
                {
                    for (int row = 0; row < histoRow[plane].Length; ++row)
                    {
                        Histogram h = histoRow[plane][row];
                        h.ComputeCountAndRange();
                        h.ComputeStatistics();
                        if (h.TotalCount > 0) { hRow[plane].Add((float)h.Ave); }
                    }
                }
                HistogramFloat[] hCol = new HistogramFloat[4];
                for (int plane = 0; plane < hCol.Length; ++plane) { hCol[plane] = new HistogramFloat(BitsPerSample, 0); }
                for (int plane = 0; plane < histoCol.Length; ++plane)
                {
                    for (int col = 0; col < histoCol[plane].Length; ++col)
                    {
                        Histogram h = histoCol[plane][col];
                        h.ComputeCountAndRange();
                        h.ComputeStatistics();
                        if (h.TotalCount > 0) { hCol[plane].Add((float)h.Ave); }
                    }
                }
                for (int plane = 0; plane < hRow.Length; ++plane) { hRow[plane].ComputeStatistics(); }
                for (int plane = 0; plane < hCol.Length; ++plane) { hCol[plane].ComputeStatistics(); }

                string r = "SC";
                r += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                r += "\t" + BitsPerSample;
                r += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);

                double sum1, sum0;
                sum1 = 0;
                sum0 = 0;
                for (int plane = 0; plane < histo.Length; ++plane)
                {
                    r += "\t" + histo[plane].Std.ToString("F3");
                    sum1 += histo[plane].Std * histo[plane].Std;
                    sum0 += histo[plane].TotalCount;
                }
                // For a 2×2 pattern each plane has 256 × 256 = 65536 samples in the window. sum1 /
                // sum0 × 256² is then the mean of the four plane variances, so std is the RMS of
                // their deviations.
                double std = Math.Sqrt(sum1 / sum0 * (rectSide / 2) * (rectSide / 2));

                double dC0 = 0;
                double dC1 = 0;
                for (int plane = 0; plane < hCol.Length; ++plane)
                {
                    // Per-plane ratio of column-mean scatter to what pixel noise alone predicts.
                    // In a 2×2 pattern, a plane appears in 256 columns with 256 samples each, so
                    // pure noise gives a column-mean deviation of σ/16, and the factor √(65536 /
                    // 256) = 16 brings that to 1. Values above 1 show column structure. The row
                    // loop below does the same for rows.
                    r += "\t" + (hCol[plane].Std / histo[plane].Std * Math.Sqrt((double)histo[plane].TotalCount / hCol[plane].TotalCount)).ToString("F3");
                    dC0 += hCol[plane].Std * hCol[plane].Std;
                    dC1 += hCol[plane].TotalCount;

                }
                // Applies the same normalization over all planes. With 1024 column means, dCol is
                // 16 × the RMS of the planes' column-mean deviations, and dCol / std is written
                // after std.
                double dCol = Math.Sqrt(dC0 / dC1 * (rectSide / 2) * (rectSide / 2));


                double dR0 = 0;
                double dR1 = 0;
                for (int plane = 0; plane < hRow.Length; ++plane)
                {
                    r += "\t" + (hRow[plane].Std / histo[plane].Std * Math.Sqrt((double)histo[plane].TotalCount / hRow[plane].TotalCount)).ToString("F3");
                    dR0 += hRow[plane].Std * hRow[plane].Std;
                    dR1 += hRow[plane].TotalCount;

                }
                double dRow = Math.Sqrt(dR0 / dR1 * (rectSide / 2) * (rectSide / 2));

                r += "\t" + std.ToString("F3");
                r += "\t" + (dCol / std).ToString("F3");
                r += "\t" + (dRow / std).ToString("F3");

                r += "\r\n";

                result += r;
            }
            #endregion

            #region H & STATH - CCD Image Stats

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms) || Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics))
            {
                #region H1
                // Compute fills _HX and _HY but never finalizes them, so both branches here
                // compute their range and statistics before reading them.
                if (_HX != null && Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms))
                {
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.StatisticsColRow))
                    {
                        // Compute statistics first
                        for (int col = 0; col < _HX.Length; ++col) { for (int plane = 0; plane < 4; ++plane) { _HX[col][plane].ComputeCountAndRange(); _HX[col][plane].ComputeStatistics(); } }
                        for (int row = 0; row < _HY.Length; ++row) { for (int plane = 0; plane < 4; ++plane) { _HY[row][plane].ComputeCountAndRange(); _HY[row][plane].ComputeStatistics(); } }

                        result = result + Histogram.DumpStatistics1("STATHCOL", _HX);
                        result = result + Histogram.DumpStatistics1("STATHROW", _HY);
                    }
                    else
                    {
                        #region H1

                        string label;
                        StringBuilder sb;
                        label = "HX";
                        sb = new StringBuilder("", 65536);
                        label += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                        label += "\t" + BitsPerSample;
                        label += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);
                        // HX lines cover the first 64 and the last 63 columns, and HY lines the
                        // first and last 16 rows. Each line gives the index and the rounded sum of
                        // plane 0 samples there (mean × count). The arrays must be at least that
                        // long.
                        for (int n = 0; n < 64; ++n)
                        {
                            for (int plane = 0; plane < 4; ++plane) { _HX[n][plane].ComputeCountAndRange(); _HX[n][plane].ComputeStatistics(); }
                            sb.Append(label);
                            sb.Append("\t" + n);
                            sb.Append("\t" + (uint)(_HX[n][0].Ave * _HX[n][0].TotalCount + .5));
                            sb.Append("\r\n");
                        }
                        for (int n = _HX.Length - 63; n < _HX.Length; ++n)
                        {
                            for (int plane = 0; plane < 4; ++plane) { _HX[n][plane].ComputeCountAndRange(); _HX[n][plane].ComputeStatistics(); }
                            sb.Append(label);
                            sb.Append("\t" + n);
                            sb.Append("\t" + (uint)(_HX[n][0].Ave * _HX[n][0].TotalCount + .5));
                            sb.Append("\r\n");
                        }
                        result = result + sb.ToString();

                        #endregion

                        #region H2

                        label = "HY";
                        sb = new StringBuilder("", 65536);
                        label += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                        label += "\t" + BitsPerSample;
                        label += "\t" + ImageProperties.Get(ImageProperties.Property.ISO);
                        for (int n = 0; n < 16; ++n)
                        {
                            for (int plane = 0; plane < 4; ++plane) { _HY[n][plane].ComputeCountAndRange(); _HY[n][plane].ComputeStatistics(); }
                            sb.Append(label);
                            sb.Append("\t" + n);
                            sb.Append("\t" + (uint)(_HY[n][0].Ave * _HY[n][0].TotalCount + .5));
                            sb.Append("\r\n");
                        }
                        for (int n = _HY.Length - 16; n < _HY.Length; ++n)
                        {
                            for (int plane = 0; plane < 4; ++plane) { _HY[n][plane].ComputeCountAndRange(); _HY[n][plane].ComputeStatistics(); }
                            sb.Append(label);
                            sb.Append("\t" + n);
                            sb.Append("\t" + (uint)(_HY[n][0].Ave * _HY[n][0].TotalCount + .5));
                            sb.Append("\r\n");
                        }
                        result = result + sb.ToString();

                        #endregion
                    }
                }
                #endregion

                #region H1 - Dark area above and below the CFA area

                // The H1 and HB dumps run only when their first histogram holds data, while H2 is
                // dumped whenever it exists.
                if ((_H1 != null) && (_H1[0].TotalCount > 0))
                {
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms))
                    {
                        result += Histogram.DumpHistograms("H1", ref _H1);
                    }
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics))
                    {
                        result = result + Histogram.DumpStatistics("STATH1:", new Histogram[][] { _H1 });
                    }
                }
                #endregion

                #region H3 - Dark area to left and right of the CFA area

                if ((_HB != null) && (_HB[0][0].TotalCount > 0))
                {
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms))
                    {
                        result += Histogram.DumpHistograms("HB", ref _HB);
                    }
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics))
                    {
                        result = result + Histogram.DumpStatisticsN("STATHB:", _HB);
                    }
                }
                #endregion

                #region H2[0-3] - CFA area in light

                if (_H2 != null)
                {
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Histograms))
                    {
                        result += Histogram.DumpHistograms("H2", ref _H2);
                    }
                    if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Statistics))
                    {
                        // Puts the visible-area and centre-disk figures on one STATH2 line.
                        result = result + Histogram.DumpStatistics("STATH2:", _H2, _HC);
                    }
                }

                #endregion
            }
            #endregion

            #region Grid - block summaries

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.GridVerbose)) { result += DumpGrid(); }

            #endregion

            #endregion

            return (result);
        }

        #endregion

        #region Add, Sub2 and DumpIss

        /// <summary>
        /// Adds another image sample by sample. Both images need the same number of rows and the
        /// same row lengths. Sums beyond the short range wrap, because C# arithmetic is unchecked
        /// by default. The result is marked combined, so later histograms get the extra bit.
        /// </summary>
        public void Add(ref RawData rRawData)
        {
            for (int row = 0; row < Height; ++row)
            {
                for (int col = 0; col < ImageData[row].Length; ++col)
                {
                    ImageData[row][col] += rRawData.ImageData[row][col];
                }
            }
            _Combined = true;
        }

        /// <summary>
        /// Subtracts twice the other image, so 1000 − 2 × 480 = 40. The result is marked combined
        /// and signed, so later histograms also span negative values. The doubled sample is cast to
        /// short before the subtraction, so a product beyond the short range wraps first.
        /// </summary>
        public void Sub2(ref RawData rRawData)
        {
            for (int row = 0; row < Height; ++row)
            {
                for (int col = 0; col < ImageData[row].Length; ++col)
                {
                    ImageData[row][col] -= (short)(rRawData.ImageData[row][col] * 2);
                }
            }
            _Combined = true;
            _Signed = true;
        }

        /// <summary>
        /// One line for each photosite that IssZScore flagged in the files of the run: its row,
        /// column, and in how many of the vFileCount files it was flagged.
        /// </summary>
        public static void DumpIss(uint vFileCount)
        {
            // Nothing is printed when IssZScore never ran. Lines are ordered by row, then by
            // column.
            if (IssBadMap == null) { return; }
            foreach (KeyValuePair<Tuple<int, int>, int> kv in IssBadMap.OrderBy(x => x.Key.Item1).ThenBy(x => x.Key.Item2))
            {
                Console.WriteLine("BADMAP\t{0}\t{1}\t{2}\t{3}", kv.Key.Item1, kv.Key.Item2, kv.Value, vFileCount);
            }
        }

        #endregion
    }
}
