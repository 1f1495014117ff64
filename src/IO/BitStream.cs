/*
 * Reads a stream whose length is given in bits, through a 32 KiB byte buffer that is refilled from
 * the underlying Stream on demand. PeekBits and SkipBits both call Ensure first, so enough bytes
 * are buffered before they index into the buffer. PeekBits reads without moving. SkipBits advances
 * BitBufferPointer by whole bytes and keeps BitBufferOffset as the 0–7 bit position inside the
 * current byte. Position counts bits consumed, and BytesLeft counts bytes of the stream not yet
 * pulled into the buffer.
 */
using System;
using System.IO;

namespace ValteTra.IO
{
    public class BitStream
    {
        private readonly Stream        _Stream;
        /// <summary>
        /// Length is in bits, not bytes.
        /// </summary>
        private readonly UInt32        _Length;

        private UInt32                 _BytesLeft;
        private UInt32                 _Position;
        private UInt32                 _BitBufferPointer;    
        private UInt32                 _BitBufferBitsLeft;
        private Byte                   _BitBufferOffset;     

        public UInt32 Length                 { get { return _Length;         } }

        protected UInt32 BytesLeft           { get { return _BytesLeft;       } set { _BytesLeft           = value; } }
        public    UInt32 Position            { get { return _Position;        } protected set { _Position            = value; } }
        protected UInt32 BitBufferPointer    { get { return _BitBufferPointer;} set { _BitBufferPointer    = value; } }
        protected UInt32 BitBufferBitsLeft   { get { return _BitBufferBitsLeft;} set { _BitBufferBitsLeft   = value; } }
        protected Byte   BitBufferOffset     { get { return _BitBufferOffset; } set { _BitBufferOffset     = value; } }

        /// <summary>
        /// Holds 32768 bytes; bytes before BitBufferPointer are already consumed and are dropped by
        /// the next refill.
        /// </summary>
        private byte[] _BitBuffer = new byte[(1 << 16) / 2];
        
        public BitStream(Stream vStream, UInt32 vBits)
        {
            _Stream = vStream;
            _Length = vBits;
            
            _Position = 0;
            // Rounds bits up to whole bytes, e.g. a length of 13 bits needs 2 bytes.
            _BytesLeft = (Length + 7) / 8;
            
            _BitBufferPointer    = 0; // buffer's current position
            _BitBufferOffset     = 0; // lets us step over already-decoded bits in BitStream buffer
            _BitBufferBitsLeft   = 0; // buffer size
        }
        
        /// <summary>
        /// Refills only when fewer than vBits buffered bits remain: unconsumed bytes are moved to
        /// the front, then the rest of the buffer is filled, never reading more than BytesLeft. The
        /// bytes actually read are measured by the change in Stream.Position.
        /// </summary>
        protected UInt32 Ensure(UInt32 vBits)
        {
            if (BitBufferBitsLeft < vBits)
            {
                // Rounds up so a partly consumed byte at BitBufferPointer is kept, since
                // BitBufferOffset still points into it.
                UInt32 vBytesKept = (BitBufferBitsLeft + 7) / 8;

                // When the pointer is already 0 the kept bytes are in place and the copy is
                // skipped.
                if (BitBufferPointer != 0)
                {
                    for (Int32 i = 0; i < vBytesKept; i++)
                    {
                        _BitBuffer[i] = _BitBuffer[BitBufferPointer + i];
                    }

                    BitBufferPointer = 0;
                }
                
                var vBytesRead = (UInt32)(_Stream.Position);
                var vBytesToRead = ((Int64)(_BitBuffer.Length)) - vBytesKept;
                if (vBytesToRead > BytesLeft) { vBytesToRead = BytesLeft; }
                
                _Stream.Read(_BitBuffer, (Int32)(vBytesKept), (Int32)(vBytesToRead));

                vBytesRead = ((UInt32)(_Stream.Position)) - vBytesRead;
                
                BytesLeft -= vBytesRead;
                BitBufferBitsLeft += vBytesRead * 8;
                
                vBytesKept += vBytesRead;
            }
            return 0;
        }

        public UInt32 PeekBits(Byte vBits)     // no bit movement
        {
            UInt32 vReturnValue = 0;

            // Zero bits returns 0 here because a UInt32 shift by 32 is masked to a shift of 0 and
            // would return all 32 bits.
            if (vBits > 0)
            {
                Ensure(40);
                
                // Five bytes, so that 32 bits past a nonzero bit offset are all loaded.
                UInt64 vWide = 0;
                for (UInt32 i = 0; i < 5; i++)
                {
                    vWide = (vWide << 8) + _BitBuffer[BitBufferPointer + i];
                }

                // The five bytes sit in the low 40 bits of vWide; shifting left by the offset and
                // right by 8 leaves in the low 32 bits the bits that start BitBufferOffset bits
                // into the first byte. Example: offset 3 and vBits 5 yields bits 3 to 7 of the
                // byte at BitBufferPointer as a value 0–31.
                vReturnValue = (UInt32)((vWide << BitBufferOffset) >> 8);
                vReturnValue >>= (32 - vBits);
            }
            
            return vReturnValue;
        }
        
        public Boolean SkipBits(Byte vBits)
        {
            Ensure(vBits);
            // True when the request exceeds the bits buffered after the refill; the skip is then
            // clamped to what remains.
            bool vPastEnd = vBits > (BitBufferBitsLeft);

            if (vBits > 0)
            {
                Byte vBitCount       = (vPastEnd == false) ? vBits : ((Byte)(BitBufferBitsLeft));

                Position          += vBitCount;
                BitBufferBitsLeft -= vBitCount;
                // Example: offset 6 plus 5 bits gives 11, so the pointer advances one byte and the
                // offset becomes 3.
                UInt32 vOffset     = (UInt32)BitBufferOffset + vBitCount;

                BitBufferPointer  += (vOffset >> 3);  // Right shift by 3 is same as divide by 8
                BitBufferOffset    = (Byte)(vOffset & 0x07);
            }

            return vPastEnd;      // if you read too far, you're done
        }
    }
}
