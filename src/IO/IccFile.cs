/*
 * Parses an ICC profile from a stream: the header is read at offset 0, and only if that succeeds
 * is the directory read, using the header's HeaderOffset and the stream position left after the
 * header. Dump walks the resulting element tree.
 */
using System.IO;

namespace ValteTra.IO
{
    public class IccFile : FileElement
    {   
        private         TiffStream            _TiffStream;
        private         IccDirectory          _oIccDirectory;

        public IccFile(ref Stream rStream)
        {
            _TiffStream = new TiffStream(ref rStream);
        }
        
        public FileError Read()
        {
            FileElement X = this;

            var oIccHeader = new IccHeader(ref X, ref _TiffStream, 0);
            if ((LastError = oIccHeader.LastError) == null)
            {
                X = oIccHeader;                                                 // Read ICC header
                // X passes the previous element as parent, so the directory hangs under the
                // header, which hangs under this file, forming the tree Dump walks.
                _oIccDirectory = new IccDirectory(ref X, ref _TiffStream, oIccHeader.HeaderOffset, (uint)(_TiffStream.Position));
                LastError = _oIccDirectory.LastError;
            } // Read ICC directories

            return LastError;
        }

        public void Dump()
        {
            FileElement X = this;

                   WalkTree(ref X, "ToDump");
        }
    }
}
