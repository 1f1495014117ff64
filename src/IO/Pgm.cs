/*
 * Reads the header of a PGM image from a text reader and passes the same reader on to the pixel
 * reader. PgmFile.Read first builds a PgmHeader with the file as parent. Only when that header
 * reports no error does it build PgmData, with the header as parent and the parsed values, so
 * PgmData starts wherever header parsing left the reader. Dump walks the element tree from the
 * file and calls each element's ToDump.
 */
using System;
using System.IO;

namespace ValteTra.IO
{
    public class PgmHeader : FileElement
    {
        public pgmHeader Header;

        public PgmHeader(ref FileElement rParent, ref System.IO.StreamReader rStreamReader)
        {
            // http://netpbm.sourceforge.net/doc/pgm.html
            // The four fields may be split over lines, by any blanks, with comment lines between.
            var words = new System.Collections.Generic.List<string>();
            string line;
            // The loop stops at four tokens or at end of stream. Every token of a line is added,
            // so a line carrying more than the header pushes the count past four and fails the
            // check below.
            while (words.Count < 4 && (line = rStreamReader.ReadLine()) != null)
            {
                // Only lines that begin with # are skipped; a # later in a line stays among the
                // tokens.
                if (!line.StartsWith("#"))
                {
                    words.AddRange(line.Split(new char[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries));
                }
            }

            int vWidth, vHeight, vMaxValue;
            // The magic token is kept as text and is not checked. On any failure Header stays
            // default and Parent stays unset.
            if (words.Count != 4 || !Int32.TryParse(words[1], out vWidth) || !Int32.TryParse(words[2], out vHeight) || !Int32.TryParse(words[3], out vMaxValue))
            {
                LastError = new FileError("PgmHeader error");
                return;
            }

            Header = new pgmHeader(
                words[0],
                vWidth,
                vHeight,
                vMaxValue);

            Parent = rParent;
        }

        public string ToDump()
        {
            string strDump =
                String.Format("PgmHeader {0}", Header.Magic) +
                "\r\n";

            return strDump;
        }

        public struct pgmHeader
        {
            public readonly string Magic;
            public readonly int Width;
            public readonly int Height;
            public readonly int MaxValue;

            public pgmHeader (string vMagic, int vWidth, int vHeight, int vMaxValue)
            {
                Magic = vMagic;
                Width = vWidth;
                Height = vHeight;
                MaxValue = vMaxValue;
            }
        }
    }

    public class PgmFile : FileElement
    {
        System.IO.StreamReader _StreamReader;
        PgmData _oPgmData;

        public PgmFile(ref System.IO.Stream rStream)
        {
            _StreamReader = new System.IO.StreamReader(rStream);
        }

        public FileError Read()
        {
            FileElement rThis = this;

            PgmHeader oPgmHeader = new PgmHeader(ref rThis, ref _StreamReader);
            if (null == (LastError = oPgmHeader.LastError))
            {
                rThis = oPgmHeader;
                _oPgmData = new PgmData(ref rThis, ref _StreamReader, oPgmHeader.Header);
                LastError = _oPgmData.LastError;
            }

            return LastError;
        }

        public void Dump()
        {
            FileElement rThis = this;
            WalkTree(ref rThis, "ToDump");
        }
    }
}
