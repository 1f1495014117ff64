/*
 * Reads one directory entry whose tag, type and count fields are each read as 32-bit values,
 * mapping type codes 1, 2 and 4 onto ASCII, BYTE and LONG and any other code onto UNDEFINED. The
 * count read from the stream is divided by the Bytes entry for that type before use. For tags
 * found in the tag table, other than MakerNote and DngPrivateData, the value is loaded either
 * inline from the four bytes after the count or from the offset stored there, and the stream
 * position is restored afterwards. Other tags keep only the raw offset. Any failed read makes the
 * method return null.
 */
namespace ValteTra.IO
{
    public class TiffDirectoryEntryPhaseOne : TiffDirectoryEntry
    {
        public new static TiffDirectoryEntry Create(ref FileElement rParent, ref TiffStream rTiffStream, ref TiffTagInfo[] rTiffTagInfo)
        {
            TiffDirectoryEntry tifddret = null;

            uint utag = 0;
            if (rTiffStream.Read(ref utag) == null)
            {
                TiffTagInfo ttitag = TiffTagInfo.Lookup(ref rTiffTagInfo, (ushort)utag);

                uint utypetemp = 0;
                if (rTiffStream.Read(ref utypetemp) == null)
                {
                    TiffDirectoryEntryType ttde;
                    switch (utypetemp)
                    {
                        case 1: ttde = TiffDirectoryEntryType.ASCII; break;
                        case 2: ttde = TiffDirectoryEntryType.BYTE; break;
                        case 4: ttde = TiffDirectoryEntryType.LONG; break;
                        default: ttde = TiffDirectoryEntryType.UNDEFINED; break;
                    }

                    uint ucount = 0;
                    if (rTiffStream.Read(ref ucount) == null)
                    {
                        // The division is integer and truncates: if Bytes gives 4 for the type, a
                        // stored 12 becomes 3 and a stored 13 also becomes 3.
                        ucount /= (ushort)TiffDirectoryEntry.Bytes[(int)ttde];

                        uint uvalueoroffset = 0;

                        TiffDirectoryEntryValue ttdev = null;
                        if (ttitag != null && ttitag.Name != "MakerNote" && ttitag.Name != "DngPrivateData")
                        {
                            // At most 256 elements are loaded into the value, while the entry
                            // built below still receives the full ucount.
                            ttdev = TiffDirectoryEntryValue.Create(ttde, ucount > 256 ? 256 : ucount);
                            // A value whose total size fits in four bytes is stored inline in the
                            // entry instead of behind an offset.
                            if (TiffDirectoryEntry.Bytes[(int)ttde] * ucount <= 4)
                            {
                                long lpos = rTiffStream.Position;
                                if (ttdev.Read(ref rTiffStream) != null)
                                {
                                    return tifddret;
                                }
                                // Advancing by exactly four bytes from the saved position leaves
                                // the stream at the end of this entry, whatever the value read
                                // actually consumed.
                                rTiffStream.Position = lpos + 4;
                            }
                            else
                            {
                                if (rTiffStream.Read(ref uvalueoroffset) != null)
                                {
                                    return tifddret;
                                }
                                long lpos = rTiffStream.Position;
                                rTiffStream.Position = uvalueoroffset;

                                if (ttdev.Read(ref rTiffStream) != null)
                                {
                                    return tifddret;
                                }
                                // Returning to just after the offset field lets the caller
                                // continue with the following entry.
                                rTiffStream.Position = lpos;
                            }
                        }
                        else
                        {
                            // Unknown tags, MakerNote and DngPrivateData only record the offset,
                            // and ttdev stays null.
                            if (rTiffStream.Read(ref uvalueoroffset) != null)
                            {
                                return tifddret;
                            }
                        }

                        tifddret = new TiffDirectoryEntry(ref rParent, ref rTiffStream, (ushort)utag, ttde, ucount, uvalueoroffset, ttdev, ref ttitag);
                    }
                }
            }

            return tifddret;
        }

        public TiffDirectoryEntryPhaseOne()
        {
        }
    }
}
