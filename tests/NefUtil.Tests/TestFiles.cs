/*
 * Helpers for the NefUtil tests: TiffBuilder assembles small TIFF byte images in one growing
 * buffer, appending value blobs and IFDs and patching the first IFD's offset into the header last.
 * Cli finds the samples folder, makes scratch folders, and runs NefUtil.exe under Mono, returning
 * its output for Lines to search.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;

namespace NefUtil.Tests
{
    /// <summary>Builds little-endian TIFF-based files: blobs are appended and IFDs written after their values.</summary>
    class TiffBuilder
    {
        public struct Entry
        {
            public ushort Tag, Type; public uint Count; public byte[] Value;
        }

        /// <summary>
        /// Header: the II byte-order mark, magic 42, then four zero bytes that Finish overwrites
        /// with the offset of IFD0.
        /// </summary>
        readonly List<byte> _Bytes = new List<byte> { (byte)'I', (byte)'I', 42, 0, 0, 0, 0, 0 };

        public uint Add(byte[] vBlob)
        {
            // Pads to an even offset, as TIFF offsets are word aligned; e.g. a 5-byte blob after
            // the 8-byte header leaves the count at 13, so the next Add writes one zero and
            // returns 14.
            if (_Bytes.Count % 2 == 1) _Bytes.Add(0);
            uint vOffset = (uint)_Bytes.Count;
            _Bytes.AddRange(vBlob);
            return vOffset;
        }

        /// <summary>
        /// Any out-of-line values go into the buffer before the IFD itself; the returned offset
        /// feeds Finish or another entry's value.
        /// </summary>
        public uint Ifd(params Entry[] vEntries)
        {
            var oIfd = new List<byte>(BitConverter.GetBytes((ushort)vEntries.Length));
            // Entries are written in ascending tag order whatever order they are passed in.
            foreach (Entry e in vEntries.OrderBy(x => x.Tag))
            {
                oIfd.AddRange(BitConverter.GetBytes(e.Tag));
                oIfd.AddRange(BitConverter.GetBytes(e.Type));
                oIfd.AddRange(BitConverter.GetBytes(e.Count));
                // Values of four bytes or fewer sit in the entry, zero-padded to four; longer ones
                // are appended first and their offset stored, so Ascii of "OK" (3 bytes) is inline
                // while a Rational (8 bytes) never is.
                byte[] v = e.Value.Length <= 4 ? e.Value.Concat(new byte[4 - e.Value.Length]).ToArray() : BitConverter.GetBytes(Add(e.Value));
                oIfd.AddRange(v);
            }
            oIfd.AddRange(new byte[4]);
            return Add(oIfd.ToArray());
        }

        public byte[] Finish(uint vIfd0)
        {
            byte[] b = _Bytes.ToArray();
            // Only the returned copy gets the IFD0 offset in bytes 4 to 7; the buffer itself is
            // unchanged.
            BitConverter.GetBytes(vIfd0).CopyTo(b, 4);
            return b;
        }

        /// <summary>
        /// Count is the number of values, not bytes: Short(t, 1, 2) gives Count 2 and four value
        /// bytes.
        /// </summary>
        public static Entry Short(ushort vTag, params ushort[] v) { return new Entry { Tag = vTag, Type = 3, Count = (uint)v.Length, Value = v.SelectMany(BitConverter.GetBytes).ToArray() }; }
        public static Entry Long(ushort vTag, params uint[] v) { return new Entry { Tag = vTag, Type = 4, Count = (uint)v.Length, Value = v.SelectMany(BitConverter.GetBytes).ToArray() }; }
        public static Entry Bytes(ushort vTag, ushort vType, byte[] v) { return new Entry { Tag = vTag, Type = vType, Count = (uint)v.Length, Value = v }; }
        public static Entry Ascii(ushort vTag, string v) { return Bytes(vTag, 2, Encoding.ASCII.GetBytes(v + "\0")); }
        public static Entry Rational(ushort vTag, uint vNum, uint vDen) { return new Entry { Tag = vTag, Type = 5, Count = 1, Value = BitConverter.GetBytes(vNum).Concat(BitConverter.GetBytes(vDen)).ToArray() }; }
    }

    /// <summary>Starts the built program as a process, and finds the shared samples and a scratch folder.</summary>
    static class Cli
    {
        public static string Samples
        {
            get
            {
                // Climbs from the test binaries folder towards the root, checking each ancestor's
                // parent for shared/samples, so the nearest match wins.
                for (var d = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); d != null; d = d.Parent)
                {
                    string s = Path.Combine(d.FullName, "..", "shared", "samples");
                    if (Directory.Exists(s)) return Path.GetFullPath(s);
                }
                throw new DirectoryNotFoundException("shared/samples");
            }
        }

        public static string NewFolder()
        {
            // Each call makes a new GUID-named folder under the temp path, so runs never share
            // files.
            string d = Path.Combine(Path.GetTempPath(), "NefUtilTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(d);
            return d;
        }

        /// <summary>The lines of a run's output that start with the label given.</summary>
        public static string[] Lines(string vOut, string vLabel)
        {
            // Both CRLF and LF line ends are split on.
            return vOut.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None).Where(l => l.StartsWith(vLabel)).ToArray();
        }

        /// <summary>Runs NefUtil.exe with the arguments in the folder given; returns what it printed to stdout.</summary>
        public static string Run(string vFolder, params string[] vArguments)
        {
            return RunWith(null, vFolder, vArguments);
        }

        /// <summary>Runs NefUtil.exe as Run does, with the NefUtil variable set to vEnvironment.</summary>
        public static string RunWith(string vEnvironment, string vFolder, params string[] vArguments)
        {
            // Each argument is wrapped in double quotes so paths with spaces pass as one argument.
            var oStart = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NefUtil.exe") + "\" "
                + string.Join(" ", vArguments.Select(a => "\"" + a + "\"")))
            {
                UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = vFolder
            };
            oStart.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Drops any inherited NefUtil variable so the child sees one only when vEnvironment is
            // given.
            oStart.EnvironmentVariables.Remove("NefUtil");
            if (vEnvironment != null) oStart.EnvironmentVariables["NefUtil"] = vEnvironment;
            using (var p = Process.Start(oStart))
            {
                // Stderr is drained asynchronously while stdout is read, so neither pipe can fill
                // and block the child.
                var oError = p.StandardError.ReadToEndAsync();
                string vOut = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                // The result is all of stdout followed by all of stderr, not interleaved as
                // printed.
                return vOut + oError.Result;
            }
        }
    }
}
