/*
 * Splits a stream into tagged records until the stream ends. NtcDirectory's constructor calls
 * NtcDirectoryEntry.Create in a loop, and each call reads a 32-bit tag, a 14-character signature
 * and a length word. The handler that NtcTagInfo.Ntc lists for the tag, or UnknownProc, then
 * builds the entry. Create then seeks to the record's end, so the next record starts in the right
 * place whatever the handler consumed. The first null entry or entry error ends the loop and is
 * kept in LastError.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace ValteTra.IO
{
    public class NtcDirectoryEntry
        : FileElement
    {
        #region Protected Fields

        protected NtcTagInfo.NtcTag _NtcTag;
        protected UInt32 _Length;

        #endregion

        #region Static Methods.

        /// <summary>
        /// Returns null if any of the three header reads fails or if the handler yields null.
        /// </summary>
        public static NtcDirectoryEntry Create(ref FileElement rParent, ref TiffStream rTiffStream)
        {
            NtcDirectoryEntry nde = null;

            UInt32 tmpHolder = 0;
            FileError fe = rTiffStream.Read(ref tmpHolder);
            if (fe != null)
            {
                return nde;
            }
            NtcTagInfo.NtcTag _NtcTag = (NtcTagInfo.NtcTag)tmpHolder;

            char[] signature = new char[14];
            fe = rTiffStream.Read(ref signature);
            if (fe != null)
            {
                return nde;
            }

            UInt32 _Length = 0;
            // The end is counted from the start of the length field: a length word at position 100
            // holding 0x20 puts the next record at 132.
            long nextOffset = rTiffStream.Position;
            fe = rTiffStream.Read(ref _Length);
            if (fe != null)
            {
                return nde;
            }
            // Only the low 16 bits count, so 0x00010020 gives 0x20.
            _Length &= 0xFFFF;
            nextOffset += _Length;

            // Check for a match.
            foreach (NtcTagInfo ti in NtcTagInfo.Ntc)
            {
                if (ti.Tag == _NtcTag)
                {
                    nde = ti.Proc(ref rTiffStream, _NtcTag, _Length);
                    break;
                }
            }

            if (nde == null)
            {
                nde = NtcTagInfo.UnknownProc(ref rTiffStream, _NtcTag, _Length);
            }

            if (nde != null)
            {
                // Set Length with tag.
                nde._NtcTag = _NtcTag;
                nde._Length = _Length;

                // The parent and the realignment are applied only when the caller is an
                // NtcDirectory, matched by runtime type name. Other callers get the stream where
                // the handler left it.
                if (rParent.GetType().Name == "NtcDirectory")
                {
                    nde.Parent = rParent;

                    if (rTiffStream.Position != nextOffset)
                    {
                        // Adjust stream to only include this tag.
                        rTiffStream.Position = nextOffset;
                    }
                }
            }

            return nde;
        }

        #endregion

        #region Constructor(s).

        public NtcDirectoryEntry()
        { }

        #endregion
    }

    public class NtcDirectory
        : FileElement
    {
        #region Private Fields.


        private long _Position;
        private List<NtcDirectoryEntry> _NtcDirectoryEntry = new List<NtcDirectoryEntry>();

        #endregion

        #region Constructor(s).

        public NtcDirectory(ref FileElement rParent, ref TiffStream rTiffStream)
        {
            Parent = rParent;
            _Position = rTiffStream.Origin + rTiffStream.Position;

            FileElement current = this;
            NtcDirectoryEntry nde = null;
            // At least one entry is always attempted, even when the stream is already at its end.
            do
            {
                nde = NtcDirectoryEntry.Create(ref current, ref rTiffStream);
                if (nde == null)
                {
                    LastError = new FileError("oNtcDirectoryEntry == null");
                    return;
                }
                else if ((LastError = nde.LastError) != null)
                {
                    return;
                }
                _NtcDirectoryEntry.Add(nde);
            }
            while (rTiffStream.Position < rTiffStream.Length);
        }

        #endregion

        #region Utility Functions.

        public string ToDump()
        {
            string buffer = "";

            buffer += String.Format("{0:X8}: NtcDirectory - #={1:D}",
                _Position, _NtcDirectoryEntry.Count);

            return buffer;
        }

        #endregion
    }
} // namespace IO
