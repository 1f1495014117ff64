/*
 * Base type for parsed JPEG marker segments, plus a factory that picks the parser for a marker
 * already read from the stream. Create records where the marker began and dispatches on its value.
 * APPn segments are dispatched a second time by the identifier text at the start of their payload.
 */
using System;

namespace ValteTra.IO
{
	public class JpegDirectoryEntry : FileElement
	{
		UInt32 _Offset;
		public enum JpegTag
		{
			SOF0 = 0xffc0, SOF1 = 0xffc1, SOF2 = 0xffc2, SOF3 = 0xffc3, DHT = 0xffc4,
			SOI = 0xffd8, EOI = 0xffd9, SOS = 0xffda, DQT = 0xffdb,
			DRI = 0xffdd,
			APP0 = 0xffe0, APP1 = 0xffe1, APP2 = 0xffe2, APP3 = 0xffe3, APP4 = 0xffe4, APP5 = 0xffe5, APP6 = 0xffe6, APP7 = 0xffe7, APP8 = 0xffe8, APP9 = 0xffe9, APP10 = 0xffea, APP11 = 0xffeb, APP12 = 0xffec, APP13 = 0xffed, APP14 = 0xffee, APP15 = 0xffef,
		}
		JpegTag _Tag;
		protected UInt16 _Length;
		public UInt16 Length { get { return _Length; } }
		public JpegTag Tag { get { return _Tag; } }
		public static JpegDirectoryEntry Create(ref FileElement rParent, ref TiffStream rTiffStream, UInt16 vTag)
		{
			JpegDirectoryEntry e = null;
			// The marker was read just before this call, so the marker's offset is two bytes back;
			// parsers use it to find the segment end.
			UInt32 offset = (UInt32)(rTiffStream.Position - 2);
			JpegTag t = (JpegTag)vTag;
			switch (t)
			{
				case JpegTag.SOI:
					e = new JpegDirectoryEntry_SOI(ref rTiffStream);
					break;
				case JpegTag.APP0:
				case JpegTag.APP1:
				case JpegTag.APP2:
				case JpegTag.APP3:
				case JpegTag.APP4:
				case JpegTag.APP5:
				case JpegTag.APP6:
				case JpegTag.APP7:
				case JpegTag.APP8:
				case JpegTag.APP9:
				case JpegTag.APP10:
				case JpegTag.APP11:
				case JpegTag.APP12:
				case JpegTag.APP13:
				case JpegTag.APP14:
				case JpegTag.APP15:
					e = JpegDirectoryEntry_APPn(ref rTiffStream, offset);
					break;
				case JpegTag.DQT:
					e = new JpegDirectoryEntry_DQT(ref rTiffStream);
					break;
				case JpegTag.SOF0:
				case JpegTag.SOF1:
				case JpegTag.SOF2:
				case JpegTag.SOF3:
					e = new JpegDirectoryEntry_SOFn(ref rTiffStream, vTag);
					break;
				case JpegTag.DHT:
					e = new JpegDirectoryEntry_DHT(ref rTiffStream, offset);
					break;
				case JpegTag.SOS:
					e = new JpegDirectoryEntry_SOS(ref rTiffStream);
					break;
				case JpegTag.EOI:
					e = new JpegDirectoryEntry_EOI(ref rTiffStream);
					break;
				case JpegTag.DRI:
					e = new JpegDirectoryEntry_DRI(ref rTiffStream, offset);
					break;
			}
			// Parent, offset and tag are set only on success; an unrecognized tag returns null,
			// and a failed parse returns the entry with its error but a default tag.
			if ((e != null) && (e.LastError == null))
			{
				e.Parent = rParent;
				e._Offset = offset;
				e._Tag = t;
			}
			return e;
		}
		public static JpegDirectoryEntry JpegDirectoryEntry_APPn(ref TiffStream rTiffStream, UInt32 vTagOffset)
		{
			// A failed read returns this entry with the read's error.
			JpegDirectoryEntry e = new JpegDirectoryEntry();
			UInt16 l = 0;
			if ((e.LastError = rTiffStream.Read(ref l)) != null)
			{
				return e;
			}
			string appname = "";
			// The identifier is only peeked: the position is restored so the chosen parser starts
			// right after the length field.
			long p = rTiffStream.Position;
			char[] a = new char[0x21];
			if ((e.LastError = rTiffStream.Read(ref a)) != null)
			{
				return e;
			}
			rTiffStream.Position = p;
			// Forcing the last slot to NUL guarantees IndexOf finds a terminator, so the name is
			// the text before the first NUL, such as Exif from the bytes Exif followed by two
			// NULs.
			a[a.Length - 1] = (char)0;
			appname = new string(a);
			appname = appname.Substring(0, appname.IndexOf('\0'));
			// Only Exif has its own parser; every other identifier, an empty one included, goes to
			// the entry that skips the segment.
			switch (appname)
			{
				case "Exif":
					e = new JpegDirectoryEntry_APP_Exif(ref rTiffStream, vTagOffset, l);
					break;
				default:
					e = new JpegDirectoryEntry_APP_Unimplemented(ref rTiffStream, vTagOffset, l, appname);
					break;
			}
			return e;
		}
	}
}
