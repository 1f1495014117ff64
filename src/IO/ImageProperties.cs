/*
 * Collects a fixed set of camera properties for one input file into a single static dictionary of
 * strings. Initialize creates that dictionary and must run first. The Gather overloads then match
 * TIFF directories, maker-note directories or Sigma X3F property lists against static mapping
 * tables. A later match for the same property replaces the earlier value, so the order of Gather
 * calls and of the table entries decides which value survives. Get reads a value back, and all
 * callers share the same dictionary until the next Initialize.
 */
using System;

namespace ValteTra.IO
{
    //  Pulls together certain image properties from the 
    //  metadata.
    static public class ImageProperties
    {
        //
        //      Types and class variables.
        //
        public enum Property
        {
            /// <summary>
            /// _InputFilename is filled only by Initialize. No mapping table points to it, so no
            /// Gather call can overwrite it.
            /// </summary>
            _InputFilename, AFInfo, AFInfo2, FocusMode, LensData, ExposureBiasValue, ExposureMode, ExposureTime, 
            Flash, FNumber, ISO, Make, MeteringMode, Model, Software, WhiteBalance, WhiteBalanceRB
        }

        /// <summary>
        /// Each list maps a source tag to a Property. Several tags can feed the same Property.
        /// </summary>
        private struct TiffPropertyInfo
        {
            public Property _Property;
            public TiffTagInfo.TiffTagEnum _Tag;

            public TiffPropertyInfo(Property vProperty, TiffTagInfo.TiffTagEnum vTag) {_Property = vProperty; _Tag = vTag;}
        }
        /// <summary>
        /// Order matters: within one Gather call, a later tag that is present overwrites an earlier
        /// one. For example, RecommendedExposureIndex wins over ISOSpeedRatings for ISO.
        /// </summary>
        static private TiffPropertyInfo[] TiffPropertyInfoList = new TiffPropertyInfo[]
        {
            new TiffPropertyInfo(Property.ExposureBiasValue, TiffTagInfo.TiffTagEnum.ExposureBiasValue)
           ,new TiffPropertyInfo(Property.ExposureMode, TiffTagInfo.TiffTagEnum.ExposureProgram)
           ,new TiffPropertyInfo(Property.ExposureMode, TiffTagInfo.TiffTagEnum.ExposureMode)
           ,new TiffPropertyInfo(Property.ExposureTime, TiffTagInfo.TiffTagEnum.ExposureTime)
           ,new TiffPropertyInfo(Property.Flash, TiffTagInfo.TiffTagEnum.Flash)
           ,new TiffPropertyInfo(Property.FNumber, TiffTagInfo.TiffTagEnum.FNumber)
           ,new TiffPropertyInfo(Property.ISO, TiffTagInfo.TiffTagEnum.ISOSpeedRatings)
           ,new TiffPropertyInfo(Property.ISO, TiffTagInfo.TiffTagEnum.StandardOutputSensitivity)
           ,new TiffPropertyInfo(Property.ISO, TiffTagInfo.TiffTagEnum.RecommendedExposureIndex)
           ,new TiffPropertyInfo(Property.Make, TiffTagInfo.TiffTagEnum.Make)
           ,new TiffPropertyInfo(Property.MeteringMode, TiffTagInfo.TiffTagEnum.MeteringMode)
           ,new TiffPropertyInfo(Property.Model, TiffTagInfo.TiffTagEnum.Model)
           ,new TiffPropertyInfo(Property.Software, TiffTagInfo.TiffTagEnum.Software)
        };

        /// <summary>
        /// Pairs a Nikon maker-note tag with the property it fills.
        /// </summary>
        private struct NikonPropertyInfo
        {
            public Property _Property;
            public TiffTagInfo.NikonTagEnum _Tag;

            public NikonPropertyInfo(Property vProperty, TiffTagInfo.NikonTagEnum vTag) {_Property = vProperty; _Tag = vTag;}
        }
        /// <summary>
        /// Used for every directory whose runtime type is MakerNoteDirectory, whatever maker-note
        /// value is passed. ISOInfo comes after ISO, so it replaces ISO when both tags are present.
        /// </summary>
        static private NikonPropertyInfo[] NikonPropertyInfoList = new NikonPropertyInfo[]
        {
            new NikonPropertyInfo(Property.AFInfo, TiffTagInfo.NikonTagEnum.AFInfo)
           ,new NikonPropertyInfo(Property.AFInfo2, TiffTagInfo.NikonTagEnum.AFInfo2)
           ,new NikonPropertyInfo(Property.FocusMode, TiffTagInfo.NikonTagEnum.FocusMode)
           ,new NikonPropertyInfo(Property.ISO, TiffTagInfo.NikonTagEnum.ISO)
           ,new NikonPropertyInfo(Property.ISO, TiffTagInfo.NikonTagEnum.ISOInfo)
           ,new NikonPropertyInfo(Property.LensData, TiffTagInfo.NikonTagEnum.LensData)
           ,new NikonPropertyInfo(Property.WhiteBalance, TiffTagInfo.NikonTagEnum.WhiteBalance)
           ,new NikonPropertyInfo(Property.WhiteBalanceRB, TiffTagInfo.NikonTagEnum.WhiteBalanceRB)
        };

        private struct PanasonicPropertyInfo
        {
            public Property _Property;
            public TiffTagInfo.PanasonicTagEnum _Tag;

            public PanasonicPropertyInfo(Property vProperty, TiffTagInfo.PanasonicTagEnum vTag) {_Property = vProperty; _Tag = vTag;}
        }
        /// <summary>
        /// ISOSetting comes after ISO, so it wins when both are present. Make and Model are read
        /// from the Panasonic tags here, because the standard list is skipped for Panasonic.
        /// </summary>
        static private PanasonicPropertyInfo[] PanasonicPropertyInfoList = new PanasonicPropertyInfo[]
        {
             new PanasonicPropertyInfo(Property.ISO, TiffTagInfo.PanasonicTagEnum.ISO)
            ,new PanasonicPropertyInfo(Property.ISO, TiffTagInfo.PanasonicTagEnum.ISOSetting)
            ,new PanasonicPropertyInfo(Property.Make, TiffTagInfo.PanasonicTagEnum.Make)
            ,new PanasonicPropertyInfo(Property.Model, TiffTagInfo.PanasonicTagEnum.Model)
        };

        /// <summary>
        /// Sigma properties are matched by name string instead of an enum tag.
        /// </summary>
        private struct SigmaPropertyInfo
        {
            public Property _Property;
            public string _Tag;

            public SigmaPropertyInfo(Property vProperty, string vTag) {_Property = vProperty; _Tag = vTag;}
        }
        /// <summary>
        /// This list has no Make entry, so an X3F gather sets only these four properties and leaves
        /// Make as it was.
        /// </summary>
        static private SigmaPropertyInfo[] SigmaPropertyInfoList = new SigmaPropertyInfo[]
        {
             new SigmaPropertyInfo(Property.ExposureTime, "SH_DESC")
            ,new SigmaPropertyInfo(Property.FNumber, "AP_DESC")
            ,new SigmaPropertyInfo(Property.ISO, "ISO")
            ,new SigmaPropertyInfo(Property.Model, "CAMMODEL")
        };

        /// <summary>
        /// Must be set by Initialize before any Gather or Get; until then it is null. The values
        /// last for the whole run.
        /// </summary>
        static private System.Collections.Generic.Dictionary<Property, string> _Properties = null;

        /// <summary>
        /// Dispatches on the exact runtime type name, so subclasses with other names fall to
        /// default and are ignored. Values replace any earlier value for the same Property, so
        /// maker-note values gathered later override standard TIFF ones.
        /// </summary>
        public static void Gather(ref TiffDirectory rTiffDirectory, MakerNoteHeader.MakerNoteEnum vMakerNote = (MakerNoteHeader.MakerNoteEnum) (-1))
        {
            // Type.Name is the simple class name without its namespace. The case labels therefore
            // match the bare names only.
            switch (rTiffDirectory.GetType().Name)
            {
                case "MakerNoteDirectory":
                    {
                        foreach (NikonPropertyInfo rNikonPropertyInfo in NikonPropertyInfoList)
                        {
                            // Find returns null for an absent tag. In that case the property keeps
                            // whatever value an earlier entry or an earlier Gather stored.
                            TiffDirectoryEntry rTiffDirectoryEntry = rTiffDirectory.Find(rNikonPropertyInfo._Tag);
                            if (rTiffDirectoryEntry != null)
                            {
                                // Leading and trailing whitespace is removed, so padded
                                // fixed-length strings are stored without the padding.
                                string PropertyValue = rTiffDirectoryEntry.ToProperty().Trim();
                                // Remove-then-Add replaces the value. A bare Add would throw on a
                                // duplicate key.
                                if (_Properties.ContainsKey(rNikonPropertyInfo._Property))
                                {
                                    _Properties.Remove(rNikonPropertyInfo._Property);
                                }
                                _Properties.Add(rNikonPropertyInfo._Property, PropertyValue);
                            }
                        }
                        break;
                    }
                case "TiffDirectory":
                    {
                        // For Panasonic, only the Panasonic list is used. The break skips the
                        // standard TIFF list for this directory.
                        if (vMakerNote == MakerNoteHeader.MakerNoteEnum.Panasonic)
                        {
                            // The default argument is -1 cast to the enum. This branch is taken
                            // only when the caller passes exactly Panasonic.
                            foreach (PanasonicPropertyInfo rPanasonicPropertyInfo in PanasonicPropertyInfoList)
                            {
                                TiffDirectoryEntry rTiffDirectoryEntry = rTiffDirectory.Find(rPanasonicPropertyInfo._Tag);
                                if (rTiffDirectoryEntry != null)
                                {
                                    string PropertyValue = rTiffDirectoryEntry.ToProperty().Trim();
                                    if (_Properties.ContainsKey(rPanasonicPropertyInfo._Property))
                                    {
                                        _Properties.Remove(rPanasonicPropertyInfo._Property);
                                    }
                                    _Properties.Add(rPanasonicPropertyInfo._Property, PropertyValue);
                                }
                            }
                            break;
                        }
                        // ExposureMode is listed after ExposureProgram, so it overrides
                        // ExposureProgram when a directory has both. Likewise,
                        // StandardOutputSensitivity overrides ISOSpeedRatings and is itself
                        // overridden by RecommendedExposureIndex.
                        foreach (TiffPropertyInfo rTiffPropertyInfo in TiffPropertyInfoList)
                        {
                            TiffDirectoryEntry rTiffDirectoryEntry = rTiffDirectory.Find(rTiffPropertyInfo._Tag);
                            if (rTiffDirectoryEntry != null)
                            {
                                string PropertyValue = rTiffDirectoryEntry.ToProperty().Trim();
                                if (_Properties.ContainsKey(rTiffPropertyInfo._Property))
                                {
                                    _Properties.Remove(rTiffPropertyInfo._Property);
                                }
                                _Properties.Add(rTiffPropertyInfo._Property, PropertyValue);
                            }
                        }
                        break;
                    }
                // Directories of any other type add nothing and leave the dictionary unchanged.
                default:
                    {
                        break;
                    }
            }
        }

        /// <summary>
        /// Matches Sigma property names exactly, including case. Unlike the TIFF values, these are
        /// stored untrimmed.
        /// </summary>
        public static void Gather(ref X3fDirectoryEntryP rX3fDirectoryEntryP)
        {
            // Each property entry is checked against every Sigma mapping. If the same name appears
            // twice in PropertyEntryList, the later entry's value is the one kept.
            foreach (X3fPropertyEntry rX3fPropertyEntry in rX3fDirectoryEntryP.PropertyEntryList)
            {
                foreach (SigmaPropertyInfo rSigmaPropertyInfo in SigmaPropertyInfoList)
                {
                    if (rSigmaPropertyInfo._Tag == rX3fPropertyEntry.Name)
                    {
                        // The value is stored exactly as given, without the Trim that the TIFF
                        // paths apply.
                        string PropertyValue = rX3fPropertyEntry.Value;
                        if (_Properties.ContainsKey(rSigmaPropertyInfo._Property))
                        {
                            _Properties.Remove(rSigmaPropertyInfo._Property);
                        }
                        _Properties.Add(rSigmaPropertyInfo._Property, PropertyValue);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string when the property was never gathered.
        /// </summary>
        public static string Get(Property vProperty)
        {
            // Appending to an empty string turns a stored null into an empty string, so callers
            // always receive a non-null result.
            string Out = "";
            if (_Properties.ContainsKey(vProperty))
            {
                Out += _Properties[vProperty];
            }
            return (Out);
        }

        /// <summary>
        /// Starts a fresh set for one input file, discarding everything gathered before.
        /// </summary>
        public static void Initialize(String vInputFilename)
        {
            _Properties = new System.Collections.Generic.Dictionary<Property,string>();
            // The filename is stored under _InputFilename, so Get returns it like any gathered
            // property.
            _Properties.Add(Property._InputFilename, vInputFilename);
        }

    }
}
