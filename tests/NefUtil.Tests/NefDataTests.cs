using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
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
