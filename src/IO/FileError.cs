using System;
using ValteTra.Utility;

namespace ValteTra.IO
{
    public class FileError
    {
        private readonly String _Error;
        public           String  Error  { get { return _Error;  } }
        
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
