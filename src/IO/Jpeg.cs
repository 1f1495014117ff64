/*
 * Parses individual JPEG marker segments, one class per marker kind, each built right after its
 * two-byte marker has been consumed from the stream. Most constructors read the 16-bit segment
 * length into the inherited _Length, then the payload, setting LastError and returning at the
 * first failed read. DHT and DRI then seek to the segment end computed from the marker offset, and
 * DQT skips lengths it cannot split into 65-byte tables. Nested FileElement classes parse the
 * repeated tables or components inside a segment. Each ToDump returns text only when the Metadata
 * feature is on, all but EOI also need JpegVerbose, and the Tag they print is assigned by
 * JpegDirectoryEntry.Create after construction.
 */
using System;

namespace ValteTra.IO
{
	/// <summary>0xFFD8</summary>
	public class JpegDirectoryEntry_SOI : JpegDirectoryEntry
	{
		/// <summary>
		/// SOI carries no length or payload, so nothing is read.
		/// </summary>
		public JpegDirectoryEntry_SOI(ref TiffStream rTiffStream)
		{
		}
		public string ToDump()
		{
			string s = "";
			if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
				Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
			{
				s += Tag + "\r\n";
			}
			return s;
		}
	}
	/// <summary>0xFFD9</summary>
	public class JpegDirectoryEntry_EOI : JpegDirectoryEntry
	{
		long _Position;
		public JpegDirectoryEntry_EOI(ref TiffStream rTiffStream)
		{
			// The marker's two bytes are already consumed, so subtracting 2 from Origin plus
			// Position gives the marker's own absolute offset; for example position 0x1000 with
			// origin 0 gives 0x0FFE.
			_Position = rTiffStream.Origin + rTiffStream.Position - 2;
		}
		public string ToDump()
		{
			string s = "";
			// Needs only the Metadata feature, and ends without a line break, unlike the other
			// dumps.
			if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
			{
				s += string.Format("{0:X8}: ", _Position);
				s += Tag;
			}
			return s;
		}
	}

	//	FFDB	DQT	Define quantization table(s)
	public class JpegDirectoryEntry_DQT : JpegDirectoryEntry
	{
		class QuantizationTable : FileElement
		{
			byte _Precision;
			byte _QuantizationTableIndex;
			byte[] _QuantizationValues = new byte[8 * 8];
			/// <summary>
			/// Reads one table: a byte whose high nibble is the precision and low nibble the table
			/// index (0x01 gives precision 0, index 1), then 64 byte values.
			/// </summary>
			public QuantizationTable(ref TiffStream rTiffStream)
			{
				byte b = 0;
				if ((LastError = rTiffStream.Read(ref b)) != null)
				{
					return;
				}
				_Precision = (byte)((b >> 4) & 0xF);
				_QuantizationTableIndex = (byte)((b >> 0) & 0xF);
				if ((LastError = rTiffStream.Read(ref _QuantizationValues)) != null)
				{
					return;
				}
			}
			public string ToDump()
			{
				string s = "";
				if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
					Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
				{
					s += string.Format("  Precision={0:D}", _Precision) + "\r\n";
					s += string.Format("  QuantizationTableIndex={0:D}", _QuantizationTableIndex) + "\r\n";
					// Prints the 64 values as eight rows of eight hex bytes, row h holding indexes
					// h*8 to h*8+7.
					for (int h = 0; h < 8; h++)
					{
						s += string.Format(" ");
						for (int i = 0; i < 8; i++)
						{
							s += string.Format(" {0:X2}", _QuantizationValues[(h * 8) + i]);
						}
						s += string.Format("\r\n");
					}
				}
				return s;
			}
		}

		QuantizationTable[] _QuantizationTable = new QuantizationTable[0];

		public JpegDirectoryEntry_DQT(ref TiffStream rTiffStream)
		{
			if ((LastError = rTiffStream.Read(ref _Length)) != null)
			{
				return;
			}
			// Each table is taken as 65 bytes (1 header + 64 values) after the 2-byte length; for
			// example a length of 132 gives two tables. Any other length, such as a 16-bit table's,
			// is skipped and leaves the table array empty.
			if (((_Length - 2) % 65) != 0)
			{
				// Length counts its own two bytes, which are already read, so adding Length - 2
				// lands on the next marker.
				rTiffStream.Position += _Length - 2;
				return;
			}
			int l = (_Length - 2) / 65;
			_QuantizationTable = new QuantizationTable[l];
			for (int i = 0; i < l; i++)
			{
				_QuantizationTable[i] = new QuantizationTable(ref rTiffStream);
				// The first failing table stops the loop, and the array slots after it stay null.
				if ((LastError = _QuantizationTable[i].LastError) != null)
				{
					return;
				}
			}
		}
		public string ToDump()
		{
			string s = "";
			if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
				Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
			{
				s += Tag + "\r\n";
				for (int i = 0; i < _QuantizationTable.Length; i++)
				{
					s += _QuantizationTable[i].ToDump();
				}
			}
			return s;
		}
	}
	//	FFC4	DHT	Define Huffman table(s)
	public class JpegDirectoryEntry_DHT : JpegDirectoryEntry
	{
		class HuffmanTable : FileElement
		{
			byte _Index;
			byte[] _Bits = new byte[16];
			byte[][] _Values = new byte[16][];
			/// <summary>
			/// Reads the index byte, 16 code-length counts, then for each length i exactly _Bits[i]
			/// symbol bytes; counts summing to 12 make the table 1 + 16 + 12 = 29 bytes.
			/// </summary>
			public HuffmanTable(ref TiffStream rTiffStream)
			{
				if ((LastError = rTiffStream.Read(ref _Index)) != null)
				{
					return;
				}
				if ((LastError = rTiffStream.Read(ref _Bits)) != null)
				{
					return;
				}
				for (int i = 0; i < 16; i++)
				{
					_Values[i] = new byte[_Bits[i]];
					if ((LastError = rTiffStream.Read(ref _Values[i])) != null)
					{
						return;
					}
				}
			}
			public string ToDump()
			{
				string s = "";
				if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
					Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
				{
					s += string.Format("  Index={0:D}", _Index) + "\r\n";
					for (int i = 0; i < 16; i++)
					{
						s += string.Format("  Bits[{0,2:D}]={1,3:D}; Values=", i, _Bits[i]);
						// A count above 16 starts its values on a new line, and values wrap every
						// 16 entries, so long lists stay in 16-column rows.
						if (_Bits[i] > 16)
						{
							s += "\r\n   ";
						}
						for (int h = 0; h < _Bits[i]; h++)
						{
							if ((h != 0) && ((h % 16) == 0))
							{
								s += "\r\n   ";
							}
							s += string.Format(" {0:X2}", _Values[i][h]);
						}
						s += "\r\n";
					}
				}
				return s;
			}
		}

		System.Collections.Generic.List<HuffmanTable> _HuffmanTables = new System.Collections.Generic.List<HuffmanTable>();

		public JpegDirectoryEntry_DHT(ref TiffStream rTiffStream, UInt32 vTagOffset)
		{
			if ((LastError = rTiffStream.Read(ref _Length)) != null)
			{
				return;
			}
			// Segment end is the marker offset plus the two marker bytes plus Length, which
			// includes the length field itself; a marker at 0x14 with length 31 ends at 0x14 + 2 +
			// 31 = 0x35.
			long l = vTagOffset + 2 + _Length;
			HuffmanTable t;
			// A segment may hold several tables, read until the end is reached; a table that fails
			// to read ends the loop without setting this entry's LastError.
			while (rTiffStream.Position < l)
			{
				t = new HuffmanTable(ref rTiffStream);
				if (t.LastError != null)
				{
					break;
				}
				_HuffmanTables.Add(t);
			}
			// Moving to the computed end keeps the next marker read aligned even when the tables
			// read stop short of or past the length.
			if (rTiffStream.Position != l)
			{
				rTiffStream.Position = l;
			}
		}
		public string ToDump()
		{
			string s = "";
			if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
				Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
			{
				s += Tag + "\r\n";
				for (int i = 0; i < _HuffmanTables.Count; i++)
				{
					s += string.Format(" Huffman Table#{0:D}", i) + "\r\n";
					s += _HuffmanTables[i].ToDump();
				}
			}
			return s;
		}
	}
	//	FFC0	SOF0	Start of frame (baseline)
	//	FFC1	SOF1	Start of frame (extended sequential, Huffman)
	//  FFC2    SOF2    Progressive DCT (SOF_2)
	//	FFC3	SOF3	Start of frame (lossless, Huffman)
	public class JpegDirectoryEntry_SOFn : JpegDirectoryEntry
	{
		class Component : FileElement
		{
			byte _ID;
			byte _Hsampling;
			byte _Vsampling;
			byte _QuantizationTableNumber;
			/// <summary>
			/// Reads three bytes: the component ID, a sampling byte split into horizontal (high
			/// nibble) and vertical (low nibble) factors, so 0x21 gives 2 and 1, and the
			/// quantization table number.
			/// </summary>
			public Component(ref TiffStream rTiffStream)
			{
				if ((LastError = rTiffStream.Read(ref _ID)) != null)
				{
					return;
				}
				byte b = 0;
				if ((LastError = rTiffStream.Read(ref b)) != null)
				{
					return;
				}
				_Hsampling = (byte)((b >> 4) & 0xF);
				_Vsampling = (byte)((b >> 0) & 0xF);
				if ((LastError = rTiffStream.Read(ref _QuantizationTableNumber)) != null)
				{
					return;
				}
			}
			public string ToDump()
			{
				string s = "";
				if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
					Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
				{
					s += string.Format("  ID={0:D}", _ID) + "\r\n";
					s += string.Format("  Hsampling={0:D}", _Hsampling) + "\r\n";
					s += string.Format("  Vsampling={0:D}", _Vsampling) + "\r\n";
					s += string.Format("  QuantizationTableNumber={0:D}", _QuantizationTableNumber) + "\r\n";
				}
				return s;
			}
		}

		byte _Precision;
		UInt16 _Y;
		UInt16 _X;
		byte _Nf;
		Component[] _Component;

		public UInt16 X { get { return _X; } }
		public UInt16 Y { get { return _Y; } }
		/// <summary>
		/// Reads the precision, height (Y) then width (X) as 16-bit values, the component count,
		/// then that many 3-byte components; a count of zero leaves an empty array.
		/// </summary>
		public JpegDirectoryEntry_SOFn(ref TiffStream rTiffStream, UInt16 vTag)
		{
			if ((LastError = rTiffStream.Read(ref _Length)) != null)
			{
				return;
			}
			if ((LastError = rTiffStream.Read(ref _Precision)) != null)
			{
				return;
			}
			if ((LastError = rTiffStream.Read(ref _Y)) != null)
			{
				return;
			}
			if ((LastError = rTiffStream.Read(ref _X)) != null)
			{
				return;
			}
			if ((LastError = rTiffStream.Read(ref _Nf)) != null)
			{
				return;
			}
			_Component = new Component[_Nf];
			for (int i = 0; i < _Component.Length; i++)
			{
				_Component[i] = new Component(ref rTiffStream);
				if ((LastError = _Component[i].LastError) != null)
				{
					return;
				}
			}
		}
		public string ToDump()
		{
			string s = "";
			if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
				Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
			{
				s += Tag + "\r\n";
				s += string.Format(" Precision={0:D}", _Precision) + "\r\n";
				s += string.Format(" Y={0:D}", _Y) + "\r\n";
				s += string.Format(" X={0:D}", _X) + "\r\n";
				for (int i = 0; i < _Component.Length; i++)
				{
					s += string.Format(" ComponentTable#{0:D}", i + 1);
					s += _Component[i].ToDump();
				}
			}
			return s;
		}
	}
	//	FFDD	DRI	Define restart interval
	public class JpegDirectoryEntry_DRI : JpegDirectoryEntry
	{
		UInt16 _RestartInterval;
		public JpegDirectoryEntry_DRI(ref TiffStream rTiffStream, UInt32 vTagOffset)
		{
			if ((LastError = rTiffStream.Read(ref _Length)) != null)
			{
				return;
			}
			// The end is computed as in DHT, so the usual length of 4 puts it 6 bytes past the
			// marker; the stream is moved there after the 16-bit interval is read.
			long l = vTagOffset + 2 + _Length;
			if ((LastError = rTiffStream.Read(ref _RestartInterval)) != null)
			{
				return;
			}
			if (rTiffStream.Position != l)
			{
				rTiffStream.Position = l;
			}
		}
		public string ToDump()
		{
			string s = "";
			if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
				Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
			{
				s += Tag + "\r\n";
				s += string.Format(" Restart Interval={0:D}", _RestartInterval) + "\r\n";
			}
			return s;
		}
	}
}
