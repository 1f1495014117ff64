/*
 * Wraps a stream for reading TIFF-style data. Every position it reports or accepts is relative to
 * Origin, so a structure embedded at an offset can be read with its own offsets. The typed Read
 * overloads decode every multi-byte value in ByteOrder and return a FileError, null on success,
 * rather than throwing at the end of the data. The wrapper holds the caller's stream itself, so
 * moving either one moves both.
 */
using System;
using System.IO;

namespace ValteTra.IO
{
    /// <summary>A read-only stream over a file or buffer, with an Origin that positions are relative
    /// to and a ByteOrder that every multi-byte value read is decoded in.</summary>
    public class TiffStream : Stream
    {
        public enum EnumByteOrder { IBM, MAC }             // IBM: little-endian "II", MAC: big-endian "MM"

        private readonly Stream _Stream;
        private long _Origin;
        /// <summary>
        /// Little-endian until a caller sets another order.
        /// </summary>
        private EnumByteOrder _ByteOrder = EnumByteOrder.IBM;

        public EnumByteOrder ByteOrder { get { return (_ByteOrder); } set { _ByteOrder = value; } }
        public long Origin { get { return (_Origin); } set { _Origin = value; } }

        public TiffStream(ref Stream rStream)
        {
            _Stream = rStream;
        }

        #region Stream

        public override bool CanRead { get { return (_Stream.CanRead); } }
        public override bool CanSeek { get { return (_Stream.CanSeek); } }
        public override bool CanWrite { get { return (false); } }
        public override long Length { get { return (_Stream.Length); } }
        // A position past the end stays at the end (a MemoryStream refuses one past 2^31), so the next read fails there.
        public override long Position { get { return (_Stream.Position - Origin); } set { _Stream.Position = Math.Min(Origin + value, _Stream.Length); } }

        /// <summary>
        /// Origin is added only to a Begin offset; Current and End offsets pass through unchanged.
        /// The result is made relative again.
        /// </summary>
        public override long Seek(long vOffset, SeekOrigin vSeekOrigin)
        {
            if (vSeekOrigin == SeekOrigin.Begin)
            {
                vOffset += Origin;
            }
            return (_Stream.Seek(vOffset, vSeekOrigin) - Origin);
        }

        /// <summary>
        /// Raw bytes straight from the inner stream, with no byte-order swap and no retry on a
        /// short read.
        /// </summary>
        public override int Read(byte[] rBuffer, int vOffset, int vCount)
        {
            return (_Stream.Read(rBuffer, vOffset, vCount));
        }

        public override void Flush() { }
        public override void SetLength(long vLength) { throw new NotSupportedException(); }
        public override void Write(byte[] rBuffer, int vOffset, int vCount) { throw new NotSupportedException(); }

        #endregion

        #region Typed reads (null is success)

        /// <summary>Reads vCount values of vSize bytes each into a buffer, every value in host (little-endian) order.</summary>
        private FileError ReadValues(int vCount, int vSize, out byte[] oBuffer)
        {
            // The inner stream can return fewer bytes than asked for, so reads repeat until the
            // buffer is full. A read that returns no bytes means the end.
            int lLength = vCount * vSize;
            oBuffer = new byte[lLength];
            int lRead = 0;
            while (lRead < lLength)
            {
                int n = _Stream.Read(oBuffer, lRead, lLength - lRead);
                if (n <= 0)
                {
                    return (new FileError("TiffStream: end of stream"));
                }
                lRead += n;
            }
            // Big-endian values have their bytes reversed one value at a time, so BitConverter can
            // read them in host order. For example, 00 01 read as a MAC short becomes 01 00, which
            // is 1.
            if (ByteOrder == EnumByteOrder.MAC && vSize > 1)
            {
                for (int i = 0; i < lLength; i += vSize)
                {
                    Array.Reverse(oBuffer, i, vSize);
                }
            }
            return (null);
        }

        private FileError ReadArray(Array rArray, int vSize)
        {
            byte[] lBuffer;
            FileError lError = ReadValues(rArray.Length, vSize, out lBuffer);
            if (lError == null)
            {
                // BlockCopy fills the typed array byte for byte, so a two-dimensional array is
                // filled row by row.
                Buffer.BlockCopy(lBuffer, 0, rArray, 0, lBuffer.Length);
            }
            return (lError);
        }

        public FileError Read(ref byte rValue)
        {
            // Each scalar read leaves its target unchanged when the read fails.
            byte[] b; FileError e = ReadValues(1, 1, out b); if (e == null) rValue = b[0]; return (e);
        }
        public FileError Read(ref short rValue)
        {
            byte[] b; FileError e = ReadValues(1, 2, out b); if (e == null) rValue = BitConverter.ToInt16(b, 0); return (e);
        }
        public FileError Read(ref ushort rValue)
        {
            byte[] b; FileError e = ReadValues(1, 2, out b); if (e == null) rValue = BitConverter.ToUInt16(b, 0); return (e);
        }
        public FileError Read(ref int rValue)
        {
            byte[] b; FileError e = ReadValues(1, 4, out b); if (e == null) rValue = BitConverter.ToInt32(b, 0); return (e);
        }
        public FileError Read(ref uint rValue)
        {
            byte[] b; FileError e = ReadValues(1, 4, out b); if (e == null) rValue = BitConverter.ToUInt32(b, 0); return (e);
        }
        public FileError Read(ref double rValue)
        {
            byte[] b; FileError e = ReadValues(1, 8, out b); if (e == null) rValue = BitConverter.ToDouble(b, 0); return (e);
        }
        public FileError Read(ref char[] rValue)
        {
            byte[] b; FileError e = ReadValues(rValue.Length, 1, out b);
            // Kept apart from ReadArray because a char takes two bytes in memory. Each file byte
            // becomes one char, so bytes above 0x7F keep their values as code points.
            if (e == null) for (int i = 0; i < b.Length; i++) rValue[i] = (char)b[i];
            return (e);
        }
        public FileError Read(ref byte[] rValue) { return (ReadArray(rValue, 1)); }
        public FileError Read(ref sbyte[] rValue) { return (ReadArray(rValue, 1)); }
        public FileError Read(ref short[] rValue) { return (ReadArray(rValue, 2)); }
        public FileError Read(ref ushort[] rValue) { return (ReadArray(rValue, 2)); }
        public FileError Read(ref int[] rValue) { return (ReadArray(rValue, 4)); }
        public FileError Read(ref uint[] rValue) { return (ReadArray(rValue, 4)); }
        public FileError Read(ref float[] rValue) { return (ReadArray(rValue, 4)); }
        public FileError Read(ref double[] rValue) { return (ReadArray(rValue, 8)); }
        public FileError Read(ref int[,] rValue) { return (ReadArray(rValue, 4)); }      // row by row: numerator, denominator
        public FileError Read(ref uint[,] rValue) { return (ReadArray(rValue, 4)); }

        #endregion
    }
}
