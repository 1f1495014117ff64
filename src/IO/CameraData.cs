/*
 * Turns a camera-data TIFF directory entry into a readable text dump of its custom settings.
 * CameraDataProc reads the first four bytes as an ASCII version and picks a parser class from that
 * version and the total byte length. It then appends that parser's ToDump text, or an
 * "Unimplemented" notice when no layout matches. Each parser constructor wraps the bytes in a
 * TiffStream, reads a fixed sequence of single bytes and arrays into private fields, and sets
 * Valid only when the stream ends at the exact expected position. Protected properties then slice
 * bit fields out of those stored bytes and cast them to per-layout enums, whose StringValue
 * attributes or member names become the printed values.
 */
using System;
using System.IO;

namespace ValteTra.IO {
	using Byte=System.Byte;

	/// <summary>
	/// Holds only the static entry point and the nested parser classes; each call to CameraDataProc
	/// builds its own parser and output string, so nothing carries over between entries.
	/// </summary>
	public class CameraData : FileElement {

		/// <summary>
		/// Builds the full text for one entry: a version header plus the parser dump, or an
		/// unimplemented notice, then an extra tab-separated diagnostics row when the Development
		/// feature is on. vObject is not read here. Array_Byte must hold at least four bytes,
		/// because Encoding.ASCII.GetChars(bytes, 0, 4) throws ArgumentOutOfRangeException on a
		/// shorter array.
		/// </summary>
		public static string CameraDataProc(ref TiffDirectoryEntry rTiffDirectoryEntry, Object vObject){

			string theOutput = "";			
			// The version check and every parser work on this same array. Each parser reads it
			// from offset zero, so it sees the four version bytes again as its own first field.
			byte[] theBytes = rTiffDirectoryEntry.Array_Byte;

			// ASCII decoding yields one char per byte, so theZVersion is always exactly four chars
			// long and both Substring calls below stay in range.
			string theZVersion = new string(System.Text.Encoding.ASCII.GetChars(theBytes,0,4));

			// Splits the version after two chars and shows any NUL char as a visible backslash and
			// zero. Example: bytes "0210" give "v02.10", and bytes '0','2','1',0 give "v02.1\0".
			string theVersion = "v" + ( theZVersion.Substring(0,2) + "." + theZVersion.Substring(2) ).Replace("\0","\\0");

			// Stays null for any version or length without a parser, which sends the output to the
			// unimplemented branch below.
			CameraDataStruct theCameraDataStruct = null;
			// The switch compares the raw four chars, so a version that contains NUL or any
			// unlisted text matches no case and ends in the unimplemented text.
			switch(theZVersion){
				// "0103" is listed but creates no parser, so it produces the same unimplemented
				// text as any unlisted version.
				case "0103":
					break;

				// "0207" is only parsed when the whole entry is exactly 784 bytes long; any other
				// length leaves the struct null.
				case "0207":
					if(theBytes.Length==784)
						theCameraDataStruct=new CameraDataStruct_0207(theBytes);
					break;
				// "0210" has two known lengths, and the length alone picks between the v103 and
				// v110 parsers, whose setting bytes sit 12 bytes apart. A third length stays
				// unimplemented.
				case "0210":
					if(theBytes.Length==5291)
						theCameraDataStruct=new CameraDataStruct_0210v103(theBytes);
					else if(theBytes.Length==5303)
						theCameraDataStruct=new CameraDataStruct_0210v110(theBytes);
					break;
			}

			// Neither Valid nor LastError of the parser is consulted here, so a parser whose reads
			// stopped early or ended at another position is still dumped with whatever fields it
			// had filled by then.
			if(theCameraDataStruct != null){
				// The header is the formatted version, for example "v02.10", followed by CRLF; the
				// dump text comes directly after it.
				theOutput += theVersion + "\r\n";
				// ToDump is virtual, so the layout's override runs here; the base version would
				// only be used by a layout that does not override it.
				theOutput += theCameraDataStruct.ToDump();
			} else {
				// No CRLF is added after this notice; the "_Versions" diagnostics row brings its
				// own leading CRLF when the Development feature is on.
				theOutput += "Unimplemented CameraData " + theVersion;
			}


			// Detailed output for getting to know different versions
			if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Development)){

				// Each diagnostic value is prefixed with a tab, so the row splits into model,
				// software, entry name, version and byte length columns, for example ending in
				// "\tv02.10\tL5291".
				theOutput += "\r\n_Versions";
				theOutput += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
				theOutput += "\t" + ImageProperties.Get(ImageProperties.Property.Software);
				theOutput += "\t" + rTiffDirectoryEntry.Info.Name;
				// Rebuilt with the same formula as theVersion, with a tab placed before the "v".
				theOutput += "\tv" + ( theZVersion.Substring(0,2) + "." + theZVersion.Substring(2) ).Replace("\0","\\0");
				// Length of the whole entry array, the same value the switch compared against 784,
				// 5291 and 5303.
				theOutput += "\tL" + rTiffDirectoryEntry.Array_Byte.Length;
			}
			return theOutput;
		}

		/// <summary>
		/// Base for all layouts: owns the four version bytes that every constructor reads first,
		/// and supplies the two flash-level formatters used by the commander-mode output of every
		/// override.
		/// </summary>
		protected class CameraDataStruct : FileElement {
			/// <summary>
			/// Each constructor reads into this array first, and the end-position checks count four
			/// bytes for it; a different size would shift every later field.
			/// </summary>
			protected byte[] _Version = new byte[4];
			/// <summary>
			/// Decodes the stored bytes as ASCII on each call. The constructors pass this to
			/// Flash.FlashStruct.Create, so it is only meaningful after _Version has been read.
			/// </summary>
			public string Version { get { return new string(System.Text.Encoding.ASCII.GetChars(_Version)); } }

			/// <summary>
			/// Formats a 5-bit TTL compensation code as (code - 9) / 3 with one decimal, using the
			/// current culture's decimal separator. Examples: 9 gives 0.0, 12 gives 1.0, 0 gives
			/// -3.0, and 31, the largest 5-bit value, gives 7.3.
			/// </summary>
			protected static string EmitFlashComp(int vComp){
				string theOutput="";

				// The cast to double happens before the division, so a code of 10 yields 0.3
				// rather than the 0 an integer division would give.
				theOutput += ( ((double)(vComp-9))/3).ToString("F1");

				return theOutput;
			}

			/// <summary>
			/// Formats a manual output exponent n as the fraction 1/(2^n). Every caller here passes
			/// a 3-bit field, so n runs from 0 to 7 and output ranges from "1/1" to "1/128"; n = 3
			/// gives "1/8".
			/// </summary>
			protected static string EmitFlashOutput(int vOutput){
				string theOutput="";

				// The int shift stays positive for n up to 30, well above the 0 to 7 this receives
				// from the dumps.
				theOutput += "1/" + (1 << vOutput).ToString();

				return theOutput;
			}

			/// <summary>
			/// Fallback dump for a layout without an override: it returns "UNIMPLEMENTED" only when
			/// the Metadata feature is on and an empty string otherwise, so the caller would print
			/// just the version header.
			/// </summary>
			public virtual string ToDump(){
				string theOutput="";

				if(Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
					theOutput += "UNIMPLEMENTED";

				return theOutput;
			}
		}

		/// <summary>
		/// Parser for the 784-byte "0207" layout. It consumes 266 bytes: 4 version bytes, the flash
		/// block, 211 skipped bytes and 24 single setting bytes; the rest of the buffer is not
		/// read.
		/// </summary>
		private class CameraDataStruct_0207 : CameraDataStruct {
			/// <summary>
			/// Created from the stream right after the version bytes; how many bytes it consumes
			/// decides where every later field lands.
			/// </summary>
			private Flash.FlashStruct _FlashStruct;
			/// <summary>
			/// Read and kept but never decoded; its size of 211, together with the flash block,
			/// places the first setting byte, so resizing it moves every later field.
			/// </summary>
			private Byte[] _U001F = new Byte[211];
			// A Group Begin
			private Byte _A00F2;
			/// <summary>
			/// In C# the shift binds tighter than the mask, so each getter is (byte &gt;&gt; shift)
			/// &amp; mask. _A00F2 maps from low to high as a6 bit 0, a5 bits 1-2, a4_1 bit 3, a3
			/// bit 4, a2 bit 5 and a1 bits 6-7, which uses all eight bits.
			/// </summary>
			protected a6Enum a6 { get { return (a6Enum)(_A00F2>>0 & 1); } }
			protected a5Enum a5 { get { return (a5Enum)(_A00F2>>1 & 3); } }
			protected a4_1Enum a4_1 { get { return (a4_1Enum)(_A00F2>>3 & 1); } }
			protected a3Enum a3 { get { return (a3Enum)(_A00F2>>4 & 1); } }
			protected a2Enum a2 { get { return (a2Enum)(_A00F2>>5 & 1); } }
			/// <summary>
			/// Two bits allow 0 to 3, but a1Enum names only 0 to 2; a byte of 0xC0 gives a1 = 3, an
			/// enum value with no named member, and how that prints is up to
			/// Utility.EnumGetStringValue.
			/// </summary>
			protected a1Enum a1 { get { return (a1Enum)(_A00F2>>6 & 3); } }
			private Byte _A00F3;
			/// <summary>
			/// _A00F3 packs a8 in bit 0, a4_2 in bit 1, a10 in bits 2-4, a9 in bit 5 and a7 in bits
			/// 6-7.
			/// </summary>
			protected a8Enum a8 { get { return (a8Enum)(_A00F3>>0 & 1); } }
			protected a4_2Enum a4_2 { get { return (a4_2Enum)(_A00F3>>1 & 1); } }
			/// <summary>
			/// Three bits give 0 to 7, but a10Enum names only 0 to 4, so raw codes 5 to 7 reach the
			/// dump as unnamed enum values.
			/// </summary>
			protected a10Enum a10 { get { return (a10Enum)(_A00F3>>2 & 7); } }
			protected a9Enum a9 { get { return (a9Enum)(_A00F3>>5 & 1); } }
			protected a7Enum a7 { get { return (a7Enum)(_A00F3>>6 & 3); } }
			//A Group End
			//B Group Begin
			private Byte _B00F4;
			/// <summary>
			/// _B00F4 holds four 2-bit fields, b5 in the lowest pair through b2 in the highest;
			/// none of their enums names the value 3.
			/// </summary>
			protected b5Enum b5 { get { return (b5Enum)(_B00F4>>0 & 3); } }
			protected b4Enum b4 { get { return (b4Enum)(_B00F4>>2 & 3); } }
			protected b3Enum b3 { get { return (b3Enum)(_B00F4>>4 & 3); } }
			protected b2Enum b2 { get { return (b2Enum)(_B00F4>>6 & 3); } }
			private Byte _B00F5;
			/// <summary>
			/// _B00F5 leaves bits 0-1 unread; b1_2 uses bits 2-3, b1_1 bit 4, and b6 bits 5-7,
			/// where b6Enum names only 0 to 4.
			/// </summary>
			protected b1_2Enum b1_2 { get { return (b1_2Enum)(_B00F5>>2 & 3); } }
			protected b1_1Enum b1_1 { get { return (b1_1Enum)(_B00F5>>4 & 1); } }
			protected b6Enum b6 { get { return (b6Enum)(_B00F5>>5 & 7); } }
			private Byte _B00F6;
			/// <summary>
			/// Only the low nibble of _B00F6 is decoded, giving 0 to 15; b1_3Enum names 0 to 13, so
			/// 14 and 15 are unnamed.
			/// </summary>
			protected b1_3Enum b1_3 { get { return (b1_3Enum)(_B00F6>>0 & 15); } }
			private Byte _B00F7;
			/// <summary>
			/// Each of the three fine-tune bytes is passed whole to Flash.DecodeComp and the sign
			/// of the result is flipped; the dump prints b7_1, b7_2 and b7_3 as matrix,
			/// center-weighted and spot, in byte order.
			/// </summary>
			protected double b7_1 { get { return (double)-Flash.DecodeComp(_B00F7); } }
			private Byte _B00F8;
			protected double b7_2 { get { return (double)-Flash.DecodeComp(_B00F8); } }
			private Byte _B00F9;
			protected double b7_3 { get { return (double)-Flash.DecodeComp(_B00F9); } }
			//B Group End
			//C Group Begin
			private Byte _C00FA;
			/// <summary>
			/// The low nibble of _C00FA is never decoded; c2 takes bits 4-6 and c1 the top bit.
			/// c2Enum has no member for 2, and none above 4, so those codes print unnamed.
			/// </summary>
			protected c2Enum c2 { get { return (c2Enum)(_C00FA>>4 & 7); } }
			protected c1Enum c1 { get { return (c1Enum)(_C00FA>>7 & 1); } }
			private Byte _C00FB;
			/// <summary>
			/// _C00FB packs c5 in bits 0-2, c4 in bits 3-4 and c3 in bits 5-7.
			/// </summary>
			protected c5Enum c5 { get { return (c5Enum)(_C00FB>>0 & 7); } }
			protected c4Enum c4 { get { return (c4Enum)(_C00FB>>3 & 3); } }
			protected c3Enum c3 { get { return (c3Enum)(_C00FB>>5 & 7); } }
			//C Group End
			//D Group Begin
			private Byte _D00FC;
			/// <summary>
			/// Bit 0 of _D00FC is unread; d7, d6, d5, d3 and d2 take one bit each from bit 1 up to
			/// bit 5, and d1 the top two bits. d1Enum skips 2, so that code is unnamed.
			/// </summary>
			protected d7Enum d7 { get { return (d7Enum)(_D00FC>>1 & 1); } }
			protected d6Enum d6 { get { return (d6Enum)(_D00FC>>2 & 1); } }
			protected d5Enum d5 { get { return (d5Enum)(_D00FC>>3 & 1); } }
			protected d3Enum d3 { get { return (d3Enum)(_D00FC>>4 & 1); } }
			protected d2Enum d2 { get { return (d2Enum)(_D00FC>>5 & 1); } }
			protected d1Enum d1 { get { return (d1Enum)(_D00FC>>6 & 3); } }
			private Byte _D00FD;
			/// <summary>
			/// Only the top four bits of _D00FD are decoded: d8 in bits 4-5 and d4 in bits 6-7.
			/// </summary>
			protected d8Enum d8 { get { return (d8Enum)(_D00FD>>4 & 3); } }
			protected d4Enum d4 { get { return (d4Enum)(_D00FD>>6 & 3); } }
			//D Group End
			//E Group Begin
			private Byte _E00FE;
			/// <summary>
			/// Kept as a plain int because the dump turns it into a power-of-two fraction rather
			/// than an enum name; the low nibble spans 0 to 15.
			/// </summary>
			protected int e3_2 { get { return _E00FE & 15; } }
			/// <summary>
			/// e3_1 sits in bits 4-5 and e4 in bit 6; bit 7 of _E00FE is unread.
			/// </summary>
			protected e3_1Enum e3_1 { get { return (e3_1Enum)(_E00FE>>4 & 3); } }
			protected e4Enum e4 { get { return (e4Enum)(_E00FE>>6 & 1); } }
			private Byte _E00FF;
			/// <summary>
			/// e3_4Enum starts at 1, so a low nibble of 0 or 15 has no named member.
			/// </summary>
			protected e3_4Enum e3_4 { get { return (e3_4Enum)(_E00FF>>0 & 15); } }
			/// <summary>
			/// The high nibble of _E00FF stays raw for the repeating-flash output, which adds 2
			/// before shifting.
			/// </summary>
			protected int e3_3 { get { return _E00FF>>4 & 15; } }
			private Byte _E0100;
			/// <summary>
			/// Only the high nibble of _E0100 is decoded; e3_5Enum names 0 to 14, so 15 is unnamed.
			/// </summary>
			protected e3_5Enum e3_5 { get { return (e3_5Enum)(_E0100>>4 & 15); } }
			private Byte _E0101;
			/// <summary>
			/// _E0101 carries the four commander-mode selectors, two bits each from low to high:
			/// channel, group B, group A, built-in. e3_6Enum names only 0 to 2, so a built-in code
			/// of 3 prints unnamed and gets no level suffix in the dump.
			/// </summary>
			protected e3_9Enum e3_9 { get { return (e3_9Enum)(_E0101>>0 & 3); } }
			protected e3_8Enum e3_8 { get { return (e3_8Enum)(_E0101>>2 & 3); } }
			protected e3_7Enum e3_7 { get { return (e3_7Enum)(_E0101>>4 & 3); } }
			protected e3_6Enum e3_6 { get { return (e3_6Enum)(_E0101>>6 & 3); } }
			private Byte _E0102;
			/// <summary>
			/// Each of _E0102, _E0103 and _E0104 splits into a 5-bit TTL compensation code in bits
			/// 0-4 and a 3-bit manual output exponent in bits 5-7, for built-in, group A and group
			/// B respectively. Example: 0x4C gives the exponent 2 and the code 12.
			/// </summary>
			protected int e3_11 { get { return _E0102 & 31; } }
			protected int e3_10 { get { return (_E0102>>5 & 7); } }
			private Byte _E0103;
			protected int e3_13 { get { return _E0103 & 31; } }
			protected int e3_12 { get { return (_E0103>>5 & 7); } }
			private Byte _E0104;
			protected int e3_15 { get { return _E0104 & 31; } }
			protected int e3_14 { get { return (_E0104>>5 & 7); } }
			private Byte _E0105;
			/// <summary>
			/// Bit 0 of _E0105 is unread; e2 takes bits 1-4 and e1 bits 5-7, which exactly covers
			/// e1Enum's eight named values. e2 can read up to 15 while e2Enum names 0 to 11.
			/// </summary>
			protected e2Enum e2 { get { return (e2Enum)(_E0105>>1 & 15); } }
			protected e1Enum e1 { get { return (e1Enum)(_E0105>>5 & 7); } }
			private Byte _E0106;
			/// <summary>
			/// _E0106 leaves bits 0-1 unread; e8 is bit 2, e7 bit 3, e6 bits 4-5 and e5 bits 6-7.
			/// </summary>
			protected e8Enum e8 { get { return (e8Enum)(_E0106>>2 & 1); } }
			protected e7Enum e7 { get { return (e7Enum)(_E0106>>3 & 1); } }
			protected e6Enum e6 { get { return (e6Enum)(_E0106>>4 & 3); } }
			protected e5Enum e5 { get { return (e5Enum)(_E0106>>6 & 3); } }
			//E Group End
			//F Group Begin
			private Byte _F0107;
			/// <summary>
			/// _F0107 holds four 2-bit fields from low to high: f2, f1_3, f1_2, f1_1. None of their
			/// enums names the code 3.
			/// </summary>
			protected f2Enum f2 { get { return (f2Enum)(_F0107>>0 & 3); } }
			protected f1_3Enum f1_3 { get { return (f1_3Enum)(_F0107>>2 & 3); } }
			protected f1_2Enum f1_2 { get { return (f1_2Enum)(_F0107>>4 & 3); } }
			protected f1_1Enum f1_1 { get { return (f1_1Enum)(_F0107>>6 & 3); } }
			private Byte _F0108;
			/// <summary>
			/// Bits 0-2 of _F0108 are unread; f4 takes bits 3-6, giving 0 to 15 with names only for
			/// 0 to 9, and f3 the top bit.
			/// </summary>
			protected f4Enum f4 { get { return (f4Enum)(_F0108>>3 & 15); } }
			protected f3Enum f3 { get { return (f3Enum)(_F0108>>7 & 1); } }
			private Byte _F0109;
			/// <summary>
			/// _F0109 holds single-bit flags: f7 bit 0, f6 bit 1, then f5_4 through f5_1 in bits 4
			/// to 7; bits 2-3 are not decoded.
			/// </summary>
			protected f7Enum f7 { get { return (f7Enum)(_F0109>>0 & 1); } }
			protected f6Enum f6 { get { return (f6Enum)(_F0109>>1 & 1); } }
			protected f5_4Enum f5_4 { get { return (f5_4Enum)(_F0109>>4 & 1); } }
			protected f5_3Enum f5_3 { get { return (f5_3Enum)(_F0109>>5 & 1); } }
			protected f5_2Enum f5_2 { get { return (f5_2Enum)(_F0109>>6 & 1); } }
			protected f5_1Enum f5_1 { get { return (f5_1Enum)(_F0109>>7 & 1); } }
			//F Group End
			private bool _valid;
			/// <summary>
			/// True only when the constructor finished every read and the stream stood exactly at
			/// byte 266; a failed read skips the assignment, so the flag stays false.
			/// </summary>
			public bool Valid { get { return _valid; } }

			/// <summary>
			/// Reads the fields strictly in declaration order, one TiffStream.Read per field. Each
			/// result goes into LastError, and a non-null value breaks out, skipping all later
			/// reads and the position check. Reordering or dropping a read shifts every later field
			/// by its size.
			/// </summary>
			public CameraDataStruct_0207(byte[] byteBuffer){
				// The MemoryStream starts at position 0, so reading begins with the version bytes
				// rather than after them.
				System.IO.Stream theStream = new System.IO.MemoryStream(byteBuffer);
				// The final check reads theStream.Position, so it counts on theTS consuming bytes
				// from this same stream object.
				TiffStream theTS = new TiffStream(ref theStream);

				// The do/while(false) body runs once; break leaves it at the first error, with the
				// remaining fields left at their default zero.
				do {
					// _Version must be read first because Version, passed to Create on the next
					// statement, decodes it; swapping these steps would hand Create four zero
					// bytes.
					if((LastError = theTS.Read(ref _Version)) != null) break;

					// Receives the stream just past the version bytes. This call is not wrapped in
					// a LastError check, so a wrong block size only shows up through the final
					// position check.
					_FlashStruct = Flash.FlashStruct.Create(ref theTS,Version);

					// For the check to pass, the flash block must end at byte 31: the 211 skipped
					// bytes plus the 24 setting bytes read below total 235, and 31 + 235 = 266.
					if((LastError = theTS.Read(ref _U001F)) != null) break;

					//A Group Begin
					if((LastError = theTS.Read(ref _A00F2)) != null) break;
					if((LastError = theTS.Read(ref _A00F3)) != null) break;
					//A Group End
					//B Group Begin
					if((LastError = theTS.Read(ref _B00F4)) != null) break;
					if((LastError = theTS.Read(ref _B00F5)) != null) break;
					// The B run is six consecutive bytes; the last three are the whole-byte
					// fine-tune values.
					if((LastError = theTS.Read(ref _B00F6)) != null) break;
					if((LastError = theTS.Read(ref _B00F7)) != null) break;
					if((LastError = theTS.Read(ref _B00F8)) != null) break;
					if((LastError = theTS.Read(ref _B00F9)) != null) break;
					//B Group End
					//C Group Begin
					if((LastError = theTS.Read(ref _C00FA)) != null) break;
					if((LastError = theTS.Read(ref _C00FB)) != null) break;
					//C Group End
					//D Group Begin
					if((LastError = theTS.Read(ref _D00FC)) != null) break;
					if((LastError = theTS.Read(ref _D00FD)) != null) break;
					//D Group End
					//E Group Begin
					if((LastError = theTS.Read(ref _E00FE)) != null) break;
					if((LastError = theTS.Read(ref _E00FF)) != null) break;
					if((LastError = theTS.Read(ref _E0100)) != null) break;
					// _E0101 holds the four commander selectors, and the three bytes after it hold
					// their paired levels in built-in, group A, group B order.
					if((LastError = theTS.Read(ref _E0101)) != null) break;
					if((LastError = theTS.Read(ref _E0102)) != null) break;
					if((LastError = theTS.Read(ref _E0103)) != null) break;
					if((LastError = theTS.Read(ref _E0104)) != null) break;
					if((LastError = theTS.Read(ref _E0105)) != null) break;
					if((LastError = theTS.Read(ref _E0106)) != null) break;
					//E Group End
					//F Group Begin
					if((LastError = theTS.Read(ref _F0107)) != null) break;
					if((LastError = theTS.Read(ref _F0108)) != null) break;
					if((LastError = theTS.Read(ref _F0109)) != null) break;
					//F Group End

					_valid = (theStream.Position==266);
				} while(false);

				// Runs after both a clean finish and a break. After a break _valid is still false,
				// so the read error stored in LastError is replaced by this length-mismatch error.
				if(!Valid)
					LastError = new FileError("ERROR: Length mismatch for CameraDataStruct_0207");

			}

			/// <summary>
			/// Member numbers equal the raw codes read from the bytes, so renumbering a member
			/// changes what a given byte prints; the StringValue attribute carries display text the
			/// identifier cannot spell.
			/// </summary>
			protected enum a10Enum { [Utility.StringValue("AF-ON+Focus Area")] AF_dash_ON_plus_Focus_Area=0, [Utility.StringValue("AF-ON")] AF_dash_ON=1, [Utility.StringValue("AE/AF-L+Focus Area")] AE_slash_AF_dash_L_plus_Focus_Area=2, [Utility.StringValue("AE/AF-L,Focus Area")] AE_slash_AF_dash_L_comma_Focus_Area=3, [Utility.StringValue("Same as FUNC button")] Same_as_FUNC_button=4 }
			protected enum a1Enum { FPS_Rate=0, [Utility.StringValue("FPS Rate+AF")] FPS_Rate_plus_AF=1, Focus=2 } // Values greater than 2 are "Unused"
			protected enum a2Enum { Focus=0, release=1 } // Values greater than 1 are "Unused"
			protected enum a3Enum { Normal_Frame=0, Wide_Frame=1 }
			protected enum a4_1Enum { Pattern_1=0, Pattern_2=1 }
			protected enum a4_2Enum { Center_Area=0, Closest_Subject=1 }
			protected enum a5Enum { Long=0, Normal=1, Short=2, Off=3 }
			/// <summary>
			/// No explicit numbers here, so the members get 0 and 1 in order, matching the single
			/// bit a6 reads.
			/// </summary>
			protected enum a6Enum { [Utility.StringValue("Shutter/AF-ON")] Shutter_slash_AF_dash_ON, [Utility.StringValue("AF-ON Only")] AF_dash_ON_Only }
			protected enum a7Enum { Auto=0, Off=1, On=2 } // Values greater than 2 are "Unused"
			protected enum a8Enum { No_Wrap=0, Wrap=1 }
			protected enum a9Enum { On=0, Off=1 }
			protected enum b1_1Enum { Off=0, On=1 }
			protected enum b1_2Enum { _200=0, _400=1, _800=2, _1600=3 } // 4 ISO values require 2 bits
			protected enum b1_3Enum { [Utility.StringValue("1/250s")] _1_slash_250s=0, [Utility.StringValue("1/200s")] _1_slash_200s=1, [Utility.StringValue("1/160s")] _1_slash_160s=2, [Utility.StringValue("1/125s")] _1_slash_125s=3, [Utility.StringValue("1/100s")] _1_slash_100s=4, [Utility.StringValue("1/80s")] _1_slash_80s=5, [Utility.StringValue("1/60s")] _1_slash_60s=6, [Utility.StringValue("1/40s")] _1_slash_40s=7, [Utility.StringValue("1/30s")] _1_slash_30s=8, [Utility.StringValue("1/15s")] _1_slash_15s=9, [Utility.StringValue("1/8s")] _1_slash_8s=10, [Utility.StringValue("1/4s")] _1_slash_4s=11, [Utility.StringValue("1/2s")] _1_slash_2s=12, _1s=13 }
			protected enum b2Enum { [Utility.StringValue("1/3 step")] _1_slash_3_step=0, [Utility.StringValue("1/2 step")] _1_slash_2_step=1, _1_step=2 } // Values greater than 2 are "Unused"
			protected enum b3Enum { [Utility.StringValue("1/3 step")] _1_slash_3_step=0, [Utility.StringValue("1/2 step")] _1_slash_2_step=1, _1_step=2 }
			protected enum b4Enum { [Utility.StringValue("1/3 step")] _1_slash_3_step=0, [Utility.StringValue("1/2 step")] _1_slash_2_step=1, _1_step=2 }
			protected enum b5Enum { Off=0, On=1, [Utility.StringValue("On (Auto Reset)")] On__lparen_Auto_Reset_rparen_=2 } // Values greater than 2 are "Unused"
			protected enum b6Enum { _6mm=0, _8mm=1, _10mm=2, _13mm=3, Average=4 } // "Unused" values greater than 4
			protected enum c1Enum { [Utility.StringValue("AE-L/AF-L Button")] AE_dash_L_slash_AF_dash_L_Button=0, [Utility.StringValue("+Release Button")] _plus_Release_Button=1 }
			protected enum c2Enum { [Utility.StringValue("AE/AF Lock")] AE_slash_AF_Lock=0, AE_Lock_Only=1, [Utility.StringValue("AE Lock Hold/Reset")] AE_Lock_Hold_slash_Reset=3, [Utility.StringValue("AE Lock Hold,AF Lock")] AE_Lock_Hold_comma_AF_Lock=4 } // "Unused" values greater than 4
			protected enum c3Enum { _4s=0, _6s=1, _8s=2, _16s=3, No_Limit=4 } // "Unused" values greater than 4
			protected enum c4Enum { _2s=0, _5s=1, _10s=2, _20s=3 } // "Unused" values greater than 3
			protected enum c5Enum { _10s=0, _20s=1, _1min=2, _5min=3, _10min=4 } // "Unused" values greater than 4
			protected enum d1Enum { High=0, Low=1, Off=3 } // "Unused" values greater than 3
			protected enum d2Enum { Off=0, On=1 }
			protected enum d3Enum { On=0, Off=1 }
			protected enum d4Enum { _4_fps=0, _3_fps=1, _2_fps=2, _1_fps=3 }
			protected enum d5Enum { Off=0, On=1 }
			protected enum d6Enum { Off=0, On=1 }
			protected enum d7Enum { Off=0, On=1 }
			protected enum d8Enum { LR6=0, HR6=1, FR6=2, ZR6=3 }
			protected enum e1Enum { [Utility.StringValue("1/250s (Auto FP)")] _1_slash_250s__lparen_Auto_FP_rparen_=0, [Utility.StringValue("1/250s")] _1_slash_250s=1, [Utility.StringValue("1/200s")] _1_slash_200s=2, [Utility.StringValue("1/160s")] _1_slash_160s=3, [Utility.StringValue("1/125s")] _1_slash_125s=4, [Utility.StringValue("1/100s")] _1_slash_100s=5, [Utility.StringValue("1/80s")] _1_slash_80s=6, [Utility.StringValue("1/60s")] _1_slash_60s=7 }
			protected enum e2Enum { [Utility.StringValue("1/60s")] _1_slash_60s=0, [Utility.StringValue("1/30s")] _1_slash_30s=1, [Utility.StringValue("1/15s")] _1_slash_15s=2, [Utility.StringValue("1/8s")] _1_slash_8s=3, [Utility.StringValue("1/4s")] _1_slash_4s=4, [Utility.StringValue("1/2s")] _1_slash_2s=5, _1s=6, _2s=7, _4s=8, _8s=9, _15s=10, _30s=11 } // "Unused" values greater than 11
			protected enum e3_1Enum { TTL=0, M=1, RPT=2, C=3 } // NOT Commander mode
			/// <summary>
			/// Counts climb one per code up to 10 at code 9, then jump by five; code 0 is left
			/// without a member.
			/// </summary>
			protected enum e3_4Enum { _2=1, _3=2, _4=3, _5=4, _6=5, _7=6, _8=7, _9=8, _10=9, _15=10, _20=11, _25=12, _30=13, _35=14 }
			protected enum e3_5Enum { _1=0, _2=1, _3=2, _4=3, _5=4, _6=5, _7=6, _8=7, _9=8, _10=9, _15=10, _20=11, _30=12, _40=13, _50=14 }
			protected enum e3_6Enum { TTL=0, M=1, [Utility.StringValue("--")] _dash__dash_=2 }
			protected enum e3_7Enum { TTL=0, AA=1, M=2, [Utility.StringValue("--")] _dash__dash_=3 }
			protected enum e3_8Enum { TTL=0, AA=1, M=2, [Utility.StringValue("--")] _dash__dash_=3 }
			protected enum e3_9Enum { _1=0, _2=1, _3=2 }
			protected enum e4Enum { On=0, Off=1 }
			protected enum e5Enum { [Utility.StringValue("AE & Flash")] AE__amp__Flash=0, AE_Only=1, Flash_Only=2, WB=3 }
			protected enum e6Enum { [Utility.StringValue("Flash/Speed")] Flash_slash_Speed=0, [Utility.StringValue("Flash/Speed/Aperture")] Flash_slash_Speed_slash_Aperture=1, [Utility.StringValue("Flash/Aperture")] Flash_slash_Aperture=2, Flash=3 }
			protected enum e7Enum { [Utility.StringValue("MTR>Under>Over")] MTR_gt_Under_gt_Over=0, [Utility.StringValue("Under>MTR>Over")] Under_gt_MTR_gt_Over=1 }
			protected enum e8Enum { Manual_Value_Select=0, Preset_Value_Select=1 }
			protected enum f1_1Enum { Center_AF_Area=0, Illuminate_AF_Area=1, Unused=2 } // "Unused" values greater than 2
			protected enum f1_2Enum { [Utility.StringValue("Thumbnail On/Off")] Thumbnail_On_slash_Off=0, [Utility.StringValue("Histogram On/Off")] Histogram_On_slash_Off=1, [Utility.StringValue("Zoom On/Off")] Zoom_On_slash_Off=2 }
			protected enum f1_3Enum { High=0, Medium=1, Low=2 } // "Unused" values greater than 2
			protected enum f2Enum { Do_Nothing=0, [Utility.StringValue("Reset Mtr-Off Delay")] Reset_Mtr_dash_Off_Delay=1, Initiate_Autofocus=2 } // "Unused" values greater than 2
			protected enum f3Enum { Off=0, On=1 }
			protected enum f4Enum { FV_Lock=0, FV_Lock_slash_Lens_Data=1, _1_Step_Spd_slash_Aperture=2, Same_as_AE_dash_L_slash_AF_dash_L=3, Flash_Off=4, Bracket_Burst=5, Matrix_Metering=6, Center_dash_Weighted=7, Spot_Metering=8, Focus_Area_Frame=9 } // "Unused" values greater than 9
			protected enum f5_1Enum { Normal=0, Reverse=1 }
			protected enum f5_2Enum { Off=0, On=1 }
			protected enum f5_3Enum { Sub_dash_command_Dial=0, Aperture_Ring=1 }
			protected enum f5_4Enum { Off=0, On=1 }
			protected enum f6Enum { Default=0, Hold=1 }
			protected enum f7Enum { Release_Locked=0, Enable_Release=1 }

			/// <summary>
			/// Concatenates one CRLF-terminated entry per setting, starting with the flash block's
			/// own dump text; the order follows the setting labels, not the byte order of the
			/// fields.
			/// </summary>
			public override string ToDump(){
				string theOutput="";

				theOutput += _FlashStruct.ToDump();
				// Each enum goes through Utility.EnumGetStringValue, and an unnamed raw code
				// reaches that helper unchanged.
				theOutput += " a1: AF-C Mode Priority = " + Utility.EnumGetStringValue(a1) + "\r\n";
				theOutput += " a2: AF-S Mode Priority = " + Utility.EnumGetStringValue(a2) + "\r\n";
				theOutput += " a3: Focus Area Frame = " + Utility.EnumGetStringValue(a3) + "\r\n";
				// Joins two bits from different bytes into one entry: a4_1 from _A00F2 and a4_2
				// from _A00F3.
				theOutput += " a4: Group Dynamic AF = " + Utility.EnumGetStringValue(a4_1) + " with " + Utility.EnumGetStringValue(a4_2) + "\r\n";
				theOutput += " a5: Lock-On = " + Utility.EnumGetStringValue(a5) + "\r\n";
				theOutput += " a6: AF Activation = " + Utility.EnumGetStringValue(a6) + "\r\n";
				theOutput += " a7: AF Area Illumination = " + Utility.EnumGetStringValue(a7) + "\r\n";
				theOutput += " a8: Focus Area = " + Utility.EnumGetStringValue(a8) + "\r\n";
				theOutput += " a9: AF Assist = " + Utility.EnumGetStringValue(a9) + "\r\n";
				theOutput += " a10: AF-ON Button for MB-D200 Battery Pack = " + Utility.EnumGetStringValue(a10) + "\r\n";
				// The three b1 entries come from two bytes: b1_1 and b1_2 from _B00F5, and b1_3
				// from the low nibble of _B00F6.
				theOutput += " b1: ISO Sensitivity Auto Control = " + Utility.EnumGetStringValue(b1_1) + "\r\n";
				theOutput += " b1: ISO Sensitivity Auto Control: Max. Sensitivity = " + Utility.EnumGetStringValue(b1_2) + "\r\n";
				theOutput += " b1: ISO Sensitivity Auto Control: Min. Shutter Speed = " + Utility.EnumGetStringValue(b1_3) + "\r\n";
				theOutput += " b2: ISO Sensitivity Step Value = " + Utility.EnumGetStringValue(b2) + "\r\n";
				theOutput += " b3: EV Steps for Exposure Control = " + Utility.EnumGetStringValue(b3) + "\r\n";
				theOutput += " b4: Steps for Exposure Comp and Fine Tuning = " + Utility.EnumGetStringValue(b4) + "\r\n";
				theOutput += " b5: Easy Exposure Compensation = " + Utility.EnumGetStringValue(b5) + "\r\n";
				theOutput += " b6: Center-Weighted Area = " + Utility.EnumGetStringValue(b6) + "\r\n";
				// The fine-tune values are doubles, printed with one decimal in the current
				// culture.
				theOutput += " b7: Fine Tune Optimal Exposure: Matrix Metering = " + b7_1.ToString("F1") + "\r\n";
				theOutput += " b7: Fine Tune Optimal Exposure: Center-Weighted = " + b7_2.ToString("F1") + "\r\n";
				theOutput += " b7: Fine Tune Optimal Exposure: Spot Metering = " + b7_3.ToString("F1") + "\r\n";
				theOutput += " c1: AE Lock Buttons = " + Utility.EnumGetStringValue(c1) + "\r\n";
				theOutput += " c2: Assignment of AE-L/AF-L Button = " + Utility.EnumGetStringValue(c2) + "\r\n";
				theOutput += " c3: Auto Meter-Off Delay = " + Utility.EnumGetStringValue(c3) + "\r\n";
				theOutput += " c4: Self-Timer Delay = " + Utility.EnumGetStringValue(c4) + "\r\n";
				theOutput += " c5: Monitor-Off Delay = " + Utility.EnumGetStringValue(c5) + "\r\n";
				theOutput += " d1: Beep = " + Utility.EnumGetStringValue(d1) + "\r\n";
				theOutput += " d2: Viewfinder Grid Display = " + Utility.EnumGetStringValue(d2) + "\r\n";
				theOutput += " d3: Viewfinder Warning Display = " + Utility.EnumGetStringValue(d3) + "\r\n";
				theOutput += " d4: CL-Mode Shooting Speed = " + Utility.EnumGetStringValue(d4) + "\r\n";
				theOutput += " d5: Exposure Delay Mode = " + Utility.EnumGetStringValue(d5) + "\r\n";
				theOutput += " d6: File Numbering Sequence = " + Utility.EnumGetStringValue(d6) + "\r\n";
				theOutput += " d7: LCD Illumination = " + Utility.EnumGetStringValue(d7) + "\r\n";
				theOutput += " d8: MB-D200 Battery Type = " + Utility.EnumGetStringValue(d8) + "\r\n";
				theOutput += " e1: Flash Sync Speed Setting = " + Utility.EnumGetStringValue(e1) + "\r\n";
				theOutput += " e2: Slowest Speed When Using Flash = " + Utility.EnumGetStringValue(e2) + "\r\n";
				theOutput += " e3: Built-In Flash Mode = " + Utility.EnumGetStringValue(e3_1) + "\r\n";
				// Prints 1/(2^e3_2) using the full low nibble, so values run from 1/1 to 1/32768;
				// e3_2 = 2 prints "1/4".
				theOutput += " e3: Built-In Flash Mode: Manual Output = 1/" + (1<<e3_2).ToString() + "\r\n";
				// Adds 2 before shifting, so the smallest printable output is 1/4: e3_3 = 0 gives
				// 1/4 and e3_3 = 3 gives 1/32.
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Output = 1/" + (1<<(e3_3+2)).ToString() + "\r\n";
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Times = " + Utility.EnumGetStringValue(e3_4) + "\r\n";
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Freq. = " + Utility.EnumGetStringValue(e3_5) + "\r\n";
				// Each commander entry adds its CRLF after an optional suffix: "--" adds nothing,
				// M adds the manual level from the 3-bit exponent, TTL adds the compensation from
				// the 5-bit code, and any other code adds nothing. With _E0102 = 0x4C, TTL prints
				// " 1.0" and M prints " 1/4".
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Built-in = " + Utility.EnumGetStringValue(e3_6);
					// The empty statement after the "--" test keeps that case out of the two
					// branches below.
					if(e3_6==e3_6Enum._dash__dash_) ;
					else if(e3_6==e3_6Enum.M) theOutput += " " + EmitFlashOutput(e3_10);
					else if(e3_6==e3_6Enum.TTL) theOutput += " " + EmitFlashComp(e3_11);
					theOutput += "\r\n";
				// Groups A and B also have an AA mode, which fails all three tests and so prints
				// with no suffix.
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Group A = " + Utility.EnumGetStringValue(e3_7);
					if(e3_7==e3_7Enum._dash__dash_) ;
					else if(e3_7==e3_7Enum.M) theOutput += " " + EmitFlashOutput(e3_12);
					else if(e3_7==e3_7Enum.TTL) theOutput += " " + EmitFlashComp(e3_13);
					theOutput += "\r\n";
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Group B = " + Utility.EnumGetStringValue(e3_8);
					if(e3_8==e3_8Enum._dash__dash_) ;
					else if(e3_8==e3_8Enum.M) theOutput += " " + EmitFlashOutput(e3_14);
					else if(e3_8==e3_8Enum.TTL) theOutput += " " + EmitFlashComp(e3_15);
					theOutput += "\r\n";
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Channel = " + Utility.EnumGetStringValue(e3_9) + "\r\n";
				theOutput += " e4: Preview Button Activates Modeling Flash = " + Utility.EnumGetStringValue(e4) + "\r\n";
				theOutput += " e5: Auto Bracketing Set = " + Utility.EnumGetStringValue(e5) + "\r\n";
				theOutput += " e6: Auto Bracketing in M Exposure Mode = " + Utility.EnumGetStringValue(e6) + "\r\n";
				theOutput += " e7: Auto Bracketing Order = " + Utility.EnumGetStringValue(e7) + "\r\n";
				theOutput += " e8: Auto Bracketing Selection Method = " + Utility.EnumGetStringValue(e8) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Shooting Mode = " + Utility.EnumGetStringValue(f1_1) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Playback Mode = " + Utility.EnumGetStringValue(f1_2) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Playback Mode: Zoom Magnification = " + Utility.EnumGetStringValue(f1_3) + "\r\n";
				theOutput += " f2: When Multiselector Is Pressed = " + Utility.EnumGetStringValue(f2) + "\r\n";
				theOutput += " f3: Role of Multi-Selector in full-frame Playback = " + Utility.EnumGetStringValue(f3) + "\r\n";
				theOutput += " f4: Assign FUNC. Button = " + Utility.EnumGetStringValue(f4) + "\r\n";
				theOutput += " f5: Customize Command Dials: Rotate Direction = " + Utility.EnumGetStringValue(f5_1) + "\r\n";
				theOutput += " f5: Customize Command Dials: Change Main/Sub = " + Utility.EnumGetStringValue(f5_2) + "\r\n";
				theOutput += " f5: Customize Command Dials: Aperture Setting = " + Utility.EnumGetStringValue(f5_3) + "\r\n";
				theOutput += " f5: Customize Command Dials: Menus and Playback = " + Utility.EnumGetStringValue(f5_4) + "\r\n";
				theOutput += " f6: Setting Method for Buttons and Dials = " + Utility.EnumGetStringValue(f6) + "\r\n";
				theOutput += " f7: Disable Shutter If No Memory Card = " + Utility.EnumGetStringValue(f7) + "\r\n";

				return theOutput;
			}}

		
		/// <summary>
		/// Shared enum definitions for both "0210" layouts. It declares no fields or constructor of
		/// its own, so the two subclasses differ only in where each value sits in the buffer.
		/// </summary>
		private class CameraDataStruct_0210 : CameraDataStruct {

			/// <summary>
			/// These are declared separately from the 0207 enums because the same codes map to
			/// other texts; for example a1 code 0 means Release here but FPS_Rate there.
			/// </summary>
			protected enum a1Enum { Release=0, [Utility.StringValue("Release + focus")] Release__plus__focus=1, Focus=2 } // Values greater than 2 are "Unused"
			protected enum a2Enum { Focus=0, Release=1 } // Values greater than 1 are "Unused"
			protected enum a3Enum { _9_points=0, _21_points=1, _51_points=2, [Utility.StringValue("51 points (3D-tracking)")] _51_points__lparen_3D_dash_tracking_rparen_=3 }
			protected enum a4Enum { Long=0, Normal=1, Short=2, Off=3 }
			protected enum a5Enum { [Utility.StringValue("Shutter/AF-ON")] Shutter_slash_AF_dash_ON, [Utility.StringValue("AF-ON Only")] AF_dash_ON_Only }
			protected enum a6Enum { Auto=0, On=1, Off=2 } // Order differs from other series values greater than 2 are "Unused"
			protected enum a7Enum { No_wrap=0, Wrap=1 }
			protected enum a8Enum { _51_points=0, _11_points=1 }
			protected enum a9Enum { On=0, Off=1 } // Order differs from other series
			protected enum a10Enum { [Utility.StringValue("AF-ON")] AF_dash_ON=0, [Utility.StringValue("AE/AF lock")] AE_slash_AF_lock=1, AE_lock_only=2, [Utility.StringValue("AE lock (Reset on release)")] AE_lock__lparen_Reset_on_release_rparen_=3, [Utility.StringValue("AE lock (Hold)")] AE_lock__lparen_Hold_rparen_=4, AF_lock_only=5, [Utility.StringValue("Same as FUNC. button")] Same_as_FUNC_dot__button=6} // Inverted from D200 series. values greater than 6 are "Unused"
			protected enum b1Enum { [Utility.StringValue("1/3 step")] _1_slash_3_step=0, [Utility.StringValue("1/2 step")] _1_slash_2_step=1, _1_step=2 } // Values greater than 2 are "Unused"
			protected enum b2Enum { [Utility.StringValue("1/3 step")] _1_slash_3_step=0, [Utility.StringValue("1/2 step")] _1_slash_2_step=1, _1_step=2 }
			protected enum b3Enum { [Utility.StringValue("1/3 step")] _1_slash_3_step=0, [Utility.StringValue("1/2 step")] _1_slash_2_step=1, _1_step=2 }
			protected enum b4Enum { Off=0, On=1, [Utility.StringValue("On (Auto reset)")] On__lparen_Auto_reset_rparen_=2 } // Values greater than 2 are "Unused"
			protected enum b5Enum { _6mm=0, _8mm=1, _10mm=2, _13mm=3, Average=4 } // Values greater than 4 are "Unused"
			protected enum c1Enum { Off=0, On=1 }
			/// <summary>
			/// Both subclasses read c2 from a full nibble while this enum names ten values, so
			/// codes 10 to 15 print unnamed.
			/// </summary>
			protected enum c2Enum { _4s=0, _6s=1, _8s=2, _16s=3, _30s=4, _1m=5, _5m=6, _10m=7, _30m=8, No_Limit=9 }
			protected enum c3Enum { _2s=0, _5s=1, _10s=2, _20s=3 } // Values greater than 3 are "Unused"
			protected enum c4Enum { _10s=0, _20s=1, _1min=2, _5min=3, _10min=4 } // Values greater than 4 are "Unused"
			protected enum d1Enum { High=0, Low=1, Off=2 } // Order differs from other series Values greater than 3 are "Unused"
			protected enum d2Enum { Off=0, On=1 }
			protected enum d3Enum { On=0, Off=1 }
			protected enum d6Enum { On=0, Off=1 } // Order differs from other series
			protected enum d7Enum { Auto=0, [Utility.StringValue("Manual: Dark on light")] Manual_colon__Dark_on_light=1, [Utility.StringValue("Manual: Light on dark")] Manual_colon__Light_on_dark=2 } // Values greater than 2 are "Unused"
			protected enum d8Enum { Off=0, On=1 }
			protected enum d9Enum { Off=0, On=1 }
			protected enum d10Enum { LR6=0, HR6=1, FR6=2, ZR6=3 }
			protected enum d11Enum { [Utility.StringValue("Use MB-D10 batteries first")] Use_MB_dash_D10_batteries_first=0, Use_camera_battery_first=1 }
			protected enum e1Enum { [Utility.StringValue("1/320s (Auto FP)")] _1_slash_320s__lparen_Auto_FP_rparen_=0, [Utility.StringValue("1/250s (Auto FP)")] _1_slash_250s__lparen_Auto_FP_rparen_=1, [Utility.StringValue("1/250s")] _1_slash_250s=2, [Utility.StringValue("1/200s")] _1_slash_200s=3, [Utility.StringValue("1/160s")] _1_slash_160s=4, [Utility.StringValue("1/125s")] _1_slash_125s=5, [Utility.StringValue("1/100s")] _1_slash_100s=6, [Utility.StringValue("1/80s")] _1_slash_80s=7, [Utility.StringValue("1/60s")] _1_slash_60s=8 } // Values greater than 8 are "Unused"
			protected enum e2Enum { [Utility.StringValue("1/60s")] _1_slash_60s=0, [Utility.StringValue("1/30s")] _1_slash_30s=1, [Utility.StringValue("1/15s")] _1_slash_15s=2, [Utility.StringValue("1/8s")] _1_slash_8s=3, [Utility.StringValue("1/4s")] _1_slash_4s=4, [Utility.StringValue("1/2s")] _1_slash_2s=5, _1s=6, _2s=7, _4s=8, _8s=9, _15s=10, _30s=11 }
			protected enum e3_1Enum { TTL=0, M=1, RPT=2, C=3 } // NOT Commander mode
			protected enum e3_4Enum { _2=1, _3=2, _4=3, _5=4, _6=5, _7=6, _8=7, _9=8, _10=9, _15=10, _20=11, _25=12, _30=13, _35=14 }
			protected enum e3_5Enum { _1=0, _2=1, _3=2, _4=3, _5=4, _6=5, _7=6, _8=7, _9=8, _10=9, _15=10, _20=11, _30=12, _40=13, _50=14 } // Values greater than 14 are "Unused"
			protected enum e3_6Enum { TTL=0, M=1, [Utility.StringValue("--")] _dash__dash_=2 }
			protected enum e3_7Enum { TTL=0, AA=1, M=2, [Utility.StringValue("--")] _dash__dash_=3 }
			protected enum e3_8Enum { TTL=0, AA=1, M=2, [Utility.StringValue("--")] _dash__dash_=3 }
			protected enum e3_9Enum { _1=0, _2=1, _3=2 }
			protected enum e4Enum { On=0, Off=1 }
			protected enum e5Enum { [Utility.StringValue("AE & Flash")] AE__amp__Flash=0, AE_Only=1, Flash_Only=2, WB=3 }
			protected enum e6Enum { [Utility.StringValue("Flash/Speed")] Flash_slash_Speed=0, [Utility.StringValue("Flash/Speed/Aperture")] Flash_slash_Speed_slash_Aperture=1, [Utility.StringValue("Flash/Aperture")] Flash_slash_Aperture=2, Flash=3 }
			protected enum e7Enum { [Utility.StringValue("MTR>Under>Over")] MTR_gt_Under_gt_Over=0, [Utility.StringValue("Under>MTR>Over")] Under_gt_MTR_gt_Over=1 }
			protected enum f1_sEnum { Select_center_focus_point=0, Highlight_active_focus_point=1, Not_used=2 }
			protected enum f1_pEnum { [Utility.StringValue("Thumbnail on/off")] Thumbnail_on_slash_off=0, View_histograms=1, [Utility.StringValue("Zoom on/off")] Zoom_on_slash_off=2, Choose_folder=3 }
			protected enum f1_zEnum { Low_Magnification=0, Medium_Magnification=1, High_Magnification=2 }
			protected enum f2Enum { Do_nothing=0, [Utility.StringValue("Reset meter-off delay")] Reset_meter_dash_off_delay=1 }
			protected enum f3Enum { Off=0, On=1 }
			protected enum f4_1Enum { None=0, Preview=1, FV_lock=2, [Utility.StringValue("AE/AF lock")] AE_slash_AF_lock=3, AE_lock_only=4, [Utility.StringValue("AE lock (reset on release)")] AE_lock__lparen_reset_on_release_rparen_=5, [Utility.StringValue("AE lock (hold)")] AE_lock__lparen_hold_rparen_=6, AF_lock_only=7, Flash_off=8, Bracket_burst=9, Matrix_metering=10, Center_weighted_metering=11, Spot_metering=12 }
			/// <summary>
			/// Codes 1, 4 and 7 have no member, although the 3-bit fields that use this enum can
			/// hold them; the f5_2 and f6_2 enums below share that gap.
			/// </summary>
			protected enum f4_2Enum { None=0, [Utility.StringValue("1 step spd/aperture")] _1_step_spd_slash_aperture=2, [Utility.StringValue("Choose non-CPU lens number")] Choose_non_dash_CPU_lens_number=3, Auto_bracketing=5, Dynamic_AF_area=6} // Values greater than 6 are "Unused"
			protected enum f5_1Enum { None=0, Preview=1, FV_lock=2, [Utility.StringValue("AE/AF lock")] AE_slash_AF_lock=3, AE_lock_only=4, [Utility.StringValue("AE lock (reset on release)")] AE_lock__lparen_reset_on_release_rparen_=5, [Utility.StringValue("AE lock (hold)")] AE_lock__lparen_hold_rparen_=6, AF_lock_only=7, Flash_off=8, Bracket_burst=9, Matrix_metering=10, Center_weighted_metering=11, Spot_metering=12 }
			protected enum f5_2Enum { None=0, [Utility.StringValue("1 step spd/aperture")] _1_step_spd_slash_aperture=2, [Utility.StringValue("Choose non-CPU lens number")] Choose_non_dash_CPU_lens_number=3, Auto_bracketing=5, Dynamic_AF_area=6} // Values greater than 6 are "Unused"
			protected enum f6_1Enum { None=0, Preview=1, FV_lock=2, [Utility.StringValue("AE/AF lock")] AE_slash_AF_lock=3, AE_lock_only=4, [Utility.StringValue("AE lock (reset on release)")] AE_lock__lparen_reset_on_release_rparen_=5, [Utility.StringValue("AE lock (hold)")] AE_lock__lparen_hold_rparen_=6, AF_lock_only=7, Flash_off=8, Bracket_burst=9, Matrix_metering=10, Center_weighted_metering=11, Spot_metering=12 }
			protected enum f6_2Enum { None=0, [Utility.StringValue("1 step spd/aperture")] _1_step_spd_slash_aperture=2, [Utility.StringValue("Choose non-CPU lens number")] Choose_non_dash_CPU_lens_number=3, Auto_bracketing=5, Dynamic_AF_area=6} // Values greater than 6 are "Unused"
			protected enum f7_1Enum { Normal=0, Reverse=1 }
			protected enum f7_2Enum { Off=0, On=1 }
			protected enum f7_3Enum { [Utility.StringValue("Sub-command Dial")] Sub_dash_command_Dial=0, Aperture_Ring=1 }
			protected enum f7_4Enum { Off=0, On=1 }
			protected enum f8Enum { No=0, Yes=1 }
			protected enum f9Enum { Release_locked=0, Enable_release=1 }
			protected enum f10Enum { [Utility.StringValue("+ o -")] _plus__o__dash_=0, [Utility.StringValue("- o +")] _dash__o__plus_=1 } // "o" symbol
		}

		/// <summary>
		/// Parser for the 5291-byte "0210" layout. It consumes 820 bytes: 4 version bytes, the
		/// flash block, 760 skipped bytes and 29 setting bytes; the rest of the buffer is not read.
		/// </summary>
		private class CameraDataStruct_0210v103 : CameraDataStruct_0210 {

			/// <summary>
			/// As in the 0207 parser, the flash block must end at byte 31 for the 820 check to
			/// pass, since 31 + 760 + 29 = 820.
			/// </summary>
			private Flash.FlashStruct _FlashStruct;
			/// <summary>
			/// 760 skipped bytes; with the flash block ending at 31 the first setting byte lands at
			/// 31 + 760 = 791 = 0x317, the hex suffix of the next field.
			/// </summary>
			private Byte[] _U001F = new Byte[760];
			// A Group Begin
			private Byte _A0317;
			/// <summary>
			/// _A0317 from low to high: a4 bits 0-1, a3 bits 2-3, a8 bit 4, a2 bit 5 and a1 bits
			/// 6-7.
			/// </summary>
			protected a4Enum a4 { get { return (a4Enum)(_A0317>>0 & 3); } }
			protected a3Enum a3 { get { return (a3Enum)(_A0317>>2 & 3); } }
			protected a8Enum a8 { get { return (a8Enum)(_A0317>>4 & 1); } }
			protected a2Enum a2 { get { return (a2Enum)(_A0317>>5 & 1); } }
			protected a1Enum a1 { get { return (a1Enum)(_A0317>>6 & 3); } }
			private Byte _A0318;
			/// <summary>
			/// _A0318: a9 bit 0, a6 bits 1-2, a7 bit 3, bits 4-6 unread, a5 bit 7. a6 can read 3,
			/// which a6Enum leaves unnamed.
			/// </summary>
			protected a9Enum a9 { get { return (a9Enum)(_A0318>>0 & 1); } }
			protected a6Enum a6 { get { return (a6Enum)(_A0318>>1 & 3); } }
			protected a7Enum a7 { get { return (a7Enum)(_A0318>>3 & 1); } }
			protected a5Enum a5 { get { return (a5Enum)(_A0318>>7 & 1); } }
			private Byte _A0319;
			/// <summary>
			/// Only the high nibble of _A0319 is decoded; a10Enum names 0 to 6, so 7 to 15 print
			/// unnamed.
			/// </summary>
			protected a10Enum a10 { get { return (a10Enum)(_A0319>>4 & 15); } }
			/// <summary>
			/// Two bytes read in one call and never decoded; they must stay in the read sequence
			/// because the B run starts right after them at 0x31C.
			/// </summary>
			private Byte[] _A031A = new Byte[2];
			//A Group End
			//B Group Begin
			private Byte _B031C;
			/// <summary>
			/// _B031C holds four 2-bit fields, b4 lowest through b1 highest.
			/// </summary>
			protected b4Enum b4 { get { return (b4Enum)(_B031C>>0 & 3); } }
			protected b3Enum b3 { get { return (b3Enum)(_B031C>>2 & 3); } }
			protected b2Enum b2 { get { return (b2Enum)(_B031C>>4 & 3); } }
			protected b1Enum b1 { get { return (b1Enum)(_B031C>>6 & 3); } }
			private Byte _B031D;
			/// <summary>
			/// Unlike the 0207 layout, which passes whole bytes, each fine-tune value here is a
			/// nibble cast back to byte, so only 0 to 15 reach Flash.DecodeComp before the sign is
			/// flipped.
			/// </summary>
			protected double b6_c { get { return (double)-Flash.DecodeComp( (byte)((_B031D>>0) & 0xf     )); } } // See _B031E
			/// <summary>
			/// b5 reads bits 5-7 with bit 4 unread; b5Enum names 0 to 4.
			/// </summary>
			protected b5Enum b5 { get { return (b5Enum)(_B031D>>5 & 7); } }
			private Byte _B031E;
			/// <summary>
			/// In _B031E the low nibble is spot and the high nibble matrix; the dump prints matrix,
			/// center-weighted, then spot.
			/// </summary>
			protected double b6_s { get { return (double)-Flash.DecodeComp( (byte)((_B031E>>0) & 0xf    )); } }
			protected double b6_m { get { return (double)-Flash.DecodeComp( (byte)((_B031E>>4) & 0xf     )); } }
			private Byte _B031F;
			/// <summary>
			/// _B031F carries f-menu settings inside the B run: f1_s bits 0-1, f1_p bits 2-3, f1_z
			/// bits 4-5, bit 6 unread, f2 bit 7. The group comments mark byte runs, not which menu
			/// a field belongs to.
			/// </summary>
			protected f1_sEnum f1_s { get { return (f1_sEnum)(_B031F>>0 & 3); } }
			protected f1_pEnum f1_p { get { return (f1_pEnum)(_B031F>>2 & 3); } }
			protected f1_zEnum f1_z { get { return (f1_zEnum)(_B031F>>4 & 3); } }
			protected f2Enum f2 { get { return (f2Enum)(_B031F>>7 & 1); } }
			//B Group End
			//D Group Begin
			private Byte _D0320;
			/// <summary>
			/// d4 is a bare number from bits 0-2 and d9 is bit 5; bits 3-4 and 6-7 are unread.
			/// </summary>
			protected int d4 { get { return _D0320 & 7; } }
			protected d9Enum d9 { get { return (d9Enum)(_D0320>>5 & 1); } }
			private Byte _D0321;
			/// <summary>
			/// The mask keeps all eight bits of a byte, so d5 is simply the byte value 0 to 255,
			/// printed as a number.
			/// </summary>
			protected int d5 { get { return _D0321 & 0xFF; } }
			private Byte _D0322;
			/// <summary>
			/// _D0322: f10 bit 2, d6 bit 4, d11 bit 5, d10 bits 6-7; bits 0-1 and 3 are unread.
			/// </summary>
			protected f10Enum f10 { get { return (f10Enum)(_D0322>>2 & 1); } }
			protected d6Enum d6 { get { return (d6Enum)(_D0322>>4 & 1); } }
			protected d11Enum d11 { get { return (d11Enum)(_D0322>>5 & 1); } }
			protected d10Enum d10 { get { return (d10Enum)(_D0322>>6 & 3); } }
			private Byte _D0323;
			/// <summary>
			/// _D0323: d1 bits 0-1, d7 bits 2-3, bits 4-5 unread, d2 bit 6, d3 bit 7. d1 and d7 can
			/// both read 3, which neither enum names.
			/// </summary>
			protected d1Enum d1 { get { return (d1Enum)(_D0323>>0 & 3); } }
			protected d7Enum d7 { get { return (d7Enum)(_D0323>>2 & 3); } }
			protected d2Enum d2 { get { return (d2Enum)(_D0323>>6 & 1); } }
			protected d3Enum d3 { get { return (d3Enum)(_D0323>>7 & 1); } }
			//D Group End
			//F Group Begin
			private Byte _F0324;
			/// <summary>
			/// Each of _F0324, _F0325 and _F0326 skips bit 0, keeps the press assignment in bits
			/// 1-4 and the press-plus-dials assignment in bits 5-7, for the FUNC., preview and
			/// AE-L/AF-L buttons respectively.
			/// </summary>
			protected f4_1Enum f4_1 { get { return (f4_1Enum)(_F0324>>1 & 15); } }
			protected f4_2Enum f4_2 { get { return (f4_2Enum)(_F0324>>5 & 7); } }
			private Byte _F0325;
			protected f5_1Enum f5_1 { get { return (f5_1Enum)(_F0325>>1 & 15); } }
			protected f5_2Enum f5_2 { get { return (f5_2Enum)(_F0325>>5 & 7); } }
			private Byte _F0326;
			protected f6_1Enum f6_1 { get { return (f6_1Enum)(_F0326>>1 & 15); } }
			protected f6_2Enum f6_2 { get { return (f6_2Enum)(_F0326>>5 & 7); } }
			private Byte _F0327;
			/// <summary>
			/// _F0327 is eight one-bit flags from three menus, low to high: f8, c1, f3, d8, f7_4,
			/// f7_3, f7_2, f7_1.
			/// </summary>
			protected f8Enum f8 { get { return (f8Enum)(_F0327>>0 & 1); } }
			protected c1Enum c1 { get { return (c1Enum)(_F0327>>1 & 1); } }
			protected f3Enum f3 { get { return (f3Enum)(_F0327>>2 & 1); } }
			protected d8Enum d8 { get { return (d8Enum)(_F0327>>3 & 1); } }
			protected f7_4Enum f7_4 { get { return (f7_4Enum)(_F0327>>4 & 1); } }
			protected f7_3Enum f7_3 { get { return (f7_3Enum)(_F0327>>5 & 1); } }
			protected f7_2Enum f7_2 { get { return (f7_2Enum)(_F0327>>6 & 1); } }
			protected f7_1Enum f7_1 { get { return (f7_1Enum)(_F0327>>7 & 1); } }
			//F Group End
			//C Group Begin
			private Byte _C0328;
			/// <summary>
			/// _C0328: c4 in bits 0-2 and c3 in bits 3-4; the top three bits are unread.
			/// </summary>
			protected c4Enum c4 { get { return (c4Enum)(_C0328>>0 & 7); } }
			protected c3Enum c3 { get { return (c3Enum)(_C0328>>3 & 3); } }
			//C Group End
			//E Group Begin
			private Byte _U0329;
			private Byte _E032A;
			/// <summary>
			/// _E032A: e2 in the low nibble and e1 in the high nibble; e1Enum names 0 to 8, so 9 to
			/// 15 print unnamed.
			/// </summary>
			protected e2Enum e2 { get { return (e2Enum)(_E032A>>0 & 15); } }
			protected e1Enum e1 { get { return (e1Enum)(_E032A>>4 & 15); } }
			private Byte _E032B;
			/// <summary>
			/// _E032B: e4 bit 0, bits 1-2 unread, e7 bit 3, e6 bits 4-5, e5 bits 6-7.
			/// </summary>
			protected e4Enum e4 { get { return (e4Enum)(_E032B>>0 & 1); } }
			protected e7Enum e7 { get { return (e7Enum)(_E032B>>3 & 1); } }
			protected e6Enum e6 { get { return (e6Enum)(_E032B>>4 & 3); } }
			protected e5Enum e5 { get { return (e5Enum)(_E032B>>6 & 3); } }
			private Byte _E032C;
			/// <summary>
			/// c2 sits in the low nibble of an E-run byte and f9 in its top bit; bits 4-6 are
			/// unread.
			/// </summary>
			protected c2Enum c2 { get { return (c2Enum)(_E032C>>0 & 15); } }
			protected f9Enum f9 { get { return (f9Enum)(_E032C>>7 & 1); } }
			private Byte _E032D;
			/// <summary>
			/// _E032D: the raw manual-output exponent in the low nibble and e3_1 in bits 4-5.
			/// </summary>
			protected int e3_2 { get { return _E032D & 15; } }
			protected e3_1Enum e3_1 { get { return (e3_1Enum)(_E032D>>4 & 3); } }
			private Byte _E032E;
			/// <summary>
			/// Same nibble split as the 0207 layout: repeat-count code low, repeating-output
			/// exponent high.
			/// </summary>
			protected e3_4Enum e3_4 { get { return (e3_4Enum)(_E032E>>0 & 15); } }
			protected int e3_3 { get { return _E032E>>4 & 15; } }
			private Byte _E032F;
			/// <summary>
			/// Only the high nibble of _E032F is decoded.
			/// </summary>
			protected e3_5Enum e3_5 { get { return (e3_5Enum)(_E032F>>4 & 15); } }
			private Byte _E0330;
			/// <summary>
			/// Two bits each, as in the "0207" layout: Channel, Group B, Group A, then Built-in.
			/// </summary>
			protected e3_9Enum e3_9 { get { return (e3_9Enum)(_E0330>>0 & 3); } }
			protected e3_8Enum e3_8 { get { return (e3_8Enum)(_E0330>>2 & 3); } }
			protected e3_7Enum e3_7 { get { return (e3_7Enum)(_E0330>>4 & 3); } }
			protected e3_6Enum e3_6 { get { return (e3_6Enum)(_E0330>>6 & 3); } }
			private Byte _E0331;
			/// <summary>
			/// Same split as the 0207 layout: 5-bit TTL code low, 3-bit manual exponent high, for
			/// built-in, group A and group B across these three bytes.
			/// </summary>
			protected int e3_11 { get { return _E0331 & 31; } }
			protected int e3_10 { get { return (_E0331>>5 & 7); } }
			private Byte _E0332;
			protected int e3_13 { get { return _E0332 & 31; } }
			protected int e3_12 { get { return (_E0332>>5 & 7); } }
			private Byte _E0333;
			protected int e3_15 { get { return _E0333 & 31; } }
			protected int e3_14 { get { return (_E0333>>5 & 7); } }
			//E Group End
			private bool _valid;
			/// <summary>
			/// True only after all reads succeed and the stream stands exactly at byte 820.
			/// </summary>
			public bool Valid { get { return _valid; } }

			/// <summary>
			/// Same read-and-break scheme as the 0207 constructor, but in this layout's byte order:
			/// the A, B, D, F, C and then E runs, each read in declaration order.
			/// </summary>
			public CameraDataStruct_0210v103(byte[] byteBuffer){
				System.IO.Stream theStream = new System.IO.MemoryStream(byteBuffer);
				TiffStream theTS = new TiffStream(ref theStream);

				do {
					if((LastError = theTS.Read(ref _Version)) != null) break;

					// Not checked for errors, so a flash block of another size only shows up as an
					// end position other than 820.
					_FlashStruct = Flash.FlashStruct.Create(ref theTS,Version);

					if((LastError = theTS.Read(ref _U001F)) != null) break;

					//A Group Begin
					if((LastError = theTS.Read(ref _A0317)) != null) break;
					if((LastError = theTS.Read(ref _A0318)) != null) break;
					if((LastError = theTS.Read(ref _A0319)) != null) break;
					// The two-byte array is read in a single call; a failure here also breaks out
					// before the B run.
					if((LastError = theTS.Read(ref _A031A)) != null) break;
					//A Group End
					//B Group Begin
					if((LastError = theTS.Read(ref _B031C)) != null) break;
					if((LastError = theTS.Read(ref _B031D)) != null) break;
					if((LastError = theTS.Read(ref _B031E)) != null) break;
					if((LastError = theTS.Read(ref _B031F)) != null) break;
					//B Group End
					//D Group Begin
					if((LastError = theTS.Read(ref _D0320)) != null) break;
					if((LastError = theTS.Read(ref _D0321)) != null) break;
					if((LastError = theTS.Read(ref _D0322)) != null) break;
					if((LastError = theTS.Read(ref _D0323)) != null) break;
					//D Group End
					//F Group Begin
					if((LastError = theTS.Read(ref _F0324)) != null) break;
					if((LastError = theTS.Read(ref _F0325)) != null) break;
					if((LastError = theTS.Read(ref _F0326)) != null) break;
					if((LastError = theTS.Read(ref _F0327)) != null) break;
					//F Group End
					//C Group Begin
					if((LastError = theTS.Read(ref _C0328)) != null) break;
					//C Group End
					//E Group Begin
					if((LastError = theTS.Read(ref _U0329)) != null) break;
					// _U0329 is read just above without a decoder; dropping that read would pull
					// every E field back one byte and end the stream at 819.
					if((LastError = theTS.Read(ref _E032A)) != null) break;
					if((LastError = theTS.Read(ref _E032B)) != null) break;
					if((LastError = theTS.Read(ref _E032C)) != null) break;
					if((LastError = theTS.Read(ref _E032D)) != null) break;
					if((LastError = theTS.Read(ref _E032E)) != null) break;
					if((LastError = theTS.Read(ref _E032F)) != null) break;
					if((LastError = theTS.Read(ref _E0330)) != null) break;
					if((LastError = theTS.Read(ref _E0331)) != null) break;
					if((LastError = theTS.Read(ref _E0332)) != null) break;
					if((LastError = theTS.Read(ref _E0333)) != null) break;
					//E Group End

					_valid = (theStream.Position==820);
				} while(false);

				// A break or a wrong end position both leave _valid false, so this error replaces
				// any read error already stored.
				if(!Valid)
					LastError = new FileError("ERROR: Length mismatch for CameraDataStruct_0207v103");

			}

			/// <summary>
			/// Same entry format as the 0207 dump but without the flash block's text; _FlashStruct
			/// is read by the constructor and not printed here.
			/// </summary>
			public override string ToDump(){
				string theOutput="";

				theOutput += " a1: AF-C priority selection = " + Utility.EnumGetStringValue(a1) + "\r\n";
				theOutput += " a2: AF-S priority selection = " + Utility.EnumGetStringValue(a2) + "\r\n";
				theOutput += " a3: Dynamic AF area = " + Utility.EnumGetStringValue(a3) + "\r\n";
				theOutput += " a4: Focus tracking with lock-on = " + Utility.EnumGetStringValue(a4) + "\r\n";
				theOutput += " a5: AF Activation = " + Utility.EnumGetStringValue(a5) + "\r\n";
				theOutput += " a6: AF point illumination = " + Utility.EnumGetStringValue(a6) + "\r\n";
				theOutput += " a7: Focus point wrap-around = " + Utility.EnumGetStringValue(a7) + "\r\n";
				theOutput += " a8: AF point selection = " + Utility.EnumGetStringValue(a8) + "\r\n";
				theOutput += " a9: Built-in AF-assist illuminator = " + Utility.EnumGetStringValue(a9) + "\r\n";
				theOutput += " a10: AF-ON Button for MB-D10 = " + Utility.EnumGetStringValue(a10) + "\r\n";
				theOutput += " b1: ISO sensitivity step value = " + Utility.EnumGetStringValue(b1) + "\r\n";
				theOutput += " b2: EV steps for exposure ctnrl. = " + Utility.EnumGetStringValue(b2) + "\r\n";
				theOutput += " b3: Exp comp/fine tune = " + Utility.EnumGetStringValue(b3) + "\r\n";
				theOutput += " b4: Easy exposure compensation = " + Utility.EnumGetStringValue(b4) + "\r\n";
				theOutput += " b5: Center-weighted area = " + Utility.EnumGetStringValue(b5) + "\r\n";
				// The fine-tune entries print matrix, center-weighted, then spot, which is not the
				// order their nibbles sit in the bytes.
				theOutput += " b6: Fine Tune Optimal Exposure: Matrix Metering = " + b6_m.ToString("F1") + "\r\n";
				theOutput += " b6: Fine Tune Optimal Exposure: Center-Weighted = " + b6_c.ToString("F1") + "\r\n";
				theOutput += " b6: Fine Tune Optimal Exposure: Spot Metering = " + b6_s.ToString("F1") + "\r\n";
				theOutput += " c1: Shutter-release button AE-L = " + Utility.EnumGetStringValue(c1) + "\r\n";
				theOutput += " c2: Auto meter-off delay = " + Utility.EnumGetStringValue(c2) + "\r\n";
				theOutput += " c3: Self-timer delay = " + Utility.EnumGetStringValue(c3) + "\r\n";
				theOutput += " c4: Monitor off delay = " + Utility.EnumGetStringValue(c4) + "\r\n";
				theOutput += " d1: Beep = " + Utility.EnumGetStringValue(d1) + "\r\n";
				theOutput += " d2: Viewfinder grid display = " + Utility.EnumGetStringValue(d2) + "\r\n";
				theOutput += " d3: Viewfinder warning display = " + Utility.EnumGetStringValue(d3) + "\r\n";
				// d4 and d5 are plain ints, so string concatenation prints their decimal value
				// directly with no enum lookup.
				theOutput += " d4: CL shooting mode speed = " + d4 + "\r\n";
				theOutput += " d5: Max. continuous release = " + d5 + "\r\n";
				theOutput += " d6: File number sequence = " + Utility.EnumGetStringValue(d6) + "\r\n";
				theOutput += " d7: Shooting info display = " + Utility.EnumGetStringValue(d7) + "\r\n";
				theOutput += " d8: LCD illumination = " + Utility.EnumGetStringValue(d8) + "\r\n";
				theOutput += " d9: Exposure delay mode = " + Utility.EnumGetStringValue(d9) + "\r\n";
				theOutput += " d10: MB-D10 battery type = " + Utility.EnumGetStringValue(d10) + "\r\n";
				theOutput += " d11: Battery order = " + Utility.EnumGetStringValue(d11) + "\r\n";
				theOutput += " e1: Flash sync speed = " + Utility.EnumGetStringValue(e1) + "\r\n";
				theOutput += " e2: Flash shutter speed = " + Utility.EnumGetStringValue(e2) + "\r\n";
				theOutput += " e3: Built-In Flash Mode = " + Utility.EnumGetStringValue(e3_1) + "\r\n";
				// Same power-of-two formulas as the 0207 dump: 1 << e3_2 for manual output and 1
				// << (e3_3 + 2) for repeating flash.
				theOutput += " e3: Built-In Flash Mode: Manual Output = 1/" + (1<<e3_2).ToString() + "\r\n";
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Output = 1/" + (1<<(e3_3+2)).ToString() + "\r\n";
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Times = " + Utility.EnumGetStringValue(e3_4) + "\r\n";
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Freq. = " + Utility.EnumGetStringValue(e3_5) + "\r\n";
				// Suffix rules match the 0207 dump: M uses the 3-bit exponent, TTL the 5-bit code,
				// while "--", AA and unnamed codes add nothing before the CRLF.
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Built-in = " + Utility.EnumGetStringValue(e3_6);
					if(e3_6==e3_6Enum._dash__dash_) ;
					else if(e3_6==e3_6Enum.M) theOutput += " " + EmitFlashOutput(e3_10);
					else if(e3_6==e3_6Enum.TTL) theOutput += " " + EmitFlashComp(e3_11);
					theOutput += "\r\n";
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Group A = " + Utility.EnumGetStringValue(e3_7);
					if(e3_7==e3_7Enum._dash__dash_) ;
					else if(e3_7==e3_7Enum.M) theOutput += " " + EmitFlashOutput(e3_12);
					else if(e3_7==e3_7Enum.TTL) theOutput += " " + EmitFlashComp(e3_13);
					theOutput += "\r\n";
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Group B = " + Utility.EnumGetStringValue(e3_8);
					if(e3_8==e3_8Enum._dash__dash_) ;
					else if(e3_8==e3_8Enum.M) theOutput += " " + EmitFlashOutput(e3_14);
					else if(e3_8==e3_8Enum.TTL) theOutput += " " + EmitFlashComp(e3_15);
					theOutput += "\r\n";
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Channel = " + Utility.EnumGetStringValue(e3_9) + "\r\n";
				theOutput += " e4: Modeling flash = " + Utility.EnumGetStringValue(e4) + "\r\n";
				theOutput += " e5: Auto bracket set = " + Utility.EnumGetStringValue(e5) + "\r\n";
				theOutput += " e6: Auto bracketing (Mode M) = " + Utility.EnumGetStringValue(e6) + "\r\n";
				theOutput += " e7: Bracketing order = " + Utility.EnumGetStringValue(e7) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Shooting Mode = " + Utility.EnumGetStringValue(f1_s) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Playback Mode = " + Utility.EnumGetStringValue(f1_p) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Playback Mode: Zoom = " + Utility.EnumGetStringValue(f1_z) + "\r\n";
				theOutput += " f2: When Multiselector Is Pressed = " + Utility.EnumGetStringValue(f2) + "\r\n";
				theOutput += " f3: Photo info/playback = " + Utility.EnumGetStringValue(f3) + "\r\n";
				theOutput += " f4: Assign FUNC. button: FUNC. button press = " + Utility.EnumGetStringValue(f4_1) + "\r\n";
				theOutput += " f4: Assign FUNC. button: FUNC. button + dials = " + Utility.EnumGetStringValue(f4_2) + "\r\n";
				theOutput += " f5: Assign preview button: preview button press = " + Utility.EnumGetStringValue(f5_1) + "\r\n";
				theOutput += " f5: Assign preview button: preview button + dials = " + Utility.EnumGetStringValue(f5_2) + "\r\n";
				theOutput += " f6: Assign AE-L/AF-L button: AE-L/AF-L button press = " + Utility.EnumGetStringValue(f6_1) + "\r\n";
				theOutput += " f6: Assign AE-L/AF-L button: AE-L/AF-L button + dials = " + Utility.EnumGetStringValue(f6_2) + "\r\n";
				theOutput += " f7: Customize Command Dials: Reverse rotation = " + Utility.EnumGetStringValue(f7_1) + "\r\n";
				theOutput += " f7: Customize Command Dials: Change main/sub = " + Utility.EnumGetStringValue(f7_2) + "\r\n";
				theOutput += " f7: Customize Command Dials: Aperture setting = " + Utility.EnumGetStringValue(f7_3) + "\r\n";
				theOutput += " f7: Customize Command Dials: Menus and playback = " + Utility.EnumGetStringValue(f7_4) + "\r\n";
				theOutput += " f8: Release button to use dial = " + Utility.EnumGetStringValue(f8) + "\r\n";
				theOutput += " f9: No memory card? = " + Utility.EnumGetStringValue(f9) + "\r\n";
				theOutput += " f10: Reverse indicators = " + Utility.EnumGetStringValue(f10) + "\r\n";

				return theOutput;
			}
		}

		/// <summary>
		/// Parser for the 5303-byte "0210" layout. It matches the v103 parser field for field,
		/// except that it skips 772 bytes instead of 760, so every setting byte sits 12 bytes later
		/// and the end check is 832 instead of 820.
		/// </summary>
		private class CameraDataStruct_0210v110 : CameraDataStruct_0210 {

			private Flash.FlashStruct _FlashStruct;
			/// <summary>
			/// 772 skipped bytes; with the flash block ending at 31 the first setting byte lands at
			/// 31 + 772 = 803 = 0x323, the hex suffix of the next field.
			/// </summary>
			private Byte[] _U001F = new Byte[772];
			// A Group Begin
			private Byte _A0323;
			/// <summary>
			/// Every bit layout per byte is the same as in v103; only the byte offsets differ, by
			/// 12.
			/// </summary>
			protected a4Enum a4 { get { return (a4Enum)(_A0323>>0 & 3); } }
			protected a3Enum a3 { get { return (a3Enum)(_A0323>>2 & 3); } }
			protected a8Enum a8 { get { return (a8Enum)(_A0323>>4 & 1); } }
			protected a2Enum a2 { get { return (a2Enum)(_A0323>>5 & 1); } }
			protected a1Enum a1 { get { return (a1Enum)(_A0323>>6 & 3); } }
			private Byte _A0324;
			protected a9Enum a9 { get { return (a9Enum)(_A0324>>0 & 1); } }
			protected a6Enum a6 { get { return (a6Enum)(_A0324>>1 & 3); } }
			protected a7Enum a7 { get { return (a7Enum)(_A0324>>3 & 1); } }
			protected a5Enum a5 { get { return (a5Enum)(_A0324>>7 & 1); } }
			private Byte _A0325;
			/// <summary>
			/// Only the high nibble is decoded, as in v103, so a10 codes 7 to 15 print unnamed.
			/// </summary>
			protected a10Enum a10 { get { return (a10Enum)(_A0325>>4 & 15); } }
			private Byte[] _A0326 = new Byte[2];
			//A Group End
			//B Group Begin
			private Byte _B0328;
			protected b4Enum b4 { get { return (b4Enum)(_B0328>>0 & 3); } }
			protected b3Enum b3 { get { return (b3Enum)(_B0328>>2 & 3); } }
			protected b2Enum b2 { get { return (b2Enum)(_B0328>>4 & 3); } }
			protected b1Enum b1 { get { return (b1Enum)(_B0328>>6 & 3); } }
			private Byte _B0329;
			/// <summary>
			/// The fine-tune nibbles split the same way as in v103: center-weighted in this low
			/// nibble, spot and matrix in _B032A.
			/// </summary>
			protected double b6_c { get { return (double)-Flash.DecodeComp( (byte)((_B0329>>0) & 0xf     )); } } // See _B032A
			protected b5Enum b5 { get { return (b5Enum)(_B0329>>5 & 7); } }
			private Byte _B032A;
			protected double b6_s { get { return (double)-Flash.DecodeComp( (byte)((_B032A>>0) & 0xf    )); } }
			protected double b6_m { get { return (double)-Flash.DecodeComp( (byte)((_B032A>>4) & 0xf     )); } }
			private Byte _B032B;
			protected f1_sEnum f1_s { get { return (f1_sEnum)(_B032B>>0 & 3); } }
			protected f1_pEnum f1_p { get { return (f1_pEnum)(_B032B>>2 & 3); } }
			protected f1_zEnum f1_z { get { return (f1_zEnum)(_B032B>>4 & 3); } }
			protected f2Enum f2 { get { return (f2Enum)(_B032B>>7 & 1); } }
			//B Group End
			//D Group Begin
			private Byte _D032C;
			/// <summary>
			/// d4 takes bits 0-2 as a raw number, printed without an enum.
			/// </summary>
			protected int d4 { get { return _D032C & 7; } }
			protected d9Enum d9 { get { return (d9Enum)(_D032C>>5 & 1); } }
			private Byte _D032D;
			/// <summary>
			/// The full byte value, 0 to 255, printed as a number.
			/// </summary>
			protected int d5 { get { return _D032D & 0xFF; } }
			private Byte _D032E;
			protected f10Enum f10 { get { return (f10Enum)(_D032E>>2 & 1); } }
			protected d6Enum d6 { get { return (d6Enum)(_D032E>>4 & 1); } }
			protected d11Enum d11 { get { return (d11Enum)(_D032E>>5 & 1); } }
			protected d10Enum d10 { get { return (d10Enum)(_D032E>>6 & 3); } }
			private Byte _D032F;
			protected d1Enum d1 { get { return (d1Enum)(_D032F>>0 & 3); } }
			protected d7Enum d7 { get { return (d7Enum)(_D032F>>2 & 3); } }
			protected d2Enum d2 { get { return (d2Enum)(_D032F>>6 & 1); } }
			protected d3Enum d3 { get { return (d3Enum)(_D032F>>7 & 1); } }
			//D Group End
			//F Group Begin
			private Byte _F0330;
			/// <summary>
			/// The three button-assignment bytes each skip bit 0 and split into a 4-bit press field
			/// and a 3-bit press-plus-dials field.
			/// </summary>
			protected f4_1Enum f4_1 { get { return (f4_1Enum)(_F0330>>1 & 15); } }
			protected f4_2Enum f4_2 { get { return (f4_2Enum)(_F0330>>5 & 7); } }
			private Byte _F0331;
			protected f5_1Enum f5_1 { get { return (f5_1Enum)(_F0331>>1 & 15); } }
			protected f5_2Enum f5_2 { get { return (f5_2Enum)(_F0331>>5 & 7); } }
			private Byte _F0332;
			protected f6_1Enum f6_1 { get { return (f6_1Enum)(_F0332>>1 & 15); } }
			protected f6_2Enum f6_2 { get { return (f6_2Enum)(_F0332>>5 & 7); } }
			private Byte _F0333;
			/// <summary>
			/// Eight one-bit flags, in the same low-to-high order as v103.
			/// </summary>
			protected f8Enum f8 { get { return (f8Enum)(_F0333>>0 & 1); } }
			protected c1Enum c1 { get { return (c1Enum)(_F0333>>1 & 1); } }
			protected f3Enum f3 { get { return (f3Enum)(_F0333>>2 & 1); } }
			protected d8Enum d8 { get { return (d8Enum)(_F0333>>3 & 1); } }
			protected f7_4Enum f7_4 { get { return (f7_4Enum)(_F0333>>4 & 1); } }
			protected f7_3Enum f7_3 { get { return (f7_3Enum)(_F0333>>5 & 1); } }
			protected f7_2Enum f7_2 { get { return (f7_2Enum)(_F0333>>6 & 1); } }
			protected f7_1Enum f7_1 { get { return (f7_1Enum)(_F0333>>7 & 1); } }
			//F Group End
			//C Group Begin
			private Byte _C0334;
			protected c4Enum c4 { get { return (c4Enum)(_C0334>>0 & 7); } }
			protected c3Enum c3 { get { return (c3Enum)(_C0334>>3 & 3); } }
			//C Group End
			//E Group Begin
			private Byte _U0335;
			private Byte _E0336;
			protected e2Enum e2 { get { return (e2Enum)(_E0336>>0 & 15); } }
			protected e1Enum e1 { get { return (e1Enum)(_E0336>>4 & 15); } }
			private Byte _E0337;
			protected e4Enum e4 { get { return (e4Enum)(_E0337>>0 & 1); } }
			protected e7Enum e7 { get { return (e7Enum)(_E0337>>3 & 1); } }
			protected e6Enum e6 { get { return (e6Enum)(_E0337>>4 & 3); } }
			protected e5Enum e5 { get { return (e5Enum)(_E0337>>6 & 3); } }
			private Byte _E0338;
			/// <summary>
			/// c2 again comes from an E-run low nibble, with f9 in the top bit.
			/// </summary>
			protected c2Enum c2 { get { return (c2Enum)(_E0338>>0 & 15); } }
			protected f9Enum f9 { get { return (f9Enum)(_E0338>>7 & 1); } }
			private Byte _E0339;
			protected int e3_2 { get { return _E0339 & 15; } }
			protected e3_1Enum e3_1 { get { return (e3_1Enum)(_E0339>>4 & 3); } }
			private Byte _E033A;
			protected e3_4Enum e3_4 { get { return (e3_4Enum)(_E033A>>0 & 15); } }
			protected int e3_3 { get { return _E033A>>4 & 15; } }
			private Byte _E033B;
			protected e3_5Enum e3_5 { get { return (e3_5Enum)(_E033B>>4 & 15); } }
			private Byte _E033C;
			/// <summary>
			/// Two bits each, as in the "0207" layout: Channel, Group B, Group A, then Built-in.
			/// </summary>
			protected e3_9Enum e3_9 { get { return (e3_9Enum)(_E033C>>0 & 3); } }
			protected e3_8Enum e3_8 { get { return (e3_8Enum)(_E033C>>2 & 3); } }
			protected e3_7Enum e3_7 { get { return (e3_7Enum)(_E033C>>4 & 3); } }
			protected e3_6Enum e3_6 { get { return (e3_6Enum)(_E033C>>6 & 3); } }
			private Byte _E033D;
			protected int e3_11 { get { return _E033D & 31; } }
			protected int e3_10 { get { return (_E033D>>5 & 7); } }
			private Byte _E033E;
			protected int e3_13 { get { return _E033E & 31; } }
			protected int e3_12 { get { return (_E033E>>5 & 7); } }
			private Byte _E033F;
			protected int e3_15 { get { return _E033F & 31; } }
			protected int e3_14 { get { return (_E033F>>5 & 7); } }
			//E Group End
			private bool _valid;
			/// <summary>
			/// True only after all reads succeed and the stream stands exactly at byte 832.
			/// </summary>
			public bool Valid { get { return _valid; } }

			/// <summary>
			/// Reads in the same order as the v103 constructor; the two dumps assume one bit
			/// layout, so a change to the field order in one constructor has to be mirrored in the
			/// other.
			/// </summary>
			public CameraDataStruct_0210v110(byte[] byteBuffer){
				System.IO.Stream theStream = new System.IO.MemoryStream(byteBuffer);
				TiffStream theTS = new TiffStream(ref theStream);

				do {
					if((LastError = theTS.Read(ref _Version)) != null) break;

					// Receives the same version string as in v103; the 832 check requires the
					// block to end at byte 31, since 31 + 772 + 29 = 832.
					_FlashStruct = Flash.FlashStruct.Create(ref theTS,Version);

					if((LastError = theTS.Read(ref _U001F)) != null) break;

					//A Group Begin
					if((LastError = theTS.Read(ref _A0323)) != null) break;
					if((LastError = theTS.Read(ref _A0324)) != null) break;
					if((LastError = theTS.Read(ref _A0325)) != null) break;
					if((LastError = theTS.Read(ref _A0326)) != null) break;
					//A Group End
					//B Group Begin
					if((LastError = theTS.Read(ref _B0328)) != null) break;
					if((LastError = theTS.Read(ref _B0329)) != null) break;
					if((LastError = theTS.Read(ref _B032A)) != null) break;
					if((LastError = theTS.Read(ref _B032B)) != null) break;
					//B Group End
					//D Group Begin
					if((LastError = theTS.Read(ref _D032C)) != null) break;
					if((LastError = theTS.Read(ref _D032D)) != null) break;
					if((LastError = theTS.Read(ref _D032E)) != null) break;
					if((LastError = theTS.Read(ref _D032F)) != null) break;
					//D Group End
					//F Group Begin
					if((LastError = theTS.Read(ref _F0330)) != null) break;
					if((LastError = theTS.Read(ref _F0331)) != null) break;
					if((LastError = theTS.Read(ref _F0332)) != null) break;
					if((LastError = theTS.Read(ref _F0333)) != null) break;
					//F Group End
					//C Group Begin
					if((LastError = theTS.Read(ref _C0334)) != null) break;
					//C Group End
					//E Group Begin
					if((LastError = theTS.Read(ref _U0335)) != null) break;
					// _U0335 is read just above and never decoded, but it still counts toward the
					// 832-byte end position.
					if((LastError = theTS.Read(ref _E0336)) != null) break;
					if((LastError = theTS.Read(ref _E0337)) != null) break;
					if((LastError = theTS.Read(ref _E0338)) != null) break;
					if((LastError = theTS.Read(ref _E0339)) != null) break;
					if((LastError = theTS.Read(ref _E033A)) != null) break;
					if((LastError = theTS.Read(ref _E033B)) != null) break;
					if((LastError = theTS.Read(ref _E033C)) != null) break;
					if((LastError = theTS.Read(ref _E033D)) != null) break;
					if((LastError = theTS.Read(ref _E033E)) != null) break;
					if((LastError = theTS.Read(ref _E033F)) != null) break;
					//E Group End

					_valid = (theStream.Position==832);
				} while(false);

				// A break or a wrong end position both arrive here with _valid false, and this
				// error replaces any read error already stored.
				if(!Valid)
					LastError = new FileError("ERROR: Length mismatch for CameraDataStruct_0207v110");

			}

			/// <summary>
			/// Entry for entry the same dump as v103, reading this class's shifted fields.
			/// </summary>
			public override string ToDump(){
				string theOutput="";

				theOutput += " a1: AF-C priority selection = " + Utility.EnumGetStringValue(a1) + "\r\n";
				theOutput += " a2: AF-S priority selection = " + Utility.EnumGetStringValue(a2) + "\r\n";
				theOutput += " a3: Dynamic AF area = " + Utility.EnumGetStringValue(a3) + "\r\n";
				theOutput += " a4: Focus tracking with lock-on = " + Utility.EnumGetStringValue(a4) + "\r\n";
				theOutput += " a5: AF Activation = " + Utility.EnumGetStringValue(a5) + "\r\n";
				theOutput += " a6: AF point illumination = " + Utility.EnumGetStringValue(a6) + "\r\n";
				theOutput += " a7: Focus point wrap-around = " + Utility.EnumGetStringValue(a7) + "\r\n";
				theOutput += " a8: AF point selection = " + Utility.EnumGetStringValue(a8) + "\r\n";
				theOutput += " a9: Built-in AF-assist illuminator = " + Utility.EnumGetStringValue(a9) + "\r\n";
				theOutput += " a10: AF-ON Button for MB-D10 = " + Utility.EnumGetStringValue(a10) + "\r\n";
				theOutput += " b1: ISO sensitivity step value = " + Utility.EnumGetStringValue(b1) + "\r\n";
				theOutput += " b2: EV steps for exposure ctnrl. = " + Utility.EnumGetStringValue(b2) + "\r\n";
				theOutput += " b3: Exp comp/fine tune = " + Utility.EnumGetStringValue(b3) + "\r\n";
				theOutput += " b4: Easy exposure compensation = " + Utility.EnumGetStringValue(b4) + "\r\n";
				theOutput += " b5: Center-weighted area = " + Utility.EnumGetStringValue(b5) + "\r\n";
				theOutput += " b6: Fine Tune Optimal Exposure: Matrix Metering = " + b6_m.ToString("F1") + "\r\n";
				theOutput += " b6: Fine Tune Optimal Exposure: Center-Weighted = " + b6_c.ToString("F1") + "\r\n";
				theOutput += " b6: Fine Tune Optimal Exposure: Spot Metering = " + b6_s.ToString("F1") + "\r\n";
				theOutput += " c1: Shutter-release button AE-L = " + Utility.EnumGetStringValue(c1) + "\r\n";
				theOutput += " c2: Auto meter-off delay = " + Utility.EnumGetStringValue(c2) + "\r\n";
				theOutput += " c3: Self-timer delay = " + Utility.EnumGetStringValue(c3) + "\r\n";
				theOutput += " c4: Monitor off delay = " + Utility.EnumGetStringValue(c4) + "\r\n";
				theOutput += " d1: Beep = " + Utility.EnumGetStringValue(d1) + "\r\n";
				theOutput += " d2: Viewfinder grid display = " + Utility.EnumGetStringValue(d2) + "\r\n";
				theOutput += " d3: Viewfinder warning display = " + Utility.EnumGetStringValue(d3) + "\r\n";
				// d4 and d5 print as bare decimal numbers, as in v103.
				theOutput += " d4: CL shooting mode speed = " + d4 + "\r\n";
				theOutput += " d5: Max. continuous release = " + d5 + "\r\n";
				theOutput += " d6: File number sequence = " + Utility.EnumGetStringValue(d6) + "\r\n";
				theOutput += " d7: Shooting info display = " + Utility.EnumGetStringValue(d7) + "\r\n";
				theOutput += " d8: LCD illumination = " + Utility.EnumGetStringValue(d8) + "\r\n";
				theOutput += " d9: Exposure delay mode = " + Utility.EnumGetStringValue(d9) + "\r\n";
				theOutput += " d10: MB-D10 battery type = " + Utility.EnumGetStringValue(d10) + "\r\n";
				theOutput += " d11: Battery order = " + Utility.EnumGetStringValue(d11) + "\r\n";
				theOutput += " e1: Flash sync speed = " + Utility.EnumGetStringValue(e1) + "\r\n";
				theOutput += " e2: Flash shutter speed = " + Utility.EnumGetStringValue(e2) + "\r\n";
				theOutput += " e3: Built-In Flash Mode = " + Utility.EnumGetStringValue(e3_1) + "\r\n";
				// e3_2 uses the full low nibble, so the manual output can print up to 1/32768; the
				// repeating output starts at 1/4.
				theOutput += " e3: Built-In Flash Mode: Manual Output = 1/" + (1<<e3_2).ToString() + "\r\n";
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Output = 1/" + (1<<(e3_3+2)).ToString() + "\r\n";
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Times = " + Utility.EnumGetStringValue(e3_4) + "\r\n";
				theOutput += " e3: Built-In Flash Mode: Repeating Flash: Freq. = " + Utility.EnumGetStringValue(e3_5) + "\r\n";
				// Commander suffixes follow the same rules as the other dumps: the 3-bit exponent
				// for M, the 5-bit code for TTL, nothing for "--", AA or unnamed codes.
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Built-in = " + Utility.EnumGetStringValue(e3_6);
					if(e3_6==e3_6Enum._dash__dash_) ;
					else if(e3_6==e3_6Enum.M) theOutput += " " + EmitFlashOutput(e3_10);
					else if(e3_6==e3_6Enum.TTL) theOutput += " " + EmitFlashComp(e3_11);
					theOutput += "\r\n";
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Group A = " + Utility.EnumGetStringValue(e3_7);
					if(e3_7==e3_7Enum._dash__dash_) ;
					else if(e3_7==e3_7Enum.M) theOutput += " " + EmitFlashOutput(e3_12);
					else if(e3_7==e3_7Enum.TTL) theOutput += " " + EmitFlashComp(e3_13);
					theOutput += "\r\n";
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Group B = " + Utility.EnumGetStringValue(e3_8);
					if(e3_8==e3_8Enum._dash__dash_) ;
					else if(e3_8==e3_8Enum.M) theOutput += " " + EmitFlashOutput(e3_14);
					else if(e3_8==e3_8Enum.TTL) theOutput += " " + EmitFlashComp(e3_15);
					theOutput += "\r\n";
				theOutput += " e3: Built-In Flash Mode: Commander Mode: Channel = " + Utility.EnumGetStringValue(e3_9) + "\r\n";
				theOutput += " e4: Modeling flash = " + Utility.EnumGetStringValue(e4) + "\r\n";
				theOutput += " e5: Auto bracket set = " + Utility.EnumGetStringValue(e5) + "\r\n";
				theOutput += " e6: Auto bracketing (Mode M) = " + Utility.EnumGetStringValue(e6) + "\r\n";
				theOutput += " e7: Bracketing order = " + Utility.EnumGetStringValue(e7) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Shooting Mode = " + Utility.EnumGetStringValue(f1_s) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Playback Mode = " + Utility.EnumGetStringValue(f1_p) + "\r\n";
				theOutput += " f1: Multi-Selector Center Button: Playback Mode: Zoom = " + Utility.EnumGetStringValue(f1_z) + "\r\n";
				theOutput += " f2: When Multiselector Is Pressed = " + Utility.EnumGetStringValue(f2) + "\r\n";
				theOutput += " f3: Photo info/playback = " + Utility.EnumGetStringValue(f3) + "\r\n";
				theOutput += " f4: Assign FUNC. button: FUNC. button press = " + Utility.EnumGetStringValue(f4_1) + "\r\n";
				theOutput += " f4: Assign FUNC. button: FUNC. button + dials = " + Utility.EnumGetStringValue(f4_2) + "\r\n";
				theOutput += " f5: Assign preview button: preview button press = " + Utility.EnumGetStringValue(f5_1) + "\r\n";
				theOutput += " f5: Assign preview button: preview button + dials = " + Utility.EnumGetStringValue(f5_2) + "\r\n";
				theOutput += " f6: Assign AE-L/AF-L button: AE-L/AF-L button press = " + Utility.EnumGetStringValue(f6_1) + "\r\n";
				theOutput += " f6: Assign AE-L/AF-L button: AE-L/AF-L button + dials = " + Utility.EnumGetStringValue(f6_2) + "\r\n";
				theOutput += " f7: Customize Command Dials: Reverse rotation = " + Utility.EnumGetStringValue(f7_1) + "\r\n";
				theOutput += " f7: Customize Command Dials: Change main/sub = " + Utility.EnumGetStringValue(f7_2) + "\r\n";
				theOutput += " f7: Customize Command Dials: Aperture setting = " + Utility.EnumGetStringValue(f7_3) + "\r\n";
				theOutput += " f7: Customize Command Dials: Menus and playback = " + Utility.EnumGetStringValue(f7_4) + "\r\n";
				theOutput += " f8: Release button to use dial = " + Utility.EnumGetStringValue(f8) + "\r\n";
				theOutput += " f9: No memory card? = " + Utility.EnumGetStringValue(f9) + "\r\n";
				theOutput += " f10: Reverse indicators = " + Utility.EnumGetStringValue(f10) + "\r\n";

				return theOutput;
			}
		}

	}
}
