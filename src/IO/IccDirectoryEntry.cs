/*
 * Reads one entry of an ICC profile tag table from a TiffStream. An entry is three uint fields:
 * the tag signature, the offset of the tag's data and the data size. The constructor jumps to that
 * offset and has IccDirectoryEntryValue build the tag's value from the signature and size. It then
 * puts the stream back just after the entry, so the caller can read the next one. Any failed read
 * stops the sequence with LastError set, and the entry is linked to its parent only when both the
 * fields and the value were read without error.
 */
using System;


namespace ValteTra
{
    namespace IO
    {
        /// <summary>
        /// Entries are built only by the constructor, which consumes the stream. None of the fields
        /// has a setter, and the value object is held privately.
        /// </summary>
        public class IccDirectoryEntry : FileElement
        {
            // 
            // Private variables.
            // 

            // Tag signature.
            private readonly uint _icTag;
            // Offset of tag data.
            private readonly uint _offset;
            // Tag data size.
            private readonly uint _size;
            // Tag data.
            private readonly IccDirectoryEntryValue _Value;

            // 
            // Public properties
            // 

            /// <summary>
            /// Tag 
            /// </summary>
            public icTagSignature icTag
            { get { return (icTagSignature)this._icTag; } }

            /// <summary>
            /// Offset from start of data header ("tiff" header in file).
            /// </summary>
            public uint offset
            { get { return this._offset; } }

            /// <summary>
            /// Tag data size.
            /// </summary>
            public uint size
            { get { return this._size; } }

            public override string ToString()
            {
                // A signature with no enum member prints as its decimal number, which contains
                // neither substring and passes through unchanged. Replace removes every occurrence
                // of each string, not just the leading prefix and trailing suffix.
                return this.icTag.ToString().Replace("icSig", "").Replace("Tag", "");
            }

            // 
            // Public methods, constructors, voids, extensions, etc.
            // 


            /// <summary>
            /// Tag Table Entry constructor
            /// </summary>
            /// <param name="rParent"></param>
            /// <param name="rTiffStream"></param>
            public IccDirectoryEntry(ref FileElement rParent, ref TiffStream rTiffStream)
            {
                // The three fields are read in file order: signature, offset, size. Each empty
                // statement ends the chain once LastError is non-null, so a failed read leaves the
                // later fields at zero and no value is built.
                if ((LastError = rTiffStream.Read(ref this._icTag)) != null)
                    ;
                else if ((LastError = rTiffStream.Read(ref this._offset)) != null)
                    ;
                else if ((LastError = rTiffStream.Read(ref this._size)) != null)
                    ;
                else
                {
                    // Save off position and process data.
                    long savePos = rTiffStream.Position;
                    // The tag's data is stored apart from the table, so the stream jumps to the
                    // recorded offset before the value is built. savePos marks where the next
                    // table entry begins.
                    rTiffStream.Position = this._offset;
                    // A local copy of this is needed because the parent is passed by ref. Create
                    // receives the signature and the declared size, and it may return null.
                    FileElement thisParent = this;
                    _Value = IccDirectoryEntryValue.Create(ref thisParent, ref rTiffStream, this.icTag, this.size);
                    // ProcessValue moves pointer past stored data when done.
                    // If possible, restore back to tag table position.
                    if (rTiffStream.Position != (this._offset + this.size))
                        rTiffStream.Position = savePos;
                    // Position always ends back at savePos, whatever the value reader consumed.
                    // This lets the caller's loop over the tag table read the following entry from
                    // the right place.
                    rTiffStream.Position = savePos;
                    //
                    // A tag whose type header could not be read has no value.
                    if (_Value == null)
                        LastError = new FileError("IccDirectoryEntry: tag value not read");
                    else if ((LastError = _Value.LastError) != null)
                        ;
                    else
                        Parent = rParent;
                }
            }

            /// <summary>
            /// ICC profile tag signatures.
            /// </summary>
            public enum icTagSignature : int
            {
                /// <summary>
                /// The uint read from the stream is cast to this int-based enum. A value with no
                /// member still converts, but it then prints as a number.
                /// </summary>
                icSigAToB0Tag = 1093812784,
                icSigAToB1Tag = 1093812785,
                icSigAToB2Tag = 1093812786,
                /// <summary>
                /// The colorant and matrix column names share one value here, as do the green and
                /// red pairs. They therefore compare equal, and ToString on that value may return
                /// either name.
                /// </summary>
                icSigBlueColorantTag = 1649957210,
                icSigBlueMatrixColumnTag = 1649957210,
                icSigBlueTRCTag = 1649693251,
                icSigBToA0Tag = 1110589744,
                icSigBToA1Tag = 1110589745,
                icSigBToA2Tag = 1110589746,
                icSigCalibrationDateTimeTag = 1667329140,
                icSigCharTargetTag = 1952543335,
                icSigChromaticAdaptationTag = 1667785060,
                icSigChromaticityTag = 1667789421,
                icSigColorantOrderTag = 1668051567,
                icSigColorantTableTag = 1668051572,
                icSigColorantTableOutTag = 1668050804,
                icSigCopyrightTag = 1668313716,
                icSigCrdInfoTag = 1668441193,
                icSigDataTag = 1684108385,
                icSigDateTimeTag = 1685350765,
                icSigDeviceMfgDescTag = 1684893284,
                icSigDeviceModelDescTag = 1684890724,
                icSigDeviceSettingsTag = 1684371059,
                icSigGamutTag = 1734438260,
                icSigGrayTRCTag = 1800688195,
                icSigGreenColorantTag = 1733843290,
                icSigGreenMatrixColumnTag = 1733843290,
                icSigGreenTRCTag = 1733579331,
                icSigLuminanceTag = 1819635049,
                icSigMeasurementTag = 1835360627,
                icSigMediaBlackPointTag = 1651208308,
                icSigMediaWhitePointTag = 2004119668,
                icSigNamedColor2Tag = 1852009522,
                icSigOutputResponseTag = 1919251312,
                icSigPerceptualRenderingIntentGamutTag = 1919510320,
                icSigPreview0Tag = 1886545200,
                icSigPreview1Tag = 1886545201,
                icSigPreview2Tag = 1886545202,
                icSigProfileDescriptionTag = 1684370275,
                icSigProfileSequenceDescTag = 1886610801,
                icSigPs2CRD0Tag = 1886610480,
                icSigPs2CRD1Tag = 1886610481,
                icSigPs2CRD2Tag = 1886610482,
                icSigPs2CRD3Tag = 1886610483,
                icSigPs2CSATag = 1886597747,
                icSigPs2RenderingIntentTag = 1886597737,
                icSigRedColorantTag = 1918392666,
                icSigRedMatrixColumnTag = 1918392666,
                icSigRedTRCTag = 1918128707,
                icSigSaturationRenderingIntentGamutTag = 1919510322,
                icSigScreeningDescTag = 1935897188,
                icSigScreeningTag = 1935897198,
                icSigTechnologyTag = 1952801640,
                icSigUcrBgTag = 1650877472,
                icSigViewingCondDescTag = 1987405156,
                icSigViewingConditionsTag = 1986618743,
            }
        }
    }
}
