using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Xunit;
using T = NefUtil.Tests.TiffBuilder;

namespace NefUtil.Tests
{
    public class NefDataTests
    {
        const int W = 64, H = 16;

        /// <summary>A NEF: IFD0 with a CFA SubIFD holding the strip given, and an Exif maker note
        /// (Nikon type 3) holding the NEFLinearizationTable given, or none.</summary>
        static byte[] Nef(ushort vCompression, byte[] vStrip, byte[] vLinearization, uint vWidth = W, uint vHeight = H)
        {
            var t = new T();
            uint vStripOffset = t.Add(vStrip);
            uint vRaw = t.Ifd(T.Long(256, vWidth), T.Long(257, vHeight), T.Short(258, 12), T.Short(259, vCompression), T.Short(262, 32803),
                T.Long(273, vStripOffset), T.Short(277, 1), T.Long(278, vHeight), T.Long(279, (uint)vStrip.Length),
                T.Short(33421, 2, 2), T.Bytes(33422, 1, new byte[] { 0, 1, 1, 2 }));
            var oIfd0 = new List<T.Entry> { T.Ascii(271, "NIKON CORPORATION"), T.Ascii(272, "NIKON D70"), T.Long(330, vRaw) };
            if (vLinearization != null)
            {
                var m = new T();
                byte[] vNote = m.Finish(m.Ifd(T.Bytes(0x0096, 7, vLinearization)));
                byte[] vMakerNote = new byte[] { (byte)'N', (byte)'i', (byte)'k', (byte)'o', (byte)'n', 0, 2, 0x10, 0, 0 }.Concat(vNote).ToArray();
                oIfd0.Add(T.Long(34665, t.Ifd(T.Bytes(37500, 7, vMakerNote))));
            }
            return t.Finish(t.Ifd(oIfd0.ToArray()));
        }

        static short Pixel(int r, int c) { return (short)(100 + 7 * r + 3 * c + (r * c) % 5); }

        static string Run(byte[] vFile, params string[] vOptions)
        {
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "test.nef"), vFile);
            return Cli.Run(d, vOptions.Concat(new[] { Path.Combine(d, "test.nef") }).ToArray());
        }

        /// <summary>The STATH2 line: count, range, mean and deviation of each plane.</summary>
        static string Statistics(string vOut)
        {
            return Cli.Lines(vOut, "STATH2").First().Trim();
        }

        static string Expected(Func<int, int, int> f)
        {
            var oStrip = new List<byte>();
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                    oStrip.AddRange(BitConverter.GetBytes((short)f(r, c)));
            return Statistics(Run(Nef(1, oStrip.ToArray(), null), "+S"));
        }

        [Fact]
        public void UncompressedWordsAndPacked12BitGiveTheSameStatistics()
        {
            string vWords = Expected((r, c) => Pixel(r, c));
            Assert.Contains("STATH2", vWords);
            var oBits = new BitWriter();
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                    oBits.Write((uint)Pixel(r, c), 12);
            string vOut = Run(Nef(1, oBits.ToArray(), null), "+S", "+H");
            Assert.Equal(vWords, Statistics(vOut));
            Assert.Contains("H2", vOut);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CompressedDifferencesDecodeThroughTheCurve(bool vInterpolated)
        {
            // 12-bit lossy tables, tree 0, a curve of 2x: version 0x44 0x10 holds the whole curve;
            // 0x44 0x20 holds points a step apart (here 0 and 8192, 4096 apart) and the split row at byte 562 (none).
            byte[] vCounts = { 0, 1, 5, 1, 1, 1, 1, 1, 1, 2, 0, 0, 0, 0, 0, 0 };
            byte[] vSymbols = { 5, 4, 3, 6, 2, 7, 1, 0, 8, 9, 11, 10, 12 };
            var oCodes = new Dictionary<int, Tuple<uint, int>>();
            uint vCode = 0; int k = 0;
            for (int vLength = 1; vLength <= 16; vLength++, vCode <<= 1)
                for (int n = 0; n < vCounts[vLength - 1]; n++, vCode++, k++)
                    if (k < vSymbols.Length && !oCodes.ContainsKey(vSymbols[k])) oCodes[vSymbols[k]] = Tuple.Create(vCode, vLength);

            short[] vPredictor = { 90, 95, 80, 85 };
            var oBits = new BitWriter();
            int[] vRow = vPredictor.Select(x => (int)x).ToArray(), vCol = new int[2];
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                {
                    int vPrevious = c < 2 ? vRow[(r & 1) * 2 + c] : vCol[c & 1];
                    int d = Pixel(r, c) - vPrevious;
                    int vBits = d == 0 ? 0 : (int)Math.Floor(Math.Log(Math.Abs(d), 2)) + 1;
                    oBits.Write(oCodes[vBits].Item1, oCodes[vBits].Item2);
                    oBits.Write((uint)(d >= 0 ? d : d + (1 << vBits) - 1), vBits);
                    if (c < 2) vRow[(r & 1) * 2 + c] = Pixel(r, c);
                    vCol[c & 1] = Pixel(r, c);
                }
            var oTable = new List<byte> { 0x44, (byte)(vInterpolated ? 0x20 : 0x10) };
            foreach (short p in vPredictor) oTable.AddRange(BitConverter.GetBytes(p));
            ushort[] vCurve = vInterpolated ? new ushort[] { 0, 8192 } : Enumerable.Range(0, 4096).Select(i => (ushort)(2 * i)).ToArray();
            oTable.AddRange(BitConverter.GetBytes((ushort)vCurve.Length));
            foreach (ushort v in vCurve) oTable.AddRange(BitConverter.GetBytes(v));
            oTable.AddRange(new byte[Math.Max(0, 564 - oTable.Count)]);

            string vOut = Run(Nef(34713, oBits.ToArray(), oTable.ToArray()), "+S");
            Assert.Equal(Expected((r, c) => 2 * Pixel(r, c)), Statistics(vOut));
        }

        [Fact]
        public void CompressedWithoutMakerNoteKeepsTheMetadata()
        {
            string vOut = Run(Nef(34713, new byte[64], null), "+M", "+S");
            Assert.Contains("NEF data - 64x16@12-bits", vOut);
            Assert.DoesNotContain("Exception", vOut);
        }

        [Fact]
        public void PentaxCompressedDecodesThroughItsOwnTable()
        {
            // Thirteen categories of difference (0 to 12 bits), each under a 12-bit code 0x0101 * c; the
            // decode info holds as many splits and lengths as it counts (1 + 12, with 15 the most), then zeros.
            var oBits = new BitWriter();
            int[][] vColumn = { new int[2], new int[2] };
            int[] vRow = new int[2];
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                {
                    int vPrevious = c < 2 ? vColumn[r & 1][c] : vRow[c & 1];
                    int vDiff = Pixel(r, c) - vPrevious;
                    int vBits = vDiff == 0 ? 0 : (int)Math.Floor(Math.Log(Math.Abs(vDiff), 2)) + 1;
                    oBits.Write((uint)(0x0101 * vBits), 12);
                    oBits.Write((uint)(vDiff >= 0 ? vDiff : vDiff + (1 << vBits) - 1), vBits);
                    vRow[c & 1] = Pixel(r, c);
                    if (c < 2) vColumn[r & 1][c] = Pixel(r, c);
                }
            var oInfo = new List<byte> { 1, 1 };
            oInfo.AddRange(new byte[12]);
            for (int c = 0; c < 13; c++) oInfo.AddRange(new byte[] { (byte)c, (byte)c });
            oInfo.AddRange(Enumerable.Repeat((byte)12, 13));
            oInfo.AddRange(new byte[8]);
            var t = new T();
            byte[] vStrip = oBits.ToArray();
            uint vStripOffset = t.Add(vStrip);
            uint vInfo = t.Add(oInfo.ToArray());
            // The maker note "AOC\0" "MM": a big-endian directory of one entry, DecodeInfo, at its file offset.
            byte[] vNote = Encoding.ASCII.GetBytes("AOC\0MM").Concat(new byte[] { 0, 1, 0x02, 0x20, 0, 7, 0, 0, 0, (byte)oInfo.Count })
                .Concat(BitConverter.GetBytes(vInfo).Reverse()).Concat(new byte[4]).ToArray();
            uint vExif = t.Ifd(T.Bytes(37500, 7, vNote));
            byte[] vPef = t.Finish(t.Ifd(T.Long(256, W), T.Long(257, H), T.Short(258, 12), T.Short(259, 65535), T.Short(262, 32803), T.Ascii(271, "PENTAX"),
                T.Long(273, vStripOffset), T.Short(277, 1), T.Long(279, (uint)vStrip.Length), T.Short(284, 1), T.Long(34665, vExif)));
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "test.pef"), vPef);
            string vOut = Cli.Run(d, "+S", Path.Combine(d, "test.pef"));
            Assert.Equal(Expected((r, c) => Pixel(r, c)).Split('\t').Skip(2), Statistics(vOut).Split('\t').Skip(2));      // all but the model
        }

        /// <summary>A DC-GH5S RW2 of two rows of 3708 photosites (824 groups of 16 bytes, 9 photosites
        /// each), with the bad blocks (64 bytes of 0xFF where a group would start at 0xB8 in a 256-byte
        /// page) given.</summary>
        static byte[] Rw2(int vBadBlocks)
        {
            var t = new T();
            uint vHere = t.Add(new byte[0]);
            t.Add(new byte[(16 - vHere % 16) % 16]);
            byte[] vGroup = Enumerable.Range(0x10, 16).Select(i => (byte)i).ToArray();
            var oData = new List<byte>(new byte[8]);
            uint vRaw = t.Add(new byte[0]);
            for (int vGroups = 0; vGroups < 824; )
            {
                if (vBadBlocks > 0 && ((vRaw + oData.Count) & 0xFF) == 0xB8)
                {
                    oData.AddRange(Enumerable.Repeat((byte)0xFF, 0x40));
                    vBadBlocks--;
                }
                else
                {
                    oData.AddRange(vGroup);
                    vGroups++;
                }
            }
            t.Add(oData.ToArray());
            return t.Finish(t.Ifd(T.Short(2, 3708), T.Short(3, 3), T.Ascii(272, "DC-GH5S"), T.Long(0x118, vRaw)));
        }

        [Fact]
        public void Rw2BadBlocksAreSkippedWithoutMovingThePhotosites()
        {
            // Two bad blocks (one less than the rows) start the look-ahead dump; the photosites read
            // are those of the same file without them.
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "bad.rw2"), Rw2(2));
            File.WriteAllBytes(Path.Combine(d, "good.rw2"), Rw2(0));
            string vBad = Cli.Lines(Cli.Run(d, "+M", Path.Combine(d, "bad.rw2")), "SecretSTATH2:").Single();
            Assert.Equal(Cli.Lines(Cli.Run(d, "+M", Path.Combine(d, "good.rw2")), "SecretSTATH2:").Single(), vBad);
        }

        [Fact]
        public void PackedTifKeepsItsBitDepth()
        {
            // A grey TIFF of 12-bit samples, packed.
            var oBits = new BitWriter();
            for (int r = 0; r < H; r++)
                for (int c = 0; c < W; c++)
                    oBits.Write((uint)Pixel(r, c), 12);
            var t = new T();
            uint vStrip = t.Add(oBits.ToArray());
            byte[] vTif = t.Finish(t.Ifd(T.Long(256, W), T.Long(257, H), T.Short(258, 12), T.Short(259, 1), T.Short(262, 1), T.Long(273, vStrip),
                T.Short(277, 1), T.Long(278, H), T.Long(279, W * H * 12 / 8), T.Short(284, 1)));
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "grey.tif"), vTif);
            Assert.Contains("Tif data - 64x16@12-bits", Cli.Run(d, "+M", Path.Combine(d, "grey.tif")));
        }

        [Fact]
        public void FpnOverAFolderLeavesOutAFileThatFailsToRead()
        {
            // Two 512x512 frames and a file cut after its header.
            var oStrip = Enumerable.Range(0, 512 * 512).SelectMany(i => BitConverter.GetBytes(Pixel(i / 512, i % 512))).ToArray();
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "a.nef"), Nef(1, oStrip, null, 512, 512));
            File.WriteAllBytes(Path.Combine(d, "b.nef"), Nef(1, oStrip, null, 512, 512));
            File.WriteAllBytes(Path.Combine(d, "c.nef"), new byte[] { (byte)'I', (byte)'I', 42, 0, 8, 0, 0, 0 });
            Assert.Contains("TiffStream: end of stream", Cli.Run(d, "+Cfpn", d));
            Assert.True(File.Exists(Path.Combine(d, "FPN_4.pgm")));         // written before the palette PNG, which needs WPF
        }

        [Fact]
        public void PgmWritesThePlaneFiles()
        {
            // The planes are cut 256 wide from the centre: the image must hold them.
            var oStrip = Enumerable.Range(0, 512 * 512).SelectMany(i => BitConverter.GetBytes(Pixel(i / 512, i % 512))).ToArray();
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "test.nef"), Nef(1, oStrip, null, 512, 512));
            Cli.Run(d, "+Cpgm", "+O" + d, Path.Combine(d, "test.nef"));
            Assert.Equal(new[] { "test_0.pgm", "test_1.pgm", "test_2.pgm" }, Directory.GetFiles(d, "*.pgm").Select(Path.GetFileName).OrderBy(x => x).Take(3));
        }
    }

    /// <summary>Writes bits most significant first.</summary>
    class BitWriter
    {
        readonly List<byte> _Bytes = new List<byte>();
        int _Used = 8;

        public void Write(uint vValue, int vBits)
        {
            for (int i = vBits - 1; i >= 0; i--)
            {
                if (_Used == 8) { _Bytes.Add(0); _Used = 0; }
                _Bytes[_Bytes.Count - 1] |= (byte)(((vValue >> i) & 1) << (7 - _Used++));
            }
        }

        public byte[] ToArray() { return _Bytes.Concat(new byte[8]).ToArray(); }
    }
}
