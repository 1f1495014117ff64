using System;
using System.IO;

namespace ValteTra.IO
{
    public class PgmHeader : FileElement
    {
        public pgmHeader Header;

        /// <summary>
        /// Expects the whole header on one line as four space-separated fields: magic, width,
        /// height, max value. Any other field count sets LastError and leaves Header at its
        /// default; a non-numeric field makes Int32.Parse throw.
        /// </summary>
        public PgmHeader(ref FileElement rParent, ref System.IO.StreamReader rStreamReader)
        {
            // http://netpbm.sourceforge.net/doc/pgm.html
            string line = rStreamReader.ReadLine();
            string [] words = line.Split(' ');

            if (words.Length != 4)
            {
                LastError = new FileError("PgmHeader error");
                return;
            }

            Header = new pgmHeader(
                words[0],
                Int32.Parse(words[1]),
                Int32.Parse(words[2]),
                Int32.Parse(words[3]));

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
            // Pixel data is read only when the header parsed without error, from the same reader
            // positioned just after the header line.
            if (null == (LastError = oPgmHeader.LastError))
            {
                // The header becomes the parent of the data node, so Dump walks file, then header,
                // then data.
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
