/*
 * Works out which camera maker's note block starts at a given offset in a TIFF stream, and leaves
 * the stream at a point that depends on that maker. The constructor first checks the input file's
 * extension. Otherwise it reads a six-character signature at the offset and branches on it: some
 * branches read a version or offset words, and others seek forward or back. Failures are stored in
 * LastError rather than thrown. ToDump then formats the offset and version as text, depending on
 * which features are enabled.
 */
using System;

namespace ValteTra.IO
{
    public class MakerNoteHeader : FileElement
    {
        public enum MakerNoteEnum { Unknown, Canon, FujiFilm, Leica, Nikon, Ricoh, Panasonic, Pentax, PentaxAOC, PhaseOne, Sigma, Sony };
        private uint _HeaderOffset;
        public uint HeaderOffset { get { return _HeaderOffset; } private set { _HeaderOffset = value; } }

        private MakerNoteEnum _MakerNote;
        public MakerNoteEnum MakerNote { get { return _MakerNote; } }

        private string _Version = "";
        public string Version { get { return _Version; } }

        /// <summary>
        /// The stream ends in a different place for each branch. It may sit after the signature
        /// plus any bytes skipped or read, or it may be rewound to HeaderOffset.
        /// </summary>
        public MakerNoteHeader(ref FileElement rParent, ref TiffStream rTiffStream, uint vHeaderOffset)
        {
            Parent = rParent;
            HeaderOffset = vHeaderOffset;

            // A .rw2 extension selects Panasonic before anything is read, so the stream is left
            // untouched in that case.
            string extension = System.IO.Path.GetExtension(ImageProperties.Get(ImageProperties.Property._InputFilename));
            if (extension.ToLower() == ".rw2") {
                _MakerNote = MakerNoteEnum.Panasonic;
                return;
            }
            // Origin is reset to zero so that HeaderOffset counts from the start of the stream.
            // Any read error returns at once, and the maker stays Unknown.
            rTiffStream.Origin = 0;
            rTiffStream.Position = HeaderOffset;
            char[] chs = new char[6];
            LastError = rTiffStream.Read(ref chs);
            if (LastError != null) return;
            string s = new string(chs);
            if (s == "Nikon\0") {
                _MakerNote = MakerNoteEnum.Nikon;
                byte[] bs = new byte[4];
                LastError = rTiffStream.Read(ref bs);
                if (LastError != null) return;
                _Version = String.Format("{0:X2}.{1:X2}.{2:X2}.{3:X2}", bs[0], bs[1], bs[2], bs[3]);
                if (_Version != "02.00.00.00" && _Version != "02.10.00.00" && _Version != "02.11.00.00") {
                    LastError = new FileError("ERROR: MakerNote Header");
                    return;
                }
            }
            else if (s[0] == 0)
            {
                // A leading zero byte is also taken as Nikon, but there is no signature to skip,
                // so the stream goes back to the header start.
                _MakerNote = MakerNoteEnum.Nikon;

                rTiffStream.Position = HeaderOffset;
            }
            else if (s == "SIGMA\0")
            {
                _MakerNote = MakerNoteEnum.Sigma;
                uint us = 0;
                LastError = rTiffStream.Read(ref us);
                if (LastError != null) return;
            }
            else if (s == "FUJIFI")
            {
                _MakerNote = MakerNoteEnum.FujiFilm;
                // Two bytes are skipped and a four-byte value is read, leaving the stream twelve
                // bytes past the header (6 + 2 + 4).
                rTiffStream.Seek(2, System.IO.SeekOrigin.Current);
                uint dirOfs = 0;
                LastError = rTiffStream.Read(ref dirOfs);
                if (LastError != null) return;
            }
            else if (s == "Ricoh\0")
            {
                // Ricoh, Leica and Pentax each skip two bytes after the signature, leaving the
                // stream eight bytes past the header.
                _MakerNote = MakerNoteEnum.Ricoh;
				rTiffStream.Seek(2, System.IO.SeekOrigin.Current);
            }
            else if (s == "LEICA\0")
            {
                _MakerNote = MakerNoteEnum.Leica;
                rTiffStream.Seek(2, System.IO.SeekOrigin.Current);
            }
            else if (s == "PENTAX")
            {
                _MakerNote = MakerNoteEnum.Pentax;
                rTiffStream.Seek(2, System.IO.SeekOrigin.Current);
            }
            else if (s == "AOC\0MM")
            {
                _MakerNote = MakerNoteEnum.PentaxAOC;
                // Stepping back two bytes leaves the stream four bytes in, on the MM byte-order
                // mark that follows AOC\0.
                rTiffStream.Seek(-2, System.IO.SeekOrigin.Current);
            }
            else if (s == "IIIICw")
            {
                _MakerNote = MakerNoteEnum.PhaseOne;
                // The stream skips two bytes, reads a four-byte offset and jumps there. It then
                // reads a two-byte value and six characters, and pos records the place just after
                // them.
                rTiffStream.Position += 2;
                uint offset = 0;
                LastError = rTiffStream.Read(ref offset);
                if (LastError != null) return;
                rTiffStream.Position = offset;
                ushort us = 0;
                LastError = rTiffStream.Read(ref us);
                if (LastError != null) return;
                char[] chs2 = new char[6];
                LastError = rTiffStream.Read(ref chs2);
                if (LastError != null) return;
                long pos = rTiffStream.Position;
                uint n = 0, p = 0;
                LastError = rTiffStream.Read(ref n);
                if (LastError != null) return;
                LastError = rTiffStream.Read(ref p);
                if (LastError != null) return;
                // The count n sets how many four-word records are read. A read failure stops the
                // loop, and LastError keeps that error.
                for (int i = 0; i < n; ++i)
                {
                    uint[] uis = new uint[4];
                    LastError = rTiffStream.Read(ref uis);
                    if (LastError != null) break;
                    string s2 = "";
                    for (int j = 0; j < uis.Length; ++j)
                    {
                        s2 += uis[j].ToString("x8");
                        s2 += " ";
                    }
                }
                // The stream returns to pos, where the count and p start, no matter how far the
                // loop read.
                rTiffStream.Position = pos;
            }
            else if (s.StartsWith("1\0"))
            {
            }
            else if (s == ")\0\x01\0\x03\0")
            {
                // Nothing is moved here, so the stream stays six bytes past the header.
                _MakerNote = MakerNoteEnum.Canon;
            }
            else if (ImageProperties.Get(ImageProperties.Property.Make) == "SONY")
            {
				// Sony is chosen from the Make property, and only after every signature test has
				// failed. The stream goes back to the header start.
				_MakerNote = MakerNoteEnum.Sony;
                rTiffStream.Position = HeaderOffset;
            }
            else
            {
                // The header's bytes are read in 64 blocks of 64 bytes. The stream is then
                // restored to where it was after the signature, and the unknown-signature error
                // replaces any read error.
                long pos = rTiffStream.Position;
                rTiffStream.Position = HeaderOffset;
                for (int i = 0; i < 64; ++i)
                {
                    byte[] bs = new byte[64];
                    LastError = rTiffStream.Read(ref bs);
                    if (LastError != null) break;
                    string s2 = "";
                    for (int j = 0; j < bs.Length; ++j)
                    {
                        s2 += bs[j].ToString("x2");
                        s2 += " ";
                    }
                }
                rTiffStream.Position = pos;
                LastError = new FileError("Unknown MakerNote signature");
            }
        }

        public string ToDump()
        {
            string s = "";

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                s += String.Format("{0:X8}: MakerNote header", HeaderOffset) + (Version != "" ? " v" + Version.Substring(0,5) : "");
            }

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Development))
            {
                // The Development line is tab-separated: the _Versions tag, then model, software,
                // the class name and the short version.
                s += "\r\n" + "_Versions";
				s += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                s += "\t" + ImageProperties.Get(ImageProperties.Property.Software);
                s += "\t" + "MakerNoteHeader";
				s += "\t" + (Version != "" ? "v" + Version.Substring(0, 5) : "");
            }

            return s;
        }
    }
}
