/*
 * Turns the raw bytes of a flash information directory entry into a short multi-line text summary.
 * FlashInfoProc decodes the four-character version at the start of the entry's byte array and
 * picks the matching nested layout class. That class's constructor then reads every field in order
 * from a TiffStream over the same bytes. The shared base class answers mode, output and
 * compensation queries per flash group, using defaults where a layout supplies nothing.
 * FlashInfoProc lists the master and, when commander mode is on, the remote groups. Read errors
 * and length mismatches come back through LastError and are appended to the text.
 */
using System;
using System.Text;

namespace ValteTra.IO
{
    /// <summary>
    /// Holds no instance state of its own; all work happens in the static FlashInfoProc and the
    /// private layout classes below it.
    /// </summary>
    public class FlashInfo : FileElement
    {
        /// <summary>
        /// Base for every layout: keeps the fields all versions share and routes per-group queries
        /// by switch. Its virtual group members default to the "---" mode, zero output, zero
        /// compensation and zero Groups, so a layout that overrode none of them would report only
        /// the master.
        /// </summary>
        private class FlashInfoStruct : FileElement
        {
            /// <summary>
            /// Four characters filled by the first read; FlashInfoProc prints them as two
            /// characters, a dot and the rest, so "0103" appears as "v01.03".
            /// </summary>
            protected char[] _Version = new char[4];
            public string Version { get { return new String(_Version); } }
            /// <summary>
            /// The getter hands out this same array, and FlashInfoProc only prints its four bytes
            /// as hex.
            /// </summary>
            protected byte[] _FlashModel = new byte[4];
            public byte[] FlashModel { get { return _FlashModel; } }
            /// <summary>
            /// Only bit 0x10 of this byte is interpreted, through WideFlashAdapter; for example
            /// 0x13 has that bit set and gives true, while 0x03 gives false.
            /// </summary>
            protected byte _ExternalFlashFlags;

            public bool WideFlashAdapter { get { return (_ExternalFlashFlags & 0x10) == 0x10; } }
            /// <summary>
            /// One byte carries two values: bit 7 becomes FlashCommanderMode and the low four bits
            /// become the master control mode. For example 0x81 gives commander 1 and master mode
            /// 1, and 0x06 gives commander 0 and mode 6; bits 4 to 6 are not looked at.
            /// </summary>
            protected byte _FlashMasterMode;
            public Flash.FlashCommanderModeEnum FlashCommanderMode { get { return (Flash.FlashCommanderModeEnum)((_FlashMasterMode >> 7) & 1); } }
            protected Flash.FlashControlModeEnum FlashMasterMode { get { return (Flash.FlashControlModeEnum)(_FlashMasterMode & 0xF); } }
            /// <summary>
            /// The same byte is exposed two ways: as an unsigned output level for manual and repeat
            /// modes and as a compensation value for TTL modes. Both return the raw 0 to 255 value,
            /// with no sign conversion in this class.
            /// </summary>
            protected byte _FlashMasterOutput;
            protected uint FlashMasterOutput { get { return (uint)_FlashMasterOutput; } }
            protected int FlashMasterExposureComp { get { return (int)_FlashMasterOutput; } }
            /// <summary>
            /// Focal length, repeat rate and repeat count are each a single byte widened to uint,
            /// so each ranges from 0 to 255.
            /// </summary>
            protected byte _FlashFocalLength;
            public uint FlashFocalLength { get { return (uint)_FlashFocalLength; } }
            protected byte _RepeatingFlashRate;
            public uint RepeatingFlashRate { get { return (uint)_RepeatingFlashRate; } }
            protected byte _RepeatingFlashCount;
            public uint RepeatingFlashCount { get { return (uint)_RepeatingFlashCount; } }

            /// <summary>
            /// Master comes from the field read in the constructor, groups A to C from the layout's
            /// overrides; any other group value falls through to 0, the same as a group the layout
            /// does not carry.
            /// </summary>
            public int FlashExposureComp(Flash.FlashGroupEnum vFlashGroup)
            {
                switch(vFlashGroup)
                {
                    case Flash.FlashGroupEnum.Master:
                        return FlashMasterExposureComp;
                    case Flash.FlashGroupEnum.GroupA:
                        return FlashGroupAExposureComp;
                    case Flash.FlashGroupEnum.GroupB:
                        return FlashGroupBExposureComp;
                    case Flash.FlashGroupEnum.GroupC:
                        return FlashGroupCExposureComp;
                }
                return 0;
            }

            /// <summary>
            /// Defaults for the base class; each of the four layout classes below overrides all of
            /// these group members.
            /// </summary>
            protected virtual Flash.FlashControlModeEnum FlashGroupAMode { get{ return Flash.FlashControlModeEnum._dash__dash__dash_;} }
            protected virtual Flash.FlashControlModeEnum FlashGroupBMode { get{ return Flash.FlashControlModeEnum._dash__dash__dash_;} }
            protected virtual Flash.FlashControlModeEnum FlashGroupCMode { get{ return Flash.FlashControlModeEnum._dash__dash__dash_;} }
            
            protected virtual uint FlashGroupAOutput { get{ return 0;} }
            protected virtual uint FlashGroupBOutput { get{ return 0;} }
            protected virtual uint FlashGroupCOutput { get{ return 0;} }
            protected virtual int FlashGroupAExposureComp { get{ return 0;} }
            protected virtual int FlashGroupBExposureComp { get{ return 0;} }
            protected virtual int FlashGroupCExposureComp { get{ return 0;} }
            /// <summary>
            /// Number of remote groups FlashInfoProc lists after the master when commander mode is
            /// On; 0 here would mean a master line only.
            /// </summary>
            public virtual uint Groups { get {return 0; } }

            /// <summary>
            /// Same dispatch as FlashExposureComp; an unmatched group returns the "---" member,
            /// which FlashInfoProc prints by name with no value after it.
            /// </summary>
            public Flash.FlashControlModeEnum FlashMode(Flash.FlashGroupEnum vFlashGroup)
            {
                switch (vFlashGroup)
                {
                    case Flash.FlashGroupEnum.Master:
                        return FlashMasterMode;
                    case Flash.FlashGroupEnum.GroupA:
                        return FlashGroupAMode;
                    case Flash.FlashGroupEnum.GroupB:
                        return FlashGroupBMode;
                    case Flash.FlashGroupEnum.GroupC:
                        return FlashGroupCMode;
                }
                return Flash.FlashControlModeEnum._dash__dash__dash_;
            }

            /// <summary>
            /// Unsigned counterpart of FlashExposureComp for manual and repeat modes; an unmatched
            /// group returns 0.
            /// </summary>
            public uint FlashOutput(Flash.FlashGroupEnum vFlashGroup)
            {
                switch (vFlashGroup)
                {
                    case Flash.FlashGroupEnum.Master:
                        return FlashMasterOutput;
                    case Flash.FlashGroupEnum.GroupA:
                        return FlashGroupAOutput;
                    case Flash.FlashGroupEnum.GroupB:
                        return FlashGroupBOutput;
                    case Flash.FlashGroupEnum.GroupC:
                        return FlashGroupCOutput;
                }
                return 0;
            }
        }

        /// <summary>
        /// Version 0100 layout, read in this order: version, model, flags, master mode, master
        /// output, focal length, repeat rate, repeat count, one byte kept in _U2, two control-mode
        /// bytes and three output bytes. Groups is 2, so FlashInfoProc lists M, A and B, although
        /// three output bytes are read.
        /// </summary>
        private class FlashInfoStruct_0100 : FlashInfoStruct
        {
            /// <summary>
            /// Read in its position between the repeat count and the control-mode bytes so that
            /// every later field lines up with the buffer.
            /// </summary>
            private byte _U2;
            private byte[] _FlashGroupControlMode = new byte[2];
            private byte[] _FlashGroupOutput = new byte[3];
            /// <summary>
            /// Starts false, so any constructor path that stops before the final check leaves Valid
            /// false.
            /// </summary>
            private bool _valid = false;

            /// <summary>
            /// Group A sits in the low nibble of control byte 0, B in the low nibble and C in the
            /// high nibble of control byte 1; for example a second byte of 0x21 gives B mode 1 and
            /// C mode 2.
            /// </summary>
            protected override Flash.FlashControlModeEnum FlashGroupAMode { get { return (Flash.FlashControlModeEnum)(_FlashGroupControlMode[0] & 0xF); } }
            protected override Flash.FlashControlModeEnum FlashGroupBMode { get { return (Flash.FlashControlModeEnum)(_FlashGroupControlMode[1] & 0xF); } }
            protected override Flash.FlashControlModeEnum FlashGroupCMode { get { return (Flash.FlashControlModeEnum)((_FlashGroupControlMode[1] >> 4) & 0xF); } }
            protected override uint FlashGroupAOutput { get { return _FlashGroupOutput[0]; } }
            protected override uint FlashGroupBOutput { get { return _FlashGroupOutput[1]; } }
            protected override uint FlashGroupCOutput { get { return _FlashGroupOutput[2]; } }
            /// <summary>
            /// Each group's compensation is the same raw output byte as its output level, returned
            /// as an int from 0 to 255.
            /// </summary>
            protected override int FlashGroupAExposureComp { get { return _FlashGroupOutput[0]; } }
            protected override int FlashGroupBExposureComp { get { return _FlashGroupOutput[1]; } }
            protected override int FlashGroupCExposureComp { get { return _FlashGroupOutput[2]; } }
            public override uint Groups { get; } = 2; 

            public bool Valid { get { return _valid; } }
            /// <summary>
            /// Parses the whole entry buffer, version bytes included. Each read stores its result
            /// in LastError, and the next read runs only if that result equals FileError.None. The
            /// first failing read therefore stops parsing and leaves the later fields at their
            /// defaults.
            /// </summary>
            public FlashInfoStruct_0100(byte[] byteBuffer)
            {
                 // The stream starts at offset 0 of the entry, so Version is read again here even
                 // though FlashInfoProc already decoded it.
                 System.IO.Stream lStream = new System.IO.MemoryStream(byteBuffer);
                TiffStream rTiffStream = new TiffStream(ref lStream);
                if((LastError = rTiffStream.Read(ref _Version)) == FileError.None)
                {
                    if ((LastError = rTiffStream.Read(ref _FlashModel)) == FileError.None)
                    {
                        if ((LastError = rTiffStream.Read(ref _ExternalFlashFlags)) == FileError.None)
                        {
                            if ((LastError = rTiffStream.Read(ref _FlashMasterMode)) == FileError.None)
                            {
                                if ((LastError = rTiffStream.Read(ref _FlashMasterOutput)) == FileError.None)
                                {
                                    if ((LastError = rTiffStream.Read(ref _FlashFocalLength)) == FileError.None)
                                    {
                                        if ((LastError = rTiffStream.Read(ref _RepeatingFlashRate)) == FileError.None)
                                        {
                                            if ((LastError = rTiffStream.Read(ref _RepeatingFlashCount)) == FileError.None)
                                            {
                                                if ((LastError = rTiffStream.Read(ref _U2)) == FileError.None)
                                                {
                                                    if ((LastError = rTiffStream.Read(ref _FlashGroupControlMode)) == FileError.None)
                                                    {
                                                        if ((LastError = rTiffStream.Read(ref _FlashGroupOutput)) == FileError.None)
                                                        {
                                                            // Valid only when every read succeeded and the
                                                            // stream ended exactly after the last output byte. A
                                                            // buffer with trailing bytes is invalid even though
                                                            // every field was filled.
                                                            _valid = (lStream.Position == lStream.Length);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                   
                }
                // Any invalid outcome, whether a failed read or a leftover length, replaces
                // LastError with this message, so the specific read error is not kept.
                if (!Valid)
                {
                    LastError = new FileError("ERROR: Length mismatch for FlashInfoStruct_0100");
                }
            }
        }

        /// <summary>
        /// Version 0101 layout: same fields, order and sizes as 0100, but the nibbles of the second
        /// control byte are swapped, and Groups is 3 so group C is listed too.
        /// </summary>
        private class FlashInfoStruct_0101 : FlashInfoStruct
        {
            private byte _U2;
            private byte[] _FlashGroupControlMode = new byte[2];
            private byte[] _FlashGroupOutput = new byte[3];
            private bool _valid = false;
            protected override Flash.FlashControlModeEnum FlashGroupAMode { get { return (Flash.FlashControlModeEnum)(_FlashGroupControlMode[0] & 0xF); } }
            /// <summary>
            /// B now comes from the high nibble and C from the low nibble; a second byte of 0x21
            /// gives B mode 2 and C mode 1, the reverse of the 0100 result.
            /// </summary>
            protected override Flash.FlashControlModeEnum FlashGroupBMode { get { return (Flash.FlashControlModeEnum)((_FlashGroupControlMode[1] & 0xF0)>> 4); } }
            protected override Flash.FlashControlModeEnum FlashGroupCMode { get { return (Flash.FlashControlModeEnum)((_FlashGroupControlMode[1] & 0xF) ); } }
            protected override uint FlashGroupAOutput { get { return _FlashGroupOutput[0]; } }
            protected override uint FlashGroupBOutput { get { return _FlashGroupOutput[1]; } }
            protected override uint FlashGroupCOutput { get { return _FlashGroupOutput[2]; } }
            protected override int FlashGroupAExposureComp { get { return _FlashGroupOutput[0]; } }
            protected override int FlashGroupBExposureComp { get { return _FlashGroupOutput[1]; } }
            protected override int FlashGroupCExposureComp { get { return _FlashGroupOutput[2]; } }
            public override uint Groups { get; } = 3;
            public bool Valid { get { return _valid; } }
            /// <summary>
            /// Same chained reads and end-of-buffer rule as the 0100 constructor; the first failed
            /// read stops parsing and any invalid outcome sets the mismatch message.
            /// </summary>
            public FlashInfoStruct_0101(byte[] byteBuffer)
            {
                System.IO.Stream lStream = new System.IO.MemoryStream(byteBuffer);
                TiffStream rTiffStream = new TiffStream(ref lStream);
                if ((LastError = rTiffStream.Read(ref _Version)) == FileError.None)
                {
                    if ((LastError = rTiffStream.Read(ref _FlashModel)) == FileError.None)
                    {
                        if ((LastError = rTiffStream.Read(ref _ExternalFlashFlags)) == FileError.None)
                        {
                            if ((LastError = rTiffStream.Read(ref _FlashMasterMode)) == FileError.None)
                            {
                                if ((LastError = rTiffStream.Read(ref _FlashMasterOutput)) == FileError.None)
                                {
                                    if ((LastError = rTiffStream.Read(ref _FlashFocalLength)) == FileError.None)
                                    {
                                        if ((LastError = rTiffStream.Read(ref _RepeatingFlashRate)) == FileError.None)
                                        {
                                            if ((LastError = rTiffStream.Read(ref _RepeatingFlashCount)) == FileError.None)
                                            {
                                                if ((LastError = rTiffStream.Read(ref _U2)) == FileError.None)
                                                {
                                                    if ((LastError = rTiffStream.Read(ref _FlashGroupControlMode)) == FileError.None)
                                                    {
                                                        if ((LastError = rTiffStream.Read(ref _FlashGroupOutput)) == FileError.None)
                                                        {
                                                            _valid = (lStream.Position == lStream.Length);
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                   
                }
                if (!Valid)
                {
                    LastError = new FileError("ERROR: Length mismatch for FlashInfoStruct_0101");
                }
            }
        }

        /// <summary>
        /// Version 0102 layout: like 0101, with the same nibble order and three groups, plus one
        /// extra byte kept in _U1 between the master output and the focal length.
        /// </summary>
        private class FlashInfoStruct_0102 : FlashInfoStruct
        {
            private byte _U1;
            private byte _U2;
            private byte[] _FlashGroupControlMode = new byte[2];
            private byte[] _FlashGroupOutput = new byte[3];
            private bool _valid = false;
            protected override Flash.FlashControlModeEnum FlashGroupAMode { get { return (Flash.FlashControlModeEnum)(_FlashGroupControlMode[0] & 0xF); } }
            protected override Flash.FlashControlModeEnum FlashGroupBMode { get { return (Flash.FlashControlModeEnum)((_FlashGroupControlMode[1] & 0xF0) >> 4); } }
            protected override Flash.FlashControlModeEnum FlashGroupCMode { get { return (Flash.FlashControlModeEnum)(_FlashGroupControlMode[1] & 0xF); } }
            protected override uint FlashGroupAOutput { get { return _FlashGroupOutput[0]; } }
            protected override uint FlashGroupBOutput { get { return _FlashGroupOutput[1]; } }
            protected override uint FlashGroupCOutput { get { return _FlashGroupOutput[2]; } }
            protected override int FlashGroupAExposureComp { get { return _FlashGroupOutput[0]; } }
            protected override int FlashGroupBExposureComp { get { return _FlashGroupOutput[1]; } }
            protected override int FlashGroupCExposureComp { get { return _FlashGroupOutput[2]; } }
            public override uint Groups { get; } = 3;
            public bool Valid { get { return _valid; } }
            public FlashInfoStruct_0102(byte[] byteBuffer)
            {
                System.IO.Stream lStream = new System.IO.MemoryStream(byteBuffer);
                TiffStream rTiffStream = new TiffStream(ref lStream);
                if ((LastError = rTiffStream.Read(ref _Version)) == FileError.None)
                {
                    if ((LastError = rTiffStream.Read(ref _FlashModel)) == FileError.None)
                    {
                        if ((LastError = rTiffStream.Read(ref _ExternalFlashFlags)) == FileError.None)
                        {
                            if ((LastError = rTiffStream.Read(ref _FlashMasterMode)) == FileError.None)
                            {
                                if ((LastError = rTiffStream.Read(ref _FlashMasterOutput)) == FileError.None)
                                {
                                    // Reading _U1 here moves focal length, repeat rate and repeat
                                    // count one byte later than in 0100 and 0101; changing this
                                    // position would shift every field after it.
                                    if ((LastError = rTiffStream.Read(ref _U1)) == FileError.None)
                                    {
                                        if ((LastError = rTiffStream.Read(ref _FlashFocalLength)) == FileError.None)
                                        {
                                            if ((LastError = rTiffStream.Read(ref _RepeatingFlashRate)) == FileError.None)
                                            {
                                                if ((LastError = rTiffStream.Read(ref _RepeatingFlashCount)) == FileError.None)
                                                {
                                                    if ((LastError = rTiffStream.Read(ref _U2)) == FileError.None)
                                                    {
                                                        if ((LastError = rTiffStream.Read(ref _FlashGroupControlMode)) == FileError.None)
                                                        {
                                                            if ((LastError = rTiffStream.Read(ref _FlashGroupOutput)) == FileError.None)
                                                            {
                                                                _valid = (lStream.Position == lStream.Length);
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                   
                }
                if (!Valid)
                {
                    LastError = new FileError("ERROR: Length mismatch for FlashInfoStruct_0102");
                }
            }
        }

        /// <summary>
        /// Version 0103 layout: like 0102, with a further byte kept in _U3 read right after _U2 and
        /// before the two control-mode bytes.
        /// </summary>
        private class FlashInfoStruct_0103 : FlashInfoStruct
        {
            private byte _U1;
            private byte _U2;
            private byte _U3;
            private byte[] _FlashGroupControlMode = new byte[2];
            private byte[] _FlashGroupOutput = new byte[3];
            private bool _valid = false;
            protected override Flash.FlashControlModeEnum FlashGroupAMode { get { return (Flash.FlashControlModeEnum)(_FlashGroupControlMode[0] & 0xF); } }
            protected override Flash.FlashControlModeEnum FlashGroupBMode { get { return (Flash.FlashControlModeEnum)((_FlashGroupControlMode[1] & 0xF0) >> 4); } }
            protected override Flash.FlashControlModeEnum FlashGroupCMode { get { return (Flash.FlashControlModeEnum)(_FlashGroupControlMode[1] & 0xF); } }
            protected override uint FlashGroupAOutput { get { return _FlashGroupOutput[0]; } }
            protected override uint FlashGroupBOutput { get { return _FlashGroupOutput[1]; } }
            protected override uint FlashGroupCOutput { get { return _FlashGroupOutput[2]; } }
            protected override int FlashGroupAExposureComp { get { return _FlashGroupOutput[0]; } }
            protected override int FlashGroupBExposureComp { get { return _FlashGroupOutput[1]; } }
            protected override int FlashGroupCExposureComp { get { return _FlashGroupOutput[2]; } }
            public override uint Groups { get; } = 3;
            public bool Valid { get { return _valid; } }
            public FlashInfoStruct_0103(byte[] byteBuffer)
            {
                System.IO.Stream lStream = new System.IO.MemoryStream(byteBuffer);
                TiffStream rTiffStream = new TiffStream(ref lStream);
                if ((LastError = rTiffStream.Read(ref _Version)) == FileError.None)
                {
                    if ((LastError = rTiffStream.Read(ref _FlashModel)) == FileError.None)
                    {
                        if ((LastError = rTiffStream.Read(ref _ExternalFlashFlags)) == FileError.None)
                        {
                            if ((LastError = rTiffStream.Read(ref _FlashMasterMode)) == FileError.None)
                            {
                                if ((LastError = rTiffStream.Read(ref _FlashMasterOutput)) == FileError.None)
                                {
                                    if ((LastError = rTiffStream.Read(ref _U1)) == FileError.None)
                                    {
                                        if ((LastError = rTiffStream.Read(ref _FlashFocalLength)) == FileError.None)
                                        {
                                            if ((LastError = rTiffStream.Read(ref _RepeatingFlashRate)) == FileError.None)
                                            {
                                                if ((LastError = rTiffStream.Read(ref _RepeatingFlashCount)) == FileError.None)
                                                {
                                                    if ((LastError = rTiffStream.Read(ref _U2)) == FileError.None)
                                                    {
                                                        // _U3 is read here so that the control-mode and
                                                        // output bytes start one byte later than in 0102.
                                                        if ((LastError = rTiffStream.Read(ref _U3)) == FileError.None)
                                                        {
                                                            if ((LastError = rTiffStream.Read(ref _FlashGroupControlMode)) == FileError.None)
                                                            {
                                                                if ((LastError = rTiffStream.Read(ref _FlashGroupOutput)) == FileError.None)
                                                                {
                                                                    _valid = (lStream.Position == lStream.Length);
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                   
                }
                if (!Valid)
                {
                    LastError = new FileError("ERROR: Length mismatch for FlashInfoStruct_0103");
                }
            }
        }

        /// <summary>
        /// Builds the display string for one flash information entry. Array_Byte must hold at least
        /// four bytes, since the version is decoded from bytes 0 to 3 before any length check.
        /// </summary>
        public static string FlashInfoProc(ref TiffDirectoryEntry rTiffDirectoryEntry, object vObject)
        {
            string rString = "";
            byte[] byteBuffer = rTiffDirectoryEntry.Array_Byte;
            // The four bytes are decoded as ASCII for the switch below; the chosen constructor
            // reads the same bytes again into Version.
            string string_FlashInfoVersion = new String(Encoding.ASCII.GetChars(byteBuffer, 0, 4));
            FlashInfoStruct rFlashInfoStruct = null;

            // Requires an exact four-character match; any other version leaves rFlashInfoStruct
            // null and falls to the "Unimplemented" branch.
            switch (string_FlashInfoVersion)
            {
                case "0100":
                    rFlashInfoStruct = new FlashInfoStruct_0100(byteBuffer);
                    break;

                case "0101":
                    rFlashInfoStruct = new FlashInfoStruct_0101(byteBuffer);
                    break;

                case "0102":
                    rFlashInfoStruct = new FlashInfoStruct_0102(byteBuffer);
                    break;

                case "0103":
                    rFlashInfoStruct = new FlashInfoStruct_0103(byteBuffer);
                    break;

                default: break;
            }

            // The summary is built even when the constructor reported an error: fields read before
            // the failure appear with their values, and the rest appear as their zero defaults.
            if (rFlashInfoStruct!=null)
            {
                rString += "v" + rFlashInfoStruct.Version.Substring(0, 2) + "." + rFlashInfoStruct.Version.Substring(2);
                // Each model byte is printed as two hex digits, so bytes 0x0A, 0x00, 0x1F, 0xFF
                // give " Model: 0A 00 1F FF".
                rString += "\r\n Model: " + rFlashInfoStruct.FlashModel[0].ToString("X2") + " " + 
                                            rFlashInfoStruct.FlashModel[1].ToString("X2") + " " + 
                                            rFlashInfoStruct.FlashModel[2].ToString("X2") + " " + 
                                            rFlashInfoStruct.FlashModel[3].ToString("X2");

                // Becomes true once any listed group is in repeat mode, and then stays true for
                // the rest of the loop.
                bool isRepeating = false;
                // The upper bound is inclusive. With commander On and Groups 3 the loop runs 0, 1,
                // 2, 3 for M, A, B and C; for layout 0100 (Groups 2) it runs 0, 1, 2. When
                // commander mode is not On the bound is 0, giving only the master line.
                for(uint FlashGroup = 0; FlashGroup <= (rFlashInfoStruct.FlashCommanderMode == Flash.FlashCommanderModeEnum.On? rFlashInfoStruct.Groups:0); FlashGroup = FlashGroup + 1)
                {
                    // The same index is used twice: it is cast to FlashGroupEnum for the queries,
                    // and its number alone picks the M, A, B or C label below.
                    Flash.FlashGroupEnum RFlashGroup = (Flash.FlashGroupEnum)FlashGroup;
                    rString += "\r\n ";

                    switch ((int)FlashGroup)
                    {
                        case 0: rString += "M"; break;
                        case 1: rString += "A"; break;
                        case 2: rString += "B"; break;
                        case 3: rString += "C"; break;
                    }
                    
                    Flash.FlashControlModeEnum rFlashControlModeEnum = rFlashInfoStruct.FlashMode(RFlashGroup);
                    // Mode names are padded to six characters so the value that may follow starts
                    // in the same column on every line.
                    rString += " " + Utility.EnumGetStringValue(rFlashControlModeEnum).PadRight(6);
                    isRepeating = isRepeating || (rFlashControlModeEnum == Flash.FlashControlModeEnum.RPT);

                    // M and RPT lines show the output level, and TTL and TTL_dash_BL lines show
                    // the compensation. Every other mode, "---" included, shows only its name.
                    switch (rFlashControlModeEnum)
                    {
                        case Flash.FlashControlModeEnum.M:
                        case Flash.FlashControlModeEnum.RPT:
                            rString += " " + Flash.EmitFlashOutput(rFlashInfoStruct.FlashOutput(RFlashGroup));
                            break;
                        case Flash.FlashControlModeEnum.TTL:
                        case Flash.FlashControlModeEnum.TTL_dash_BL:
                            rString += " " + Flash.EmitFlashComp(rFlashInfoStruct.FlashExposureComp(RFlashGroup));
                            break;
                    }
                    
                    
                }
                // Set when bit 0x10 of the external flash flags byte is on.
                if (rFlashInfoStruct.WideFlashAdapter == true)
                {
                    rString += "\r\n Wide Flash Adapter";
                }
                // Count and rate are master-level fields shared by all groups; count 10 and rate
                // 50 print as " 10 x 50 Hz".
                if (isRepeating)
                {
                    rString += "\r\n " + rFlashInfoStruct.RepeatingFlashCount + " x " + rFlashInfoStruct.RepeatingFlashRate + " Hz";
                }
                // A block whose length or read failed shows its error after what was read.
                if (rFlashInfoStruct.LastError != null)
                {
                    rString += "\r\n " + rFlashInfoStruct.LastError.Error;
                }
            }
            else
            {
                // Name and formatted version are joined with no separator, so version "0200" gives
                // "Unimplemented FlashInfo 0200v02.00".
                rString += "Unimplemented FlashInfo " + string_FlashInfoVersion;
                rString += "v" + string_FlashInfoVersion.Substring(0, 2) + "." + string_FlashInfoVersion.Substring(2);
            }

            // With the Development feature on, a tab-separated line is appended holding camera
            // model, software, entry name, formatted version and byte length, for example "L22"
            // for a 22-byte entry.
            if (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Development))
            {
                rString += "\r\n_Versions";
                rString += "\t" + ImageProperties.Get(ImageProperties.Property.Model);
                rString += "\t" + ImageProperties.Get(ImageProperties.Property.Software);
                rString += "\t" + rTiffDirectoryEntry.Info.Name;
                rString += "\tv" + string_FlashInfoVersion.Substring(0, 2) + "." + string_FlashInfoVersion.Substring(2);
                rString += "\tL" + rTiffDirectoryEntry.Array_Byte.Length;
            }
        
            // The summary uses "\r\n " between lines and has no trailing line break.
            return rString;
        }
    }
}
