/*
 * Records the identifier of an APPn segment that has no dedicated parser and skips its payload.
 */
using System;

namespace ValteTra.IO
{
	public class JpegDirectoryEntry_APP_Unimplemented : JpegDirectoryEntry
	{
		string _AppName;
		public JpegDirectoryEntry_APP_Unimplemented(ref TiffStream rTiffStream, UInt32 vTagOffset, UInt16 vLength, string vAppName)
		{
			_AppName = vAppName;
			// Marker offset plus 2 plus Length is the next marker; for example 0x02 + 2 + 16 =
			// 0x14.
			rTiffStream.Position = vTagOffset + 2 + vLength;
		}
		public string ToDump()
		{
			string s = "";
			if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata) &&
				Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose))
			{
				s += Tag + " " + _AppName + " (Unimplemented)" + "\r\n";
			}
			return s;
		}
	}
}
