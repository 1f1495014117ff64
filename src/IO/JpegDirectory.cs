/*
 * Reads the JPEG marker sequence from the stream into an ordered list of entries, stopping after
 * the start-of-scan segment, and finds entries by tag.
 */
using System;

namespace ValteTra.IO
{
	public class JpegDirectory : FileElement
	{
		System.Collections.Generic.List<JpegDirectoryEntry> _DirectoryEntries = new System.Collections.Generic.List<JpegDirectoryEntry>();
		public int Entries
		{
			get { return _DirectoryEntries.Count; }
		}
		/// <summary>
		/// The first marker must be one that Create recognizes, or an error naming its hex value is
		/// set; later unknown markers end the list with no error.
		/// </summary>
		public JpegDirectory(ref FileElement rParent, ref TiffStream rTiffStream)
		{
			Parent = rParent;
			UInt16 u = 0;
			if ((LastError = rTiffStream.Read(ref u)) != null)
			{
				return;
			}
			FileElement f = this;
			JpegDirectoryEntry e = JpegDirectoryEntry.Create(ref f, ref rTiffStream, u);
			if (e == null)
			{
				LastError = new FileError("Jpeg Tag not found (" + u.ToString("X4") + ")");
				return;
			}
			if ((LastError = e.LastError) != null)
			{
				return;
			}
			_DirectoryEntries.Add(e);

			// The loop test comes after each add, so the SOS entry is kept and parsing stops right
			// after it, before the scan data.
			do
			{
				if ((LastError = rTiffStream.Read(ref u)) != null)
				{
					return;
				}
				e = JpegDirectoryEntry.Create(ref f, ref rTiffStream, u);
				if (e == null)
				{
					break;
				}
				if ((LastError = e.LastError) != null)
				{
					return;
				}
				_DirectoryEntries.Add(e);
			}
			while (u != 0xFFDA);	//	Start of Scan
		}
		/// <summary>
		/// Returns the first entry with the tag, or null if there is none.
		/// </summary>
		public JpegDirectoryEntry Find(JpegDirectoryEntry.JpegTag vTag)
		{
			JpegDirectoryEntry e = null;
			foreach (JpegDirectoryEntry i in _DirectoryEntries)
			{
				if (i.Tag == vTag)
				{
					e = i;
					break;
				}
			}
			return e;
		}
	}
}
