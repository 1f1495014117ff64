/*
 * Parses an Exif APPn segment by reading its embedded TIFF structure from the same stream, then
 * moves to the segment's end.
 */
using System;
using System.IO;

namespace ValteTra.IO
{
	public class JpegDirectoryEntry_APP_Exif : JpegDirectoryEntry
	{
		public JpegDirectoryEntry_APP_Exif(ref TiffStream rTiffStream, UInt32 vTagOffset, UInt16 vLength)
		{
			rTiffStream.Seek((long)"Exif\0\0".Length, SeekOrigin.Current);
			FileElement parent = this;
			TiffFile body = new TiffFile(ref parent, ref rTiffStream, true);
			// Origin and byte order are saved before Read and restored after it, and the stream is
			// moved to the segment end even when Read fails.
			TiffStream.EnumByteOrder bo = rTiffStream.ByteOrder;
			long origin = rTiffStream.Origin;
			LastError = body.Read();
			rTiffStream.Origin = origin;
			rTiffStream.ByteOrder = bo;
			rTiffStream.Position = vTagOffset + 2 + vLength;
		}
		public string ToDump()
		{
			string s = "";
			if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
				Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
			{
				s += Tag + " Exif" + "\r\n";
			}
			return s;
		}
	}
}
