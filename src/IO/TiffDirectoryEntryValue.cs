/*
 * Holds the decoded values of one TIFF directory entry. Create maps the entry's field type to a
 * subclass whose constructor allocates an array sized by the count, and Read then fills that array
 * from the stream using the overload that matches its element type. Callers get the data through
 * the typed Array_, Rational_ or Scalar_ members. In the base class every virtual getter throws,
 * so only the getter a subclass overrides for its own element type works. ValueType records the
 * allocated array's runtime type so callers can pick a getter without knowing the subclass.
 */
using System;

namespace ValteTra.IO
{
    public class TiffDirectoryEntryValue : FileElement
    {
        /// <summary>
        /// Number of values in the entry, set by Create after construction; subclasses size their
        /// arrays from the same count but never write this field themselves.
        /// </summary>
        private         UInt32                _ValueCount;
        
        public          UInt32                ValueCount      { get { return _ValueCount;         } protected set { _ValueCount         = value; } }

        /// <summary>
        /// Runtime type of the subclass's backing array, e.g. typeof(UInt16[]) for SHORT or
        /// typeof(UInt32[,]) for RATIONAL; BYTE and UNDEFINED both yield typeof(Byte[]), so it
        /// cannot tell those two apart.
        /// </summary>
        private         Type                  _ValueType;

        public          Type                  ValueType { get { return _ValueType; } protected set { _ValueType = value; } }

        /// <summary>
        /// Chooses the subclass by field type; its constructor only allocates storage for vCount
        /// values and reads nothing, so the caller must position the stream and then call Read.
        /// Example: type SHORT with count 4 yields a zeroed four-element UInt16 array and
        /// ValueCount 4.
        /// </summary>
        public static TiffDirectoryEntryValue Create(TiffDirectoryEntry.TiffDirectoryEntryType vType, UInt32 vCount)
        {
            TiffDirectoryEntryValue oReturnValue = null;

            switch (vType)
            {
                case TiffDirectoryEntry.TiffDirectoryEntryType.BYTE     : oReturnValue = new TiffDirectoryEntryValue_BYTE     (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.ASCII    : oReturnValue = new TiffDirectoryEntryValue_ASCII    (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.SHORT    : oReturnValue = new TiffDirectoryEntryValue_SHORT    (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.LONG     : oReturnValue = new TiffDirectoryEntryValue_LONG     (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.RATIONAL : oReturnValue = new TiffDirectoryEntryValue_RATIONAL (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.SBYTE    : oReturnValue = new TiffDirectoryEntryValue_SBYTE    (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.UNDEFINED: oReturnValue = new TiffDirectoryEntryValue_UNDEFINED(vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.SSHORT   : oReturnValue = new TiffDirectoryEntryValue_SSHORT   (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.SLONG    : oReturnValue = new TiffDirectoryEntryValue_SLONG    (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.SRATIONAL: oReturnValue = new TiffDirectoryEntryValue_SRATIONAL(vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.FLOAT    : oReturnValue = new TiffDirectoryEntryValue_FLOAT    (vCount); break;
                case TiffDirectoryEntry.TiffDirectoryEntryType.DOUBLE   : oReturnValue = new TiffDirectoryEntryValue_DOUBLE   (vCount); break;
            }
            
            oReturnValue.ValueCount = vCount;
                
            return oReturnValue;
        }
        
        /// <summary>
        /// Every subclass overrides Read to fill its own array; this base version throws.
        /// </summary>
        public virtual FileError                Read                       ( ref TiffStream rTiffStream )           { throw new Exception(); }
        /// <summary>
        /// Each typed getter throws here and is overridden only by the subclass whose array has
        /// that element type, so asking for the wrong type, e.g. Array_UInt32 on a SHORT value,
        /// throws Exception instead of converting.
        /// </summary>
        public virtual Byte      []             Array_Byte      { get { throw new Exception(); } }
        public virtual Char      []             Array_char      { get { throw new Exception(); } }
        public virtual Int16     []             Array_Int16     { get { throw new Exception(); } }
        public virtual Int32     []             Array_Int32     { get { throw new Exception(); } }
        public virtual UInt16    []             Array_UInt16    { get { throw new Exception(); } }
        public virtual UInt32    []             Array_UInt32    { get { throw new Exception(); } }
        public virtual Single    []             Array_Single    { get { throw new Exception(); } }
                                                                
        /// <summary>
        /// These return the [count, 2] arrays of RATIONAL and SRATIONAL, two 32-bit parts per
        /// value.
        /// </summary>
        public virtual Int32     [,]            Rational_Int32  { get { throw new Exception(); } }
        public virtual UInt32    [,]            Rational_UInt32 { get { throw new Exception(); } }

        /// <summary>
        /// Scalars return element 0 of the matching array, so they throw IndexOutOfRangeException
        /// for a count of 0 and Exception for any other type; Scalar_byte works for BYTE and
        /// UNDEFINED, Scalar_UInt16 only for SHORT and Scalar_UInt32 only for LONG.
        /// </summary>
        public Byte             Scalar_byte     { get { return Array_Byte   [ 0]; } }
        public UInt16           Scalar_UInt16   { get { return Array_UInt16 [ 0]; } }
        public UInt32           Scalar_UInt32   { get { return Array_UInt32 [ 0]; } }
    }

    public class TiffDirectoryEntryValue_BYTE : TiffDirectoryEntryValue
    {
        private     Byte[]                    _Value;

        public      TiffDirectoryEntryValue_BYTE(UInt32 vCount)
        {
            // A count above Int32.MaxValue ends in an OverflowException, either from the cast or
            // from allocating a negative length; a count of 0 gives an empty array.
            _Value = new Byte [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        /// <summary>
        /// Passes the array sized in the constructor to the stream's Byte[] overload and returns
        /// its FileError, where null means success.
        /// </summary>
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }

        public override Byte []                Array_Byte      { get { return _Value; } }
    }
    
    /// <summary>
    /// Text is stored as chars sized to the full count, so any terminating NUL included in the
    /// count stays in the array.
    /// </summary>
    public class TiffDirectoryEntryValue_ASCII : TiffDirectoryEntryValue  // 2 = var
    {
        private     Char[]                    _Value;

        public      TiffDirectoryEntryValue_ASCII(UInt32 vCount)
        {
            _Value = new Char [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }

        public override Char []                Array_char      { get { return _Value; } }
    }
    
    public class TiffDirectoryEntryValue_SHORT : TiffDirectoryEntryValue  // 3 = 2 bytes
    {
        private UInt16[] _Value;

        public      TiffDirectoryEntryValue_SHORT(UInt32 vCount)
        {
            _Value = new UInt16[(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }

        public override UInt16 []              Array_UInt16    { get { return _Value; } }
    }
    
    public class TiffDirectoryEntryValue_LONG : TiffDirectoryEntryValue  // 4 = 4 bytes
    {
                UInt32[]                       _Value;
        
        public      TiffDirectoryEntryValue_LONG(UInt32 vCount)
        {
            _Value = new UInt32 [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }

        public override UInt32 []              Array_UInt32    { get { return _Value; } }
    }
    
    public class TiffDirectoryEntryValue_RATIONAL : TiffDirectoryEntryValue  // 5 = 8 bytes
    {
                UInt32[,]                      _Value;
        
        public      TiffDirectoryEntryValue_RATIONAL(UInt32 vCount)
        {
            // Example: count 3 allocates a 3-by-2 array, six UInt32 parts in total, filled by the
            // stream's two-dimensional overload.
            _Value = new UInt32 [(Int32)(vCount), 2];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }
        public override UInt32[,]              Rational_UInt32 { get { return _Value; } }
    }

    public class TiffDirectoryEntryValue_SBYTE : TiffDirectoryEntryValue  // 6
    {
        private         SByte[]                    _Value;

        public          TiffDirectoryEntryValue_SBYTE(UInt32 vCount)
        {
            _Value = new SByte [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }
    }

    /// <summary>
    /// Opaque bytes share BYTE's storage and getter, so Array_Byte and Scalar_byte work for both,
    /// and ValueType is identical.
    /// </summary>
    public class TiffDirectoryEntryValue_UNDEFINED : TiffDirectoryEntryValue  // 7
    {
        private         Byte[]                    _Value;

        public          TiffDirectoryEntryValue_UNDEFINED(UInt32 vCount)
        {
            _Value = new Byte [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }

        public override Byte [] Array_Byte    { get { return _Value; } }
    }

    public class TiffDirectoryEntryValue_SSHORT : TiffDirectoryEntryValue  // 8
    {
        private         Int16[]                   _Value;

        public          TiffDirectoryEntryValue_SSHORT(UInt32 vCount)
        {
            _Value = new Int16 [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }

        /// <summary>
        /// Signed 16-bit values come back only through Array_Int16; Scalar_UInt16 does not read
        /// them.
        /// </summary>
        public override Int16 []               Array_Int16     { get { return _Value; } }
    }

    public class TiffDirectoryEntryValue_SLONG : TiffDirectoryEntryValue  // 9 = 4 bytes
    {
        private         Int32[]                    _Value;

        public          TiffDirectoryEntryValue_SLONG(UInt32 vCount)
        {
            _Value = new Int32 [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }

        public override Int32 []               Array_Int32     { get { return _Value; } }
    }

    public class TiffDirectoryEntryValue_SRATIONAL : TiffDirectoryEntryValue  // 10 = 8 bytes
    {
               Int32[,]                      _Value;
        
        public      TiffDirectoryEntryValue_SRATIONAL(UInt32 vCount)
        {
            // Same [count, 2] layout as RATIONAL but signed, filled through the stream's Int32[,]
            // overload.
            _Value = new Int32 [(Int32)(vCount), 2];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }
        public override Int32[,]               Rational_Int32  { get { return _Value; } }
    }

    public class TiffDirectoryEntryValue_FLOAT : TiffDirectoryEntryValue  // 11 = 4 bytes
    {
        private         Single[]                    _Value;

        public          TiffDirectoryEntryValue_FLOAT(UInt32 vCount)
        {
            _Value = new Single [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }

        public override Single []              Array_Single    { get { return _Value; } }
    }
    
    public class TiffDirectoryEntryValue_DOUBLE : TiffDirectoryEntryValue  // 12 = 8 bytes
    {
        private         Double[]                    _Value;

        public          TiffDirectoryEntryValue_DOUBLE(UInt32 vCount)
        {
            _Value = new Double [(Int32)(vCount)];

            ValueType = _Value.GetType();
        }
        
        public override FileError              Read                       (ref TiffStream rTiffStream)             { return rTiffStream.Read(ref _Value); }
    }
}
