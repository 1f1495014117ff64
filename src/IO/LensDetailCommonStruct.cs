/*
 * Reads a seven-byte lens record from a TiffStream, exposes the focal-length and aperture bytes as
 * decoded values, and turns the record into a display string. EmitCommon builds a 14-character hex
 * signature from the raw bytes and looks it up in the static LensIdDictionary table. It tries up
 * to three teleconverter offsets, subtracting 0, 12 or 19 from the focal and aperture bytes. If
 * none of them matches, it prints an "UNKNOWN LensId" line with the signature and the decoded
 * ranges. EmitTCHeuristic is a separate entry point that compares values supplied by the caller
 * against the stored ranges. The static decode and emit helpers share one logarithmic byte scale
 * and need no instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValteTra.IO
{
    /// <summary>
    /// Nikon Maker Note LensDetailCommonStruct, used for computing LensId and for listing original lens parameters.
    /// </summary>
    public class LensDetailCommonStruct : FileElement
    {
        /// <summary>
        /// First byte read from the stream and the first two hex digits of the signature. It is
        /// only ever used raw, never decoded, and it is never shifted by a teleconverter offset.
        /// </summary>
        private byte _LensId;
        /// <summary>
        /// Second byte of the record, kept raw for the signature and decoded on demand by the
        /// ApertureRange property. BuildSignature never shifts it by the teleconverter offset,
        /// unlike the four bytes that follow.
        /// </summary>
        private byte _ApertureRange;
        /// <summary>
        /// Shortest focal length as a logarithmic byte (80 stands for 50 mm, and each 24 steps
        /// doubles the length). BuildSignature lowers it by the teleconverter offset before
        /// formatting it.
        /// </summary>
        private byte _FocalLengthMin;
        /// <summary>
        /// Longest focal length on the same scale as _FocalLengthMin. For a prime lens it equals
        /// _FocalLengthMin, and EmitFocalLengthRange and EmitTCHeuristic both branch on that
        /// equality.
        /// </summary>
        private byte _FocalLengthMax;
        /// <summary>
        /// Aperture as a logarithmic byte decoded by DecodeAperture (0 is f/1, and each 24 steps
        /// doubles the f-number). It feeds ApertureMin, and BuildSignature lowers it by the
        /// teleconverter offset.
        /// </summary>
        private byte _ApertureMin;
        /// <summary>
        /// Second aperture byte on the same scale as _ApertureMin. When the two are equal,
        /// EmitApertureRange prints a single value and EmitTCHeuristic may use the aperture ratio.
        /// </summary>
        private byte _ApertureMax;
        /// <summary>
        /// Last byte read and the last two hex digits of the signature. Like _LensId it is never
        /// shifted and never decoded.
        /// </summary>
        private byte _ChipId;
        /// <summary>
        /// Decoded again on every access, with no caching. For example, a stored byte of 48 gives
        /// 2^(48/24) = 4.0.
        /// </summary>
        public double ApertureMax { get { return DecodeAperture(_ApertureMax); } }
        /// <summary>
        /// Decoded from _ApertureMin on each access. Its value only equals ApertureMax when the two
        /// stored bytes are equal.
        /// </summary>
        public double ApertureMin { get { return DecodeAperture(_ApertureMin); } }
        /// <summary>
        /// Exposed for callers but not used by any formatting method here, which work from
        /// ApertureMin and ApertureMax instead.
        /// </summary>
        public double ApertureRange { get { return DecodeAperture(_ApertureRange); } }
        /// <summary>
        /// Decoded from _FocalLengthMax on each access. For example, a byte of 104 gives 50 *
        /// 2^(24/24) = 100.
        /// </summary>
        public double FocalLengthMax { get { return DecodeFocalLength(_FocalLengthMax); } }
        /// <summary>
        /// Decoded from _FocalLengthMin on each access. For example, a byte of 56 gives 50 *
        /// 2^(-24/24) = 25.
        /// </summary>
        public double FocalLengthMin { get { return DecodeFocalLength(_FocalLengthMin); } }
        /// <summary>
        /// False only when the lens id, both focal-length bytes, both aperture bytes and the chip
        /// id are all zero, which is also the state left when the first read fails. The
        /// aperture-range byte plays no part in the test.
        /// </summary>
        public bool IsValid { get { return ((_LensId != 0) || (_FocalLengthMin != 0) || (_FocalLengthMax != 0) || (_FocalLengthMax != 0) || (_ApertureMin != 0) || (_ApertureMax != 0) || (_ChipId != 0)); } }
        /// <summary>
        /// Reads the seven record bytes in the order they appear in the signature: id, aperture
        /// range, focal min, focal max, aperture min, aperture max, chip id. A caller should check
        /// LastError before trusting the decoded properties or the emitted strings.
        /// </summary>
        public LensDetailCommonStruct(ref TiffStream rTiffStream)
        {
            // Each Read stores its result in LastError, and a non-null result ends the constructor
            // at once. Every field not yet read keeps its default of zero, so after a failure
            // IsValid and the emitted text reflect a partly filled record.
            if ((LastError = rTiffStream.Read(ref _LensId)) != null) { return; }
            if ((LastError = rTiffStream.Read(ref _ApertureRange)) != null) { return; }
            if ((LastError = rTiffStream.Read(ref _FocalLengthMin)) != null) { return; }
            if ((LastError = rTiffStream.Read(ref _FocalLengthMax)) != null) { return; }
            if ((LastError = rTiffStream.Read(ref _ApertureMin)) != null) { return; }
            if ((LastError = rTiffStream.Read(ref _ApertureMax)) != null) { return; }
            // The final byte is read the same way. No range or consistency check follows, so any
            // byte values, including a minimum above a maximum, are accepted as read.
            if ((LastError = rTiffStream.Read(ref _ChipId)) != null) { return; }
        }
        /// <summary>
        /// Build the LensId hex signature, with the provided TC subtracted from focal lengths and apertures.
        /// </summary>
        private string BuildSignature(byte vTC)
        {
            // The signature is assembled by appending seven two-digit chunks to an empty string,
            // in the same field order the constructor reads them.
            string lRc = "";
            // "{0:X2}" gives two uppercase hex digits with zero padding, so a byte of 10 becomes
            // "0A". The table keys must use the same uppercase form, because the lookup compares
            // the strings exactly.
            lRc += string.Format("{0:X2}", _LensId);
            // The aperture-range byte is written unshifted, so a teleconverter offset never
            // changes these two digits.
            lRc += string.Format("{0:X2}", _ApertureRange);
            // The byte is promoted to int before the subtraction, and the cast back to byte wraps
            // modulo 256. With vTC = 12, a byte of 0x44 (68) becomes 0x38 (56), while a byte of 5
            // would become 249 ("F9"). A value that wraps will normally miss every table entry.
            lRc += string.Format("{0:X2}", (byte)(_FocalLengthMin - vTC)); // Incorporate TC.
            // The same offset is taken off the longest focal length, so a prime lens keeps equal
            // min and max digits after the shift.
            lRc += string.Format("{0:X2}", (byte)(_FocalLengthMax - vTC)); // Incorporate TC.
            // Aperture bytes use 24 steps per doubling, the same as focal lengths, so one offset
            // moves the f-number and the focal length by the same factor. An offset of 12 is a
            // factor of 2^(12/24) ≈ 1.41.
            lRc += string.Format("{0:X2}", (byte)(_ApertureMin - vTC)); // Incorporate TC.
            // Shifted exactly like ApertureMin, so a constant-aperture lens keeps equal min and
            // max digits.
            lRc += string.Format("{0:X2}", (byte)(_ApertureMax - vTC)); // Incorporate TC.
            // The chip id is appended unshifted and closes the signature.
            lRc += string.Format("{0:X2}", _ChipId);
            // The result is always 14 characters, seven bytes at two hex digits each, which
            // matches the length of every LensIdDictionary key.
            return lRc;
        }
        /// <summary>
        /// Maps a logarithmic aperture byte to an f-number: 0 gives f/1.0, 24 gives f/2.0 and 48
        /// gives f/4.0. The largest byte, 255, gives about f/1580.
        /// </summary>
        public static double DecodeAperture(byte vAperture)
        {
            // The division is done in double, which keeps fractional steps. For byte 44 the result
            // is 2^(44/24) ≈ 3.56, and EmitAperture later rounds and snaps that to "3.5".
            return Math.Pow(2, (double)vAperture / 24);
        }
        /// <summary>
        /// Parse focal length from 1 byte.
        /// </summary>
		public static double DecodeFocalLength(byte vFocalLength)
		{
	        // The byte is shifted so that 80 maps to exactly 50. For example, 104 gives 100, 56
	        // gives 25, 0 gives about 4.96 and 255 gives about 7830. Subtracting 80 from a byte
	        // yields an int, so values below 80 correctly give lengths under 50.
	        return 50 * Math.Pow(2, (double)(vFocalLength - 80) / 24);
		}
        /// <summary>
        /// Parse focus distance from 1 byte.
        /// </summary>
        public static double DecodeFocusM(byte vFocusM)
        {
            // Uses 12 steps per doubling, half the width of the focal-length and aperture scales.
            // Byte 80 gives 1, 92 gives 2 and 68 gives 0.5. No method here calls it.
            double lRc = Math.Pow(2, (double)(vFocusM - 80) / 12);
            // The value is returned without rounding; formatting is left to the caller.
            return lRc;
        }
        /// <summary>
        /// Convert aperture from floating point to human readable form.
        /// </summary>
        public static string EmitAperture(double vAperture)
        {
            // Formats an f-number in tenths using integer arithmetic, so the decimal point is
            // always a dot whatever the current culture.
            string lRc = "";
            // Multiplying by 10 and adding 0.5 before truncating to uint rounds to the nearest
            // tenth. For example, 3.56 gives 36.1, which becomes 36, and 22.63 gives 226.8, which
            // becomes 226. Inputs from DecodeAperture are always at least 1, so the cast never
            // sees a negative value.
            uint lAperture = (uint)(vAperture * 10 + 0.5); // Reinflate and round.
            // Snap to conventional f-number labels.
            if (lAperture == 36) { lAperture = 35; }
            // 57 comes from byte 60 (2^2.5 ≈ 5.66) and is relabelled 56, so it prints as "5.6".
            if (lAperture == 57) { lAperture = 56; }
            // 226 comes from byte 108 (2^4.5 ≈ 22.6) and is raised to 230. Because that value is
            // at or above 80 it prints as "23" through the whole-number branch.
            if (lAperture == 226) { lAperture = 230; }
            // Depending on whether aperture is larger or smaller than f/8, format with or without decimal places.
            if ((lAperture < 80) && ((lAperture % 10) != 0))
            {
                // Only values below f/8 with a nonzero tenth reach this branch. For example, 28
                // prints as "2.8" and 56 prints as "5.6".
                lRc += string.Format("{0:D}.{1:D}", lAperture / 10, lAperture % 10);
            }
            else
            {
                // Whole numbers and everything from f/8 upwards print without decimals, and the
                // tenth is dropped by integer division. So 40 prints as "4", 80 as "8", and 95 as
                // "9" rather than "9.5".
                lRc += string.Format("{0:D}", lAperture / 10);
            }
            // Always returns a non-empty string of digits, with a dot only when the tenth is
            // shown.
            return lRc;
        }
        private string EmitApertureRange()
        {
            // Builds text such as "f/3.5-5.6", or just "f/2.8" for a constant-aperture lens.
            string lRc = "";
            lRc += "f/";
            // Uses the decoded property rather than the raw byte, so the snapping and rounding
            // rules of EmitAperture apply to both ends.
            lRc += EmitAperture(ApertureMin);
            // The check compares decoded doubles, so it only succeeds when the two bytes differ.
            // Two different bytes that round to the same label would still print as a range such
            // as "f/4-4".
            if (ApertureMin != ApertureMax)
            {
                lRc += "-";
                // The second value is appended only for variable-aperture lenses.
                lRc += EmitAperture(ApertureMax);
            }
            // The result always starts with "f/". It is called only from the unknown-lens branch
            // of EmitCommon.
            return lRc;
        }
        /// <summary>
        /// Produces the lens name for display. It first tries the exact signature, then the
        /// signature corrected for two teleconverter strengths, and otherwise builds a descriptive
        /// fallback from the decoded ranges.
        /// </summary>
        public string EmitCommon()
        {
            // The final text: either a table name with an optional teleconverter suffix, or the
            // UNKNOWN line.
            string lRc = "";
            // Empty means no match; SignatureLookup returns "" when no key matches.
            string lLensName = "";
            string lSignature = "";
            // Declared outside the loop so the matching index is still available afterwards to
            // choose the suffix. If the loop runs out, it ends at 4, but the fallback branch does
            // not use it.
            int lIntegralTC = 1;
            // Tries at most three signatures, in order of increasing teleconverter offset. The
            // first match wins, so a lens that matches without an offset is never reported with a
            // teleconverter.
            for (; lIntegralTC <= 3; ++lIntegralTC)
            {
                // Computes 12 * log2(n) and truncates it to a byte. n = 1 gives 0 (no shift), n =
                // 2 gives 12 (a factor of 2^(12/24) ≈ 1.41), and n = 3 gives log2(3) * 12 ≈ 19.02,
                // which truncates to 19 (a factor of about 1.73).
                byte lFirmwareTC = (byte)(Math.Log(lIntegralTC) / Math.Log(2) * 12);
                // Rebuilds the signature with the current offset subtracted from the four focal
                // and aperture bytes; the id, aperture range and chip id stay as read.
                lSignature = BuildSignature(lFirmwareTC);
                // A linear scan over the whole table, repeated once for each offset tried.
                lLensName = SignatureLookup(lSignature);
                // Stops at the first non-empty name, leaving lIntegralTC at the offset that
                // matched.
                if (lLensName != "") { break; }
            }
            if (lLensName != "")
            {
                // The table name is used exactly as stored.
                lRc += lLensName;
                // Index 1 means the unshifted signature matched, so no teleconverter is reported.
                if (lIntegralTC != 1)
                {
                    // The square root turns the loop index into the factor shown: √2 ≈ 1.414
                    // prints as " w/1.4TC" and √3 ≈ 1.732 prints as " w/1.7TC". "F1" follows the
                    // current culture, so the decimal separator can vary.
                    lRc += string.Format(" w/{0:F1}TC", Math.Sqrt(lIntegralTC));
                }
            }
            else
            {
                // The unshifted signature is rebuilt because lSignature still holds the last
                // attempt, which had offset 19 subtracted.
                lSignature = BuildSignature(0);
                // Shows the raw 14-digit signature so the lens can be identified by hand.
                lRc += "UNKNOWN LensId " + lSignature;
                lRc += " ";
                // The focal-length and aperture ranges are separated by single spaces, for example
                // "UNKNOWN LensId <14 hex digits> 18-55 f/3.5-5.6".
                lRc += EmitFocalLengthRange();
                lRc += " ";
                lRc += EmitApertureRange();
            }
            // Always returns non-empty text, either a name or the UNKNOWN line.
            return lRc;
        }
        /// <summary>
        /// Convert focal length from floating point to human readable form.
        /// </summary>
        public static string EmitFocalLength(double vFocalLength)
        {
            // Formats a focal length, switching between one decimal place for short lengths and a
            // whole number for longer ones.
            string lRc = "";
            // Lengths below 11 keep one decimal, so 10.5 prints as "10.5" and 4.96 as "5.0". "F1"
            // uses the current culture's decimal separator.
            if (vFocalLength < 11)
            {
                lRc += string.Format("{0:F1}", vFocalLength);
            }
            else
            {
                // Casting to uint truncates rather than rounds. A byte of 82 decodes to about
                // 52.97 and prints as "52", while exact values such as 100 print as "100".
                lRc += string.Format("{0:D}", (uint)vFocalLength);
            }
            // Never empty, since both branches append a number.
            return lRc;
        }
        private string EmitFocalLengthRange()
        {
            // Starts from the decoded shortest focal length, so the output uses EmitFocalLength's
            // formatting and truncation.
            string lRc = "";
            // Prints a range such as "18-55", or one number for a prime lens.
            lRc += EmitFocalLength(FocalLengthMin);
            // Equal bytes give equal doubles, so a prime lens prints a single value. Two bytes
            // that differ but truncate to the same integer would still print as a range.
            if (FocalLengthMin != FocalLengthMax)
            {
                lRc += "-";
                // The longest length is appended after a dash for zoom lenses only.
                lRc += EmitFocalLength(FocalLengthMax);
            }
            // Has no unit suffix and is called only from the unknown-lens branch of EmitCommon.
            return lRc;
        }
        /// <summary>
        /// Expand TC factor using heuristic, usually necessary for broken 3rd party lenses.
        /// </summary>
        public string EmitTCHeuristic(double vApertureMax, double vFocalLength)
        {
            // vApertureMax and vFocalLength are values supplied by the caller for the shot. They
            // are compared against this record's decoded ranges to estimate a teleconverter factor
            // when the signature search does not show one.
            string lRc = "";
            // Zero means no ratio was found. It stays below the 1.4 threshold, so the method then
            // returns "".
            double lIntegralTC = 0;
            // Applies only to prime lenses, where min and max focal lengths match, and only when
            // the supplied focal length is larger than the stored one.
            if ((FocalLengthMin == FocalLengthMax) && (vFocalLength > FocalLengthMax))
            {
                // The ratio itself is the estimated factor. For example, 300 supplied against a
                // stored 200 gives 1.5.
                lIntegralTC = vFocalLength / FocalLengthMax;
            }
            else if ((ApertureMin == ApertureMax) && (vApertureMax > ApertureMax))
            {
                // Compares the supplied f-number with the lens's constant one. For example, 5.6
                // against 4.0 gives 1.4.
                lIntegralTC = vApertureMax / ApertureMax;
            }
            // The ratio must be strictly above 1.4, so 1.5 is reported but an exact 1.4 is not. A
            // zoom lens with variable aperture never reaches either ratio and always yields "".
            if (lIntegralTC > 1.4)
            {
                // Unlike EmitCommon, the ratio is printed directly with no square root, for
                // example " w/1.5TC". The leading space lets callers append it straight after a
                // lens name.
                lRc += string.Format(" w/{0:F1}TC", lIntegralTC);
            }
            // Returns either "" or a suffix beginning with a space.
            return lRc;
        }
        /// <summary>
        /// Finds the display name for an exact signature. The search is case-sensitive ordinal
        /// equality over the whole table, with no normalisation of the input.
        /// </summary>
        private static string SignatureLookup(string vSignature)
        {
            // Stays "" when nothing matches, which is the no-match signal EmitCommon checks for.
            string lRc = "";
            // Scans the array from the top. Because it is an array of pairs rather than a keyed
            // dictionary, repeated keys are allowed.
            foreach (KeyValuePair<string, string> lEntry in LensIdDictionary)
            {
                // Keys must be 14 uppercase hex digits to match BuildSignature's output; a
                // lowercase or shorter key can never match.
                if (lEntry.Key == vSignature)
                {
                    lRc += lEntry.Value;
                    // Stops at the first hit, so where a key appears more than once, only the
                    // earlier entry's name is ever returned.
                    break;
                }
            }
            // Returns the matched name or "".
            return lRc;
        }

        /// <summary>
        /// A static lookup table built once for the type, pairing 14-digit uppercase hex signatures
        /// in BuildSignature's field order with lens names. It is an array rather than a
        /// Dictionary, so lookups are linear and repeated keys do not throw. The order of entries
        /// matters only where a key repeats, since SignatureLookup returns the first match. New
        /// entries must follow the same key format to be found.
        /// </summary>
        private static KeyValuePair<string, string>[] LensIdDictionary = new KeyValuePair<string, string>[]
        {
            new KeyValuePair<string, string>("00361C2D343C00", "Tamron 11-18mm F/4.5-5.6 Di II LD Aspherical [IF] SP AF"),
            new KeyValuePair<string, string>("003C1F37303000", "Tokina 12-24mm f/4 AF PRO DX"),
            new KeyValuePair<string, string>("003C2B44303000", "Tokina 17-35mm f/4 AT-X PRO FX AF"),
            new KeyValuePair<string, string>("003C5C80303000", "Tokina 70-200mm f/4 FX VCM-S AF"),
            new KeyValuePair<string, string>("003E80A0383F00", "Tamron 200-500mm F/5-6.3 Di LD [IF] SP AF"),

            new KeyValuePair<string, string>("003F2D802B4000", "Tamron 18-200mm F/3.5-6.3 XR Di II LD Aspherical [IF] AF"),
            new KeyValuePair<string, string>("003F2D802C4000", "Tamron 18-200mm F/3.5-6.3 XR Di II LD Aspherical [IF] AF"),
            new KeyValuePair<string, string>("003F80A0383F00", "Tamron 200-500mm F/5-6.3 Di LD [IF] SP AF"),
            new KeyValuePair<string, string>("004011112C2C00", "Samyang 8mm f/3.5 Fish-Eye"),
            new KeyValuePair<string, string>("0040182B2C3400", "Tokina 10-17mm f/3.5-4.5 AF DX"),

            new KeyValuePair<string, string>("00402A722C3C00", "Tokina 16.5-135mm f/3.5-5.6 AF"),
            new KeyValuePair<string, string>("00402B2B2C2C00", "Tokina 17mm f/3.5 AF PRO"),
            new KeyValuePair<string, string>("00402D2D2C2C00", "Zeiss 18mm f/3.5 Distagon T* ZF .2"),
            new KeyValuePair<string, string>("00402D802C4000", "Tamron 18-200mm F/3.5-6.3 XR Di II LD Aspherical [IF] AF"),
            new KeyValuePair<string, string>("00402D882C4000", "Tamron 18-250mm F/3.5-6.3 Di II LD Aspherical [IF] AF"),
            new KeyValuePair<string, string>("00402D882C4062", "Tamron 18-250mm F/3.5-6.3 Di II LD Aspherical [IF] AF"),
            new KeyValuePair<string, string>("004031312C2C00", "Voigtlander Color Skopar 20mm f/3.5 SL II Aspherical"),

            new KeyValuePair<string, string>("004037802C3C00", "Tokina 24-200mm f/3.5-5.6 AF"),
            new KeyValuePair<string, string>("004064642C2C00", "Voigtlander APO-Lanthar 90mm f/3.5 SL II Close Focus"),
            new KeyValuePair<string, string>("00446098343C00", "Tokina 80-400mm f/4.5-5.6 AF D"),
            new KeyValuePair<string, string>("00471010242400", "8mm f/2.8 AIS Fisheye Nikkor"),
            new KeyValuePair<string, string>("00472525242400", "Tamron 14mm F/2.8 Asperical IF SP AF"),

            new KeyValuePair<string, string>("00473C3C242400", "28mm f/2.8 AIS Nikkor"),
            new KeyValuePair<string, string>("00474444242400", "Tokina 35mm f/2.8 AT-X PRO DX"),
            new KeyValuePair<string, string>("00475380303C00", "Tamron 55-200mm F/4-5.6 Di II LD AF"),
            new KeyValuePair<string, string>("00481C29242400", "Tokina 11-16mm F2.8 AF"),
            new KeyValuePair<string, string>("0048293C242400", "Tokina 16-28 AF PRO FX AT-X (AF 16-28mm f/2.8)"),
            
            new KeyValuePair<string, string>("00482950242400", "Tokina 16-50mm F2.8 AF PRO DX"),
            new KeyValuePair<string, string>("00483232242400", "Zeiss 21mm f/2.8 Distagon T* ZF .2"),
            new KeyValuePair<string, string>("0048375C242400", "Tokina 24-70mm f/2.8 PRO FX AF"),
            new KeyValuePair<string, string>("00483C3C242400", "Voigtlander 28mm F2.8 SL II Color Skopar"),
            new KeyValuePair<string, string>("00483C60242400", "Tokina 28-80mm f/2.8 AF PRO"),

            new KeyValuePair<string, string>("00483C6A242400", "Tamron 28-105mm F/4-5.6 [IF] AF"),
            new KeyValuePair<string, string>("00485050181800", "50mm f/2 H Nikkor"),
            new KeyValuePair<string, string>("00485072242400", "Tokina 50-135mm F2.8 AF PRO DX"),
            new KeyValuePair<string, string>("00485C80303000", "Tokina 70-200mm f/4 FX VCM-S AF"),
            new KeyValuePair<string, string>("00485C8E303C00", "Tamron 70-300mm F/4-5.6 Di LD Macro 1:2 AF"),

            new KeyValuePair<string, string>("00486868242400", "100mm f/2.8 Series E Nikkor"),
            new KeyValuePair<string, string>("00488080303000", "200mm f/4 AIS Nikkor"),
            new KeyValuePair<string, string>("00493048222B00", "Tamron 20-40mm f/2.7-3.5 Aspherical [IF] SP AF"),
            new KeyValuePair<string, string>("004C6A6A202000", "105mm f/2.5 AIS Nikkor"),
            new KeyValuePair<string, string>("004C7C7C2C2C00", "Tamron 180mm F/3.5 Di LD [IF] 1:1 Macro SP AF"),

            new KeyValuePair<string, string>("00532B50242400", "Tamron 17-50mm F/2.8 SP AF"),
            new KeyValuePair<string, string>("00542B50242400", "Tamron 17-50mm F/2.8 XR Di II LD Aspherical [IF] SP AF"),
            new KeyValuePair<string, string>("00543838181800", "Zeiss Distagon 25mm f/2 T* ZF.2"),
            new KeyValuePair<string, string>("00543C3C181800", "Zeiss 28mm f/2 Distagon T* ZF .2"),
            new KeyValuePair<string, string>("005444440C0C00", "35mm f/1.4 AIS Nikkor"),

            new KeyValuePair<string, string>("00544444181800", "Zeiss 35mm f/2 Distagon T* ZF .2"),
            new KeyValuePair<string, string>("00544848181800", "Voigtlander Ultron 40mm f/2 SL II Aspherical"),
            new KeyValuePair<string, string>("005450500C0C00", "Zeiss 50mm f/1.4 Planar T* ZF .2"),
            new KeyValuePair<string, string>("00545050181800", "Zeiss 50mm f/2 Makro-Planar T* ZF .2"),
            new KeyValuePair<string, string>("005453530C0C00", "Zeiss 55mm f/1.4 Otus"),

            new KeyValuePair<string, string>("005455550C0C00", "Voigtlander Nokton 58mm f/1.4 SL II"),
            new KeyValuePair<string, string>("00545656303000", "Coastal 60mm 1:4 UV-VIS-IR Macro Apo Optical Systems"),
            new KeyValuePair<string, string>("005462620C0C00", "Zeiss 85mm f/1.4 Planar T* ZF .2"),
            new KeyValuePair<string, string>("00546868181800", "Zeiss 100mm f/2 Makro-Planar T* ZF .2"),

            new KeyValuePair<string, string>("00546868242400", "Tokina 100mm f/2.8 PRO D"),
            new KeyValuePair<string, string>("00547272181800", "Zeiss 135mm f/2 Apo Sonnar T* ZF.2"),
            new KeyValuePair<string, string>("00548E8E242400", "Tokina 300mm f/2.8 AF PRO"),
            new KeyValuePair<string, string>("00575050141400", "50mm f/1.8 AI Nikkor"),
            new KeyValuePair<string, string>("00586464202000", "Soligor 90mm f/2.5 C/D Macro MC"),

            new KeyValuePair<string, string>("015462620C0C00", "Zeiss 1.4/85 Otus"),

            new KeyValuePair<string, string>("01585050141402", "50mm f/1.8 Nikkor AI-S"),
            new KeyValuePair<string, string>("01585050141405", "50mm f/1.8 Nikkor AI-S"),
            new KeyValuePair<string, string>("022F98983D3D02", "Sigma 400mm F5.6 APO"),
            new KeyValuePair<string, string>("0234A0A0444402", "Sigma 500mm F7.2 APO"),
            new KeyValuePair<string, string>("02375E8E353D02", "Sigma 70-300mm F4-5.6 APO Macro SUPER II"),
            
            new KeyValuePair<string, string>("0237A0A0343402", "Sigma 500mm F4.5 APO"),
            new KeyValuePair<string, string>("023A3750313D02", "Sigma 24050mm F4-5.6 UC"),
            new KeyValuePair<string, string>("023A5E8E323D02", "Sigma 75-300mm F4.0-5.6"),
            new KeyValuePair<string, string>("023B4461303D02", "Sigma 35-80mm F4-5.6"),
            new KeyValuePair<string, string>("023CB0B03C3C02", "Sigma 800mm F5.6 APO"),
            
            new KeyValuePair<string, string>("023F24242C2C02", "Sigma 14mm F2.8"),
            new KeyValuePair<string, string>("023F3C5C2D3502", "Sigma 28-70mm F2.8"),
            new KeyValuePair<string, string>("0240445C2C3402", "Exakta 35-70mm 1:3.5-4.5 MC AF"),
            new KeyValuePair<string, string>("024044732B3602", "Sigma 35-135mm F3.5-4.5"),
            new KeyValuePair<string, string>("02405C822C3502", "Sigma APO 70-210mm F3.5-4.5"),

            new KeyValuePair<string, string>("0242445C2A3402", "35-70mm f/3.3-4.5 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("0242445C2A3408", "35-70mm f/3.3-4.5 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("02463737252502", "Sigma 24mm F2.8 Macro"),
            new KeyValuePair<string, string>("02463C5C252502", "Sigma 28-70mm F2.8"),
            new KeyValuePair<string, string>("02465C82252502", "Sigma 70-210mm F2.8 APO"),

            new KeyValuePair<string, string>("02485050242402", "Sigma Macro 50mm F2.8"),
            new KeyValuePair<string, string>("02486565242402", "Sigma 90mm F2.8 Macro"),
            new KeyValuePair<string, string>("03435C81353502", "Soligor 70-210mm 1:4.5 C/D ZOOM UMCS AF"),
            new KeyValuePair<string, string>("03485C81303002", "70-210mm f/4 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("04483C3C242403", "28mm f/2.8 Nikkor AI-S"),

            new KeyValuePair<string, string>("055450500C0C04", "50mm f/1.4 Nikkor AI-S"),
            new KeyValuePair<string, string>("063F68682C2C06", "Cosina 100mm F/3.5 Macro"),
            new KeyValuePair<string, string>("06545353242406", "55mm f/2.8 Micro-Nikkor AI-S"),
            new KeyValuePair<string, string>("07363D5F2C3C03", "Cosina 28-80mm f/3.5-5.6 MC Macro AF Zoom"),
            new KeyValuePair<string, string>("073E30432D3503", "Soligor 19-35mm 1:3.5-4.5 AF Zoom"),

            new KeyValuePair<string, string>("07402F442C3403", "Tamron 19-35mm F/3.5-4.5 AF"),
            new KeyValuePair<string, string>("074030452D3503", "Tamron 19-35mm F/3.5-4.5 AF"),
            new KeyValuePair<string, string>("07403C5C2C3503", "Tokina 28-70mm f/3.5-4.5 AF"),
            new KeyValuePair<string, string>("07403C622C3403", "28-85mm f/3.5-4.5 Zoom-Nikkor AI-S"),
            new KeyValuePair<string, string>("07462B44243003", "Tamron 17-35mm F/2.8-4 Di LD Aspherical [IF] SP AF"),

            new KeyValuePair<string, string>("07463D6A252F03", "Cosina 28-105mm F2.8-3.8 MC AF Zoom "),
            new KeyValuePair<string, string>("07473C5C253503", "Tokina 28-70mm f/2.8-4.5 AF"),
            new KeyValuePair<string, string>("07483C5C242403", "Tokina 28-70mm f/2.8 AT-X AF"),
            new KeyValuePair<string, string>("0840446A2C3404", "35-105mm f/3.5-4.5 Zoom-Nikkor AI-S"),
            new KeyValuePair<string, string>("09483737242404", "24mm f/2.8 Nikkor AI-S"),

            new KeyValuePair<string, string>("0A488E8E242403", "300mm f/2.8 ED-IF Zoom-Nikkor"),
            new KeyValuePair<string, string>("0A488E8E242405", "300mm f/2.8 ED-IF Zoom-Nikkor"),
            new KeyValuePair<string, string>("0B3E3D7F2F3D0E", "Tamron 28-200mm F/3.8-5.6 XR Aspherical [IF] AF"),
            new KeyValuePair<string, string>("0B487C7C242405", "180mm f/2.8 ED Nikkor AI-S"),
            new KeyValuePair<string, string>("0D4044722C3407", "35-135mm f/3.5-4.5 AF Zoom-Nikkor"),

            new KeyValuePair<string, string>("0E485C81303005", "70-210mm f/4 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("0E4A3148232D0E", "Tamron 20-40mm F/2.7-3.5 SP AF"),
            new KeyValuePair<string, string>("0F585050141405", "50mm f/1.8 AF Nikkor"),
            new KeyValuePair<string, string>("103D3C602C3CD2", "Tamron 28-80mm F/3.5-5.6 Aspherical AF"),
            new KeyValuePair<string, string>("10488E8E303008", "300mm f/4 ED-IF AF Nikkor"),

            new KeyValuePair<string, string>("1148445C242408", "35-70mm f/2.8 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("1148445C242415", "35-70mm f/2.8 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("12365C81353D09", "Cosina 70-210mm f/4.5-5.6 MC Macro AF Zoom"),
            new KeyValuePair<string, string>("12366997354209", "Soligor 100-400mm 1:4.5-6.7 MC AF Zoom"),
            new KeyValuePair<string, string>("12386997354209", "Promaster100-400mm F4.5-6.7 Spectrum 7"),

            new KeyValuePair<string, string>("12395C8E343D08", "Cosina 70-300mm F4.5-5.6 MC Macro AF Zoom"),
            new KeyValuePair<string, string>("123B688D3D4309", "100-290mm f/5.6-6.7"),
            new KeyValuePair<string, string>("123B98983D3D09", "Tokina 400mm f/5.6 AF"),
            new KeyValuePair<string, string>("123D3C802E3CDF", "Tamron 28-200mm F/3.8-5.6 LD Asperical IF AF"),
            new KeyValuePair<string, string>("12445E8E343C09", "Tokina 75-300mm f/4 AF"),

            new KeyValuePair<string, string>("12485C81303C09", "70-210mm f/4-5.6 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("124A5C81313D09", "Soligor 70-210mm 1:4-5.6 UMCS AF C/D Auto Zoom+Macro"),
            new KeyValuePair<string, string>("133A5C8E313DD4", "70-299mm f/4.1-5.8"),
            new KeyValuePair<string, string>("134237502A340B", "24-50mm f/3.3-4.5 AF Macro Zoom-Nikkor"),
            new KeyValuePair<string, string>("1448608024240B", "80-200mm f/2.8 ED AF Zoom-Nikkor"),
            
            new KeyValuePair<string, string>("1448688E30300B", "Tokina 100-300mm f/4 AF-II"),
            new KeyValuePair<string, string>("1454608024240B", "Tokina 80-200mm f/2.8 AF PRO"),
            new KeyValuePair<string, string>("154C626214140C", "85mm f/1.8 AF Nikkor"),
            new KeyValuePair<string, string>("173CA0A030300F", "500mm f/4 P ED IF Nikkor AI-S"),
            new KeyValuePair<string, string>("173CA0A0303011", "500mm f/4 P ED IF Nikkor AI-S"),

            new KeyValuePair<string, string>("184044722C340E", "35-135mm f/3.5-4.5 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("1940446A2C3411", "35-105mm f/3.5-4.5 Zoom-Nikkor AI-S"),
            new KeyValuePair<string, string>("1A544444181811", "35mm f/2 Nikkor AI-S"),
            new KeyValuePair<string, string>("1B445E8E343C10", "75-300mm f/4.5-5.6 AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("1C483030242412", "20mm f/2.8 Nikkor AI-S"),

            new KeyValuePair<string, string>("1D42445C2A3412", "35-70mm f/3.3-4.5 Zoom Micro-Nikkor AI-S"),
            new KeyValuePair<string, string>("1E545656242413", "60mm f/2.8 AF Micro-Nikkor"),
            new KeyValuePair<string, string>("1E5D6464202013", "90mm f/2.5"),
            new KeyValuePair<string, string>("1F546A6A242414", "105mm f/2.8 AF Micro-Nikkor"),
            new KeyValuePair<string, string>("203C80983D3D1E", "Tamron 200-400mm F/5.6 LD [IF] AF"),

            new KeyValuePair<string, string>("20486080242415", "80-200mm f/2.8 EF AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("205A6464202014", "Tamron 90mm F/2.5 Macro SP AF"),
            new KeyValuePair<string, string>("21403C5C2C3416", "Tokina 28-70mm f/3.5-4.5 MF"),
            new KeyValuePair<string, string>("21568E8E242414", "Tamron 300mm F/2.8 LD IF SP AF"),
            new KeyValuePair<string, string>("22487272181816", "135mm f/2 Nikkor AI-S"),

            new KeyValuePair<string, string>("225364642424E0", "Tamron 90mm F/2.8 Macro SP AF"),
            new KeyValuePair<string, string>("2330BECA3C4817", "1200-1700mm f/5.6-8 P ED IF Zoom-Nikkor"),
            new KeyValuePair<string, string>("24446098343C1A", "Tokina 80-400mm f/4.5-5.6 AF-II"),
            new KeyValuePair<string, string>("2448608024241A", "80-200mm f/2.8D ED AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("2454608024241A", "Tokina 80-200mm f/2.8 AF PRO"),

            new KeyValuePair<string, string>("2544448E34421B", "Tokina 35-300mm f/4.5-6.7 AF"),
            new KeyValuePair<string, string>("25483C5C24241B", "Tokina 28-70mm f/2.8 AF PRO SV"),
            new KeyValuePair<string, string>("2548445C24241B", "35-70mm f/2.8D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("2548445C24243A", "35-70mm f/2.8D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("2548445C242452", "35-70mm f/2.8D AF Zoom-Nikkor"),

            new KeyValuePair<string, string>("263C5480303C1C", "Sigma 55-200mm F4-5.6 DC"),
            new KeyValuePair<string, string>("263C5C82303C1C", "Sigma 70-210mm F4-5.6 APO Macro"),
            new KeyValuePair<string, string>("263C5C8E303C1C", "Sigma 70-300mm F4-5.6 DG Macro"),
            new KeyValuePair<string, string>("263C98983C3C1C", "Sigma 400mm F5.6 APO Macro"),
            new KeyValuePair<string, string>("263D3C802F3D1C", "Sigma 28-300mm F3.8-5.6 Aspherical"),

            new KeyValuePair<string, string>("263E3C6A2E3C1C", "Sigma 28-105mm F3.8-5.6 UC-III Aspherical IF"),
            new KeyValuePair<string, string>("2640273F2C341C", "Sigma 15-30mm F3.5-4.5 EX DG Aspherical"),
            new KeyValuePair<string, string>("26402D442B341C", "Sigma 18-35 F3.5-4.5 Aspherical"),
            new KeyValuePair<string, string>("26402D502C3C1C", "Sigma 18-50mm F3.5-5.6 DC"),
            new KeyValuePair<string, string>("26402D702B3C1C", "Sigma 18-125mm F3.5-5.6 DC"),

            new KeyValuePair<string, string>("26402D802C401C", "Sigma 18-200mm F3.5-6.3 DC"),
            new KeyValuePair<string, string>("2640375C2C3C1C", "Sigma 24-70mm F3.5-5.6 Aspherical HF"),
            new KeyValuePair<string, string>("26403C5C2C341C", "Nikon 28-70mm f/3.5-4.5D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("26403C602C3C1C", "Sigma 28-80mm F3.5-5.6 II Aspherical MINI ZOOM Macro"),
            new KeyValuePair<string, string>("26403C652C3C1C", "Sigma 28-90mm F3.5-5.6 Macro"),

            new KeyValuePair<string, string>("26403C802B3C1C", "Sigma 28-200mm F3.5-5.6 Aspherical Macro COMPACT HYPERZOOM"),
            new KeyValuePair<string, string>("26403C802C3C1C", "Sigma 28-200mm F3.5-5.6 Aspherical Macro COMPACT HYPERZOOM"),
            new KeyValuePair<string, string>("26403C8E2C401C", "Sigma 28-300mm F3.5-6.3 Macro"),
            new KeyValuePair<string, string>("26407BA034401C", "Sigma 170-500mm F5-6.3 Aspherical RF APO"),
            new KeyValuePair<string, string>("26413C8E2C401C", "Sigma 28-300mm F3.5-6.3 DG Macro"),
            
            new KeyValuePair<string, string>("26447398343C1C", "Sigma 135-400mm F4-5.6 APO Aspherical"),
            new KeyValuePair<string, string>("2648111130301C", "Sigma 8mm F4 EX Circular Fisheye"),
            new KeyValuePair<string, string>("2648272724241C", "Sigma 15mm F2.8 EX Diagonal fisheye"),
            new KeyValuePair<string, string>("26482D5024241C", "Sigma 18-50mm F2.8 EX DC"),
            new KeyValuePair<string, string>("2648314924241C", "Sigma 20-40mm F2.8"),

            new KeyValuePair<string, string>("2648375624241C", "Sigma 24-60mm F2.8 EX DG"),
            new KeyValuePair<string, string>("26483C5C24241C", "Sigma 28-70mm F2.8 EX DG"),
            new KeyValuePair<string, string>("26483C5C24301C", "Sigma 28-70mm F2.8-4 HIGH SPEED ZOOM"),
            new KeyValuePair<string, string>("26483C6A24301C", "Sigma 28-105mm F2.8-4 Aspherical"),
            new KeyValuePair<string, string>("26488E8E30301C", "Sigma 300mm F4 APO TELE Macro"),

            new KeyValuePair<string, string>("26542B4424301C", "Sigma 17-35mm F2.8-4 EX DG Aspherical HSM"),
            new KeyValuePair<string, string>("2654375C24241C", "Sigma 24-70mm F2.8 EX DG Macro"),
            new KeyValuePair<string, string>("2654377324341C", "Sigma 24-135mm F2.8-4.5 Aspherical IF"),
            new KeyValuePair<string, string>("26543C5C24241C", "Sigma 28-70mm F2.8 EX"),
            new KeyValuePair<string, string>("2658313114141C", "Sigma 20mm F1.8 EX DG Aspherical RF"),

            new KeyValuePair<string, string>("2658373714141C", "Sigma 24mm F1.8 EX Aspherical DG DF Macro"),
            new KeyValuePair<string, string>("26583C3C14141C", "Sigma 28mm F1.8 EX Aspherical DG DF Macro"),
            new KeyValuePair<string, string>("27488E8E24241D", "300mm f/2.8D ED-IF AF-I Nikkor"),
            new KeyValuePair<string, string>("27488E8E2424E1", "300mm f/2.8D IF-ED + TC-17E AF-I Nikkor"),
            new KeyValuePair<string, string>("27488E8E2424F1", "300mm f/2.8D IF-ED + TC-14E AF-I Nikkor"),
            new KeyValuePair<string, string>("27488E8E2424F2", "300mm f/2.8D IF-ED + TC-20E Zoom-Nikkor"),

            new KeyValuePair<string, string>("27488E8E30301D", "Tokina 300mm f/4 AF"),
            new KeyValuePair<string, string>("27548E8E24241D", "Tamron 300mm F/2.8 LD IF SP AF"),

            new KeyValuePair<string, string>("283CA6A630301D", "600mm f/4D ED-IF AF-I Nikkor"),
            new KeyValuePair<string, string>("283CA6A63030E1", "600mm f/4D ED-IF + TC-17E AF-I Nikkor"),
            new KeyValuePair<string, string>("283CA6A63030F1", "600mm f/4D ED-IF + TC-14E AF-I Nikkor"),
            new KeyValuePair<string, string>("283CA6A63030F2", "600mm f/4D ED-IF + TC-20E AF-I Nikkor"),

            new KeyValuePair<string, string>("2A543C3C0C0C26", "28mm f/1.4D AF Nikkor"),
            new KeyValuePair<string, string>("2B3C4460303C1F", "35-80mm f/4-5.6D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("2C486A6A181827", "105mm f/2D AF DC-Nikkor"),
            new KeyValuePair<string, string>("2D488080303021", "200mm f/4D ED-IF AF Micro-Nikkor"),

            new KeyValuePair<string, string>("2E485C82303C22", "70-210mm f/4.5-5.6 Zoom-Nikkor"),
            new KeyValuePair<string, string>("2E485C82303C28", "70-210mm f/4.5-5.6 Zoom-Nikkor"),

            new KeyValuePair<string, string>("2F4030442C3429", "Unknown 20-35mm f/3.5-4.5D"),
            new KeyValuePair<string, string>("2F483044242429", "20-35mm f/2.8 IF AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("30489898242424", "400mm f/2.8D IF-ED AF-I Nikkor"),
            new KeyValuePair<string, string>("304898982424E1", "400mm f/2.8D IF-ED + TC-17E AF-I Nikkor"),
            new KeyValuePair<string, string>("304898982424F1", "400mm f/2.8D IF-ED + TC-14E AF-I Nikkor"),
            
            new KeyValuePair<string, string>("304898982424F2", "400mm f/2.8D IF-ED + TC-20E AF-I Nikkor"),
            new KeyValuePair<string, string>("31545656242425", "60mm f/2.8D AF Micro-Nikkor"),
            new KeyValuePair<string, string>("32536464242435", "Tamron 90mm F/2.8 Di 1:1 Macro SP AF"),
            new KeyValuePair<string, string>("32545050242435", "Sigma 50mm F2.8 EX DG HSM Macro"),
            new KeyValuePair<string, string>("32546A6A242435", "105mm f/2.8D AF Micro-Nikkor"),

            new KeyValuePair<string, string>("33482D2D242431", "18mm f/2.8D AF Nikkor"),
            new KeyValuePair<string, string>("33543C5E242462", "Tamron 28-75mm F/2.8 XR Di LD Aspherical [IF] Macro SP AF"),

            new KeyValuePair<string, string>("34482929242432", "16mm f/2.8D AF Fisheye-Nikkor"),
            new KeyValuePair<string, string>("353CA0A0303033", "500mm f/4D IF-ED AF-I Nikkor"),
            new KeyValuePair<string, string>("353CA0A03030E1", "500mm f/4D IF-ED + TC-17E AF-I Nikkor"),
            new KeyValuePair<string, string>("353CA0A03030F1", "500mm f/4D IF-ED + TC-14E AF-I Nikkor"),
            new KeyValuePair<string, string>("353CA0A03030F2", "500mm f/4D IF-ED + TC-20E AF-I Nikkor"),
            
            new KeyValuePair<string, string>("36483737242434", "24mm f/2.8D AF Nikkor"),
            new KeyValuePair<string, string>("37483030242436", "20mm f/2.8D AF Nikkor"),
            new KeyValuePair<string, string>("384C6262141437", "85mm f/1.8D AF Nikkor"),
            new KeyValuePair<string, string>("3A403C5C2C3439", "28-70mm f/3.5-4.5D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("3B48445C24243A", "35-70mm f/2.8D AF Zoom-Nikkor"),

            new KeyValuePair<string, string>("3C48608024243B", "80-200mm f/2.8 ED AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("3D3C4460303C3E", "35-80mm f/3.3-4.5D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("3E483C3C24243D", "28mm f/2.8D AF Nikkor"),
            new KeyValuePair<string, string>("3F40446A2C3445", "35-105mm f/3.5-4.5D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("41487C7C242443", "180mm f/2.8D ED-IF AF Nikkor"),

            new KeyValuePair<string, string>("42544444181844", "35mm f/2D AF Nikkor"),
            new KeyValuePair<string, string>("435450500C0C46", "50mm f/1.4D AF Nikkor"),
            new KeyValuePair<string, string>("44446080343C47", "80-200mm f/4.5-5.6D AF Nikkor"),
            new KeyValuePair<string, string>("453D3C602C3C48", "Tamron 28-80mm F/3.5-5.6 Aspherical AF"),

            new KeyValuePair<string, string>("45403C602C3C48", "28-80mm f/3.5-5.6D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("454137722C3C48", "Tamron 24-135mm F/3.5-5.6 AD Aspherical [IF] Macro SP AF"),
            new KeyValuePair<string, string>("463C4460303C49", "35-80mm f/4-5.6 Nikkor"),
            new KeyValuePair<string, string>("474237502A344A", "24-50mm f/3.3-4.5D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("48381F37343C4B", "Sigma 12-24mm F4.5-5.6 EX DG Aspherical HSM"),

            new KeyValuePair<string, string>("483C1931303C4B", "Sigma 10-20mm F4-5.6 EX DC HSM"),
            new KeyValuePair<string, string>("483C50A030404B", "Sigma 50-500mm F4-6.3 EX RF HSM"),
            new KeyValuePair<string, string>("483C8EB03C3C4B", "Sigma 300-800mm F5.6 EX DG HSM"),

            new KeyValuePair<string, string>("483CB0B03C3C4B", "Sigma 800mm F5.6 EX HSM APO"),
            new KeyValuePair<string, string>("4844A0A034344B", "Sigma 500mm F4.5 EX HSM APO"),
            new KeyValuePair<string, string>("4848242424244B", "Sigma 14mm F2.8 EX Aspherical HSM"),
            new KeyValuePair<string, string>("48482B4424304B", "Sigma 17-35mm f2.8-4 EX Aspherical HSM"),
            new KeyValuePair<string, string>("4848688E30304B", "Sigma 100-300mm F4 EX IF HSM APO"),
            new KeyValuePair<string, string>("4848767624244B", "Sigma 150mm F2.8 EX DG HSM APO Macro"),
            new KeyValuePair<string, string>("48488E8E24244B", "300mm f/2.8D ED-IF AF-S Nikkor"),
            new KeyValuePair<string, string>("48488E8E2424E1", "300mm f/2.8D ED-IF + TC-17E AF-S Nikkor"),
            new KeyValuePair<string, string>("48488E8E2424F1", "300mm f/2.8D ED-IF + TC-14E AF-S Nikkor"),
            new KeyValuePair<string, string>("48488E8E2424F2", "300mm f/2.8D ED-IF + TC-20E AF-S Nikkor"),
            new KeyValuePair<string, string>("484C7C7C2C2C4B", "Sigma 180mm F3.5 EX DG Macro"),
            new KeyValuePair<string, string>("484C7D7D2C2C4B", "Sigma 180mm F3.5 EX DG IF HSM APO Macro"),
            new KeyValuePair<string, string>("48543E3E0C0C4B", "Sigma 30mm F1.4 EX DC HSM"),
            
            new KeyValuePair<string, string>("48545C8024244B", "Sigma 70-200mm F2.8 EX HSM"),
            new KeyValuePair<string, string>("48546F8E24244B", "Sigma 120-300mm F2.8 EX DG IF HSM APO"),
            new KeyValuePair<string, string>("48548E8E24244B", "Sigma 300mm F2.8 EX DG APO HSM"),
            new KeyValuePair<string, string>("493CA6A630304C", "600mm f/4D IF-ED AF-S Nikkor"),
            new KeyValuePair<string, string>("493CA6A63030E1", "600mm f/4D IF-ED + TC-17E AF-S Nikkor"),
            new KeyValuePair<string, string>("493CA6A63030F1", "600mm f/4D IF-ED + TC-14E AF-S Nikkor"),
            new KeyValuePair<string, string>("493CA6A63030F2", "600mm f/4D IF-ED + TC-20E AF-S Nikkor"),
            
            new KeyValuePair<string, string>("4A4011112C0C4D", "Samyang 8mm f/3.5 Fish-Eye CS"),
            new KeyValuePair<string, string>("4A481E1E240C4D", "Samyang 12mm f/2.8 Fish-Eye AS NCS"),
            new KeyValuePair<string, string>("4A482424240C4D", "Samyang 14mm f/2.8 ED AS IF UMC AE"),
            new KeyValuePair<string, string>("4A542929180C4D", "Samyang 16mm f/2 ED AS UMC CS"),

            new KeyValuePair<string, string>("4A5462620C0C4D", "85mm f/1.4D AF Nikkor"),
            new KeyValuePair<string, string>("4A6036360C0C4D", "Samyang 24mm f/1.4 ED AS UMC"),
            new KeyValuePair<string, string>("4A6044440C0C4D", "Samyang 35mm f/1.4 AS UMC"),
            new KeyValuePair<string, string>("4A6062620C0C4D", "Samyang AE 85mm f/1.4 AS IF UMC"),
            
            new KeyValuePair<string, string>("4B3CA0A030304E", "500mm f/4 AF-S I Nikkor"),
            new KeyValuePair<string, string>("4B3CA0A03030E1", "500mm f/4D IF-ED + TC-17E AF-S Nikkor"),
            new KeyValuePair<string, string>("4B3CA0A03030F1", "500mm f/4D IF-ED + TC-14E AF-S Nikkor"),
            
            new KeyValuePair<string, string>("4B3CA0A03030F2", "500mm f/4D IF-ED + TC-20E AF-S Nikkor"),
            new KeyValuePair<string, string>("4C40376E2C3C4F", "24-120mm f/3.5-5.6D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("4D3E3C802E3C62", "Tamron 28-200mm f/3.8-5.6 XR Aspherical (IF) Macro AF"),
            new KeyValuePair<string, string>("4D403C802C3C62", "28-200mm f/3.5-5.6D IF AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("4D413C8E2B4062", "Tamron 28-300mm F/3.5-6.3 XR Di LD Aspherical AF"),

            new KeyValuePair<string, string>("4D413C8E2C4062", "Tamron 28-300mm F/3.5-6.3 XR Di LD Aspherical AF"),
            new KeyValuePair<string, string>("4E487272181851", "135mm f/2D AF DC-Nikkor"),
            new KeyValuePair<string, string>("4F40375C2C3C53", "24-70mm f/3.5-5.6 IX-Nikkor"),
            new KeyValuePair<string, string>("5048567C303C54", "60-180mm f/4-5.6 IX-Nikkor"),
            new KeyValuePair<string, string>("52544444181800", "Zeiss 35mm f/2 Milvus"),

            new KeyValuePair<string, string>("53486080242457", "80-200mm f/2.8D ED AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("53486080242460", "80-200mm f/2.8D ED AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("535450500C0C00", "Zeiss 50mm f/1.4 Milvus"),
            new KeyValuePair<string, string>("54445C7C343C58", "70-180mm f/4.5-5.6D ED AF Zoom Micro-Nikkor"),
            new KeyValuePair<string, string>("54445C7C343C61", "70-180mm f/4.5-5.6D ED AF Zoom Micro-Nikkor"),
            new KeyValuePair<string, string>("54545050181800", "Zeiss 50mm f/2 Macro Milvus"),
            new KeyValuePair<string, string>("555462620C0C00", "Zeiss 85mm f/1.4 Milvus"),
            new KeyValuePair<string, string>("563C5C8E303C1C", "Sigma 70-300mm F4-5.6 APO Macro SUPER II"),
            new KeyValuePair<string, string>("56485C8E303C5A", "70-300mm f/4-5.6D ED AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("56546868181800", "Zeiss 100mm f/2 Macro Milvus"),
            new KeyValuePair<string, string>("5948989824245D", "400mm f/2.8D ED-IF AF-S Nikkor"),
            new KeyValuePair<string, string>("594898982424E1", "400mm f/2.8D ED-IF + TC-17E  AF-S Nikkor"),
            new KeyValuePair<string, string>("594898982424F1", "400mm f/2.8D ED-IF + TC-14E  AF-S Nikkor"),
            new KeyValuePair<string, string>("594898982424F2", "400mm f/2.8D ED-IF + TC-20E  AF-S Nikkor"),
            new KeyValuePair<string, string>("5A3C3E56303C5E", "30-60mm f/4-5.6 IX-Nikkor"),
            new KeyValuePair<string, string>("5B44567C343C5F", "60-180mm f/4.5-5.6 IX-Nikkor"),
            new KeyValuePair<string, string>("5D483C5C242463", "28-70mm f/2.8D ED-IF AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("5E486080242464", "80-200mm f/2.8D ED-IF AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("5F403C6A2C3465", "28-105mm f/3.5-4.5D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("60403C602C3C66", "28-80mm f/3.5-5.6D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("61445E86343C67", "75-240mm f/4.5-5.6D AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("63482B44242468", "17-35mm f/2.8D ED-IF AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("6400626224246A", "85mm f/2.8 PC Micro-Nikkor"),
            new KeyValuePair<string, string>("65446098343C6B", "80-400mm f/4.5-5.6D ED VR AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("66402D442C346C", "18-35mm f/3.5-4.5D ED-IF AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("6748376224306D", "24-85mm f/2.8-4D IF AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("6754375C24241C", "Sigma 24-70mm F2.8 EX DG Macro"),
            new KeyValuePair<string, string>("68423C602A3C6E", "28-80mm f/3.3-5.6G AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("69475C8E303C00", "Tamron 70-300mm F/4-5.6 Di LD Macro AF"),
            new KeyValuePair<string, string>("69485C8E303C6F", "70-300mm f/4-5.6G AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("69485C8E303C6F", "Tamron 75-300mm F/4-5.6 LD Macro AF"),
            new KeyValuePair<string, string>("6A488E8E303070", "300mm f/4D ED-IF AF-S Nikkor"),
            new KeyValuePair<string, string>("6B482424242471", "14mm f/2.8D ED AF Nikkor"),
            new KeyValuePair<string, string>("6D488E8E242473", "300mm f/2.8D ED-IF AF-S II Nikkor"),
            new KeyValuePair<string, string>("6E489898242474", "400mm f/2.8D ED-IF AF-S II Nikkor"),
            new KeyValuePair<string, string>("6F3CA0A0303075", "500mm f/4D ED-IF AF-S Nikkor"),
            new KeyValuePair<string, string>("703CA6A6303076", "600mm f/4D ED-IF AF-S Nikkor"),
            new KeyValuePair<string, string>("72484C4C242477", "45mm f/2.8P Nikkor AI-S"),
            new KeyValuePair<string, string>("744037622C3478", "24-85mm f/3.5-4.5G ED-IF AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("75403C682C3C79", "28-100mm f/3.5-5.6G AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("7658505014147A", "50mm f/1.8D AF Nikkor"),
            new KeyValuePair<string, string>("77446098343C7B", "Sigma 80-400mm f4.5-5.6 APO DG D OS"),
            new KeyValuePair<string, string>("77446198343C7B", "Sigma 80-400mm F4.5-5.6 EX OS APO"),
            new KeyValuePair<string, string>("77485C8024247B", "70-200mm f/2.8G ED-IF AF-S VR Zoom-Nikkor"),
            new KeyValuePair<string, string>("7840376E2C3C7C", "24-120mm f/3.5-5.6G ED-IF AF-S VR Zoom-Nikkor"),
            new KeyValuePair<string, string>("794011112C2C1C", "Sigma 8mm F3.5 EX Circular Fisheye"),
            new KeyValuePair<string, string>("79403C802C3C7F", "28-200mm f/3.5-5.6G ED-IF AF Zoom-Nikkor"),
            new KeyValuePair<string, string>("79483C5C24241C", "Sigma 28-70mm F2.8 EX DG"),
            new KeyValuePair<string, string>("79485C5C24241C", "Sigma 70mm F2.8 EX DG Macro"),
            new KeyValuePair<string, string>("795431310C0C4B", "Sigma 20mm F1.4 DG HSM Art"),
            new KeyValuePair<string, string>("7A3B5380303C4B", "Sigma 55-200mm F4-5.6 DC HSM"),
            new KeyValuePair<string, string>("7A3C1F3730307E", "12-24mm f/4G ED-IF AF-S DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("7A3C1F3C30307E", "Tokina 12-28mm f/4 AF PRO DX"),
            new KeyValuePair<string, string>("7A402D502C3C4B", "Sigma 18-50mm F3.5-5.6 DC HSM"),
            new KeyValuePair<string, string>("7A402D802C404B", "Sigma 18-200mm F3.5-6.3 DC OS HSM"),
            new KeyValuePair<string, string>("7A472B5C24344B", "Sigma 17-70mm F2.8-4.5 DC IF Macro HSM"),
            new KeyValuePair<string, string>("7A47507624244B", "Sigma 50-150mm F2.8 EX DC HSM APO"),

            new KeyValuePair<string, string>("7A481C2924247E", "Tokina 11-16mm f/2.8 AF PRO DX II"),
            new KeyValuePair<string, string>("7A481C3024247E", "Tokina 11-20mm f/2.8 AT-X PRO DX AF"),
            new KeyValuePair<string, string>("7A482B5C24344B", "Sigma 17-70mm F2.8-4.5 DC Macro Aspherical IF HSM"),
            new KeyValuePair<string, string>("7A482D5024244B", "Sigma 18-50mm F2.8 EX DC Macro HSM"),
            new KeyValuePair<string, string>("7A485C8024244B", "Sigma 70-200mm F2.8 EX DC Macro"),
            new KeyValuePair<string, string>("7A546E8E24244B", "Sigma 120-300mm F2.8 EX DG HSM APO"),
            
            new KeyValuePair<string, string>("7B488098303080", "200-400mm f/4G ED-IF AF-S VR Zoom-Nikkor"),
            new KeyValuePair<string, string>("7D482B53242482", "17-55mm f/2.8G ED-IF AF-S DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("7F402D5C2C3484", "18-70mm f/3.5-4.5G ED-IF AF-S DX Zoom Nikkor"),
            new KeyValuePair<string, string>("7F482B5C24341C", "Sigma 17-70mm F2.8-4.5 DC IF Macro"),
            new KeyValuePair<string, string>("7F482D5024241C", "Sigma 18-50mm F2.8 EX DC Macro"),
            
            new KeyValuePair<string, string>("80481A1A242485", "10.5mm f/2.8G ED AF DX Fisheye-Nikkor"),
            new KeyValuePair<string, string>("813476A638404B", "Sigma 150-600mm F5-6.3 DG OS HSM Sport"),
            new KeyValuePair<string, string>("81548080181886", "200mm f/2G ED-IF AF-S VR Nikkor"),

            new KeyValuePair<string, string>("823476A638404B", "Sigma 150-600mm F5-6.3 DG OS HSM Contemporary"),
            new KeyValuePair<string, string>("82488E8E242487", "300mm f/2.8G ED-IF AF-S VR Nikkor"),
            new KeyValuePair<string, string>("8300B0B05A5A88", "EDG Fieldscope 85mm Straight Body + FSA-L2"),
            new KeyValuePair<string, string>("885450500C0C4B", "Sigma 50mm F1.4 DG HSM"),
            new KeyValuePair<string, string>("893C5380303C8B", "55-200mm f/4-5.6G ED AF-S DX Zoom-Nikkor"),

            new KeyValuePair<string, string>("8A3C376A30304B", "Sigma 24-105mm F4 DG OS HSM"),
            new KeyValuePair<string, string>("8A546A6A24248C", "105mm f/2.8G ED-IF AF-S VR Micro-Nikkor"),
            new KeyValuePair<string, string>("8B402D802C3C8D", "18-200mm f/3.5-5.6G ED-IF AF-S VR DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("8B402D802C3CFD", "18-200mm f/3.5-5.6G ED-IF AF-S VR DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("8B4C2D4414144B", "Sigma 18-35mm F1.8 DC HSM"),

            new KeyValuePair<string, string>("8C402D532C3C8E", "18-55mm f/3.5-5.6G ED AF-S DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("8D445C8E343C8F", "70-300mm f/4.5-5.6G ED-IF AF-S VR Zoom-Nikkor"),
            new KeyValuePair<string, string>("8E3C2B5C24304B", "Sigma 17-70mm F2.8-4 DC MACRO OS HSM"),
            new KeyValuePair<string, string>("8F402D722C3C91", "18-135mm f/3.5-5.6G ED-IF AF-S DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("8F482B5024244B", "Sigma 17-50mm F2.8 EX DC OS HSM"),

            new KeyValuePair<string, string>("903B5380303C92", "55-200mm f/4-5.6G ED AF-S VR DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("90402D802C404B", "Sigma 18-200mm F3.5-6.3 II DC OS HSM"),

            new KeyValuePair<string, string>("915444440C0C4B", "Sigma 35mm F1.4 DG HSM"),
            new KeyValuePair<string, string>("922C2D882C404B", "Sigma 18-250mm F3.5-6.3 DC Macro OS HSM"),
            new KeyValuePair<string, string>("92392D882C404B", "Sigma 18-250mm F3.5-6.3 DC OS Macro HSM"),
            
            new KeyValuePair<string, string>("92482437242494", "14-24mm f/2.8G ED AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("9348375C242495", "24-70mm f/2.8G ED AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("94402D532C3C96", "18-55mm f/3.5-5.6G ED AF-S DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("94487C7C24244B", "Sigma 180mm F2.8 APO Macro EX DG OS"),
            new KeyValuePair<string, string>("950037372C2C97", "24mm f/3.5D ED PC-E Nikkor"),
            new KeyValuePair<string, string>("954C37372C2C97", "24mm f/3.5D ED PC-E Nikkor"),

            new KeyValuePair<string, string>("96381F37343C4B", "Sigma 12-24mm F4.5-5.6 II DG HSM"),

            new KeyValuePair<string, string>("96489898242498", "400mm f/2.8G ED VR AF-S Nikkor"),

            new KeyValuePair<string, string>("973CA0A0303099", "500mm f/4G ED VR AF-S Nikkor"),

            new KeyValuePair<string, string>("97486A6A24244B", "Sigma 105mm F2.8 EX DG OS Macro HSM"),

            new KeyValuePair<string, string>("983CA6A630309A", "600mm f/4G ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("9848507624244B", "Sigma 50-150mm F2.8 EX DC APO OS HSM"),
            new KeyValuePair<string, string>("994029622C3C9B", "16-85mm f/3.5-5.6G ED AF-S VR DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("9948767624244B", "Sigma 150mm F2.8 EX DG APO OS HSM"),
            new KeyValuePair<string, string>("9A402D532C3C9C", "18-55mm f/3.5-5.6G AF-S VR DX Zoom-Nikkor"),
            
            new KeyValuePair<string, string>("9B004C4C24249D", "45mm f/2.8D ED PC-E Micro Nikkor"),
            new KeyValuePair<string, string>("9B544C4C24249D", "45mm f/2.8D ED PC-E Micro-Nikkor"),
            new KeyValuePair<string, string>("9B5462620C0C4B", "Sigma 85mm F1.4 EX DG HSM"),
            
            new KeyValuePair<string, string>("9C485C8024244B", "Sigma 70-200mm F2.8 EX DG OS HSM APO"),
            new KeyValuePair<string, string>("9C54565624249E", "60mm f/2.8G ED AF-S Micro-Nikkor"),
            new KeyValuePair<string, string>("9D00626224249F", "85mm f/2.8D PC-E Micro Nikkor"),
            new KeyValuePair<string, string>("9D482B5024244B", "Sigma 17-50mm F2.8 EX DC OS HSM"),
            new KeyValuePair<string, string>("9D54626224249F", "85mm f/2.8D PC-E Micro-Nikkor"),
            new KeyValuePair<string, string>("9E381129343C4B", "Sigma 8-16mm F4.5-5.6 DC HSM"),
            new KeyValuePair<string, string>("9E402D6A2C3CA0", "18-105mm f/3.5-5.6G ED AF-S DX VR Zoom-Nikkor"),
            new KeyValuePair<string, string>("9F3750A034404B", "Sigma 50-500mm F4.5-6.3 DG APO OS HSM"),
            new KeyValuePair<string, string>("9F5844441414A1", "35mm f/1.8G AF-S DX Nikkor"),
            new KeyValuePair<string, string>("A0402D532C3CCA", "18-55mm f/3.5-5.6G AF-P DX Nikkor"),
            new KeyValuePair<string, string>("A0402D532C3CCA", "18-55mm f/3.5-5.6G VR AF-P DX Nikkor "),
            new KeyValuePair<string, string>("A0402D742C3CBB", "18-140mm f/3.5-5.6G ED VR AF-S DX Nikkor"),
            new KeyValuePair<string, string>("A0482A5C24304B", "Sigma 17-70mm F2.8-4 DC Macro OS HSM"),
            new KeyValuePair<string, string>("A05450500C0CA2", "50mm f/1.4G AF-S Nikkor"),
            new KeyValuePair<string, string>("A14018372C34A3", "10-24mm f/3.5-4.5G ED AF-S DX Zoom-Nikkor"),
            new KeyValuePair<string, string>("A14119312C2C4B", "Sigma 10-20mm F3.5 EX DC HSM"),
            
            new KeyValuePair<string, string>("A15455550C0CBC", "58mm f/1.4G AF-S Nikkor"),
            new KeyValuePair<string, string>("A2402D532C3CBD", "18-55mm f/3.5-5.6G II AF-S DX VR Nikkor"),
            new KeyValuePair<string, string>("A2485C802424A4", "70-200mm f/2.8G ED VR II AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("A33C29443030A5", "16-35mm f/4G ED VR AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("A33C5C8E303C4B", "Sigma 70-300mm F4-5.6 DG OS"),
            new KeyValuePair<string, string>("A4402D8E2C40BF", "18-300mm f/3.5-5.6G VR II AF-S DX Zoom-Nikkor"),
            
            new KeyValuePair<string, string>("A4472D5024344B", "Sigma 18-50mm F2.8-4.5 DC OS HSM"),
            new KeyValuePair<string, string>("A4485C802424CF", "70-200mm f/2.8E FL ED VR AF-S Nikkor"),
            
            new KeyValuePair<string, string>("A45437370C0CA6", "24mm f/1.4G ED AF-S Nikkor"),
            new KeyValuePair<string, string>("A5402D882C404B", "Sigma 18-250mm F3.5-6.3 DC OS HSM"),
            new KeyValuePair<string, string>("A5403C8E2C3CA7", "28-300mm f/3.5-5.6G ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("A54C44441414C0", "35mm f/1.8G ED VR II AF-S Nikkor"),
            new KeyValuePair<string, string>("A5546A6A0C0CD0", "105mm f/1.4E ED AF-S Nikkor"),
            new KeyValuePair<string, string>("A5546A6A0C0CD0", "105mm f/1.4E ED AF-S Nikkor"),
            new KeyValuePair<string, string>("A648375C24244B", "Sigma 24-70mm F2.8 IF EX DG HSM"),
            new KeyValuePair<string, string>("A6488E8E2424A8", "300mm f/2.8G ED VR II AF-S Nikkor"),
            new KeyValuePair<string, string>("A64898982424C1", "400mm f/2.8E FL ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("A73C5380303CC2", "55-200mm f/4.5-6G ED VR II AF-S Zoom-Nikkor"),
            new KeyValuePair<string, string>("A74980A024244B", "Sigma 200-500mm F2.8 APO EX DG"),
            new KeyValuePair<string, string>("A74B62622C2CA9", "85mm f/3.5G ED VR AF-S DX Micro-Nikkor"),
            new KeyValuePair<string, string>("A8381830343CD3", "10-20mm f/4.5-5.6G VR AF-P DX Nikkor"),
            new KeyValuePair<string, string>("A84880983030AA", "200-400mm f/4G IF-ED II AF-S VR Zoom-Nikkor"),
            new KeyValuePair<string, string>("A8488E8E3030C3", "300mm f/4E PF ED VR Nikkor"),
            new KeyValuePair<string, string>("A94C31311414C4", "20mm f/1.8G ED AF-S Nikkor"),
            new KeyValuePair<string, string>("A95480801818AB", "200mm f/2G ED VR II AF-S Nikkor"),
            new KeyValuePair<string, string>("AA3C376E3030AC", "24-120mm f/4G ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("AA48375C2424C5", "24-70mm f/2.8E ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("AB3CA0A03030C6", "500mm f/4E FL ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("AC38538E343CAE", "55-300mm 4.5-5.6G ED AF-S DX VR Nikkor"),
            new KeyValuePair<string, string>("AC3CA6A63030C7", "600mm f/4E FL ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("AD3C2D8E2C3CAF", "18-300mm 3.5-5.6G ED VR AF-S DX Nikkor"),
            new KeyValuePair<string, string>("AD4828602430C8", "16-80mm f/2.8-4E ED VR AF-S DX Nikkor"),
            new KeyValuePair<string, string>("AD4828602430C8", "16-80mm f/2.8-4E ED VR AF-S DX Nikkor"),
            new KeyValuePair<string, string>("AE3C80A03C3CC9", "200-500mm f/5.6E ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("AE3C80A03C3CC9", "200-500mm f/5.6E ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("AE5462620C0CB0", "85mm f/1.4G AF-S Nikkor"),
            
            new KeyValuePair<string, string>("AF4C37371414CC", "24mm f/1.8G ED AF-S Nikkor"),
            new KeyValuePair<string, string>("AF5444440C0CB1", "35mm f/1.4G AF-S Nikkor"),
           
            new KeyValuePair<string, string>("B04C50501414B2", "50mm f/1.8G AF-S Nikkor"),
            new KeyValuePair<string, string>("B14848482424B3", "40mm f/2.8G AF-S DX Micro Nikkor"),
            new KeyValuePair<string, string>("B2485C803030B4", "70-200mm f/4G ED VR AF-S Nikkor"),
            
            new KeyValuePair<string, string>("B34C62621414B5", "85mm f/1.8G AF-S Nikkor"),
            
            new KeyValuePair<string, string>("B44037622C34B6", "24-85mm f/3.5-4.5G IF-ED AF-S VR Zoom-Nikkor"),
            new KeyValuePair<string, string>("B54C3C3C1414B7", "28mm f/1.8G AF-S Nikkor"),
            new KeyValuePair<string, string>("B63CB0B03C3CB8", "800mm f/5.6E FL ED AF-S VR Nikkor"),
            new KeyValuePair<string, string>("B648375624241C", "Sigma 24-60mm F2.8 EX DG"),
            new KeyValuePair<string, string>("B7446098343CB9", "80-400mm f/4.5-5.6G ED VR AF-S Nikkor"),
            new KeyValuePair<string, string>("B8402D442C34BA", "18-35mm f/3.5-4.5G ED AF-S Nikkor"),
            
            new KeyValuePair<string, string>("BF4E26261E1E01", "Irix 15mm f/2.4 Firefly"),
            
            new KeyValuePair<string, string>("C334689838404B", "Sigma 100-400mm F5-6.3 DG OS HSM Contemporary"),

            new KeyValuePair<string, string>("CC4C506814144B", "Sigma 50-100mm F1.8 DC HSM Art"),
            
            new KeyValuePair<string, string>("CD3D2D702E3C4B", "Sigma 18-125mm F3.8-5.6 DC OS HSM"),
            new KeyValuePair<string, string>("CE3476A038404B", "Sigma 150-500mm F5-6.3 DG OS HSM"),
            new KeyValuePair<string, string>("CF386E98343C4B", "Sigma 120-400mm F4.5-5.6 HSM OS APO"),
            new KeyValuePair<string, string>("DC48191924244B", "Sigma 10mm F2.8 EX DC HSM Fisheye"),
            new KeyValuePair<string, string>("DE5450500C0C4B", "Sigma 50mm F1.4 EX DG HSM"),
            new KeyValuePair<string, string>("E03C5C8E303C4B", "Sigma 70-300mm F4-5.6 APO DG Macro"),
            new KeyValuePair<string, string>("E158373714141C", "Sigma 24mm F1.8 EX DG ASP Macro"),
            new KeyValuePair<string, string>("E34076A63840DF", "Tamron 150-600mm f/5-6.3 Di VC USD SP G2"),

            new KeyValuePair<string, string>("E3545050242435", "Sigma 50mm F2.8 EX DG Macro"),
            new KeyValuePair<string, string>("E45464642424DF", "Tamron 90mm f/2.8 Di VC USD Macro 1:1 SP"),
            new KeyValuePair<string, string>("E5546A6A242435", "Sigma 105mm F2.8 EX DG Macro"),
            new KeyValuePair<string, string>("E6402D802C40DF", "Tamron 18-200mm f/3.5-6.3 Di II VC AF"),
            new KeyValuePair<string, string>("E6413C8E2C401C", "Sigma 28-300mm F3.5-6.3 DG Macro"),
            new KeyValuePair<string, string>("E74C4C4C1414DF", "Tamron 45mm f/1.8 Di VC USD SP"),
            new KeyValuePair<string, string>("E84C44441414DF", "Tamron 35mm f/1.8 Di VC USD SP"),
            new KeyValuePair<string, string>("E948273E2424DF", "Tamron 15-30mm F/2.8 Di VC Macro"),
            new KeyValuePair<string, string>("E954375C24241C", "Sigma 24-70mm F2.8 EX DG Macro"),
            new KeyValuePair<string, string>("EA40298E2C40DF", "Tamron 16-300mm F/3.5-6.3 Di II VC PZD"),
            new KeyValuePair<string, string>("EA48272724241C", "Sigma 15mm F2.8 EX Diagonal Fisheye"),
            new KeyValuePair<string, string>("EB4076A63840DF", "Tamron 150-600mm F/5-6.3 Di VC USD SP AF"),

            new KeyValuePair<string, string>("ED402D802C404B", "Sigma 18-200mm F3.5-6.3 DC OS HSM"),
            new KeyValuePair<string, string>("EE485C8024244B", "Sigma 70-200mm F2.8 EX APO DG Macro HSM II"),
            new KeyValuePair<string, string>("F0381F37343C4B", "Sigma 12-24mm F4.5-5.6 EX DG Aspherical HSM"),
            new KeyValuePair<string, string>("F03F2D8A2C40DF", "Tamron 18-270mm F/3.5-6.3 Di II VC PZD AF"),
            new KeyValuePair<string, string>("F144A0A034344B", "Sigma 500mm F4.5 EX DG APO HSM"),

            new KeyValuePair<string, string>("F1475C8E303CDF", "Tamron 70-300mm F4-5.6 Di VC USD SP"),
            new KeyValuePair<string, string>("F348688E30304B", "Sigma 100-300mm F4 EX DG APO HSM"),
            new KeyValuePair<string, string>("F3542B50242484", "Tamron 17-50mm F/2.8 XR Di II VC LD Aspherical [IF] SP AF"),
            
            new KeyValuePair<string, string>("F4545656181884", "Tamron 60mm F2 Di II 1:1 Macro SP AF"),
            
            new KeyValuePair<string, string>("F5402C8A2C4040", "Tamron 18-270mm F/3.5-6.3 Di II VC LD Aspherical [IF] AF"),
            new KeyValuePair<string, string>("F548767624244B", "Sigma 150mm F2.8 EX DG HSM APO Macro"),
            
            new KeyValuePair<string, string>("F63F18372C3484", "Tamron 10-24mm F/3.5-4.5 Di II LD Aspherical [IF] SP AF"),
            new KeyValuePair<string, string>("F63F18372C34DF", "Tamron 10-24mm F/3.5-4.5 Di II LD Aspherical [IF] SP AF"),

            new KeyValuePair<string, string>("F6482D5024244B", "Sigma 18-50mm F2.8 EX DC Macro"),
            
            new KeyValuePair<string, string>("F7535C80242440", "Tamron 70-200mm F/2.8 Di LD [IF] Macro SP AF"),
            new KeyValuePair<string, string>("F7535C80242484", "Tamron 70-200mm F/2.8 Di LD [IF] Macro SP AF"),
            
            new KeyValuePair<string, string>("F8543E3E0C0C4B", "Sigma 30mm F1.4 EX DC HSM"),
            new KeyValuePair<string, string>("F85464642424DF", "Tamron 90mm F/2.8 Di 1:1 Macro SP AF"),
            new KeyValuePair<string, string>("F8556464242484", "Tamron 90mm F/2.8 Di 1:1 Macro SP AF"),
            new KeyValuePair<string, string>("F93C1931303C4B", "Sigma 10-20mm F4-5.6 EX DC HSM"),
            new KeyValuePair<string, string>("F9403C8E2C4040", "Tamron 28-300mm F/3.5-6.3 XR Di VC LD Aspherical [IF] AF"),
            new KeyValuePair<string, string>("FA543C5E242484", "Tamron 28-75mm F/2.8 XR Di LD Aspherical [IF] SP AF"),
            new KeyValuePair<string, string>("FA543C5E2424DF", "Tamron 28-75mm F/2.8 XR Di LD Aspherical [IF] SP AF"),
            new KeyValuePair<string, string>("FA546E8E24244B", "Sigma 120-300mm F2.8 EX DG OS APO HSM"),
            new KeyValuePair<string, string>("FB542B50242484", "Tamron 17-50mm F/2.8 XR Di II LD Aspherical SP AF [IF]"),
            
            new KeyValuePair<string, string>("FB548E8E24244B", "Sigma 300mm F2.8 EX DG APO HSM"),
            new KeyValuePair<string, string>("FC402D802C40DF", "Tamron AF 18-200mm f/3.5-6.3 XR Di II LD Aspherical (IF) Macro (A14NII)"),

            new KeyValuePair<string, string>("FD47507624244B", "Sigma 50-150mm F2.8 II EX APO DC HSM"),

            new KeyValuePair<string, string>("FE47000024244B", "Sigma 4.5mm F2.8 EX DC Circular Fisheye HSM"),
            
            new KeyValuePair<string, string>("FE48375C2424DF", "Tamron SP 24-70mm f/2.8 Di VC USD (A007)"),
            new KeyValuePair<string, string>("FE535C80242484", "Tamron 70-200mm F/2.8 Di LD [IF] Macro SP AF"),
            new KeyValuePair<string, string>("FE545C802424DF", "Tamron SP 70-200mm f/2.8 Di VC USD (A009)"),
            new KeyValuePair<string, string>("FE5464642424DF", "Tamron SP 90mm f/2.8 Di VC USD Macro 1:1 (F004)"),

            new KeyValuePair<string, string>("FF402D802C404B", "Sigma 18-200mm F3.5-6.3 DC")
        };
    }
}
