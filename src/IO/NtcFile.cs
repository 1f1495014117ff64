/*
 * Reads an NTC file through a TiffStream wrapping the given stream, builds its main directory with
 * this file as caller, and dumps the element tree via WalkTree.
 */
using System.IO;

namespace ValteTra.IO
{
    public class NtcFile : FileElement
    {
        private TiffStream _TiffStream;

        public NtcFile(ref Stream rStream)
            : base()
        {
            _TiffStream = new TiffStream(ref rStream);
        }

        public void Read()
        {
            // Set before the directory is built, so the directory's reads use this byte order.
            _TiffStream.ByteOrder = TiffStream.EnumByteOrder.IBM;

            FileElement oCaller = this;
            NtcDirectory oMainDirectory = new NtcDirectory(ref oCaller, ref _TiffStream);
            if (oMainDirectory.LastError != null)
                return;
        }

        public void Dump()
        {
            FileElement oCaller = this;
            this.WalkTree(ref oCaller, "ToDump");
        }
    }
}
