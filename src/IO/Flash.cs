/*
 * Decodes a flash settings record read from a TIFF stream and renders it as display text.
 * FlashStruct.Create picks a record layout by version string, and the chosen private subclass
 * constructor reads raw bytes from the stream one field at a time. ToDump then derives the model,
 * per-group control modes, compensation, power and repeat settings from those bytes through bit
 * masks and the static DecodeComp helper. The static Emit helpers format compensation and output
 * values taken from elsewhere, using the same divide-by-six scale as the record decoding.
 */
using System;

namespace ValteTra.IO 
{
	public class Flash
	{		
		/// <summary>
		/// Public base type returned by Create; its concrete subclasses are private, so callers
		/// only reach them through this type and ToDump.
		/// </summary>
		public class FlashStruct : FileElement
		{
			// creation - parsing
			public static FlashStruct Create( ref TiffStream rTiffStream, string vVersion )
			{
				// The version match is an exact string comparison, so any other value, including
				// null, falls to the default branch and Create returns null; callers must check
				// for null before calling ToDump.
				FlashStruct lFlashStruct = null;

				switch( vVersion )
				{
					case "0207":
						lFlashStruct = new FlashStruct_0207( ref rTiffStream );
						break;
					case "0210":
						lFlashStruct = new FlashStruct_0210( ref rTiffStream );
						break;
					default:
						break;
				}
				return lFlashStruct;
			}

			public virtual string ToDump()
			{
				// Placeholder text for any subclass that does not override ToDump.
				return "UNIMPLEMENTED";
			}
		}
		
		/// <summary>
		/// Holds the raw bytes in stream order; every property below decodes on each access rather
		/// than caching a result.
		/// </summary>
		private class FlashStruct_0207 : FlashStruct
		{
			// instance variables
			byte _FlashType;
			byte _FlashExternal;
			byte _FlashInfo;
			byte _FlashModeM;
			byte _FlashCompM;
			byte _FlashZoom;
			byte _FlashRPThz;
			byte _FlashRPTx;
			byte _u0016;
			byte _FlashModeA;
			byte _FlashModeBC;
			byte _FlashCompA;
			byte _FlashCompB;
			byte _FlashCompC;
			byte _u001C;
			byte _u001D;
			byte _u001E;

			// computed properties
			protected FlashModelEnum FlashModel {
				get {
					// Plain cast with no range check: a type byte above 5 yields an enum value
					// with no named member.
					return (FlashModelEnum) _FlashType;
				}
			}
			protected bool FlashExternal {
				get {
					// Only bit 0 counts; this flag alone chooses between the built-in and the
					// external branch of ToDump.
					return ( _FlashExternal & 1 ) == 1;
				}
			}
			protected bool FlashDiffusion {
				get {
					// Three independent flags share _FlashInfo: 0x20 is bit 5, 0x10 below is bit 4
					// and 0x04 is bit 2.
					return ( _FlashInfo&0x20 ) == 32;
				}
			}
			protected bool FlashWide {
				get {
					return ( _FlashInfo&0x10 ) == 16;
				}
			}
			protected bool FlashUp {
				get {
					return ( _FlashInfo&0x4 ) == 4;
				}
			}
			protected FlashCommanderModeEnum FlashCommanderMode {
				get {
					// Bit 7 of the master mode byte; for example 0x86 gives commander On, while
					// its low nibble 6 gives master mode M.
					return (FlashCommanderModeEnum)((_FlashModeM >> 7)&1);
				}
			}
			protected double FlashComp( FlashGroupEnum vFlashGroup ) {
				switch ( vFlashGroup ) 
				{
				case FlashGroupEnum.Master:
					// Each group has its own compensation byte, decoded as a signed value in
					// sixths.
					return DecodeComp( _FlashCompM );
				case FlashGroupEnum.GroupA:
					return DecodeComp( _FlashCompA );
				case FlashGroupEnum.GroupB:
					return DecodeComp( _FlashCompB );
				case FlashGroupEnum.GroupC:
					return DecodeComp( _FlashCompC );
				default:
					return 0.0;
				}
			}
			protected FlashControlModeEnum FlashControlMode( FlashGroupEnum vFlashGroup ) {
				switch ( vFlashGroup ) 
				{
				case FlashGroupEnum.Master:
					// The low four bits give 0..15; values 8..15 have no named member and add no
					// value text in ToDumpGroup.
					return (FlashControlModeEnum)(_FlashModeM&15);
				case FlashGroupEnum.GroupA:
					return (FlashControlModeEnum)(_FlashModeA&15);
				case FlashGroupEnum.GroupB:
					// Groups B and C share one byte: B sits in the high nibble and C in the low
					// nibble, so 0x67 gives B = M (6) and C = RPT (7).
					return (FlashControlModeEnum)((_FlashModeBC>>4)&15);
				case FlashGroupEnum.GroupC:
					return (FlashControlModeEnum)(_FlashModeBC&15);
				default:
					// Reached only for group values outside 0..3; "---" makes such a group count
					// as unused.
					return FlashControlModeEnum._dash__dash__dash_;
				}
			}
			protected uint FlashPower( FlashGroupEnum vFlashGroup ) {
				switch ( vFlashGroup ) 
				{
				case FlashGroupEnum.Master:
					// Reads the same byte as FlashComp but unsigned, as 2^(byte/6) truncated: 12
					// gives 4 and 9 gives 2^1.5 ≈ 2.83, so 2.
					return (uint)Math.Pow( 2.0, (_FlashCompM/6.0) );
				case FlashGroupEnum.GroupA:
					return (uint)Math.Pow( 2.0, (_FlashCompA/6.0) );
				case FlashGroupEnum.GroupB:
					return (uint)Math.Pow( 2.0, (_FlashCompB/6.0) );
				case FlashGroupEnum.GroupC:
					return (uint)Math.Pow( 2.0, (_FlashCompC/6.0) );
				default:
					return 0;
				}
			}
			protected uint FlashRPThz {
				get {
					return _FlashRPThz;
				}
			}
			protected uint FlashRPTx {
				get {
					return _FlashRPTx;
				}
			}
			protected uint FlashZoom {
				get {
					return _FlashZoom;
				}
			}
			
			/// <summary>
			/// The first read fills this buffer; no decoding here uses its contents.
			/// </summary>
			private byte[] _u0004 = new byte[10];

			public FlashStruct_0207( ref TiffStream rTiffStream )
			{
				// Each read stores its status in LastError, and the first failure returns at once.
				// Fields after that keep their default zero, so a record cut off before
				// _FlashExternal decodes as a built-in flash.
				if ( ( LastError = rTiffStream.Read( ref _u0004 ) ) != FileError.OK ) {
					return;
				}
				
				// The read order defines the record layout; swapping two reads makes every
				// property decode the wrong byte.
				if ( ( LastError = rTiffStream.Read( ref _FlashType ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashExternal ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashInfo ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashModeM ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashCompM ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashZoom ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashRPThz ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashRPTx ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _u0016 ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashModeA ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashModeBC ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashCompA ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashCompB ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashCompC ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _u001C ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _u001D ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _u001E ) ) != FileError.OK ) {
					return;
				}
			}

			/// <summary>
			/// Builds one line: a group letter, the mode label padded to six characters, then a
			/// value that depends on the mode.
			/// </summary>
			string ToDumpGroup( FlashGroupEnum vFlashGroupEnum )
			{
				string lResult = "";
				switch ( vFlashGroupEnum )
				{
				case FlashGroupEnum.Master:
					lResult += "M ";
					break;
				case FlashGroupEnum.GroupA:
					lResult += "A ";
					break;
				case FlashGroupEnum.GroupB:
					lResult += "B ";
					break;
				case FlashGroupEnum.GroupC:
					lResult += "C ";
					break;
				default:
					break;
				}
				lResult += Utility.EnumGetStringValue(FlashControlMode(vFlashGroupEnum)).PadRight(6);
				switch (FlashControlMode(vFlashGroupEnum))
				{
				case FlashControlModeEnum._dash__dash__dash_:
					break;
				case FlashControlModeEnum.A:
					break;
				case FlashControlModeEnum.M:
				case FlashControlModeEnum.RPT:
					// M and RPT show output as a fraction: a compensation byte of 12 gives " 1/4".
					lResult += " 1/" + FlashPower(vFlashGroupEnum).ToString();
					break;
				case FlashControlModeEnum.TTL_dash_BL:
				case FlashControlModeEnum.TTL:
					// TTL modes show signed compensation with one decimal: a byte of 0xFA gives "
					// 1.0".
					lResult += " " + FlashComp(vFlashGroupEnum).ToString("F1");
					break;
				default:
					break;
				}
				// Every group line ends in CRLF, so ToDump can concatenate them directly.
				lResult += "\r\n";
				return lResult;
			}
			public override string ToDump()
			{
				string Result = "";
				if ( FlashExternal ) 
				{
					// The model line uses the attribute text of FlashModel; a None (0) type has no
					// attribute.
					Result += " " + "Model: " + Utility.EnumGetStringValue(FlashModel) + '\r' + '\n';
					bool lClearRemote = false;
					// True when at least one of the four groups has a mode other than "---"; when
					// all four are zero, only the model line is emitted.
					lClearRemote = lClearRemote || FlashControlMode(FlashGroupEnum.Master) != FlashControlModeEnum._dash__dash__dash_;
					lClearRemote = lClearRemote || FlashControlMode(FlashGroupEnum.GroupA) != FlashControlModeEnum._dash__dash__dash_;
					lClearRemote = lClearRemote || FlashControlMode(FlashGroupEnum.GroupB) != FlashControlModeEnum._dash__dash__dash_;
					lClearRemote = lClearRemote || FlashControlMode(FlashGroupEnum.GroupC) != FlashControlModeEnum._dash__dash__dash_;
					if (lClearRemote)
					{
						bool lRepeatingFlash= false;
						// Checks all four groups, including A–C when commander mode is off and
						// their lines are not printed.
						lRepeatingFlash = lRepeatingFlash || (FlashControlMode(FlashGroupEnum.Master) == FlashControlModeEnum.RPT);
						lRepeatingFlash = lRepeatingFlash || (FlashControlMode(FlashGroupEnum.GroupA) == FlashControlModeEnum.RPT);
						lRepeatingFlash = lRepeatingFlash || (FlashControlMode(FlashGroupEnum.GroupB) == FlashControlModeEnum.RPT);
						lRepeatingFlash = lRepeatingFlash || (FlashControlMode(FlashGroupEnum.GroupC) == FlashControlModeEnum.RPT);
						// For model SU-800 the master line is left out.
						if (FlashModel != FlashModelEnum.SU_dash_800)
						{
							Result += " " + ToDumpGroup(FlashGroupEnum.Master);
						}
						// Group lines appear only when bit 7 of the master mode byte is set.
						if (FlashCommanderMode == FlashCommanderModeEnum.On)
						{
							Result += " " + ToDumpGroup(FlashGroupEnum.GroupA);
							Result += " " + ToDumpGroup(FlashGroupEnum.GroupB);
							Result += " " + ToDumpGroup(FlashGroupEnum.GroupC);
						}
						if (lRepeatingFlash)
						{
							// Prints the repeat count before the frequency; for example, count 10
							// and frequency 5 give " 10 x 5 Hz".
							Result += " " + string.Format("{0:D} x {1:D} Hz", FlashRPTx, FlashRPThz) + '\r' + '\n';
						}
				    }
				}
				else 
				{
					// Any non-external record prints only this line; mode and group bytes are
					// ignored.
					Result += " Model: Built-in" + '\r' + '\n';
				}
				return Result;
			}
		}

		/// <summary>
		/// Same fields, read order, decoding and output as FlashStruct_0207; Create selects it for
		/// the "0210" version string.
		/// </summary>
		private class FlashStruct_0210 : FlashStruct
		{
			byte _FlashType;
			byte _FlashExternal;
			byte _FlashInfo;
			byte _FlashModeM;
			byte _FlashCompM;
			byte _FlashZoom;
			byte _FlashRPThz;
			byte _FlashRPTx;
			byte _u0016;
			byte _FlashModeA;
			byte _FlashModeBC;
			byte _FlashCompA;
			byte _FlashCompB;
			byte _FlashCompC;
			byte _u001C;
			byte _u001D;
			byte _u001E;
			protected FlashModelEnum FlashModel {
				get {
					return (FlashModelEnum) _FlashType;
				}
			}
			protected bool FlashExternal {
				get {
					return ( _FlashExternal & 1 ) == 1;
				}
			}
			protected bool FlashDiffusion {
				get {
					return ( _FlashInfo&0x20 ) == 32;
				}
			}
			protected bool FlashWide {
				get {
					return ( _FlashInfo&0x10 ) == 16;
				}
			}
			protected bool FlashUp {
				get {
					return ( _FlashInfo&0x4 ) == 4;
				}
			}
			protected FlashCommanderModeEnum FlashCommanderMode {
				get {
					return (FlashCommanderModeEnum)((_FlashModeM >> 7)&1);
				}
			}
			protected double FlashComp( FlashGroupEnum vFlashGroup ) {
				switch ( vFlashGroup ) 
				{
				case FlashGroupEnum.Master:
					return DecodeComp( _FlashCompM );
				case FlashGroupEnum.GroupA:
					return DecodeComp( _FlashCompA );
				case FlashGroupEnum.GroupB:
					return DecodeComp( _FlashCompB );
				case FlashGroupEnum.GroupC:
					return DecodeComp( _FlashCompC );
				default:
					return 0.0;
				}
			}
			protected FlashControlModeEnum FlashControlMode( FlashGroupEnum vFlashGroup ) {
				switch ( vFlashGroup ) 
				{
				case FlashGroupEnum.Master:
					return (FlashControlModeEnum)(_FlashModeM&15);
				case FlashGroupEnum.GroupA:
					return (FlashControlModeEnum)(_FlashModeA&15);
				case FlashGroupEnum.GroupB:
					return (FlashControlModeEnum)((_FlashModeBC>>4)&15);
				case FlashGroupEnum.GroupC:
					return (FlashControlModeEnum)(_FlashModeBC&15);
				default:
					return FlashControlModeEnum._dash__dash__dash_;
				}
			}
			protected uint FlashPower( FlashGroupEnum vFlashGroup ) {
				switch ( vFlashGroup ) 
				{
				case FlashGroupEnum.Master:
					return (uint)Math.Pow( 2.0, (_FlashCompM/6.0) );
				case FlashGroupEnum.GroupA:
					return (uint)Math.Pow( 2.0, (_FlashCompA/6.0) );
				case FlashGroupEnum.GroupB:
					return (uint)Math.Pow( 2.0, (_FlashCompB/6.0) );
				case FlashGroupEnum.GroupC:
					return (uint)Math.Pow( 2.0, (_FlashCompC/6.0) );
				default:
					return 0;
				}
			}
			protected uint FlashRPThz {
				get {
					return _FlashRPThz;
				}
			}
			protected uint FlashRPTx {
				get {
					return _FlashRPTx;
				}
			}
			protected uint FlashZoom {
				get {
					return _FlashZoom;
				}
			}

			private byte[] _u0004 = new byte[10];

			/// <summary>
			/// Same sequence and early-return rule as the FlashStruct_0207 constructor; LastError
			/// holds the first non-OK status.
			/// </summary>
			public FlashStruct_0210( ref TiffStream rTiffStream )
			{
				if ( ( LastError = rTiffStream.Read( ref _u0004 ) ) != FileError.OK ) {
					return;
				}
				
				if ( ( LastError = rTiffStream.Read( ref _FlashType ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashExternal ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashInfo ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashModeM ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashCompM ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashZoom ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashRPThz ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashRPTx ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _u0016 ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashModeA ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashModeBC ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashCompA ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashCompB ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _FlashCompC ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _u001C ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _u001D ) ) != FileError.OK ) {
					return;
				}
				if ( ( LastError = rTiffStream.Read( ref _u001E ) ) != FileError.OK ) {
					return;
				}
			}

			/// <summary>
			/// Same line format as the FlashStruct_0207 version: letter, padded label, then power
			/// or compensation by mode.
			/// </summary>
			string ToDumpGroup( FlashGroupEnum vFlashGroupEnum ) 
			{
				string lResult = "";
				switch ( vFlashGroupEnum )
				{
				case FlashGroupEnum.Master:
					lResult += "M ";
					break;
				case FlashGroupEnum.GroupA:
					lResult += "A ";
					break;
				case FlashGroupEnum.GroupB:
					lResult += "B ";
					break;
				case FlashGroupEnum.GroupC:
					lResult += "C ";
					break;
				default:
					break;
				}
				lResult += Utility.EnumGetStringValue(FlashControlMode(vFlashGroupEnum)).PadRight(6);
				switch (FlashControlMode(vFlashGroupEnum))
				{
				case FlashControlModeEnum._dash__dash__dash_:
					break;
				case FlashControlModeEnum.A:
					break;
				case FlashControlModeEnum.M:
				case FlashControlModeEnum.RPT:
					lResult += " 1/" + FlashPower(vFlashGroupEnum).ToString();
					break;
				case FlashControlModeEnum.TTL_dash_BL:
				case FlashControlModeEnum.TTL:
					lResult += " " + FlashComp(vFlashGroupEnum).ToString("F1");
					break;
				default:
					break;
				}
				lResult += "\r\n";
				return lResult;
			}

			public override string ToDump()
			{
				// Follows the FlashStruct_0207 dump: a built-in line, or a model line and then any
				// group and repeat lines.
				string Result = "";
				if ( FlashExternal ) 
				{
					Result += " " + "Model: " + Utility.EnumGetStringValue(FlashModel) + '\r' + '\n';
					bool lClearRemote = false;
					lClearRemote = lClearRemote || FlashControlMode(FlashGroupEnum.Master) != FlashControlModeEnum._dash__dash__dash_;
					lClearRemote = lClearRemote || FlashControlMode(FlashGroupEnum.GroupA) != FlashControlModeEnum._dash__dash__dash_;
					lClearRemote = lClearRemote || FlashControlMode(FlashGroupEnum.GroupB) != FlashControlModeEnum._dash__dash__dash_;
					lClearRemote = lClearRemote || FlashControlMode(FlashGroupEnum.GroupC) != FlashControlModeEnum._dash__dash__dash_;
					if (lClearRemote)
					{
						bool lRepeatingFlash= false;
						lRepeatingFlash = lRepeatingFlash || (FlashControlMode(FlashGroupEnum.Master) == FlashControlModeEnum.RPT);
						lRepeatingFlash = lRepeatingFlash || (FlashControlMode(FlashGroupEnum.GroupA) == FlashControlModeEnum.RPT);
						lRepeatingFlash = lRepeatingFlash || (FlashControlMode(FlashGroupEnum.GroupB) == FlashControlModeEnum.RPT);
						lRepeatingFlash = lRepeatingFlash || (FlashControlMode(FlashGroupEnum.GroupC) == FlashControlModeEnum.RPT);
						if (FlashModel != FlashModelEnum.SU_dash_800)
						{
							Result += " " + ToDumpGroup(FlashGroupEnum.Master);
						}
						if ( FlashCommanderMode == FlashCommanderModeEnum.On )
						{
							Result += " " + ToDumpGroup(FlashGroupEnum.GroupA);
							Result += " " + ToDumpGroup(FlashGroupEnum.GroupB);
							Result += " " + ToDumpGroup(FlashGroupEnum.GroupC);
						}
						if (lRepeatingFlash)
						{
							Result += " " + string.Format("{0:D} x {1:D} Hz", FlashRPTx, FlashRPThz) + '\r' + '\n';
						}
				    }
				}
				else 
				{
					Result += " Model: Built-in" + '\r' + '\n';
				}
				return Result;
			}
		}
		
		// computation
		public static double DecodeComp( byte vComp ) {
			// The byte is reinterpreted as signed, negated and divided by 6: 0xFA (-6) gives 1.0,
			// 0x03 gives -0.5. The negation happens after promotion to int, so 0x80 gives 128/6 ≈
			// 21.33 with no overflow.
			return (-(sbyte)(vComp) / 6.0);
		}
		public static uint DecodePower( byte vComp ) {
			// Same formula as the per-record FlashPower: 2^(byte/6) truncated, so 6 gives 2 and 0
			// gives 1.
			return (uint)Math.Pow( 2.0, (vComp/6.0) );
		}

		// emitting
		public static string EmitFlashComp( int vFlashComp )
		{
			string lResult = "";
			// The int keeps only its low eight bits before decoding, so -6 becomes 0xFA and prints
			// "1.0", while 6 prints "-1.0".
			lResult += DecodeComp((byte)vFlashComp).ToString( "F1" );
			return lResult;
		}
		public static string EmitFlashOutput( uint vFlashOutput ) {
			string lResult = "";
			// Splits the value into whole stops and leftover sixths: 14 gives lWhole 2 and
			// lFractional 2.
			uint lWhole = vFlashOutput / 6;
			uint lFractional = vFlashOutput % 6;
			// The denominator is 2^lWhole, so 14 gives "1/4". C# masks an int shift count to its
			// low five bits, so this is a true power of two only while lWhole stays below 31.
			lResult += "1/" + (1 << (byte)lWhole).ToString();
			if ( lFractional != 0 ) 
			{
				// Any leftover sixths are shown as an extra negative EV suffix rather than folded
				// into the denominator, unlike DecodePower, which truncates 2^(v/6).
				lResult += " -" + Utility.RationalFormat((int)lFractional, 6, Utility.RationalFormatOption.Normal) + " EV";
			}
			return lResult;
		}
		
		// constants
		protected enum FlashModelEnum
		{
			/// <summary>
			/// FlashModel casts the raw type byte straight to these values; None carries no display
			/// string.
			/// </summary>
			None = 0,
			[ Utility.StringValueAttribute( "SB-800" ) ] SB_dash_800 = 1,
			[ Utility.StringValueAttribute( "SB-600" ) ] SB_dash_600 = 2,
			[ Utility.StringValueAttribute( "SU-800" ) ] SU_dash_800 = 3,
			[ Utility.StringValueAttribute( "SB-400" ) ] SB_dash_400 = 4,
			[ Utility.StringValueAttribute( "SB-900" ) ] SB_dash_900 = 5,
		}
		public enum FlashControlModeEnum
		{
			/// <summary>
			/// These values fit the four-bit fields masked out in FlashControlMode; only the first
			/// two have display strings set here.
			/// </summary>
			[ Utility.StringValueAttribute( "---" ) ]		_dash__dash__dash_	= 0,
			[ Utility.StringValueAttribute( "TTL-BL" ) ]	TTL_dash_BL   = 1,
			TTL					= 2,
			AA					= 3,
			A					= 4,
			GN					= 5,
			M					= 6,
			RPT					= 7,
		};
		public enum FlashGroupEnum
		{
			/// <summary>
			/// Every group switch matches these names, and any other value takes the default
			/// branch.
			/// </summary>
			Master = 0,
			GroupA = 1,
			GroupB = 2,
			GroupC = 3,
		};
		public enum FlashCommanderModeEnum
		{
			/// <summary>
			/// Matches the single bit that FlashCommanderMode extracts, so only 0 and 1 can occur.
			/// </summary>
			Off = 0,
			On = 1,
		};
	}
}
