/*
 * Decodes a versioned lens-detail byte record into lens properties and formats them as text.
 * LensDataProc takes the raw bytes of a TIFF directory entry, uses the first four bytes as an
 * ASCII version tag and builds the matching LensDetailStruct subclass. That subclass's constructor
 * reads the fixed field layout for its version from a TiffStream over the bytes and accepts the
 * record only if the reads consume it exactly. The base class holds the fields the versions share,
 * plus the Emit methods that turn them into text and return empty text when a field is absent.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using static ValteTra.IO.Utility;

namespace ValteTra.IO
{
    /// <summary>
    /// Fields a version does not read stay zero, and the Has checks treat zero as absent, so one
    /// set of Emit methods serves every layout.
    /// </summary>
    public class LensDetailStruct : FileElement
    {
        protected         byte                  _AFAperture;
        /// <summary>
        /// Five bytes; any nonzero byte counts as present and gates the focus-distance output.
        /// </summary>
        protected         byte[]                _DInfo = new byte[5];
        protected         byte                  _FocusM;
        protected         byte                  _FocalLength;
        protected         LensDetailCommonStruct _Common;
        protected         byte                  _ApertureMax;
        
        /// <summary>
        /// Raw bytes are decoded by static helpers on LensDetailCommonStruct, anew on every access.
        /// </summary>
        public double     AFAperture    { get { return LensDetailCommonStruct.DecodeAperture(_AFAperture); } }
        public double     ApertureMax   { get { return LensDetailCommonStruct.DecodeAperture(_ApertureMax); } }
        public LensDetailCommonStruct Common       { get { return _Common; } }
        public double     FocalLength   { get { return LensDetailCommonStruct.DecodeFocalLength(_FocalLength); } }
        public double     FocusM        { get { return LensDetailCommonStruct.DecodeFocusM(_FocusM); } }

        public bool HasAFAperture { get { return _AFAperture > 0; } }
        /// <summary>
        /// Requires the common block to report itself valid, not just to exist.
        /// </summary>
        public bool HasCommon     { get { return _Common != null && _Common.IsValid;} }
        public bool HasDInfo      { get { return _DInfo[0] != 0 || _DInfo[1] != 0 || _DInfo[2] != 0 || _DInfo[3] != 0 || _DInfo[4] != 0; } }
        public bool HasFocalLength{ get { return _FocalLength > 0; } }

        /// <summary>
        /// Expects _Common to be set; LensDataProc checks HasCommon before calling it.
        /// </summary>
        public String EmitCommon() { return _Common.EmitCommon(); }

        public String EmitAFAperture()
        {
            String S = "";

            if (HasAFAperture == true)
            {
                S += LensDetailCommonStruct.EmitAperture(AFAperture);
            }

            return S;
        }

        public String EmitFocalLength()
        {
            String S = "";

            if (HasFocalLength == true)
            {
                S += LensDetailCommonStruct.EmitFocalLength(FocalLength);
            }

            return S;
        }
        
        public String EmitFocusM()
        {
            String S = "";

            // Gated on DInfo rather than on the focus byte itself.
            if (HasDInfo == true)
            {
                var O = FocusM;
                // Multiplying by 39.37 converts metres to inches, so the rest of the method works
                // in inches.
                O *= 39.37;

                Int32 Digits;

                         // Precision is chosen from the raw byte, not the decoded distance: raw
                         // values under 25 keep two decimals, and each higher band drops one
                         // digit, with negative Digits rounding to tens, hundreds and so on of
                         // inches.
                         if (_FocusM <  25) { Digits = 2;
                } else { if (_FocusM <  60) { Digits = 1;
                } else { if (_FocusM < 100) { Digits = 0;
                } else { if (_FocusM < 141) { Digits =-1;
                } else { if (_FocusM < 181) { Digits =-2;
                } else { if (_FocusM < 222) { Digits =-3;
                } else {                      Digits =-4;
                } } } } } }

                // Rounds half up to Digits places. Example: Digits -1 and 87.3 inches gives 8.73 +
                // 0.5 = 9.23, truncated to 9, so 90 inches.
                O = ((UInt32)(  (O * Math.Pow(10.0, Digits) + 0.5)  )) / Math.Pow(10.0, Digits);

                // Continuing the example, 90 inches gives 7' with 6 inches left, and the output
                // becomes 7'6".
                if (O >= 12)
                {
                    S += ((UInt32)(O / 12.0)).ToString() + "'";

                    O -= ((UInt32)(O / 12.0)) * 12;
                }

                // A remainder of exactly zero adds nothing after the feet. With Digits above 0 the
                // inches are formatted to that many decimals with no inch mark, so 5.678 at Digits
                // 2 prints 5.68; otherwise they are truncated to a whole number followed by a
                // double quote.
                if (O > 0.0)
                {
                    if (Digits > 0)
                    {
                        S += String.Format("{0:F" + Digits.ToString() + "}", O);
                    }
                    else
                    {
                        S += ((UInt32)(O)).ToString() +  "\"";
                    }
                }
            }

            return S;
        }
        
        /// <summary>
        /// Passes the decoded maximum aperture and focal length to the common block; these are
        /// decoded from zero when the version does not read them.
        /// </summary>
        public String EmitTCHeuristic()
        {
            return _Common.EmitTCHeuristic(ApertureMax, FocalLength);
        }
    }
    
    /// <summary>
    /// Shortest layout: signature, focus position, focus distance, common block, then seven
    /// trailing bytes. It reads no AF aperture, focal length, maximum aperture or DInfo, so their
    /// Has checks stay false.
    /// </summary>
    public class LensDetailStruct_0100 : LensDetailStruct
    {
        private         Char[]                _Signature = new Char[4];
                        
        private         Byte                  _FocusPosition;

        private         Byte[]                _x3        = new Byte[7];

        private             bool              _valid;
        public  bool Valid { get { return _valid; } }


        public LensDetailStruct_0100(Byte[] byteBuffer)
        {
            Stream rStream  = new MemoryStream(byteBuffer);
            TiffStream rTiffStream = new TiffStream(ref rStream);

            // Reads run in record order and the && chain stops at the first failure; the trailing
            // true only closes the chain.
            if ((LastError = rTiffStream.Read(ref _Signature       )) == null &&
                (LastError = rTiffStream.Read(ref _FocusPosition   )) == null &&
                (LastError = rTiffStream.Read(ref _FocusM          )) == null &&
                (_Common = new LensDetailCommonStruct(ref rTiffStream)).LastError == null &&
                (LastError = rTiffStream.Read(ref _x3              )) == null &&
                true)
            {
                // Valid only when every read succeeded and the stream ends exactly at the buffer's
                // end, so a record that is too long or too short is rejected.
                _valid = (rStream.Position == rStream.Length);
            }

            if (Valid == false)
            {
                // Replaces any read error from the chain with the length message.
                LastError = new FileError("ERROR: Length mismatch for LensDetailStruct_0100");
            }
        }
    }
    
    /// <summary>
    /// Also used for "0201" records. Adds exit pupil position, AF aperture, focal length, maximum
    /// aperture and DInfo around the common block.
    /// </summary>
    public class LensDetailStruct_0101 : LensDetailStruct
    {
        private         Char[]                _Signature = new Char[4];
        
        private         Byte                  _ExitPupilPosition;
        private         Byte[]                _x1        = new Byte[2];
        private         Byte                  _FocusPosition;
        private         Byte[]                _x4        = new Byte[5];
        private         Byte[]                _x5        = new Byte[2];
        
        private             bool              _valid;
        public  bool Valid { get { return _valid; } }


        public LensDetailStruct_0101(Byte[] byteBuffer)
        {
            Stream rStream  = new MemoryStream(byteBuffer);
            TiffStream rTiffStream = new TiffStream(ref rStream);

            if ((LastError = rTiffStream.Read(ref _Signature     )) == null &&
                (LastError = rTiffStream.Read(ref _ExitPupilPosition)) == null &&
                (LastError = rTiffStream.Read(ref _AFAperture    )) == null &&
                (LastError = rTiffStream.Read(ref _x1            )) == null &&
                (LastError = rTiffStream.Read(ref _FocusPosition )) == null &&
                (LastError = rTiffStream.Read(ref _FocusM        )) == null &&
                (LastError = rTiffStream.Read(ref _FocalLength   )) == null &&
                (_Common = new LensDetailCommonStruct(ref rTiffStream)).LastError == null &&
                (LastError = rTiffStream.Read(ref _ApertureMax   )) == null &&
                (LastError = rTiffStream.Read(ref _DInfo         )) == null &&
                (LastError = rTiffStream.Read(ref _x4            )) == null &&
                (LastError = rTiffStream.Read(ref _x5            )) == null &&
                true)
            {
                _valid = (rStream.Position == rStream.Length);
            }

            if (Valid == false)
            {
                LastError = new FileError("ERROR: Length mismatch for LensDetailStruct_0101");
            }
        }
    }

    /// <summary>
    /// Same field order as LensDetailStruct_0101 plus one trailing byte, so a valid record is
    /// exactly one byte longer.
    /// </summary>
    public class LensDetailStruct_0202 : LensDetailStruct
    {
        private         Char[]                _Signature = new Char[4];
        
        private         Byte                  _ExitPupilPosition;
        private         Byte[]                _x1        = new Byte[2];
        private         Byte                  _FocusPosition;
        private         Byte[]                _x4        = new Byte[5];
        private         Byte[]                _x5        = new Byte[2];
        private         Byte                  _x6;
        
        private             bool              _valid;
        public  bool Valid { get { return _valid; } }


        public LensDetailStruct_0202(Byte[] byteBuffer)
        {
            Stream rStream  = new MemoryStream(byteBuffer);
            TiffStream rTiffStream = new TiffStream(ref rStream);

            if ((LastError = rTiffStream.Read(ref _Signature     )) == null &&
                (LastError = rTiffStream.Read(ref _ExitPupilPosition)) == null &&
                (LastError = rTiffStream.Read(ref _AFAperture    )) == null &&
                (LastError = rTiffStream.Read(ref _x1            )) == null &&
                (LastError = rTiffStream.Read(ref _FocusPosition )) == null &&
                (LastError = rTiffStream.Read(ref _FocusM        )) == null &&
                (LastError = rTiffStream.Read(ref _FocalLength   )) == null &&
                (_Common = new LensDetailCommonStruct(ref rTiffStream)).LastError == null &&
                (LastError = rTiffStream.Read(ref _ApertureMax   )) == null &&
                (LastError = rTiffStream.Read(ref _DInfo         )) == null &&
                (LastError = rTiffStream.Read(ref _x4            )) == null &&
                (LastError = rTiffStream.Read(ref _x5            )) == null &&
                (LastError = rTiffStream.Read(ref _x6            )) == null &&
                true)
            {
                _valid = (rStream.Position == rStream.Length);
            }

            if (Valid == false)
            {
                LastError = new FileError("ERROR: Length mismatch for LensDetailStruct_0202");
            }
        }
    }
    
    /// <summary>
    /// Same layout as LensDetailStruct_0202; only the error text differs.
    /// </summary>
    public class LensDetailStruct_0203 : LensDetailStruct
    {
        private         Char[]                _Signature = new Char[4];
        
        private         Byte                  _ExitPupilPosition;
        private         Byte[]                _x1        = new Byte[2];
        private         Byte                  _FocusPosition;
        private         Byte[]                _x4        = new Byte[5];
        private         Byte[]                _x5        = new Byte[2];
        private         Byte                  _x6;
        
        private             bool              _valid;
        public  bool Valid { get { return _valid; } }


        public LensDetailStruct_0203(Byte[] byteBuffer)
        {
            Stream rStream  = new MemoryStream(byteBuffer);
            TiffStream rTiffStream = new TiffStream(ref rStream);

            if ((LastError = rTiffStream.Read(ref _Signature     )) == null &&
                (LastError = rTiffStream.Read(ref _ExitPupilPosition)) == null &&
                (LastError = rTiffStream.Read(ref _AFAperture    )) == null &&
                (LastError = rTiffStream.Read(ref _x1            )) == null &&
                (LastError = rTiffStream.Read(ref _FocusPosition )) == null &&
                (LastError = rTiffStream.Read(ref _FocusM        )) == null &&
                (LastError = rTiffStream.Read(ref _FocalLength   )) == null &&
                (_Common = new LensDetailCommonStruct(ref rTiffStream)).LastError == null &&
                (LastError = rTiffStream.Read(ref _ApertureMax   )) == null &&
                (LastError = rTiffStream.Read(ref _DInfo         )) == null &&
                (LastError = rTiffStream.Read(ref _x4            )) == null &&
                (LastError = rTiffStream.Read(ref _x5            )) == null &&
                (LastError = rTiffStream.Read(ref _x6            )) == null &&
                true)
            {
                _valid = (rStream.Position == rStream.Length);
            }

            if (Valid == false)
            {
                LastError = new FileError("ERROR: Length mismatch for LensDetailStruct_0203");
            }
        }
    }

    /// <summary>
    /// Adds a byte between focus position and focus distance, and may end with one more byte.
    /// </summary>
    public class LensDetailStruct_0204 : LensDetailStruct
    {
        private         Char[]                _Signature = new Char[4];
        
        private         Byte                  _ExitPupilPosition;
        private         Byte[]                _x1        = new Byte[2];
        private         Byte                  _FocusPosition;
        private         Byte                  _x2;
        private         Byte[]                _x4        = new Byte[5];
        private         Byte[]                _x5        = new Byte[2];
        private         Byte                  _x6;
        private         Byte                  _x7;
        
        private             bool              _valid;
        public  bool Valid { get { return _valid; } }
        
        public LensDetailStruct_0204(Byte[] byteBuffer)
        {
            Stream rStream  = new MemoryStream(byteBuffer);
            TiffStream rTiffStream = new TiffStream(ref rStream);

            // The final _x7 is read only while bytes remain, so records with or without it both
            // pass the exact-length check.
            if ((LastError = rTiffStream.Read(ref _Signature     )) == null &&
                (LastError = rTiffStream.Read(ref _ExitPupilPosition)) == null &&
                (LastError = rTiffStream.Read(ref _AFAperture    )) == null &&
                (LastError = rTiffStream.Read(ref _x1            )) == null &&
                (LastError = rTiffStream.Read(ref _FocusPosition )) == null &&
                (LastError = rTiffStream.Read(ref _x2            )) == null &&
                (LastError = rTiffStream.Read(ref _FocusM        )) == null &&
                (LastError = rTiffStream.Read(ref _FocalLength   )) == null &&
                (_Common = new LensDetailCommonStruct(ref rTiffStream)).LastError == null &&
                (LastError = rTiffStream.Read(ref _ApertureMax   )) == null &&
                (LastError = rTiffStream.Read(ref _DInfo         )) == null &&
                (LastError = rTiffStream.Read(ref _x4            )) == null &&
                (LastError = rTiffStream.Read(ref _x5            )) == null &&
                (LastError = rTiffStream.Read(ref _x6            )) == null &&
                (rStream.Position >= rStream.Length || (LastError = rTiffStream.Read(ref _x7)) == null) &&
                true)
            {
                _valid = (rStream.Position == rStream.Length);
            }

            if (Valid == false)
            {
                LastError = new FileError("ERROR: Length mismatch for LensDetailStruct_0204");
            }
        }
    }

    public class LensData : FileElement
    {
        /// <summary>
        /// Static, so it is shared across all calls; it gathers each distinct record as its tag
        /// followed by the hex of all its bytes.
        /// </summary>
        public static Collection<String> C_LensData = new Collection<String>();

        public static String LensDataProc(ref TiffDirectoryEntry rTiffDirectoryEntry, Object vObject)
        {
            String     S = "";

            var B = rTiffDirectoryEntry.Array_Byte;

            // The first four bytes, read as ASCII, form the version tag, e.g. "0101".
            var V = new String(System.Text.Encoding.ASCII.GetChars(B, 0, 4));

            // With this feature on, the record is only collected, not decoded, and empty text is
            // returned.
            if (FeatureList.HasFeature(FeatureList.Feature.C_LensData))
            {
                var C = "";
                C += V;
                for (var i = 0; i < B.Length; i++)
                {
                    // Two uppercase hex digits per byte, so a 30-byte record adds 60 characters
                    // after the tag.
                    C += B[i].ToString("X2");
                }
                // Contains compares strings by value, so identical records are stored once.
                if (C_LensData.Contains(C) == false)
                {
                    C_LensData.Add(C);
                }
            }
            else
            {
                LensDetailStruct Q = null;

                switch (V)
                {
                    case "0100": Q = new LensDetailStruct_0100(B); break;
                    case "0101": Q = new LensDetailStruct_0101(B); break;
                    // "0201" records share the 0101 field layout.
                    case "0201": Q = new LensDetailStruct_0101(B); break;
                    case "0202": Q = new LensDetailStruct_0202(B); break;
                    case "0203": Q = new LensDetailStruct_0203(B); break;
                    case "0204": Q = new LensDetailStruct_0204(B); break;
                    default: break;
                }

                // Unknown tags return a message naming the tag instead of decoded text.
                if (Q == null)
                {
                    return "Unimplemented LensDetail " + V;
                }

                // Without a valid common block nothing is emitted, not even the focal length or
                // distance.
                if (Q.HasCommon == true)        // This always has to go first for the rest to make sense
                {
                    S += Q.EmitCommon();
                    S += Q.EmitTCHeuristic();

                    // The focal length, aperture and distance parts all sit under this check, so a
                    // version with no focal length field emits none of them.
                    if (Q.HasFocalLength == true)
                    {
                        var L = false;

                        // The current focal length is shown only when the common block's minimum
                        // is below its maximum; with equal limits it is left out.
                        if (Q.Common.FocalLengthMin < Q.Common.FocalLengthMax)
                        {
                            S += "@";
                            L = true;

                            S += Q.EmitFocalLength();
                            S += "mm";
                        }

                        if (Q.HasAFAperture == true)
                        {
                            // L records whether the @ marker has been written, so the aperture
                            // adds " @" only when no focal length preceded it: equal limits give "
                            // @ f/" then the aperture, unequal ones "@", the focal length, "mm f/"
                            // and the aperture.
                            if (L == false)
                            {
                                S += " @";
                                L = true;
                            }
                            S += " f/";
                            S += Q.EmitAFAperture();
                        }

                        if (Q.HasDInfo == true)
                        {
                            S += " d=";
                            S += Q.EmitFocusM();
                        }
                    }
                }
            }

            return S;
        }
    }
}
