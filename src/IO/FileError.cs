/*
 * Wraps an error message, with success represented by null, which both OK and None hold. When the
 * Development feature is on, the constructor echoes each message to the console except the
 * invalid-byte-order one.
 */
using System;
using static ValteTra.IO.Utility;

namespace ValteTra.IO
{
    public class FileError
    {
        private readonly String _Error;
        public           String  Error  { get { return _Error;  } }
        public static readonly FileError OK   = null;     // Success, as everywhere else: null
        public static readonly FileError None = null;
        
        public FileError(String vError)
        {
            if ((FeatureList.HasFeature(FeatureList.Feature.Development)) &&
                (vError != "TiffHeader: ByteOrder invalid"))
            {
                Console.WriteLine("ERROR: " + vError);
            }

            _Error = vError;
        }
    }
}
