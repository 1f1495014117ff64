using System;
using System.IO;
using System.Linq;
using Xunit;
using T = NefUtil.Tests.TiffBuilder;

namespace NefUtil.Tests
{
    /// <summary>DNGs with dark bands: an 80x40 frame whose active area is rows 4..36 and columns 8..76,
    /// and whose default crop starts 2,2 into it (other sizes keep the 4-photosite bands at the bottom and right).</summary>
    public class RawDataTests
    {
        const int W = 80, H = 40, Top = 4, Left = 8, Bottom = 36, Right = 76;

        static bool Dark(int r, int c) { return r < Top || r >= Bottom || c < Left || c >= Right; }

        static byte[] Dng(Func<int, int, int> vPixel, int vWidth = W, int vHeight = H)
        {
            var t = new T();
            byte[] vStrip = Enumerable.Range(0, vWidth * vHeight).SelectMany(i => BitConverter.GetBytes((ushort)vPixel(i / vWidth, i % vWidth))).ToArray();
            uint vOffset = t.Add(vStrip);
            return t.Finish(t.Ifd(T.Long(256, (uint)vWidth), T.Long(257, (uint)vHeight), T.Short(258, 16), T.Short(259, 1), T.Short(262, 32803),
                T.Ascii(271, "NIKON CORPORATION"), T.Ascii(272, "NIKON D4"), T.Long(273, vOffset), T.Short(277, 1),
                T.Long(278, (uint)vHeight), T.Long(279, (uint)vStrip.Length), T.Short(33421, 2, 2), T.Bytes(33422, 1, new byte[] { 0, 1, 1, 2 }),
                T.Short(34855, 100), T.Short(50717, 4095), T.Short(50719, 2, 2), T.Short(50720, (ushort)(vWidth - 20), (ushort)(vHeight - 12)),
                T.Long(50829, Top, Left, (uint)vHeight - 4, (uint)vWidth - 4)));
        }

        static int Frame(int r, int c) { return Dark(r, c) ? 60 + (c % 2) * 4 : 1000 + (r + c) % 3; }

        static string Run(params string[] vOptions)
        {
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "test.dng"), Dng(Frame));
            return Cli.Run(d, vOptions.Concat(new[] { Path.Combine(d, "test.dng") }).ToArray());
        }

        [Fact]
        public void ColumnAndRowStatisticsCoverEveryColumnAndRow()
        {
            string vOut = Run("+H", "+S1");
            Assert.NotEmpty(Cli.Lines(vOut, "STATHCOL"));
            Assert.NotEmpty(Cli.Lines(vOut, "STATHROW"));
        }

        [Fact]
        public void DarkBandsGiveTheDarkAreaLines()
        {
            string vOut = Run("+H", "+S");
            string vH1 = Cli.Lines(vOut, "STATH1:").Single();
            // Planes R, Gr, Gb, B: the greens of the red rows sit in the odd columns.
            Assert.EndsWith("\t60\t64\t60\t64\t60\t64\t60\t64\t60.000\t64.000\t60.000\t64.000\t0.000\t0.000\t0.000\t0.000", vH1);
            string[] vHB = Cli.Lines(vOut, "STATHB:");                  // one line for each CFA row and dark column
            Assert.Equal(2 * (Left + W - Right), vHB.Length);
            Assert.EndsWith("\t0\t0\t60\t60\t60.000\t0.000", vHB[0]);
            Assert.EndsWith("\t1\t11\t64\t64\t64.000\t0.000", vHB[vHB.Length - 1]);
            Assert.NotEmpty(Cli.Lines(vOut, "H1"));
            Assert.NotEmpty(Cli.Lines(vOut, "HB"));
        }

        [Fact]
        public void BadPhotositesAreListedOrNoneIsReported()
        {
            // 9x9 CFA cells to a grid cell: a photosite 400 above the rest of its cell stands at z = sqrt 80.
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "clean.dng"), Dng((r, c) => 1000 + (r + c) % 3, 822, 814));
            File.WriteAllBytes(Path.Combine(d, "hot.dng"), Dng((r, c) => r == 401 && c == 400 ? 1400 : 1000 + (r + c) % 3, 822, 814));
            Assert.Contains("No bad photosites", Cli.Run(d, "+B", Path.Combine(d, "clean.dng")));
            string vOut = Cli.Run(d, "+B", Path.Combine(d, "hot.dng"));
            Assert.Equal("Bad photosite:   1400  400  401  8.9 Gb 1006", Cli.Lines(vOut, "Bad photosite:").Single());   // a green of a blue row
            Assert.DoesNotContain("No bad photosites", vOut);
        }

        [Fact]
        public void GridGivesEachCellsMeanAndSpreadPerPlane()
        {
            // 4x4 CFA cells to a grid cell, 51x45 cells that fill the visible window (rows 6..366, columns 10..418);
            // cell i, j holds 1000 + 10i + j, and 2 more on every other CFA row: mean 1001 + 10i + j, spread 1.
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "grid.dng"), Dng((r, c) => 1000 + 10 * ((r - 6) / 8) + (c - 10) / 8 + 2 * (r / 2 % 2), 428, 372));
            var oPlanesRows = Enumerable.Range(0, 4).SelectMany(p => Enumerable.Range(0, 45).Select(i => new { p, i })).ToArray();
            string[] vExpected = oPlanesRows.Select(x => "100\t" + x.p + "\t" + x.i + string.Concat(Enumerable.Range(0, 51).Select(j => "\t" + (1001 + 10 * x.i + j) + ".000")))
                .Concat(oPlanesRows.Select(x => "100\t" + x.p + "\t" + x.i + string.Concat(Enumerable.Repeat("\t1.000", 51)))).ToArray();
            Assert.Equal(vExpected, Cli.Lines(Cli.Run(d, "+Cgrid", Path.Combine(d, "grid.dng")), "100\t"));
        }

        [Fact]
        public void PdrFindsTheSignalWhereNoiseCrossesItsTarget()
        {
            // Cell i, j of the same grid has signal 2i + j + 5 and noise 1; the target signal to noise is
            // 20 / (360 / 800), so each plane has 12 - log2(44.44) = 6.53 stops.
            string d = Cli.NewFolder();
            string o = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "pdr.dng"), Dng((r, c) => 2 * ((r + 2) / 8) + (c + 6) / 8 + 2 * (r / 2 % 2), 428, 372));
            string vLine = "STATPDR:\tNIKON D4\t12\t100\t6.53\t6.53\t6.53\t6.53\t6.53";
            Assert.Equal(vLine, Cli.Lines(Cli.Run(d, "+Cpdr", "+O" + o, Path.Combine(d, "pdr.dng")), "STATPDR").Single());
            Assert.Equal(vLine + "\r\n", File.ReadAllText(Path.Combine(o, "C_PDR.txt")));
        }

        [Fact]
        public void PtcKeepsTheSignalAndNoiseOfEachFrame()
        {
            // Two flat frames, higher on every other CFA row: signal 101 with noise 1, and 402 with noise 2.
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "a.dng"), Dng((r, c) => 100 + 2 * (r / 2 % 2), 428, 372));
            File.WriteAllBytes(Path.Combine(d, "b.dng"), Dng((r, c) => 400 + 4 * (r / 2 % 2), 428, 372));
            Assert.Equal(Enumerable.Range(0, 4).SelectMany(p => new[] { "PTC:\tNIKON D4\t12\t100\t" + p + "\t101.00\t1.00", "PTC:\tNIKON D4\t12\t100\t" + p + "\t402.00\t2.00" }),
                Cli.Lines(Cli.Run(d, "+Cptc", d), "PTC:"));
        }

        [Fact]
        public void ScComparesRowAndColumnMeansWithThePhotositeSpread()
        {
            // Every other CFA row is 2 higher: photosite spread 1; the means of 256 rows spread 1, 16 times
            // what noise alone gives, and the column means are all equal.
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "sc.dng"), Dng((r, c) => 1000 + 2 * (r / 2 % 2), 540, 530));
            Assert.Equal("SC\tNIKON D4\t12\t100\t1.000\t1.000\t1.000\t1.000\t0.000\t0.000\t0.000\t0.000\t16.000\t16.000\t16.000\t16.000\t1.000\t0.000\t16.000",
                Cli.Lines(Cli.Run(d, "+Csc", Path.Combine(d, "sc.dng")), "SC\t").Single());
        }

        [Fact]
        public void WriteCopiesTheFrameWithColumn4391Mended()
        {
            Func<int, int, int> f = (r, c) => c == 4391 ? 3000 : 100 + r + c % 7;
            string d = Cli.NewFolder();
            string o = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "w.dng"), Dng(f, 4400, 16));
            Cli.Run(d, "+W_copy", "+O" + o, Path.Combine(d, "w.dng"));
            Assert.Equal(Dng((r, c) => c == 4391 ? (f(r, 4389) + f(r, 4393)) / 2 : f(r, c), 4400, 16), File.ReadAllBytes(Path.Combine(o, "w_copy.dng")));
            // A copy that is there already is reported, and the statistics still follow.
            string vOut = Cli.Run(d, "+W_copy", "+S", "+O" + o, Path.Combine(d, "w.dng"));
            Assert.Contains("w_copy.dng", vOut);
            Assert.Single(Cli.Lines(vOut, "STATH2:"));
            // A frame narrower than that column is copied as it is.
            File.WriteAllBytes(Path.Combine(d, "n.dng"), Dng(Frame));
            vOut = Cli.Run(d, "+W_copy", "+S", "+O" + o, Path.Combine(d, "n.dng"));
            Assert.Equal(Dng(Frame), File.ReadAllBytes(Path.Combine(o, "n_copy.dng")));
            Assert.Single(Cli.Lines(vOut, "STATH2:"));
        }

        [Fact]
        public void VisibleWindowCountsFromTheActiveArea()
        {
            // Photosites of the active area outside the crop (rows 6..34, columns 10..70) are 2000.
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "crop.dng"), Dng((r, c) => Dark(r, c) || (r >= 6 && r < 34 && c >= 10 && c < 70) ? Frame(r, c) : 2000));
            string vOut = Cli.Run(d, "+S", Path.Combine(d, "crop.dng"));
            Assert.StartsWith("STATH2:\tNIKON D4\t12\t100\t1000\t1000\t1000\t1000\t1002\t1002\t1002\t1002\t", Cli.Lines(vOut, "STATH2:").Single());
        }

        [Fact]
        public void BadPhotositeGateLooksAtEveryPlane()
        {
            string d = Cli.NewFolder();
            // Red and green are quiet; blue alternates 100 and 1900 (mean to noise about 1).
            File.WriteAllBytes(Path.Combine(d, "noisy.dng"), Dng((r, c) => r % 2 == 1 && c % 2 == 1 ? ((r + c) / 2 % 2 == 0 ? 100 : 1900) : 1000 + (r + c) % 3, 420, 320));
            Assert.Contains("The image quality is not good enough to perform bad photosite detection.", Cli.Run(d, "+B", Path.Combine(d, "noisy.dng")));
        }

        [Fact]
        public void FpnClampsAHotPhotositeToWhite()
        {
            // Two frames lit more towards the bottom, one hot photosite where the shading fit is below 1.
            string d = Cli.NewFolder();
            foreach (string f in new[] { "a.dng", "b.dng" })
                File.WriteAllBytes(Path.Combine(d, f), Dng((r, c) => r == 100 && c == 280 ? 4000 : 1000 + r + (7 * r + 3 * c) % 11, 560, 360));
            Cli.Run(d, "+Cfpn", d);
            int[] vPixels = File.ReadLines(Path.Combine(d, "FPN_4.pgm")).Where(l => !l.StartsWith("#")).Skip(1)
                .SelectMany(l => l.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)).Select(int.Parse).ToArray();
            Assert.Equal(256 * 256, vPixels.Length);
            Assert.Equal(65535, vPixels.Max());
        }

        [Fact]
        public void FolderRunTakesItsFilesInNameOrder()
        {
            string d = Cli.NewFolder();
            string[] vNames = Enumerable.Range(1, 5).SelectMany(i => new[] { "pair0" + i + "a.dng", "pair0" + i + "b.dng" }).ToArray();
            foreach (string f in vNames.Reverse())
                File.WriteAllBytes(Path.Combine(d, f), Dng((r, c) => 100 * (f[5] - '0') + (r + c + f[6]) % 5));
            string vOut = Cli.Run(d, "+Cgain", d);
            Assert.Equal(vNames.Select(f => Path.Combine(d, f)), Cli.Lines(vOut, d));
            string[] vGain = Cli.Lines(vOut, "C_GAINSTAT:");         // each pair's least and greatest values
            Assert.Equal(5, vGain.Length);
            for (int i = 1; i <= 5; i++)
                Assert.Contains("\t" + 100 * i + "\t" + 100 * i + "\t" + 100 * i + "\t" + 100 * i + "\t" + (100 * i + 4) + "\t", vGain[i - 1]);
        }

        [Fact]
        public void IssCountsEachFlaggedPhotositeOverTheFiles()
        {
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "a.dng"), Dng((r, c) => r == 20 && c == 30 ? 3000 : r == 10 && c == 40 ? 3000 : Frame(r, c)));
            File.WriteAllBytes(Path.Combine(d, "b.dng"), Dng((r, c) => r == 20 && c == 30 ? 3000 : Frame(r, c)));
            string vOut = Cli.Run(d, "+Ciss", d);
            Assert.Contains("BADMAP\t20\t30\t2\t2", vOut);
            Assert.Contains("BADMAP\t10\t40\t1\t2", vOut);
        }
    }
}
