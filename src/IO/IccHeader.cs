/*
 * Parses the 128-byte ICC profile header from a TiffStream into typed fields and renders it as a
 * text dump. The constructor turns the stream's current relative position into an absolute offset,
 * resets Origin to zero, switches the byte order and then reads each field in header order. The
 * small nested structs each consume their own fixed-size piece of the stream. Protected accessors
 * convert the raw numbers into enum values, version strings or hex text, and ToDump prints them
 * one per line. The stream's Origin, Position and ByteOrder are left changed after construction,
 * so a caller that keeps reading must restore them.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ValteTra.IO
{
	/// <summary>
	/// Three signed 15.16 fixed-point numbers, each read as a 32-bit integer, 12 bytes in all.
	/// </summary>
	public struct icXYZNumber
	{
		int _X;	// s15Fixed16Number
		int _Y;	// s15Fixed16Number
		int _Z;	// s15Fixed16Number
		public override string ToString()
		{
			// Dividing by 65536 moves the binary point 16 places; for example 0x00008000 (32768)
			// prints as 0.5000 and 0x00010000 as 1.0000.
			return string.Format("({0:F4},{1:F4},{2:F4})", _X / 65536.0, _Y / 65536.0, _Z / 65536.0);
		}

		/// <summary>
		/// Reads X, Y and Z in that order; each field is zeroed first because a struct constructor
		/// must assign a field before passing it by ref.
		/// </summary>
		public icXYZNumber(ref TiffStream rTiffStream)
		{
			_X = 0;
			_Y = 0;
			_Z = 0;
			rTiffStream.Read(ref _X);
			rTiffStream.Read(ref _Y);
			rTiffStream.Read(ref _Z);
		}
	}

	/// <summary>
	/// The fields below follow on-disk order and sum to 128 bytes: 4-byte words, a 12-byte date, an
	/// 8-byte attribute value, a 12-byte XYZ, a 16-byte ID and 28 reserved bytes.
	/// </summary>
	public class IccHeader : FileElement
	{
		UInt32 _size;             // Size of the profile (bytes)
		icSignature _cmmId;     // Preferred CMM type (ignored if null)
		UInt32 _version;          // Version (major.minor)
		UInt32 _deviceClass;      // Device class
		UInt32 _colorSpace;       // Color space
		UInt32 _pcs;              // Profile connection space
		icDateTimeNumber _date;    // Date profile was created
		icSignature _magic;     // Magic number to identify an ICC profile
		UInt32 _platform;         // Primary Platform
		UInt32 _flags;            // Various bit settings
		icSignature _manufacturer;   // Device manufacturer
		UInt32 _model;            // Device model number
		icUInt64Number _attributes;  // Device attributes
		UInt32 _renderingIntent;  // Rendering intent
		icXYZNumber _illuminant;   // Profile illuminant
		icSignature _creator;         // Profile Creator
		icProfileID _profileID; // Profile ID using RFC1321 MD5 algorithm
		public enum icProfileClassSignature
		{
			icSigInputClass = 0x73636E72,            //  'scnr'
			icSigDisplayClass = 0x6D6E7472,          //  'mntr'
			icSigOutputClass = 0x70727472,           //  'prtr'
			icSigLinkClass = 0x6C696E6B,             //  'link'
			icSigAbstractClass = 0x61627374,         //  'abst'
			icSigColorSpaceClass = 0x73706163,       //  'spac'
			icSigNamedColorClass = 0x6e6d636c,       //  'nmcl'
		}
		public enum icPlatformSignature
		{
			icSigMacintosh = 0x4150504C,               //  'APPL'
			icSigMicrosoft = 0x4D534654,               //  'MSFT'
			icSigSolaris = 0x53554E57,                 //  'SUNW'
			icSigSGI = 0x53474920,                     //  'SGI '
			icSigTaligent = 0x54474E54,                //  'TGNT'
		}
		/// <summary>
		/// Several members share a value, for example icSigMCH2Data and icSig2colorData, so the
		/// enum name ToDump prints for such a value may be either one.
		/// </summary>
		public enum icColorSpaceSignature
		{
			icSigXYZData = 0x58595A20,                // 'XYZ '
			icSigLabData = 0x4C616220,                // 'Lab '
			icSigLuvData = 0x4C757620,                // 'Luv '
			icSigYCbCrData = 0x59436272,              // 'YCbr'
			icSigYxyData = 0x59787920,                // 'Yxy '
			icSigRgbData = 0x52474220,                // 'RGB '
			icSigGrayData = 0x47524159,               // 'GRAY'
			icSigHsvData = 0x48535620,                // 'HSV '
			icSigHlsData = 0x484C5320,                // 'HLS '
			icSigCmykData = 0x434D594B,               // 'CMYK'
			icSigCmyData = 0x434D5920,                // 'CMY '
			icSigMCH2Data = 0x32434C52,			      // '2CLR'
			icSigMCH3Data = 0x33434C52,			      // '3CLR'
			icSigMCH4Data = 0x34434C52,			      // '4CLR'
			icSigMCH5Data = 0x35434C52,			      // '5CLR'
			icSigMCH6Data = 0x36434C52,			      // '6CLR'
			icSigMCH7Data = 0x37434C52,			      // '7CLR'
			icSigMCH8Data = 0x38434C52,			      // '8CLR'
			icSigMCH9Data = 0x39434C52,			      // '9CLR'
			icSigMCHAData = 0x41434C52,			      // 'ACLR'
			icSigMCHBData = 0x42434C52,			      // 'BCLR'
			icSigMCHCData = 0x43434C52,			      // 'CCLR'
			icSigMCHDData = 0x44434C52,			      // 'DCLR'
			icSigMCHEData = 0x45434C52,			      // 'ECLR'
			icSigMCHFData = 0x46434C52,			      // 'FCLR'
			icSigNamedData = 0x6E6D636C,              // 'nmcl'
			icSig2colorData = 0x32434C52,             // '2CLR'
			icSig3colorData = 0x33434C52,             // '3CLR'
			icSig4colorData = 0x34434C52,             // '4CLR'
			icSig5colorData = 0x35434C52,             // '5CLR'
			icSig6colorData = 0x36434C52,             // '6CLR'
			icSig7colorData = 0x37434C52,             // '7CLR'
			icSig8colorData = 0x38434C52,             // '8CLR'
			icSig9colorData = 0x39434C52,             // '9CLR'
			icSig10colorData = 0x41434C52,            // 'ACLR'
			icSig11colorData = 0x42434C52,            // 'BCLR'
			icSig12colorData = 0x43434C52,            // 'CCLR'
			icSig13colorData = 0x44434C52,            // 'DCLR'
			icSig14colorData = 0x45434C52,            // 'ECLR'
			icSig15colorData = 0x46434C52,            // 'FCLR'
		};
		/// <summary>
		/// Eight bytes held as two 32-bit words; ToString prints the first-read word first, each as
		/// eight hex digits.
		/// </summary>
		public struct icUInt64Number
		{
			UInt32[] _Attributes;	// UInt64Number
			public override string ToString()
			{
				return string.Format("{0:X8}{1:X8}", (this._Attributes[0]), (this._Attributes[1]));
			}
			public icUInt64Number(ref TiffStream rTiffStream)
			{
				_Attributes = new UInt32[2];
				rTiffStream.Read(ref _Attributes);
			}
		}
		/// <summary>
		/// Four raw bytes decoded as a four-character ASCII string; under the ASCII decoder any
		/// byte above 0x7F becomes '?'.
		/// </summary>
		public struct icSignature
		{
			string _Signature;	// icSignature
			public string Signature
			{
				get { return _Signature; }
			}
			public icSignature(ref TiffStream rTiffStream)
			{
				byte[] b = new byte[4]; rTiffStream.Read(ref b);
				_Signature = new string(System.Text.Encoding.ASCII.GetChars(b, 0, 4));
			}
		}
		/// <summary>
		/// Six 16-bit values, 12 bytes, read year first; ToString pads them into a fixed shape, so
		/// a year of 7 prints as 0007.
		/// </summary>
		public struct icDateTimeNumber
		{
			UInt16 _year;
			UInt16 _month;
			UInt16 _day;
			UInt16 _hours;
			UInt16 _minutes;
			UInt16 _seconds;
			public override string ToString()
			{
				return string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}:{5:D2}",
					_year, _month, _day, _hours, _minutes, _seconds);
			}
			public icDateTimeNumber(ref TiffStream rTiffStream)
			{
				_year = 0;
				_month = 0;
				_day = 0;
				_hours = 0;
				_minutes = 0;
				_seconds = 0;
				rTiffStream.Read(ref _year);
				rTiffStream.Read(ref _month);
				rTiffStream.Read(ref _day);
				rTiffStream.Read(ref _hours);
				rTiffStream.Read(ref _minutes);
				rTiffStream.Read(ref _seconds);
			}
		}
		/// <summary>
		/// Sixteen bytes read as four 32-bit words and printed as 32 hex digits in read order.
		/// </summary>
		public struct icProfileID
		{
			UInt32[] _ID32;	// icProfileID
			public override string ToString()
			{
				return string.Format("{0:X8}{1:X8}{2:X8}{3:X8}",
					this._ID32[0], this._ID32[1], this._ID32[2], this._ID32[3]);
			}
			public icProfileID(ref TiffStream rTiffStream)
			{
				_ID32 = new UInt32[4];
				rTiffStream.Read(ref _ID32);
			}
		}

		/// <summary>
		/// Absolute offset at which the header starts, captured before Origin is reset.
		/// </summary>
		UInt32 _HeaderOffset;
		public UInt32 HeaderOffset
		{
			get { return _HeaderOffset; }
		}

		// Reserved for future use (from 2003-11-18 version of color.org spec)
		byte[] _reserved = new byte[28];    // byte[28]	reserved
		protected UInt32 size { get { return _size; } }
		protected string cmmId { get { return _cmmId.Signature; } }
		protected string version
		{
			get
			{
				// Major version sits in the top byte, minor and bug-fix in the nibbles of the next;
				// for example 0x02100000 prints as "2.1.0".
				UInt32 u = _version >> 24;
				return u.ToString() + "." + ((_version >> 20) & 0xF).ToString() + "." + ((_version >> 16) & 0xF).ToString();
			}
		}
		/// <summary>
		/// Casting the raw word to an enum never fails; a value with no matching member prints as
		/// its decimal number in ToDump.
		/// </summary>
		protected icProfileClassSignature deviceClass { get { return (icProfileClassSignature)_deviceClass; } }
		protected icColorSpaceSignature colorSpace { get { return (icColorSpaceSignature)_colorSpace; } }
		protected icColorSpaceSignature pcs { get { return (icColorSpaceSignature)_pcs; } }
		protected string date { get { return _date.ToString(); } }
		protected string magic { get { return _magic.Signature; } }
		protected icPlatformSignature platform { get { return (icPlatformSignature)_platform; } }
		protected UInt32 flags { get { return _flags; } }
		protected string manufacturer { get { return _manufacturer.Signature; } }
		protected UInt32 model { get { return _model; } }
		protected string attributes { get { return _attributes.ToString(); } }
		protected UInt32 renderingIntent { get { return _renderingIntent; } }
		protected icXYZNumber illuminant { get { return _illuminant; } }
		protected string creator { get { return _creator.Signature; } }
		protected string profileID { get { return _profileID.ToString(); } }
		public IccHeader(ref FileElement rParent, ref TiffStream rTiffStream, UInt32 vHeaderOffset)
		{
			// Origin plus Position gives the header's absolute offset; Origin is then set to 0 and
			// Position to that offset, so the same byte is addressed without the old origin.
			_HeaderOffset = (UInt32)(rTiffStream.Origin + rTiffStream.Position);
			rTiffStream.Origin = 0;
			rTiffStream.Position = HeaderOffset;
			// ICC header numbers are stored big-endian, so the byte order is switched before the
			// first multi-byte read and is not switched back.
			rTiffStream.ByteOrder = TiffStream.EnumByteOrder.MAC;
			// A failed plain read stops the constructor with LastError set, leaving later fields
			// at their defaults and Parent unassigned.
			if ((LastError = rTiffStream.Read(ref _size)) != null)
			{
				return;
			}
			_cmmId = new icSignature(ref rTiffStream);
			if ((LastError = rTiffStream.Read(ref _version)) != null)
			{
				return;
			}
			if ((LastError = rTiffStream.Read(ref _deviceClass)) != null)
			{
				return;
			}
			if ((LastError = rTiffStream.Read(ref _colorSpace)) != null)
			{
				return;
			}
			if ((LastError = rTiffStream.Read(ref _pcs)) != null)
			{
				return;
			}
			_date = new icDateTimeNumber(ref rTiffStream);
			_magic = new icSignature(ref rTiffStream);
			if ((LastError = rTiffStream.Read(ref _platform)) != null)
			{
				return;
			}
			if ((LastError = rTiffStream.Read(ref _flags)) != null)
			{
				return;
			}
			_manufacturer = new icSignature(ref rTiffStream);
			if ((LastError = rTiffStream.Read(ref _model)) != null)
			{
				return;
			}
			_attributes = new icUInt64Number(ref rTiffStream);
			if ((LastError = rTiffStream.Read(ref _renderingIntent)) != null)
			{
				return;
			}
			_illuminant = new icXYZNumber(ref rTiffStream);
			_creator = new icSignature(ref rTiffStream);
			_profileID = new icProfileID(ref rTiffStream);
			if ((LastError = rTiffStream.Read(ref _reserved)) != null)
			{
				return;
			}
			// Parent is assigned only when every checked read succeeded.
			Parent = rParent;
		}
		/// <summary>
		/// Builds a CRLF-separated report: a first line with the offset as eight hex digits, then
		/// one line per field with a leading space, the name padded to 16 characters, then the
		/// value.
		/// </summary>
		public string ToDump()
		{
			string s = string.Format("{0:X8}: IccHeader", HeaderOffset) + "\r\n";
			s += " " + "size".PadRight(16) + size + "\r\n";
			s += " " + "cmmId".PadRight(16) + cmmId + "\r\n";
			s += " " + "version".PadRight(16) + version + "\r\n";
			s += " " + "deviceClass".PadRight(16) + deviceClass + "\r\n";
			s += " " + "colorSpace".PadRight(16) + colorSpace + "\r\n";
			s += " " + "pcs".PadRight(16) + pcs + "\r\n";
			s += " " + "date".PadRight(16) + date + "\r\n";
			s += " " + "magic".PadRight(16) + magic + "\r\n";
			s += " " + "platform".PadRight(16) + platform + "\r\n";
			// Flags print as eight hex digits, so 1 appears as 00000001, while size, model and
			// renderingIntent print in decimal.
			s += " " + "flags".PadRight(16) + flags.ToString("X8") + "\r\n";
			s += " " + "manufacturer".PadRight(16) + manufacturer + "\r\n";
			s += " " + "model".PadRight(16) + model + "\r\n";
			s += " " + "attributes".PadRight(16) + attributes + "\r\n";
			s += " " + "renderingIntent".PadRight(16) + renderingIntent + "\r\n";
			s += " " + "illuminant".PadRight(16) + illuminant + "\r\n";
			s += " " + "creator".PadRight(16) + creator + "\r\n";
			s += " " + "profileID".PadRight(16) + profileID + "\r\n";
			return s;
		}
	}
}
