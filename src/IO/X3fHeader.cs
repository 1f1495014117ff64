/*
 * Parses the fixed header at the current stream position, after switching the shared stream to IBM
 * byte order. It checks the four-character signature "FOVb", then reads the format version, a
 * 16-byte identifier, mark bits, column and row counts and rotation. Versions above 0x20000 add a
 * 32-byte white balance string, a second 32-byte string for versions above 0x20002, then 32 type
 * codes and 32 floats. Every read stores its result in LastError and the constructor stops at the
 * first failure. ToDump yields a single line only when the Metadata feature is enabled.
 */
namespace ValteTra.IO
{
    public class X3fHeader : FileElement
    {
        private uint _FileFormatVersion;

        private byte[] _UniqueIdentifier;

        private uint _MarkBits;

        private uint _ImageColumns;

        private uint _ImageRows;

        private uint _Rotation;

        private string _WhiteBalance;

        private string _Unknown;

        private enum ExtendedDataTypeEnum : byte
        {
            None = 0, 
            Exposure = 1, 
            Contrast = 2, 
            Shadow = 3, 
            Highlight = 4, 
            Saturation = 5, 
            Sharpness = 6, 
            ColorRed = 7, 
            ColorGreen = 8, 
            ColorBlue = 9, 
            X3FillLight = 10
        }

        private ExtendedDataTypeEnum[] _ExtendedDataTypes;

        private float[] _ExtendedData;

        public X3fHeader(ref FileElement rParent, ref TiffStream rTiffStream)
        {
            // The byte order is set on the shared stream, so it stays in effect for any reads that
            // follow this header.
            rTiffStream.ByteOrder = TiffStream.EnumByteOrder.IBM;

            string s = "";
            if ((LastError = X3fFile.ReadString(ref rTiffStream, ref s, 4, false)) != null)
            {
                return;
            }

            // On a mismatch LastError is set and none of the remaining fields are read.
            if (s != "FOVb")
            {
                LastError = new FileError("X3fHeader signature error");
                return;
            }

            if ((LastError = rTiffStream.Read(ref _FileFormatVersion)) != null)
            {
                return;
            }

            _UniqueIdentifier = new byte[0x10];
            if ((LastError = rTiffStream.Read(ref _UniqueIdentifier)) != null)
            {
                return;
            }

            if ((LastError = rTiffStream.Read(ref _MarkBits)) != null)
            {
                return;
            }

            if ((LastError = rTiffStream.Read(ref _ImageColumns)) != null)
            {
                return;
            }

            if ((LastError = rTiffStream.Read(ref _ImageRows)) != null)
            {
                return;
            }

            if ((LastError = rTiffStream.Read(ref _Rotation)) != null)
            {
                return;
            }

            // For example, version 0x20001 reads the white balance and both extended arrays but
            // skips the second string, because it is not above 0x20002.
            if (_FileFormatVersion > 0x20000)
            {
                if ((LastError = X3fFile.ReadString(ref rTiffStream, ref _WhiteBalance, 32, true)) != null)
                {
                    return;
                }

                if (_FileFormatVersion > 0x20002)
                {
                    if ((LastError = X3fFile.ReadString(ref rTiffStream, ref _Unknown, 32, true)) != null)
                    {
                        return;
                    }
                }

                // Each type byte pairs with the float at the same index in _ExtendedData. The
                // bytes are cast without a range check, so a value above 10 becomes an unnamed
                // enum value.
                _ExtendedDataTypes = new ExtendedDataTypeEnum[32];
                byte[] ba = new byte[_ExtendedDataTypes.Length];
                if ((LastError = rTiffStream.Read(ref ba)) != null)
                {
                    return;
                }

                int x;
                for (x = 0; x < _ExtendedDataTypes.Length; x++)
                {
                    _ExtendedDataTypes[x] = (ExtendedDataTypeEnum)ba[x];
                }

                _ExtendedData = new float[32];
                if ((LastError = rTiffStream.Read(ref _ExtendedData)) != null)
                {
                    return;
                }
            }

            // Parent is assigned only when every read has succeeded, so a partially read header
            // has no parent.
            Parent = rParent;
        }

        public string ToDump()
        {
            string sRet = "";

            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                // The offset is always printed as eight hex zeros, whatever the header's actual
                // position in the file.
                sRet += string.Format("{0:X8}: X3F header", 0);
            }

            return sRet;
        }
    }
}
