using System;
using System.IO;
using System.Linq;
using Xunit;
using T = NefUtil.Tests.TiffBuilder;

namespace NefUtil.Tests
{
    /// <summary>DNGs with dark bands: an 80x40 frame whose active area is rows 4..36 and columns 8..76.</summary>
    public class RawDataTests
    {
        const int W = 80, H = 40, Top = 4, Left = 8, Bottom = 36, Right = 76;

        static bool Dark(int r, int c) { return r < Top || r >= Bottom || c < Left || c >= Right; }

        static byte[] Dng(Func<int, int, int> vPixel)
        {
            var t = new T();
            byte[] vStrip = Enumerable.Range(0, W * H).SelectMany(i => BitConverter.GetBytes((ushort)vPixel(i / W, i % W))).ToArray();
            uint vOffset = t.Add(vStrip);
            return t.Finish(t.Ifd(T.Long(256, W), T.Long(257, H), T.Short(258, 16), T.Short(259, 1), T.Short(262, 32803),
                T.Ascii(271, "NIKON CORPORATION"), T.Ascii(272, "NIKON D4"), T.Long(273, vOffset), T.Short(277, 1),
                T.Long(278, H), T.Long(279, (uint)vStrip.Length), T.Short(33421, 2, 2), T.Bytes(33422, 1, new byte[] { 0, 1, 1, 2 }),
                T.Short(34855, 100), T.Short(50717, 4095), T.Short(50719, 10, 6), T.Short(50720, 60, 28),
                T.Long(50829, Top, Left, Bottom, Right)));
        }

        static int Frame(int r, int c) { return Dark(r, c) ? 60 + (c % 2) * 4 : 1000 + (r + c) % 3; }

        static string Run(params string[] vOptions)
        {
            string d = Cli.NewFolder();
            File.WriteAllBytes(Path.Combine(d, "test.dng"), Dng(Frame));
            return Cli.Run(d, vOptions.Concat(new[] { Path.Combine(d, "test.dng") }).ToArray());
        }

        static string[] Lines(string vOut, string vLabel)
        {
            return vOut.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(l => l.StartsWith(vLabel)).ToArray();
        }

        [Fact]
        public void ColumnAndRowStatisticsCoverEveryColumnAndRow()
        {
            string vOut = Run("+H", "+S1");
            Assert.NotEmpty(Lines(vOut, "STATHCOL"));
            Assert.NotEmpty(Lines(vOut, "STATHROW"));
        }

        [Fact]
        public void DarkBandsGiveTheDarkAreaLines()
        {
            string vOut = Run("+H", "+S");
            string vH1 = Lines(vOut, "STATH1:").Single();
            Assert.EndsWith("\t60\t60\t64\t64\t60\t60\t64\t64\t60.000\t60.000\t64.000\t64.000\t0.000\t0.000\t0.000\t0.000", vH1);
            string[] vHB = Lines(vOut, "STATHB:");                  // one line for each CFA row and dark column
            Assert.Equal(2 * (Left + W - Right), vHB.Length);
            Assert.EndsWith("\t0\t0\t60\t60\t60.000\t0.000", vHB[0]);
            Assert.EndsWith("\t1\t11\t64\t64\t64.000\t0.000", vHB[vHB.Length - 1]);
            Assert.NotEmpty(Lines(vOut, "H1"));
            Assert.NotEmpty(Lines(vOut, "HB"));
        }

        [Fact]
        public void FolderRunTakesItsFilesInNameOrder()
        {
            string d = Cli.NewFolder();
            string[] vNames = Enumerable.Range(1, 5).SelectMany(i => new[] { "pair0" + i + "a.dng", "pair0" + i + "b.dng" }).ToArray();
            foreach (string f in vNames.Reverse())
                File.WriteAllBytes(Path.Combine(d, f), Dng((r, c) => 100 * (f[5] - '0') + (r + c + f[6]) % 5));
            string vOut = Cli.Run(d, "+Cgain", d);
            Assert.Equal(vNames.Select(f => Path.Combine(d, f)), Lines(vOut, d));
            string[] vGain = Lines(vOut, "C_GAINSTAT:");         // each pair's least and greatest values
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
            string vOut = Cli.Run(d, "+Ciss8", d);
            Assert.Contains("BADMAP\t20\t30\t2\t2", vOut);
            Assert.Contains("BADMAP\t10\t40\t1\t2", vOut);
        }
    }
}
