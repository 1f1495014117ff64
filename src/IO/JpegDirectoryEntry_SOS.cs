/*
 * Parses a JPEG Start Of Scan segment. It reads the length and the component count N, then N
 * component selectors that each pack DC and AC table numbers into one byte. After those come the
 * spectral bounds Ss and Se and one byte packing Ah and Al. Every read stores its error in
 * LastError, and the empty statements skip all later reads, so fields after a failure keep their
 * defaults. ToDump prints only when both the Metadata and JpegVerbose features are on.
 */
namespace ValteTra
{
    namespace IO
    {
        public class JpegDirectoryEntry_SOS : JpegDirectoryEntry
        {
            /// <summary>
            /// _N is the number of components in this scan and sets the size of _ComponentDCAC.
            /// </summary>
            private byte _N;
            private ComponentDCAC[] _ComponentDCAC;
            private byte _Ss;
            private byte _Se;
            private byte _Ah;
            private byte _Al;

            // 
            // Public methods, constructors, voids, extensions, etc.
            // 

            /// <summary>
            /// Implements Start Of Scan.
            /// </summary>
            /// <param name="rTiffStream"></param>
            public JpegDirectoryEntry_SOS(ref TiffStream rTiffStream)
            {
                if ((LastError = rTiffStream.Read(ref this._Length)) != null)
                    ;
                else if ((LastError = rTiffStream.Read(ref this._N)) != null)
                    ;
                else
                {
                    // A count of 0 gives an empty array, and the loop reads nothing.
                    this._ComponentDCAC = new ComponentDCAC[this._N];
                    int i = 0;
                    for (; i < this._N; i++)
                    {
                        ComponentDCAC rComponentDCAC = new ComponentDCAC(ref rTiffStream);
                        if ((LastError = rComponentDCAC.LastError) != null)
                            break;
                        this._ComponentDCAC[i] = rComponentDCAC;
                    }
                    // i below _N means a selector failed. Its LastError is already copied, the
                    // remaining slots stay null, and Ss, Se, Ah and Al are never read.
                    if (i < this._N)
                        ;
                    else if ((LastError = rTiffStream.Read(ref this._Ss)) != null)
                        ;
                    else if ((LastError = rTiffStream.Read(ref this._Se)) != null)
                        ;
                    else
                    {
                        byte x = 0;
                        if ((LastError = rTiffStream.Read(ref x)) != null)
                            ;
                        else
                        {
                            // The high nibble is Ah and the low nibble is Al, so 0x21 gives Ah 2
                            // and Al 1.
                            this._Ah = (byte)((x >> 4) & 0x0f);
                            this._Al = (byte)((x >> 0) & 0x0f);
                        }
                    }
                }
            }

            /// <summary>
            /// Return a simple string for file "dump."
            /// </summary>
            /// <returns></returns>
            public string ToDump()
            {
                string ret = "";
                if ((Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) &&
                    (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose)))
                {
                    ret += string.Format("{0}" + "\r\n", Tag);
                    ret += string.Format(" N={0:d}", _N) + "\r\n";
                    for (byte i = 0; i < this._N; i++)
                        ret += _ComponentDCAC[i].ToDump();
                    ret += string.Format(" Ss={0:d}", _Ss) + "\r\n";
                    ret += string.Format(" Se={0:d}", _Se) + "\r\n";
                    ret += string.Format(" Ah={0:d}", _Ah) + "\r\n";
                    ret += string.Format(" Al={0:d}", _Al) + "\r\n";
                }
                return ret;
            }

            // 
            // Private classes, variables, voids, extensions, etc.
            // 
            /// <summary>
            /// Scan component selector with its DC and AC table indices.
            /// </summary>
            private class ComponentDCAC : FileElement
            {
                // 
                // Public methods, constructors, voids, extensions, etc.
                // 

                /// <param name="rTiffStream"></param>
                public ComponentDCAC(ref TiffStream rTiffStream)
                {
                    // The component ID byte comes first; a failure here leaves both table numbers
                    // at 0.
                    if ((LastError = rTiffStream.Read(ref this._ID)) != null)
                        ;
                    else
                    {
                        byte vDCACTable = 0;
                        if ((LastError = rTiffStream.Read(ref vDCACTable)) != null)
                            ;
                        else
                        {
                            // Same nibble split as Ah and Al: 0x10 gives DC table 1 and AC table
                            // 0.
                            this._DCtable = (byte)((vDCACTable >> 4) & 0x0f);
                            this._ACtable = (byte)((vDCACTable >> 0) & 0x0f);
                        }
                    }
                }

                /// <summary>
                /// Return a simple string for file "dump."
                /// </summary>
                /// <returns></returns>
                public string ToDump()
                {
                    string ret = "";
                    if ((Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.Metadata)) &&
                        (Utility.FeatureList.HasFeature(Utility.FeatureList.Feature.JpegVerbose)))
                    {
                        ret += string.Format("  ID={0:D}", _ID) + "\r\n";
                        ret += string.Format("  DCtable={0:D}", _DCtable) + "\r\n";
                        ret += string.Format("  ACtable={0:D}", _ACtable) + "\r\n";
                    }
                    return ret;
                }
                // 
                // Private variables.
                // 

                // Component ID.
                private byte _ID;
                // DC Table
                private byte _DCtable;
                // AC Table
                private byte _ACtable;
            }
        }
    }
}
