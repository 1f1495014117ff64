/*
 * Reads the directory of an X3F file and starts a reader for each image it lists. The last four
 * bytes of the stream give the directory's offset. After the identifier, version and count,
 * entries are read in order: property entries are passed to ImageProperties, and the first C-type
 * entry is kept as the file data directory. Only after all entries are read does each I-type entry
 * get an X3fData reader with that directory.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace ValteTra.IO
{
    public class X3fDirectory : FileElement
    {
        private uint _HeaderOffset = 0;
        private uint _Identifier = 0;
        private uint _Version = 0;
        uint _Entries = 0;

        public uint Entries
        {
            get { return _Entries; }
            private set { _Entries = value; }
        }

        internal X3fDirectoryEntry[] _X3fDirectoryEntry;

        public X3fDirectory(ref FileElement rParent, ref TiffStream rTiffStream)
        {
            Parent = rParent;
            FileElement thisX3fDirectory = this;

            _HeaderOffset = 0;
            // The offset sits in the final four bytes, so reading starts four bytes before the end
            // of the stream.
            rTiffStream.Seek(-4, SeekOrigin.End);
            if (null != (LastError = rTiffStream.Read(ref _HeaderOffset)))
            {
                return;
            }

            rTiffStream.Seek(_HeaderOffset, SeekOrigin.Begin);

            if (null != (LastError = rTiffStream.Read(ref _Identifier)))
            {
                return;
            }
            if (null != (LastError = rTiffStream.Read(ref _Version)))
            {
                return;
            }
            if (null != (LastError = rTiffStream.Read(ref _Entries)))
            {
                return;
            }

            List<X3fDirectoryEntry> directoryEntries = new List<X3fDirectoryEntry>();

            X3fDirectoryEntryC FileDataDirectory = null;
            uint i;
            for (i = 0; i < Entries; i++ )
            {
                X3fDirectoryEntry directoryEntry = X3fDirectoryEntry.NewX3fDirectoryEntry(ref thisX3fDirectory, ref rTiffStream);
                if (null == directoryEntry)
                {
                    LastError = new FileError("X3fDirectoryEntry == null");
                    break;
                }
                // Added before the error check, so a failing entry is still kept.
                directoryEntries.Add(directoryEntry);
                if (null != (LastError = directoryEntry.LastError))
                {
                    break;
                }

                // gather the properties
                X3fDirectoryEntryP Property = directoryEntry as X3fDirectoryEntryP;
                if (null != Property)
                {
                    ImageProperties.Gather(ref Property);
                    continue;
                }

                if (null == FileDataDirectory)
                {
                    FileDataDirectory = directoryEntry as X3fDirectoryEntryC;
                    continue;
                }
            }

            _X3fDirectoryEntry = directoryEntries.ToArray();
            // Entries becomes the number actually kept: if the header says 10 and the 4th entry
            // fails, it is 4.
            Entries = (uint)_X3fDirectoryEntry.Length;

            // scan for image in the directory

            for (i = 0; i < Entries; i++)
            {
                X3fDirectoryEntryI Image = _X3fDirectoryEntry[i] as X3fDirectoryEntryI;
                if (null != Image)
                {
                    // Runs after the whole list is read, so a C entry listed after an image is
                    // still found. FileDataDirectory may be null when no C entry exists, and
                    // readers are built even after an entry error.
                    new X3fData(ref rTiffStream, ref Image, ref FileDataDirectory);
                }
            }
        }

        public string ToDump()
        {
            string strDump = "";
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata))
            {
                strDump += String.Format("{0:X8}: X3F directory #={1:D}", _HeaderOffset, Entries);
            }
            return strDump;
        }
    }
}
