/*
 * Wraps a stream in a TiffStream, reads a header and, only if the header has no error, reads a
 * directory, both parented to this element. Read returns only the header's error. ReadString reads
 * text fields, and Dump prints the tree through each element's ToDump.
 */
using System;
using System.IO;

namespace ValteTra.IO {
    public class X3fFile : FileElement {
        #region Fields
        private TiffStream _TiffStream;
        #endregion
        #region Constructors
        public X3fFile(ref Stream rStream) {
            _TiffStream = new TiffStream(ref rStream);
        }
        #endregion
        #region Public methods
        public FileError Read() {
            X3fHeader vX3fHeader = null;
            FileElement vFileElement = this;

            vX3fHeader = new X3fHeader(ref vFileElement, ref _TiffStream);
            if((LastError = vX3fHeader.LastError) == null) {
                X3fDirectory vX3fDirectory = new X3fDirectory(ref vFileElement, ref _TiffStream);
            }
            return LastError;
        }

        static public FileError ReadString(ref TiffStream rTiffStream, ref String rString, UInt32 vMaximumLength = 0, bool vFixedLength = false) {
            rString = null;
            FileError fe;
            // A zero maximum means 1024 characters. Unless the length is fixed, the stream is
            // rewound to just past the first NUL: with 16 characters read and "abc" found, it
            // moves back 16-(3+1) = 12. On a failed read rString stays null.
            UInt32 l = (vMaximumLength == 0) ? 1024 : vMaximumLength;
            char[] va = new char[l];
            if((fe = rTiffStream.Read(ref va)) == null) {
                rString = new String(va);
                int i = rString.IndexOf('\0');
                if(i >= 0) {
                    rString = rString.Substring(0, i);
                }
                if(!vFixedLength) {
                    rTiffStream.Position -= l -(rString.Length +((i == -1) ? 0 : 1));
                }
            }
            return fe;
        }
        public void Dump() {
            FileElement vFileElement = this;
            WalkTree(ref vFileElement, "ToDump");
        }
        #endregion
    }
}
