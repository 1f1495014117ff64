/*
 * Reads options from the NefUtil environment variable and then the command line, checks the output
 * directory, and passes one file to ProcessFile or a folder to ProcessFolder. ProcessFile reads a
 * file chosen by extension, dumps it, and by feature flag prints summaries, folds the frame into
 * static accumulators, or pairs it with the previous file for sum and Sub2 statistics.
 * ProcessFolder runs ProcessFile per file, then turns the statics into noise reports, PGM and
 * palette PNG maps and gain fits. The static fields carry all state between these stages;
 * GetPixelSignal and GetPixelNoise must be set before ComputeDSNUPixel runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using System.Text;

using ValteTra.IO;
using static ValteTra.IO.Utility;
using static ValteTra.IO.Statistical;

using Histogram = ValteTra.IO.RawData.Histogram;
using PgmMap = ValteTra.IO.RawData.PgmMap;
using RH = ValteTra.IO.RawData.Histogram;
using HF = ValteTra.IO.RawData.HistogramFloat;
using IP = ValteTra.IO.ImageProperties;

namespace ValteTra.NEFUtil
{
    /// <summary>
    /// Holds the whole tool as static members; the static fields below keep their values from one
    /// ProcessFile call to the next and are read back by ProcessFolder once the file loop is done.
    /// </summary>
    public class Program : OptionList
    {
        #region Variables

        /// <summary>
        /// Opened in Main only when the C_PDR feature is set, and closed at Main's Finish label
        /// whether or not processing succeeded.
        /// </summary>
        public static System.IO.Stream _OutputStream = null;

        /// <summary>
        /// Two-slot buffer for ProcessPairs: each file goes to slot cFiles % 2, so files 1 and 2
        /// fill slots 0 and 1, file 3 overwrites slot 0, and a pair is analysed each time cFiles
        /// reaches an even number.
        /// </summary>
        static FileElement[] oFiles = null;
        static uint cFiles = 0;

        /// <summary>
        /// Two parallel lists of sample points; in this file X takes a channel's single-frame mean
        /// from a summed pair and Y its noise, collected per bit depth and ISO for the C_Gain fit.
        /// </summary>
        public class XY
        {
            public List<double> X;
            public List<double> Y;
            /// <summary>
            /// Count reads X alone, which matches Y as long as points come in through Add, which
            /// appends to both lists.
            /// </summary>
            public int Count { get { return (X.Count); } }

            public XY()
            {
                X = new List<double>();
                Y = new List<double>();
            }

            public void Add(double vX, double vY)
            {
                X.Add(vX);
                Y.Add(vY);
            }
        }

        /// <summary>
        /// Gain samples keyed by bit depth and ISO joined by a tab, with one XY per CFA channel 0
        /// to 3; filled per pair in ProcessFile and fitted per key in ProcessFolder.
        /// </summary>
        static Dictionary<string, XY[]> oXY = null;
        /// <summary>
        /// Per-channel integer histograms created from the first accumulated frame's bit depths;
        /// each frame's HC histograms are folded in, and AccumulationCount on channel 0 supplies
        /// the frame count used as the divisor for the running mean.
        /// </summary>
        static Histogram[] sumHC = null;
        /// <summary>
        /// Per-pixel running sum of every accumulated frame, shifted to the first frame's black
        /// level; it is sized from the first frame, so later frames need at least as many rows and
        /// columns. ProcessFolder later divides it by the count and, for illuminated sets, rewrites
        /// it in place as z-scores.
        /// </summary>
        static float[][] accImageData = null;
        /// <summary>
        /// Sum of each frame's four channel black levels, divided by the frame count in
        /// ProcessFolder to give the set's average.
        /// </summary>
        static double[] accBlackLevel = null;
        /// <summary>
        /// Float histograms per channel whose black level stays at the first frame's; they are
        /// cleared and refilled each frame from the central disc of the running mean, so after the
        /// last frame they describe the mean image.
        /// </summary>
        static HF[] accHC = null;
        /// <summary>
        /// For each channel, the accHC standard deviation after each frame: entry i is the spread
        /// of the mean of i + 1 frames, fitted in ProcessFolder against 1/(i + 1).
        /// </summary>
        static List<double>[] accTN = null;
        /// <summary>
        /// Maps taken from the first frame; ProcessFolder picks entry 1 + color, so entry 0 serves
        /// the combined map (color -1) and entries 1 to 4 the single channels.
        /// </summary>
        static PgmMap[] oPgmMapList = null;
        /// <summary>
        /// With 16 bits the centre is 1 &lt;&lt; 15 = 32768, the value a z-score of zero maps to.
        /// </summary>
        const int GetPixelBits = 16;
        const int GetPixelCenter = (1 << (GetPixelBits - 1));
        /// <summary>
        /// Z-scores are scaled so that plus or minus 8 reach the ends of the range: -8 gives 0 and
        /// +8 gives 65536.
        /// </summary>
        const double ZscoreMax = 8.0;
        /// <summary>
        /// Signal and noise used by the DSNU conversions; ProcessFolder sets both for each colour
        /// of a dark set before selecting ComputeDSNUPixel.
        /// </summary>
        static double GetPixelSignal = 0.0;
        static double GetPixelNoise = 0.0;
        /// <summary>
        /// CFA pattern from the first accumulated frame, tiled over the image by RowColGetCFAColor
        /// to give each pixel's channel 0 to 3.
        /// </summary>
        static int[,] oCFAArray = null;
        #endregion

        #region Utility

        /// <summary>
        /// Parses option tokens: a '+' token sets the option named by its second character to the
        /// rest of the token, a '-' token resets it, and anything else is a filename. With
        /// vFileList null the tokens come from the environment, filenames are refused and messages
        /// say so; with a list, duplicate letters are refused. Parsing stops at the first error,
        /// which is returned; null means every token was accepted. For example "+Ofoo" sets option
        /// O to "foo".
        /// </summary>
        private static FileError ArgumentHelper(string[] vArgs, List<string> vFileList)
        {
            FileError oFileError = null;
            // Tracks letters seen on the command line so the same option can't be given twice
            // there; it stays null for the environment, where repeats are not checked.
            var oOptionRedirect = vFileList == null ? null : new Dictionary<char, string>();
            string oCommandArgumentType = vFileList == null ? " in the environment" : "";

            foreach (string oArg in vArgs)
            {
                // The first character picks the action; letters are compared upper-cased, so "+o"
                // and "+O" name the same option.
                switch (oArg[0])
                {
                    case '+':           // Set Option Or Parameter
                        {
                            // The option letter is the second character and the parameter
                            // everything after it, possibly empty.
                            string oArgument = oArg.Substring(1, 1);
                            string oParameter = oArg.Substring(2);

                            // Add option to redirected options after check for duplicates
                            if (oOptionRedirect != null)
                            {
                                if (oOptionRedirect.ContainsKey(oArgument.ToUpper()[0]))
                                {
                                    oFileError = new FileError("Duplicate option (" + oArg + ")");
                                    // This break only leaves the switch; the error check after the
                                    // switch then ends the token loop.
                                    break;
                                }
                                else
                                    oOptionRedirect.Add(oArgument.ToUpper()[0], oParameter);
                            }

                            // Don't attempt to use command line arguments not in the table or that are read only
                            if (OptionExists(oArgument.ToUpper()))
                            {
                                // An option that exists but is read-only is refused with an error
                                // rather than passed over.
                                if (!OptionSettable(GetOption(oArgument.ToUpper())))
                                {
                                    oFileError = new FileError("Option (" + oArgument + ")" + oCommandArgumentType + " is not available");
                                    break;
                                }
                                else
                                    try
                                    {
                                        SetOption(oArgument.ToUpper(), oParameter);
                                    }
                                    catch (Exception e)
                                    {
                                        // A value SetOption rejects is reported with the
                                        // exception's message; the loop then stops on this error
                                        // like on the others.
                                        oFileError = new FileError(e.Message);
                                    }
                            }
                            else
                            {
                                oFileError = new FileError("Invalid option (" + oArgument + ")" + oCommandArgumentType);
                                break;
                            }
                            break;
                        }
                    // A reset takes no parameter, so "-O" is accepted and "-Ofoo" is refused.
                    case '-':           // Option Reset
                        {
                            string oArgument = oArg.Substring(1, 1);
                            string oParameter = oArg.Substring(2);

                            // Add option to redirected options after check for issues
                            if (oParameter != "")
                            {
                                oFileError = new FileError("Trailing characters on '-' option (" + oParameter + ")" + oCommandArgumentType);
                                break;
                            }
                            else
                            {
                                if (oOptionRedirect != null)
                                {
                                    if (oOptionRedirect.ContainsKey(oArgument.ToUpper()[0]))
                                    {
                                        oFileError = new FileError("Duplicate option (" + oArg + ")");
                                        break;
                                    }
                                    else
                                        oOptionRedirect.Add(oArgument.ToUpper()[0], oParameter);
                                }


                                // A letter not in the option table is passed over here without an
                                // error, unlike the '+' form.
                                if (OptionExists(oArgument.ToUpper()))
                                {
                                    try
                                    {
                                        ResetOption(GetOption(oArgument.ToUpper()));
                                    }
                                    catch (Exception e)
                                    {
                                        oFileError = new FileError(e.Message);
                                    }
                                }
                            }
                            break;
                        }
                    default:
                        // In the environment there is no file list to add to, so a bare word there
                        // is an error.
                        if (oOptionRedirect == null)
                        {
                            oFileError = new FileError("Cannot set filenames in the environment variable (" + oArg + ")");
                        }
                        else
                        {
                            // Is a filename
                            vFileList.Add(oArg);
                        }
                        break;
                }
                // Stops at the first error so later tokens are not applied once one has failed.
                if (oFileError != null)
                {
                    break;
                }
            }
            return (oFileError);
        }


        #endregion

        #region main

        /// <summary>
        /// Order matters: banner, default output directory, environment options, command-line
        /// options, then the output directory and source checks, and only then the processing. Each
        /// failure jumps to Finish so the PDR stream is closed and the error printed.
        /// </summary>
        static void Main(string[] args)
        {
            // _Unlocked enables development features and also suppresses the banner below.
            if (OptionList._Unlocked)                       // Unlock developer features
            {
                FeatureList.SetFeature(FeatureList.Feature.Development);
            }

            if (!OptionList._Unlocked)                      // Don't user hear for service mode
            {
                // The banner is built from the executing assembly's version resource and goes to
                // standard error, so standard output carries only results and errors.
                System.Diagnostics.FileVersionInfo version = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);

                string outputString = "";
                outputString += version.ProductName;
                outputString += (" v" + version.ProductVersion);
                outputString += (" " + version.LegalCopyright);

                Console.Error.WriteLine(outputString);
            }

            FileError oFileError = null;

            if (OptionList.Get != null && FeatureList.Get != null)              // Is really tested by OptionList and FeatureList ready for use
            {
                Console.Title = "NefUtil";
                List<string> oFileList = new List<String>();
                // Resetting option O first gives the output directory its default before either
                // option source can set it.
                OptionList.ResetOption("O");

                string oEnvironmentVar = Environment.GetEnvironmentVariable("NefUtil");
                if (oEnvironmentVar != null)                    // Because it will pass on a null string on an environment variable read
                {
                    // The environment value is split on spaces; doubled or trailing spaces give no
                    // empty words.
                    string[] oEnvironmentArgs = oEnvironmentVar.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                    // Environment options are applied before the command line, so a command-line
                    // setting of the same option is applied last.
                    oFileError = ArgumentHelper(oEnvironmentArgs, null);
                    if (oFileError != null)
                    {
                        goto Finish;
                    }
                }
                oFileError = ArgumentHelper(args, oFileList);

                if (oFileError == null)
                {
                    if (FeatureList.HasFeature(FeatureList.Feature.C_PDR))
                    {
                        string oOutputDirectory = (string)FeatureList.GetValue(FeatureList.Feature.OutputDirectory);
                        // A C_PDR value of 1 selects C_PDR.txt and any other value C_PDRDX.txt;
                        // the name is appended to the output directory with no separator added.
                        string oPDR = Convert.ToDouble(FeatureList.GetValue(FeatureList.Feature.C_PDR)) == 1 ? "C_PDR" : "C_PDRDX";
                        _OutputStream = new FileStream(oOutputDirectory + oPDR + ".txt", FileMode.Create, FileAccess.Write);
                    }
                    if (oFileError == null)
                    {
                        string OutputDirectory = (string)FeatureList.GetValue(FeatureList.Feature.OutputDirectory);

                        // Is this a directory?
                        try
                        {
                            // GetAttributes throws when the path does not exist, which the catch
                            // reports as "Could not find"; an existing path that is a file is
                            // refused separately.
                            if ((File.GetAttributes(OutputDirectory) & FileAttributes.Directory) == 0)
                            {
                                oFileError = new FileError("Not a directory (" + OutputDirectory + ")");
                                goto Finish;
                            }
                        }
                        catch
                        {
                            oFileError = new FileError("Could not find (" + OutputDirectory + ")");
                            goto Finish;
                        }

                        // Finish checking output directory

                        string oSourcePath;
                        bool fIsFolder = true;
                        // No filename means the current directory, one name may be a directory or
                        // a file, and more than one is an error.
                        if (oFileList.Count == 0)
                        {
                            oSourcePath = Environment.CurrentDirectory.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                        }
                        else if (oFileList.Count == 1)
                        {
                            oSourcePath = oFileList[0];
                            try
                            {
                                if ((File.GetAttributes(oSourcePath) & FileAttributes.Directory) == FileAttributes.Directory)
                                {
                                    // Trimming and re-appending leaves exactly one trailing
                                    // separator, so a name given with, without or with doubled
                                    // separators ends the same way.
                                    oSourcePath = oSourcePath.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                                }
                                else
                                {
                                    fIsFolder = false;
                                }
                            }
                            catch
                            {
                                oFileError = new FileError("Could not find (" + oSourcePath + ")");
                                goto Finish;
                            }
                        }
                        else
                        {
                            oFileError = new FileError("You must specify exactly one directory");
                            goto Finish;
                        }

                        if (fIsFolder)
                        {
                            // A folder is processed when either directory feature is set.
                            if (FeatureList.HasFeature(FeatureList.Feature.ProcessDirectoryOptional) || FeatureList.HasFeature(FeatureList.Feature.ProcessDirectoryRequired))
                            {
                                ProcessFolder(oSourcePath);
                                // The lens data lines are written once, after the whole folder, to
                                // C_LensData.txt in the output directory.
                                if (FeatureList.HasFeature(FeatureList.Feature.C_LensData))
                                {
                                    string oOutputDirectory = (string)FeatureList.GetValue(FeatureList.Feature.OutputDirectory);
                                    StreamWriter oStream = new StreamWriter(oOutputDirectory + "C_LensData.txt", false);
                                    foreach (string oLine in LensData.C_LensData)
                                    {
                                        oStream.WriteLine(oLine);
                                    }
                                    oStream.Close();
                                }
                            }
                            else if (FeatureList.HasFeature(FeatureList.Feature.ProcessDirectoryRequired))
                            {
                                oFileError = new FileError("You must specify a directory");
                            }
                            else if (FeatureList.HasFeature(FeatureList.Feature.ProcessDirectoryOptional))
                            {
                                oFileError = new FileError("You must specify a directory or file");
                            }
                            else
                            {
                                oFileError = new FileError("You must specify a file");
                            }
                        }
                        else
                        {
                            // A single file is refused only when a directory is required;
                            // otherwise ProcessFile handles it and its error, if any, is printed
                            // at Finish.
                            if (FeatureList.HasFeature(FeatureList.Feature.ProcessDirectoryRequired))
                            {
                                oFileError = new FileError("You must specify a directory and not a file");
                            }
                            else
                            {
                                oFileError = ProcessFile(oSourcePath);
                            }
                        }
                    }
                }
            }
        // Reached both normally and by goto: closes the PDR stream if it was opened and prints any
        // error to standard output.
        Finish:
            if (_OutputStream != null)
            {
                _OutputStream.Close();
            }

            if (oFileError != null)
            {
                Console.WriteLine(oFileError.Error);
            }
        }

        #endregion

        #region Utility

        /// <summary>
        /// Callback handed to RawData.ExtractFloat so that it reads the accumulated mean image
        /// rather than a frame's own data.
        /// </summary>
        static float GetRawPixel(int vRow, int vCol)
        {
            return (accImageData[vRow][vCol]);
        }


        /// <summary>
        /// Maps a z-score into the 16-bit range: divided by ZscoreMax, clamped to [-1, 1], shifted
        /// up by 1 and scaled by 32768. For z = 2: 2/8 = 0.25, and 1.25 × 32768 = 40960; z of -8 or
        /// below gives 0 and z of 8 or above gives 65536, one past the largest ushort.
        /// </summary>
        static double ComputeZPixel(float vZScore)
        {
            double oPixel = vZScore / ZscoreMax;
            if (oPixel < -1)
            {
                oPixel = -1;
            }
            if (oPixel > 1)
            {
                oPixel = 1;
            }
            oPixel = oPixel + 1;
            return (Math.Round(oPixel * GetPixelCenter, 0));
        }

        /// <summary>
        /// Inverse of ComputeZPixel inside the unclamped range: 40960 / 32768 = 1.25, minus 1 is
        /// 0.25, times 8 gives z = 2.
        /// </summary>
        static double PixelGetZscore(float vPixel)
        {
            double oZscore = (vPixel / GetPixelCenter - 1.0) * ZscoreMax;
            return (oZscore);
        }


        /// <summary>
        /// Scores a raw mean value against GetPixelSignal and GetPixelNoise before mapping it; with
        /// signal 600 and noise 4, a value of 608 is z = 2 and becomes 40960. Both statics must be
        /// set for the current colour first.
        /// </summary>
        static double ComputeDSNUPixel(float vValue)
        {
            float oFloat = (float)((vValue - GetPixelSignal) / GetPixelNoise);
            return (ComputeZPixel(oFloat));
        }

        /// <summary>
        /// Maps a pixel back to a raw value: the z-score from PixelGetZscore times GetPixelNoise
        /// plus GetPixelSignal, so 40960 gives z = 2 and then 2 × 4 + 600 = 608.
        /// </summary>
        static double DSNUPixelGetZscore(float vDSNUpixel)
        {
            return (PixelGetZscore(vDSNUpixel) * GetPixelNoise + GetPixelSignal);
        }


        /// <summary>
        /// Same mapping as ComputeDSNUPixel for one pixel of the accumulated image, narrowed to 16
        /// bits by a cast that drops any fraction.
        /// </summary>
        static UInt16 GetDSNUPixel(int vRow, int vCol)
        {
            UInt16 oShort = (ushort)ComputeDSNUPixel(accImageData[vRow][vCol]);
            return (oShort);
        }

        /// <summary>
        /// Treats the stored value as a z-score, as it is after ProcessFolder's illuminated pass,
        /// and maps it to the 16-bit range.
        /// </summary>
        static UInt16 GetZPixel(int vRow, int vCol)
        {
            UInt16 oShort = (ushort)ComputeZPixel(accImageData[vRow][vCol]);
            return (oShort);
        }

        /// <summary>
        /// Unclamped z-score of one accumulated pixel against GetPixelSignal and GetPixelNoise.
        /// </summary>
        static double GetDSNUZScore(int vRow, int vCol)
        {
            double oZscore = (accImageData[vRow][vCol] - GetPixelSignal) / GetPixelNoise;
            return (oZscore);
        }

        /// <summary>
        /// Returns the stored value as it is, which holds a z-score only after ProcessFolder has
        /// rewritten an illuminated set.
        /// </summary>
        static double GetPRNUZScore(int vRow, int vCol)
        {
            double oZscore = accImageData[vRow][vCol];
            return (oZscore);
        }

        /// <summary>
        /// Tiles the CFA pattern with modulo on both axes; with a 2×2 pattern, pixel (3, 4) reads
        /// entry [1, 0].
        /// </summary>
        static int RowColGetCFAColor(int vRow, int vCol)
        {
            return (oCFAArray[vRow % oCFAArray.GetLength(0),vCol % oCFAArray.GetLength(1)]);
        }

        #endregion

        #region File

        /// <summary>
        /// Reads one file chosen by its extension, dumps it, and then runs each enabled per-file
        /// feature against it. Returns null on success or the error. Read's returned error is
        /// checked for .icc, .jpg, .nef, .nrw and .pgm files, where a failure skips every feature.
        /// The stream opened for the file is closed at Finish.
        /// </summary>
        static FileError ProcessFile(string vFilename)
        {
            FileError oFileError = null;
            Stream oStream = null;

            System.Console.WriteLine(Path.GetFullPath(vFilename));
            // ImageProperties is initialised for this file before reading, so the IP.Get calls
            // below report this file's properties.
            ValteTra.IO.ImageProperties.Initialize(Path.GetFullPath(vFilename));

            // When the output directory follows the file, option O is set to this file's directory
            // for each file processed.
            if (FeatureList.HasFeature(FeatureList.Feature.OutputDirectoryFollowsFile))
            {
                OptionList.SetOption("O", Path.GetDirectoryName(vFilename));
            }

            FileElement oFile = null;
            // Extensions are compared lower-cased, so ".NEF" and ".nef" take the same branch; .nef
            // and .nrw share a branch, as do .tif and .dcp.
            switch (Path.GetExtension(vFilename).ToLower())
            {
                case ".arq":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oTiffFile = new TiffFile(ref oStream, false);
                        oFile = oTiffFile;
                        oTiffFile.Read();
                        oTiffFile.Dump();
                        break;
                    }
                case ".arw":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oTiffFile = new TiffFile(ref oStream, false);
                        oFile = oTiffFile;
                        oTiffFile.Read();
                        oTiffFile.Dump();
                        break;
                    }
                case ".dng":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oTiffFile = new TiffFile(ref oStream, false);
                        oFile = oTiffFile;
                        oTiffFile.Read();
                        oTiffFile.Dump();
                        break;
                    }
                case ".icc":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oIccFile = new IccFile(ref oStream);
                        oFile = oIccFile;
                        oFileError = oIccFile.Read();
                        if (oFileError != null)
                        {
                            goto Finish;
                        }
                        oIccFile.Dump();
                        break;
                    }
                case ".jpg":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oJpegFile = new JpegFile(ref oStream);
                        oFile = oJpegFile;
                        oFileError = oJpegFile.Read();
                        if (oFileError != null)
                        {
                            goto Finish;
                        }
                        oJpegFile.Dump();
                        break;
                    }
                case ".ndf":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oNdfFile = new NdfFile(ref oStream);
                        oFile = oNdfFile;
                        oNdfFile.Read();
                        oNdfFile.Dump();
                        break;
                    }
                case ".nef":
                case ".nrw":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oTiffFile = new TiffFile(ref oStream, false);
                        oFile = oTiffFile;
                        oFileError = oTiffFile.Read();
                        if (oFileError != null)
                        {
                            goto Finish;
                        }
                        oTiffFile.Dump();
                        break;
                    }
                case ".ntc":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        NtcFile oNtcFile = new NtcFile(ref oStream);
                        oFile = oNtcFile;
                        oNtcFile.Read();
                        oNtcFile.Dump();
                        break;
                    }
                case ".pef":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oTiffFile = new TiffFile(ref oStream, false);
                        oFile = oTiffFile;
                        oTiffFile.Read();
                        oTiffFile.Dump();
                        break;
                    }
                case ".pgm":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oPgmFile = new PgmFile(ref oStream);
                        oFile = oPgmFile;
                        oFileError = oPgmFile.Read();
                        if (oFileError != null)
                        {
                            goto Finish;
                        }
                        oPgmFile.Dump();
                        break;
                    }
                case ".rw2":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oRw2File = new Rw2File(ref oStream);
                        oFile = oRw2File;
                        oRw2File.Read();
                        oRw2File.Dump();
                        break;
                    }
                case ".tif":
                case ".dcp":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);
                        var oTiffFile = new TiffFile(ref oStream, false);
                        oFile = oTiffFile;
                        oTiffFile.Read();
                        oTiffFile.Dump();
                        break;
                    }
                case ".x3f":
                    {
                        oStream = new FileStream(vFilename, FileMode.Open, FileAccess.Read);

                        var oX3fFile = new X3fFile(ref oStream);
                        oFile = oX3fFile;
                        oX3fFile.Read();
                        oX3fFile.Dump();
                        break;
                    }
                default:
                    {
                        // Unknown extensions return an error without opening a stream, so Finish
                        // has nothing to close.
                        oFileError = new FileError("Unsupported extension (" + Path.GetExtension(vFilename) + ")");
                        break;
                    }
            }
            // The feature blocks below run in order on the file just read and do not depend on one
            // another; several can print for the same file.
            if (oFileError == null)
            {
                if (FeatureList.HasFeature(FeatureList.Feature.PostingSummary))
                {
                    string oLine = "";
                    oLine += IP.Get(IP.Property.Model);
                    oLine += (" " + IP.Get(IP.Property.LensData));
                    oLine += (" f/" + IP.Get(IP.Property.FNumber));
                    oLine += (" " + IP.Get(IP.Property.ExposureTime) + "s");
                    oLine += (" ISO " + IP.Get(IP.Property.ISO));

                    System.Console.WriteLine(oLine);
                }
                if (FeatureList.HasFeature(FeatureList.Feature.PostingExposure))
                {
                    string oLine = "";

                    oLine += (IP.Get(IP.Property.ExposureMode) + " mode");
                    oLine += (" " + IP.Get(IP.Property.MeteringMode) + " metering");
                    // An exposure bias written as "0" or "0/1" counts as none and adds nothing to
                    // the line.
                    if (IP.Get(IP.Property.ExposureBiasValue) != "0" & IP.Get(IP.Property.ExposureBiasValue) != "0/1")
                    {
                        oLine += (" " + IP.Get(IP.Property.ExposureBiasValue) + "EV exposure compensation");
                    }

                    System.Console.WriteLine(oLine);
                }
                if (FeatureList.HasFeature(FeatureList.Feature.PostingFocus))
                {
                    string oLine = "";

                    oLine += (IP.Get(IP.Property.FocusMode));
                    // AFInfo is preferred; AFInfo2 is used only when AFInfo is empty, with its
                    // first seven characters dropped.
                    if (IP.Get(IP.Property.AFInfo) != "")
                    {
                        oLine += (" " + IP.Get(IP.Property.AFInfo));
                    }
                    else if (IP.Get(IP.Property.AFInfo2) != "")
                    {
                        oLine += (" " + IP.Get(IP.Property.AFInfo2).Substring(7));
                    }
                    System.Console.WriteLine(oLine);
                }
                if (FeatureList.HasFeature(FeatureList.Feature.PostingLighting))
                {
                    string oLine = "";
                    oLine += (ImageProperties.Get(ImageProperties.Property.Flash));
                    System.Console.WriteLine(oLine);
                }
                if (FeatureList.HasFeature(FeatureList.Feature.C_WB))
                {
                    string oLine = "";

                    oLine += ("WB:");
                    oLine += ("\t" + IP.Get(IP.Property.Model));
                    oLine += ("\t" + IP.Get(IP.Property.WhiteBalance));
                    oLine += ("\t" + IP.Get(IP.Property.WhiteBalanceRB));

                    System.Console.WriteLine(oLine);
                }
                if (FeatureList.HasFeature(FeatureList.Feature.C_ISS))
                {
                    RawData oRawData = oFile.LocateRawData();

                    // C_ISS prints one line per file from the raw data's IssZScore.
                    string oLine = oRawData.IssZScore();
                    System.Console.WriteLine(oLine);
                }
                // Accumulation folds this frame into the statics: integer histograms into sumHC,
                // pixels into accImageData at the first frame's black level, and a fresh accHC of
                // the running mean's centre whose spread is appended to accTN.
                if (FeatureList.HasFeature(FeatureList.Feature.ProcessAccumulation))
                {
                    int r, c;

                    RawData oRawData = oFile.LocateRawData();
                    var oHC = oRawData.HC;

                    // First Frame This Set - Initialize Histograms

                    if (sumHC == null)
                    {
                        // sumHC is built once, from the first frame's bit depth per channel.
                        sumHC = new Histogram[4] { new Histogram((byte)oHC[0].Bits,false,false), new Histogram((byte)oHC[1].Bits,false,false), new Histogram((byte)oHC[2].Bits,false,false), new Histogram((byte)oHC[3].Bits,false,false) };
                    }

                    sumHC[0].Accumulate(oHC[0]);
                    sumHC[1].Accumulate(oHC[1]);
                    sumHC[2].Accumulate(oHC[2]);
                    sumHC[3].Accumulate(oHC[3]);

                    // count includes this frame, since it is read after the Accumulate calls; it
                    // is the divisor for the running mean below.
                    int count = sumHC[0].AccumulationCount;

                    // Buffers are sized from the first frame: rows from ImageData.Length and
                    // columns from row 0. The CFA pattern and PGM maps are taken from the same
                    // frame.
                    if (accImageData == null)
                    {
                        accImageData = new float[oRawData.ImageData.Length][];
                        accBlackLevel = new double[4];

                        for (int i = 0; i < accImageData.Length; i++)
                        {
                            accImageData[i] = new float[oRawData.ImageData[0].Length];
                        }

                        if (oCFAArray == null)
                        {
                            oCFAArray = oRawData.GetCFAArray();
                        }

                        if (oPgmMapList == null)
                        {
                            oPgmMapList = oRawData.PgmMapList;
                        }
                    }

                    if (accHC == null)
                    {
                        // accHC keeps the first frame's black levels for the whole set.
                        accHC = new HF[4] { new HF((byte)oHC[0].Bits, oRawData.BlackLevel[0]), new HF((byte)oHC[1].Bits, oRawData.BlackLevel[1]), new HF((byte)oHC[2].Bits, oRawData.BlackLevel[2]), new HF((byte)oHC[3].Bits, oRawData.BlackLevel[3]) };
                    }
                    // Shift that brings this frame to the first frame's black level per channel: a
                    // first black level of 600 and 602 in this frame give -2, added to each of
                    // this frame's pixels of that channel.
                    var oDelta = new double[] { accHC[0].BlackLevel - oRawData.BlackLevel[0], accHC[1].BlackLevel - oRawData.BlackLevel[1], accHC[2].BlackLevel - oRawData.BlackLevel[2], accHC[3].BlackLevel - oRawData.BlackLevel[3] };
                    // Cleared each frame so accHC describes only the current running mean, not a
                    // total over frames.
                    accHC[0].Clear();
                    accHC[1].Clear();
                    accHC[2].Clear();
                    accHC[3].Clear();

                    // Add Frame

                    for (r = 0; r < accImageData.GetLength(0); r++)
                    {
                        for (c = 0; c < accImageData[r].Length; c++)
                        {
                            int color = RowColGetCFAColor(r,c);
                            // The sum grows by the shifted pixel; accImageData[r][c] / count right
                            // after is the mean over the frames so far, this one included.
                            accImageData[r][c] += (oRawData.ImageData[r][c] + (float)oDelta[color]);
                            // Position in half-resolution coordinates relative to the image
                            // centre; the disc test keeps points within 36 of it. With Height 4000
                            // and Width 6000, pixel (2000, 3000) gives (0, 0) and is kept, while
                            // (2000, 3074) gives col 37 and is left out.
                            int row = ((r / 2) - ((int)oRawData.Height / 4));
                            int col = ((c / 2) - ((int)oRawData.Width / 4));

                            if ((row*row + col*col) <= (36*36))
                            {
                                accHC[color].Add(accImageData[r][c] / count);
                            }
                        }
                    }

                    // Black levels are summed here and averaged in ProcessFolder.
                    for (int i = 0; i < accBlackLevel.Length; i++)
                    {
                        accBlackLevel[i] += oRawData.BlackLevel[i];
                    }

                    accHC[0].ComputeStatistics();
                    accHC[1].ComputeStatistics();
                    accHC[2].ComputeStatistics();
                    accHC[3].ComputeStatistics();

                    if (accTN == null)
                    {
                        accTN = new List<double>[4];
                        accTN[0] = new List<double>();
                        accTN[1] = new List<double>();
                        accTN[2] = new List<double>();
                        accTN[3] = new List<double>();
                    }

                    // Appended after ComputeStatistics, so accTN[c][i] is the spread of the
                    // central mean after i + 1 frames.
                    accTN[0].Add(accHC[0].Std);
                    accTN[1].Add(accHC[1].Std);
                    accTN[2].Add(accHC[2].Std);
                    accTN[3].Add(accHC[3].Std);
                }

                // Every second file is analysed with the one before it. The pair's data are summed
                // and the sum's histograms saved, then Sub2 is applied and the resulting
                // histograms saved, giving per channel the two single frames (slots 0 and 1), the
                // sum (slot 2) and the Sub2 result (slot 3), for both H2 and HC.
                if (FeatureList.HasFeature(FeatureList.Feature.ProcessPairs))
                {
                    if (oFiles == null)
                    {
                        oFiles = new FileElement[2];
                    }
                    oFiles[cFiles % 2] = oFile;
                    cFiles++;
                    if (cFiles % 2 == 0)
                    {
                        RawData[] oRawData = new RawData[2];
                        oRawData[0] = oFiles[0].LocateRawData();
                        oRawData[1] = oFiles[1].LocateRawData();

                        // Compare Function
                        Histogram[][] oHA = new Histogram[4][];
                        Histogram[][] oHB = new Histogram[4][];

                        oHA[0] = oRawData[0].H2;
                        oHA[1] = oRawData[1].H2;

                        oHB[0] = oRawData[0].HC;
                        oHB[1] = oRawData[1].HC;

                        // When the pair's rows differ in length, the frames are compared pixel by
                        // pixel with frame 1 shifted two columns, differences go to a _compare.txt
                        // file, and the pair is not analysed further.
                        if (oRawData[0].ImageData[0].Length != oRawData[1].ImageData[0].Length)
                        {
                            string oOutput = (string)FeatureList.GetValue(FeatureList.Feature.OutputDirectory);
                            // _InputFilename belongs to the current file, the second of the pair,
                            // whose name the compare file takes.
                            string oSource = IP.Get(IP.Property._InputFilename);
                            string oFilename = System.IO.Path.Combine(oOutput, string.Concat(System.IO.Path.GetFileNameWithoutExtension(oSource), "_compare.txt"));

                            var oCompareFile = new StreamWriter(oFilename);
                            for (int r = 0; r < oRawData[0].ImageData.Length; r++)
                            {
                                // Frame 0 at column c is compared with frame 1 at column c - 2,
                                // for c from 2 up to three before the end of frame 0's row; each
                                // line holds the row, the frame-1 column and both values.
                                for (int c = 2; c < oRawData[0].ImageData[r].Length - 2; c++)
                                {
                                    if (oRawData[0].ImageData[r][c] != oRawData[1].ImageData[r][c - 2])
                                    {
                                        oCompareFile.WriteLine("{0} {1} {2} {3}", r, c - 2, oRawData[0].ImageData[r][c], oRawData[1].ImageData[r][c - 2]);
                                    }
                                }
                            }
                            oCompareFile.Close();
                            // The goto skips the rest of the pair analysis; ProcessFile still
                            // returns no error.
                            goto Finish;
                        }

                        // Add folds frame 1 into frame 0's data and Compute refreshes its
                        // histograms, which are then read as the sum of the pair.
                        oRawData[0].Add(ref oRawData[1]);
                        oRawData[0].Compute();

                        oHA[2] = oRawData[0].H2;
                        oHB[2] = oRawData[0].HC;

                        if (FeatureList.HasFeature(FeatureList.Feature.C_PTC))
                        {
                            string oLine = "";
                            string oISO = IP.Get(IP.Property.ISO);

                            for (int j = 0; j < 4; j++)
                            {
                                oLine += "C_PTC2S:";
                                oLine += (oISO + "\t" + j);
                                for (int c = 0; c < oRawData[0].HG.Length; c++)
                                {
                                    for (int i = 0; i < oRawData[0].HG[c].Length; i++)
                                    {
                                        // The sum's mean halved gives the mean of one frame of the
                                        // pair, so a summed mean of 2000 prints 1000.000.
                                        oLine += ("\t" + (oRawData[0].HG[c][i][j].Ave / 2).ToString("F3"));
                                    }
                                }
                                oLine += "\r\n";
                            }

                            Console.Write(oLine);
                        }
                        // Sub2 is applied to the summed data with frame 1 again, and Compute
                        // refreshes the histograms kept as slot 3.
                        oRawData[0].Sub2(ref oRawData[1]);
                        oRawData[0].Compute();
                        
                        oHA[3] = oRawData[0].H2;
                        oHB[3] = oRawData[0].HC;

                        if (FeatureList.HasFeature(FeatureList.Feature.C_PTC))
                        {
                            string oLine = "";
                            string oISO = IP.Get(IP.Property.ISO);

                            for (int j = 0; j < 4; j++)
                            {
                                oLine += "C_PTC2N:";
                                oLine += (oISO + "\t" + j);
                                for (int c = 0; c < oRawData[0].HG.Length; c++)
                                {
                                    for (int i = 0; i < oRawData[0].HG[c].Length; i++)
                                    {
                                        // The spread is divided by √2, the factor between the
                                        // spread of two equally noisy frames combined by sum or
                                        // difference and one frame's.
                                        oLine += ("\t" + (oRawData[0].HG[c][i][j].Std / Math.Sqrt(2)).ToString("F3"));
                                    }
                                }
                                oLine += "\r\n";
                            }

                            Console.Write(oLine);
                        }

                        // C_Gain prints the HG dump of the slot 3 H2 histograms and one C_GAINSTAT
                        // line, and stores each channel's mean and noise for the gain fit.
                        if (FeatureList.HasFeature(FeatureList.Feature.C_Gain))
                        {
                            string oLine = Histogram.DumpHistograms("HG", ref oHA[3]);
                            Console.Write(oLine);

                            if (oXY == null)
                            {
                                oXY = new Dictionary<string,XY[]>();
                            }

                            string oISO = IP.Get(IP.Property.ISO);
                            
                            // Bit depth and ISO joined by a tab; the key becomes the second and
                            // third fields of the C_GAIN line.
                            string oKey = oRawData[0].BitsPerSample + "\t" + oISO;
                            if (!oXY.ContainsKey(oKey))
                            {
                                oXY.Add(oKey, new XY[4]);
                                oXY[oKey][0] = new XY();
                                oXY[oKey][1] = new XY();
                                oXY[oKey][2] = new XY();
                                oXY[oKey][3] = new XY();

                            }

                            oLine = "";
                            oLine += ("C_GAINSTAT:");
                            oLine += ("\t" + IP.Get(IP.Property.Model));
                            oLine += "\t" + oRawData[0].BitsPerSample;
                            oLine += "\t" + oISO;

                            // After model, bits and ISO the fields come in groups of four
                            // channels: H2 minimum and maximum over the two frames, half the sum's
                            // mean, and the sum's and slot 3 spreads over √2; then the same five
                            // groups for HC.
                            for (int c = 0; c < 4; c++)
                            {
                                oLine += ("\t" + Math.Min(oHA[0][c].Min, oHA[1][c].Min).ToString("D"));
                            }

                            for (int c = 0; c < 4; c++)
                            {
                                oLine += ("\t" + Math.Max(oHA[0][c].Max, oHA[1][c].Max).ToString("D"));
                            }

                            for (int c = 0; c < 4; c++)
                            {
                                oLine += "\t" + (oHA[2][c].Ave / 2).ToString("F3");
                            }

                            for (int c = 0; c < 4; c++)
                            {
                                oLine += "\t" + (oHA[2][c].Std / Math.Sqrt(2)).ToString("F3");
                            }

                            for (int c = 0; c < 4; c++)
                            {
                                oLine += "\t" + (oHA[3][c].Std / Math.Sqrt(2)).ToString("F3");
                            }

                            for (int c = 0; c < 4; c++)
                            {
                                oLine += ("\t" + Math.Min(oHB[0][c].Min, oHB[1][c].Min).ToString("D"));
                            }

                            for (int c = 0; c < 4; c++)
                            {
                                oLine += ("\t" + Math.Max(oHB[0][c].Max, oHB[1][c].Max).ToString("D"));
                            }

                            // L is one frame's HC mean from the pair's sum, so 2000 summed gives
                            // 1000.
                            double[] L = new double[4];
                            for (int c = 0; c < 4; c++)
                            {
                                L[c] = (oHB[2][c].Ave / 2);
                                oLine += "\t" + L[c].ToString("F3");
                            }

                            for (int c = 0; c < 4; c++)
                            {
                                oLine += "\t" + (oHB[2][c].Std / Math.Sqrt(2)).ToString("F3");
                            }

                            // N is one frame's HC noise from slot 3.
                            double[] N = new double[4];
                            for (int c = 0; c < 4; c++)
                            {
                                N[c] = (oHB[3][c].Std / Math.Sqrt(2));
                                oLine += "\t" + (N[c]).ToString("F3");
                            }

                            // Points with zero noise are skipped, which also keeps the later X/Y
                            // ratio in ProcessFolder finite.
                            for (int c = 0; c < 4; c++)
                            {
                                if (N[c] != 0)
                                { 
                                    oXY[oKey][c].Add(L[c], N[c]);
                                }
                            }

                            oLine += "\r\n";

                            Console.Write(oLine);
                        }
                    }
                }
            }

        // Reached normally and from the read-failure and compare gotos; the stream opened for the
        // file is closed on each of these paths.
        Finish:;

            if (oStream != null)
            {
                oStream.Close();
            }

            return (oFileError);
        }
        #endregion

        #region Folder

        /// <summary>
        /// Coordinate descent on the model y = √(a²x + b²): with a step of 10^-places, b is moved
        /// one step at a time in whichever direction lowers the residual, then a likewise, and the
        /// round repeats until it lowers the residual no further. An estimate stops moving once it
        /// is at -1 or below. The results come back through the ref parameters on the step grid.
        /// </summary>
        static void NoiseFit(List<double> x, List<double> y, ref double aEstimate, ref double bEstimate, Func<List<double>, List<double>, double, double, double> ComputeReadNoiseResidual, int places)
        {
            // places 2 gives a step of 0.01, places 5 a step of 0.00001.
            double oSmallest = Math.Pow(10, -places);

            // Rounding first puts the starting values on the step grid, and rounding after each
            // step keeps them there.
            aEstimate = Math.Round(aEstimate, places);
            bEstimate = Math.Round(bEstimate, places);

            double lowlimit = aEstimate;
            double lowchangelimit = bEstimate;
            lowlimit = -1;
            lowchangelimit = -1;

            double resid = ComputeReadNoiseResidual(x, y, aEstimate, bEstimate);
            double presid;

            // The outer loop ends when a full round of both passes leaves the residual unchanged;
            // a tie does not count as an improvement.
            do
            {
                presid = resid;

                // Improve on Synthesized ReadNoise

                double change = oSmallest;

                // One trial step upward; if that raises the residual the direction is reversed. If
                // neither direction helps, the while loop below does not run.
                double presidplus = ComputeReadNoiseResidual(x, y, aEstimate, bEstimate + change);
                if (presidplus > resid)
                {
                    change = -change;
                    presidplus = ComputeReadNoiseResidual(x, y, aEstimate, bEstimate + change);
                }

                // Keeps stepping while each step lowers the residual; resid holds the residual at
                // the current estimates.
                while (presidplus < resid && bEstimate > lowchangelimit)
                {
                    resid = presidplus;

                    bEstimate += change;
                    bEstimate = Math.Round(bEstimate, places);

                    presidplus = ComputeReadNoiseResidual(x, y, aEstimate, bEstimate + change);
                }


                // Improve on Synthesized Variation

                change = oSmallest;

                presidplus = ComputeReadNoiseResidual(x, y, aEstimate + change, bEstimate);
                if (presidplus > resid)
                {
                    change = -change;
                    presidplus = ComputeReadNoiseResidual(x, y, aEstimate + change, bEstimate);
                }

                while (presidplus < resid && aEstimate > lowlimit)
                {
                    resid = presidplus;

                    aEstimate += change;
                    aEstimate = Math.Round(aEstimate, places);

                    presidplus = ComputeReadNoiseResidual(x, y, aEstimate + change, bEstimate);
                }
            } while (presid > resid);
        }


        /// <summary>
        /// Weighted misfit of the model √(a²x + b²) to the points: each residual is multiplied by
        /// 1/x, squared and summed, the sum divided by the total weight and the square root
        /// returned. For a = 2, b = 1 and x = 0.5 the model is √3 ≈ 1.732, so a y of 2 gives a
        /// residual of 0.268, weighted to 0.536. x must be nonzero; callers pass 1/(i + 1).
        /// </summary>
        static double NoiseResidual(List<double> vX, List<double> vY, double vA, double vB)
        {
            double oDelta = 0.0;

            List<double> oResiduals = new List<double>();
            double oSum = 0;


            for (int r = 0; r < vX.Count; r++)
            {
                double oValue = Math.Sqrt(Math.Pow(vA, 2) * vX[r] + Math.Pow(vB, 2));
                double oResidual = vY[r] - oValue;

                // Points with small x, that is means of many frames, weigh more: x = 0.25 counts
                // four times as much as x = 1.
                double oWeight = 1.0 / (vX[r]);
                oSum += oWeight;

                oResidual *= oWeight;

                oResiduals.Add(oResidual);
                oDelta += oResidual * oResidual;
            }

            // Dividing by the weight total makes the result a weighted RMS; weights 1, 2 and 4
            // give a divisor of 7.
            oDelta /= oSum;
            oDelta = Math.Sqrt(oDelta);

            return (oDelta);
        }

        /// <summary>
        /// Builds the predicate for List.FindIndex that picks the first colour-map key at or above
        /// a z-score.
        /// </summary>
        private static Predicate<double> GE(double vTarget)
        {
            return delegate(double obj)
            {
                return (obj >= vTarget);
            };
        }


        /// <summary>
        /// Saves the FPN map as an Indexed8 PNG with the colour map's RRGGBB codes. WPF is named only
        /// here, so ProcessFolder runs where WPF is missing until it reaches this output.
        /// </summary>
        static void SavePalettePng(string sOutputFilename, IEnumerable<string> vColorCodes, byte[] oIndexBytes, int vWidth, int vHeight, int oBytesPerPixel)
        {
            // Capacity 256 matches the number of colours an Indexed8 palette can address.
            List<System.Windows.Media.Color> oColors = new List<System.Windows.Media.Color>(256);
            foreach (string oColorCode in vColorCodes)
            {
                // Each code is six hex digits, RRGGBB; "00FFFF" gives R 0, G 255 and B 255.
                byte R = Convert.ToByte(oColorCode.Substring(0, 2), 16);
                byte G = Convert.ToByte(oColorCode.Substring(2, 2), 16);
                byte B = Convert.ToByte(oColorCode.Substring(4, 2), 16);
                oColors.Add(System.Windows.Media.Color.FromRgb(R, G, B));
            }
            // Padding to 256 entries gives every byte index a colour; indices past the map's own
            // colours show as black.
            while (oColors.Count < 256)
            {
                oColors.Add(Colors.Black);
            }
            BitmapPalette BitmapPalette = new BitmapPalette(oColors);
            // Indexed8 uses one byte per pixel, so the stride is the width times oBytesPerPixel;
            // the resolution is set to 96 dpi.
            BitmapSource oBitmapSource = BitmapSource.Create(vWidth, vHeight, 96, 96, System.Windows.Media.PixelFormats.Indexed8, BitmapPalette, oIndexBytes, (vWidth * oBytesPerPixel));
            using (FileStream stream = new FileStream(sOutputFilename, FileMode.Create))
            {
                PngBitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(oBitmapSource));
                encoder.Save(stream);
            }
        }

        /// <summary>
        /// Runs ProcessFile over the files of one file type in the folder, then reports on what the
        /// statics gathered: with C_FPN the average black level, PRNU or DSNU noise fits and FPN
        /// maps; with C_PTC the PTC dump; with C_Gain a regression per bit depth and ISO; with
        /// C_ISS the ISS dump. The reports run only when at least one file was read without error.
        /// </summary>
        static void ProcessFolder(string vFolder)
        {
            DirectoryInfo oDirectory = new DirectoryInfo(vFolder);

            string[] oFileTypes;
            // Raw and extraction features scan the raw extensions; otherwise only jpg and nef
            // files are looked at.
            if (FeatureList.HasFeature(FeatureList.Feature.ReadRaw) ||FeatureList.HasFeature(FeatureList.Feature.JpegExtract) || FeatureList.HasFeature(FeatureList.Feature.JpegExtractThumbnail))
            {
                oFileTypes = new string[8] { "dng", "nef", "tif", "arq", "arw", "x3f", "pef", "rw2" };
            }
            else
            {
                oFileTypes = new string[2] { "jpg", "nef" };
            }

            uint count = 0;
            // Types are tried in list order and the search stops after the first type with a file
            // read without error; a type whose files all fail lets the next type be tried.
            foreach (string oFileType in oFileTypes)
            {
                FileInfo[] oFileInfos = oDirectory.GetFiles("*." + oFileType, System.IO.SearchOption.TopDirectoryOnly);
                // An ordinal sort makes the processing order, and so the order of accTN entries,
                // follow the character codes of the names: "DSC_10" comes before "DSC_9".
                Array.Sort(oFileInfos, (a, b) => string.CompareOrdinal(a.Name, b.Name));

                // Without FilesLimit the limit is int.MaxValue, in effect no limit.
                int oLimit = FeatureList.HasFeature(FeatureList.Feature.FilesLimit) ? (int)FeatureList.GetValue(FeatureList.Feature.FilesLimit) : int.MaxValue;

                foreach (FileInfo oFileInfo in oFileInfos)
                {
                    FileError oError = null;
                    try
                    {
                        if ((oError = ProcessFile(oFileInfo.FullName)) != null)
                        {
                            System.Console.WriteLine(oError.Error);
                        }
                        else
                        {
                            // Only a file read without error counts toward the averages and the
                            // limit.
                            count++;
                        }

                        // A progress line of the running accHC statistics follows each file once a
                        // first file has succeeded.
                        if (FeatureList.HasFeature(FeatureList.Feature.C_FPN) && count > 0)
                        {
                            string oLine = "";
                            oLine += RH.DumpStatistics("STATAf:", new HF[][] { accHC });
                            System.Console.WriteLine(oLine);
                        }

                        // Reaching the limit ends this file type, and the count check after the
                        // loop then ends the search over types as well.
                        if (count >= oLimit) // only process this number of files
                        {
                            break;
                        }
                    }
                    catch (Exception e)
                    {
                        // An exception thrown while processing one file is printed and the loop
                        // moves on; such a file adds nothing to count.
                        oError = new FileError("ERROR: Exception " + e.Message);
                        System.Console.WriteLine(oError.Error);
                    }
                }
                if (count > 0)
                {
                    break;
                }
            }
            if (count > 0)
            {
                if (FeatureList.HasFeature(FeatureList.Feature.C_FPN))
                {
                    {
                        // Turns the black level sums into per-frame averages, so three frames
                        // summing to 1803 give 601.
                        for (int i = 0; i < accBlackLevel.Length; i++)
                        {
                            accBlackLevel[i] /= count;
                        }

                        // oBLave is the first frame's mean black level, held by accHC, and oBLFPN
                        // the set's average; their difference moves the mean image from the first
                        // frame's reference to the average, so 600 and 601 add 1 to each pixel.
                        double oBLave = (accHC[0].BlackLevel + accHC[1].BlackLevel + accHC[2].BlackLevel + accHC[3].BlackLevel) / 4.0;
                        double oBLFPN = ((accBlackLevel[0] + accBlackLevel[1] + accBlackLevel[2] + accBlackLevel[3]) / 4.0);
                        double oDelta = oBLFPN - oBLave;

                        for (int r = 0; r < accImageData.GetLength(0); r++)
                        {
                            for (int c = 0; c < accImageData[r].Length; c++)
                            {
                                // From here accImageData holds the per-pixel mean rather than the
                                // sum.
                                accImageData[r][c] = ((float)(accImageData[r][c] / count + oDelta));
                            }
                        }

                        // Per-channel mean, black level and spread of the central disc of the mean
                        // image, as left by the last accumulated frame.
                        double[] ave = new double[4] { accHC[0].Ave, accHC[1].Ave, accHC[2].Ave, accHC[3].Ave };
                        double[] blackLevel = new double[4] { accHC[0].BlackLevel, accHC[1].BlackLevel, accHC[2].BlackLevel, accHC[3].BlackLevel };
                        double[] std = new double[4] { accHC[0].Std, accHC[1].Std, accHC[2].Std, accHC[3].Std };

                        // The set counts as illuminated when any channel's mean exceeds 2^(bits -
                        // 7), which is 128 for 14-bit data; this chooses PRNU over DSNU for the
                        // report name, the statistics line and the map conversion.
                        bool fIlluminated = ((ave[0] > Math.Pow(2, accHC[0].Bits - 7)) || (ave[1] > Math.Pow(2, accHC[1].Bits - 7)) || (ave[2] > Math.Pow(2, accHC[2].Bits - 7)) || (ave[3] > Math.Pow(2, accHC[3].Bits - 7)));

                        string oOutputDirectory = (string)FeatureList.GetValue(FeatureList.Feature.OutputDirectory);
                        // The report goes to C_PRNU.txt or C_DSNU.txt, with a 1 added, as in
                        // C_DSNU1.txt, when only one frame was read.
                        Stream oFPN = new FileStream(oOutputDirectory + "C_" + (fIlluminated ? "PRNU" : "DSNU") + (count == 1 ? "1" : "") + ".txt", FileMode.Create, FileAccess.Write);
                        string oLine;
                        oLine = "";

                        // Two dumps open the report: STATAT for the summed integer histograms and
                        // STATAF for the float ones of the mean image.
                        oLine += RH.DumpStatistics("STATAT:", new Histogram[][] { sumHC });
                        oLine += RH.DumpStatistics("STATAF:", new HF[][] { accHC });

                        if (fIlluminated)
                        {
                            // Illuminated sets are converted in place to z-scores per channel: a
                            // pixel of 1040 with black level 600, channel mean 400 and spread 20
                            // gives (1040 - 600 - 400) / 20 = 2.
                            for (int r = 0; r < accImageData.GetLength(0); r++)
                            {
                                for (int c = 0; c < accImageData[r].Length; c++)
                                {
                                    int color = RowColGetCFAColor(r,c);
                                    double oVal = ((accImageData[r][c] - blackLevel[color] - ave[color]) / std[color]); 
                                    accImageData[r][c] = (float)oVal;
                                }
                            }

                            // Starting points for the fit: a from the summed histograms' spread, b
                            // from the mean image's spread.
                            double[] psigma = new double[4] { sumHC[0].Std, sumHC[1].Std, sumHC[2].Std, sumHC[3].Std };

                            // Variation of Subtracted Sum Image
                            double[] TN = new double[4] { accHC[0].Std, accHC[1].Std, accHC[2].Std, accHC[3].Std };

                            for (int c = 0; c < ave.Length; c++)
                            {
                                List<double> x = new List<double>();
                                List<double> y = new List<double>();

                                for (int i = 0; i < count; i++)
                                {
                                    // x = 1/(i + 1) for the i-th accTN value, so one frame gives x
                                    // = 1 and four frames x = 0.25; under the model the a² term
                                    // shrinks as frames are added while b² stays.
                                    x.Add(1.0 / (i + 1));
                                    y.Add(accTN[c][i]);
                                }

                                // Fitted with a step of 0.01; psigma[c] and TN[c] come back
                                // holding the fitted a and b.
                                NoiseFit(x, y, ref psigma[c], ref TN[c], NoiseResidual, 2);

                                NoiseResidual(x, y, psigma[c], TN[c]);
                            }

                            double[] ReadNoiseGain = new double[4];
                            double[] ReadNoiseGain2 = new double[4];
                            double[] DataBits = new double[4];

                            for (int c = 0; c < ave.Length; c++)
                            {
                                ReadNoiseGain[c] = Math.Pow(2, sumHC[0].Bits);
                                // DataBits reduces to ave / psigma²: a mean of 1000 and psigma of
                                // 20 give 2.5. ReadNoiseGain2 scales it by 2^bits of channel 0,
                                // 16384 for 14 bits, giving 40960.
                                DataBits[c] = (ave[c] / psigma[c]) * (ave[c] / psigma[c]) / (ave[c]);
                                ReadNoiseGain2[c] = (ReadNoiseGain[c] * DataBits[c]);
                            }

                            // Relative Scale
                            double[] ReadNoise = new double[4];
                            for (int c = 0; c < 4; c++)
                            {
                                // Expresses the fitted fixed spread relative to the channel mean,
                                // so 2 over 1000 prints 0.00200.
                                ReadNoise[c] = TN[c] / accHC[c].Ave;
                            }

                            // STATPN fields: model, bits, ISO, then four channels each of mean,
                            // psigma, DataBits, ReadNoiseGain2 and ReadNoise.
                            oLine += "STATPN:";
                            oLine += "\t" + IP.Get(IP.Property.Model);
                            oLine += "\t" + sumHC[0].Bits.ToString();
                            oLine += "\t" + IP.Get(IP.Property.ISO);
                            for (int c = 0; c < ave.Length; c++)
                            {
                                oLine += "\t" + ave[c].ToString("F3");
                            }
                            for (int c = 0; c < ave.Length; c++)
                            {
                                oLine += "\t" + psigma[c].ToString("F3");
                            }
                            for (int c = 0; c < ave.Length; c++)
                            {
                                oLine += "\t" + DataBits[c].ToString("F3");
                            }
                            for (int c = 0; c < ave.Length; c++)
                            {
                                oLine += "\t" + ReadNoiseGain2[c].ToString("F0");
                            }
                            for (int c = 0; c < ave.Length; c++)
                            {
                                oLine += "\t" + ReadNoise[c].ToString("F5");
                            }
                            oLine += "\r\n";
                        }
                        else
                        {
                            // Same fit as in the illuminated branch, with the same starting
                            // points.
                            double[] psigma2 = new double[4] { sumHC[0].Std, sumHC[1].Std, sumHC[2].Std, sumHC[3].Std };

                            // Variation of Subtracted Sum Image
                            double[] TN0 = new double[4] { accHC[0].Std, accHC[1].Std, accHC[2].Std, accHC[3].Std };

                            for (int c = 0; c < ave.Length; c++)
                            {
                                List<double> x = new List<double>();
                                List<double> y = new List<double>();

                                for (int i = 0; i < count; i++)
                                {
                                    x.Add(1.0 / (i + 1));
                                    y.Add(accTN[c][i]);
                                }

                                // Dark sets use the finer step of 0.00001.
                                NoiseFit(x, y, ref psigma2[c], ref TN0[c], NoiseResidual, 5);

                                NoiseResidual(x, y, psigma2[c], TN0[c]);
                            }

                            // STATDSNU fields: model, bits, ISO, then four channels each of fitted
                            // a, fitted b and average black level.
                            oLine += "STATDSNU:";
                            oLine += "\t" + IP.Get(IP.Property.Model);
                            oLine += "\t" + sumHC[0].Bits.ToString();
                            oLine += "\t" + IP.Get(IP.Property.ISO);
                            for (int c = 0; c < ave.Length; c++)
                            {
                                oLine += "\t" + psigma2[c].ToString("F3");
                            }
                            for (int c = 0; c < ave.Length; c++)
                            {
                                oLine += "\t" + TN0[c].ToString("F5");
                            }
                            for (int c = 0; c < ave.Length; c++)
                            {
                                oLine += "\t" + accBlackLevel[c].ToString("F3");
                            }
                            oLine += "\r\n";
                        }

                        // Dump Image files

                        for (int color = -1; color < 4; color++)
                        {
                            // Five maps are made: color -1 combines all channels and 0 to 3 are
                            // single channels; each gets its own PGM and PNG and uses PGM map 1 +
                            // color.
                            double oSignal;
                            double oNoise;
                            double oBlackLevel;
                            if (color == -1)
                            {
                                // The combined map averages mean and black level and takes the RMS
                                // of the four spreads: spreads 3, 4, 3 and 4 give √12.5 ≈ 3.536.
                                oSignal = (ave[0] + ave[1] + ave[2] + ave[3]) / 4;
                                oNoise = Math.Sqrt((std[0] * std[0] + std[1] * std[1] + std[2] * std[2] + std[3] * std[3]) / 4);
                                oBlackLevel = (blackLevel[0] + blackLevel[1] + blackLevel[2] + blackLevel[3]) / 4;
                            }
                            else
                            {
                                oSignal = ave[color];
                                oNoise = std[color];
                                oBlackLevel = blackLevel[color];
                            }
                            // At 256 the file name carries no valueDiv suffix.
                            const int valueDiv = 256;
                            List<string> headers = new List<string>();
                            headers.Add(string.Format("{0}:\t{1}", "Camera", IP.Get(IP.Property.Model)));
                            headers.Add(string.Format("{0}:\t{1}", "BitDepth", sumHC[0].Bits.ToString()));
                            headers.Add(string.Format("{0}:\t{1}", "ISO", IP.Get(IP.Property.ISO)));
                            headers.Add(string.Format("{0}:\t{1}", "Source", fIlluminated ? "Illuminated" : "Black"));
                            headers.Add(string.Format("{0}:\t{1}", "Depth", count.ToString()));
                            headers.Add(string.Format("{0}:\t{1}", "BlackLevel", oBlackLevel.ToString("F3")));
                            headers.Add(string.Format("{0}:\t{1}", "Signal", oSignal.ToString("F3")));
                            headers.Add(string.Format("{0}:\t{1}", "Noise", oNoise.ToString("F3")));
                            headers.Add(string.Format("{0}:\t{1}", "ZScoreMax", ZscoreMax.ToString("F0")));

                            // Names look like FPN_4 for the combined map of a multi-frame set or
                            // FPN1_2 for channel 2 of a single frame.
                            string oFileName = (count > 1 ? "FPN" : "FPN1");
                            if (valueDiv != 256)
                            {
                                oFileName = oFileName + "_" + valueDiv.ToString();
                            }
                            oFileName = oFileName + "_" + (color == -1 ? "4" : color.ToString()); 

                            // Illuminated data are already z-scores and only need mapping to the
                            // 16-bit range; dark data are first scored against this colour's
                            // signal and noise.
                            Func<float, double> oComputePixelType;
                            if (fIlluminated)
                            {
                                oComputePixelType = ComputeZPixel;
                            }
                            else
                            {
                                // For dark sets GetPixelSignal is this colour's mean plus its
                                // black level.
                                GetPixelSignal = oSignal + oBlackLevel;
                                GetPixelNoise = oNoise;
                                oComputePixelType = ComputeDSNUPixel;
                            }

                            // Extracts this colour's samples of the mean image through GetRawPixel
                            // into a 2-D array; its first index is walked as rows and its second
                            // as columns below.
                            float[,] oData = RawData.ExtractFloat((uint)accImageData[0].Length, (uint)accImageData.Length, GetRawPixel, oPgmMapList[1+color], valueDiv);
                            int[,] oPixels = new int[oData.GetUpperBound(0) + 1, oData.GetUpperBound(1) + 1];

                            // rowHistogram gathers the whole map; colHistograms[i] gathers values
                            // sharing first index i and rowHistograms[j] those sharing second
                            // index j.
                            HF rowHistogram = new HF( 16, 0);
                            HF[] colHistograms = new HF[oData.GetUpperBound(0) + 1];
                            HF[] rowHistograms = new HF[oData.GetUpperBound(1) + 1];
                            for (int i = 0; i < colHistograms.Length; i++)
                            {
                                colHistograms[i] = new HF( 16, 0);
                            }
                            for (int i = 0; i < rowHistograms.Length; i++)
                            {
                                rowHistograms[i] = new HF( 16, 0);
                            }

                            // First pass: mapped values only, to get the per-index means for the
                            // shading fit.
                            for (int i = 0; i <= oData.GetUpperBound(0); i++)
                            {
                                for (int j = 0; j <= oData.GetUpperBound(1); j++)
                                {
                                    float f = oData[i, j];
                                    f = (float)oComputePixelType(f);
                                    rowHistogram.Add(f);
                                    colHistograms[i].Add(f);
                                    rowHistograms[j].Add(f);
                                }
                            }
                            rowHistogram.ComputeStatistics();
                            for (int i = 0; i < colHistograms.Length; i++)
                            {
                                colHistograms[i].ComputeStatistics();
                            }
                            for (int i = 0; i < rowHistograms.Length; i++)
                            {
                                rowHistograms[i].ComputeStatistics();
                            }

                            // Means along each index, divided by the overall mean, are fitted as
                            // polynomials in the index; the header slopes are X(1) - X(0), the
                            // fitted change over one step, so 1.002 - 1.000 prints 0.002.
                            FitPolynomial oFP = new FitPolynomial(1);
                            for (int i = 0; i < rowHistograms.Length; i++)
                            {
                                oFP.Add(i, rowHistograms[i].Ave / rowHistogram.Ave);
                            }
                            Polynomial oPRow = new Polynomial(oFP.Solve());
                            FitPolynomial oFC = new FitPolynomial(1);
                            for (int i = 0; i < colHistograms.Length; i++)
                            {
                                oFC.Add(i, colHistograms[i].Ave / rowHistogram.Ave);
                            }
                            Polynomial oPCol = new Polynomial(oFC.Solve());

                            headers.Add(string.Format("{0}:\t{1}", "ColSlope", (oPCol.X(1) - oPCol.X(0)).ToString("F3")));
                            headers.Add(string.Format("{0}:\t{1}", "RowSlope", (oPRow.X(1) - oPRow.X(0)).ToString("F3")));

                            // The histograms are emptied so the second pass can refill them with
                            // shading-corrected values.
                            rowHistogram.Clear();
                            for (int i = 0; i < colHistograms.Length; i++)
                            {
                                colHistograms[i].Clear();
                            }
                            for (int i = 0; i < rowHistograms.Length; i++)
                            {
                                rowHistograms[i].Clear();
                            }

                            // oHist counts pixels per z-score bin with its keys kept sorted;
                            // oLower and oUpper count pixels below and above zero.
                            SortedDictionary<double, int> oHist = new SortedDictionary<double, int>();
                            double[] oSortedArray = null;
                            int oLower = 0;
                            int oUpper = 0;
                            int oChance = 0;
                            // Shading is divided out for illuminated sets and for dark sets of
                            // more than one frame; a single dark frame keeps factors of 1.
                            bool fRowColMod = count > 1 || fIlluminated;
                            List<int> oFactors = new List<int>() { 100, 50, 20, 10, 5, 4, 2, 1 };
                            // Starts at factor 10, that is bins 0.1 wide; coarser factors follow
                            // in the list.
                            int oFactorPointer = 3;
                            int oFactor = oFactors[oFactorPointer];

                            for (int row = 0; row <= oData.GetUpperBound(0); row++)
                            {
                                // m1 is the fitted factor for this first index, from the fit over
                                // the colHistograms means.
                                double m1 = fRowColMod ? oPCol.X(row) : 1.0;
                                for (int col = 0; col <= oData.GetUpperBound(1); col++)
                                {
                                    float f = oData[row, col];
                                    f = (float)oComputePixelType(f);
                                    // Divides by the fitted factors for both indices; a pixel at
                                    // 40960 with factors 1.01 and 0.99 becomes about 40964.
                                    f = (float)(f / (m1 * (fRowColMod ? oPRow.X(col) : 1.0)));   // Remove Shading Pattern

                                    double oZ = PixelGetZscore(f);
                                    {
                                        // The z-score is rounded to the current bin, so at factor
                                        // 10 a score of 2.37 becomes 2.4.
                                        oZ = Math.Round(oZ * oFactor, 0) / oFactor;
                                        if (!oHist.ContainsKey(oZ))
                                        {
                                            oHist.Add(oZ, 0);
                                        }
                                        oHist[oZ] = oHist[oZ] + 1;
                                        // Pixels in the zero bin count toward neither side until
                                        // the split further down.
                                        if (oZ < 0)
                                        {
                                            oLower++;
                                        }
                                        else if (oZ > 0)
                                        {
                                            oUpper++;
                                        }
                                    }
                                    // The cast to ushort truncates the value; it is clamped to 65535
                                    // first, since ComputeZPixel gives up to 65536 and the shading
                                    // division can push it further.
                                    oPixels[row, col] = (ushort)Math.Min(f, 65535);
                                    rowHistogram.Add(f);
                                    colHistograms[row].Add(f);
                                    rowHistograms[col].Add(f);
                                }
                            }
                            // Snapshot of the sorted keys, since the loop below changes oHist
                            // while walking them.
                            oSortedArray = new double[oHist.Keys.Count];
                            oHist.Keys.CopyTo(oSortedArray, 0);
                            // Coarsens the bins while no bin sits exactly at zero and a coarser
                            // factor remains, or while there are more than 256 bins, since the PNG
                            // palette holds 256 colours.
                            while ((!oHist.ContainsKey(0)) && (oFactorPointer + 1 < oFactors.Count) || ((oHist.Count > 256)))
                            {
                                oFactor = oFactors[++oFactorPointer];

                                foreach (double oKey in oSortedArray)
                                {
                                    double oZscore = oKey;
                                    // Each key is re-rounded to the new factor and its count moved
                                    // into that bin; at factor 5 a key of 0.4 stays, as 0.4 × 5 =
                                    // 2 is whole.
                                    double oZRounded = Math.Round(oZscore * oFactor, 0) / oFactor;
                                    if (oZRounded != oZscore)
                                    {
                                        if (!oHist.ContainsKey(oZRounded))
                                        {
                                            oHist.Add(oZRounded, 0);
                                        }
                                        // Pixels merged into the zero bin leave oLower or oUpper,
                                        // so those counts keep excluding zero.
                                        if (oZRounded == 0)
                                        {
                                            if (oZscore < 0)
                                            {
                                                oLower -= oHist[oZscore];
                                            }
                                            else
                                            {
                                                oUpper -= oHist[oZscore];
                                            }
                                        }
                                        oHist[oZRounded] = oHist[oZRounded] + oHist[oZscore];
                                        oHist.Remove(oZscore);
                                    }
                                }

                                oSortedArray = new double[oHist.Keys.Count];
                                oHist.Keys.CopyTo(oSortedArray, 0);
                            }
                            // A zero bin is split between the sides, the odd pixel going up: 7
                            // pixels give 3 below and 4 above.
                            if (oHist.ContainsKey(0))
                            {
                                oLower += (oHist[0] / 2);
                                oUpper += (oHist[0] + 1) / 2;
                            }
                            else
                            {
                                // With no zero bin, the bins either side of zero are compared at
                                // the first nonnegative key: if it is closer to zero than the key
                                // before, half of the lower bin's pixels move to the upper count,
                                // otherwise half of the upper bin's pixels move to the lower
                                // count. Keys -0.3 with 10 pixels and 0.1 give oChance = 5.
                                // Nothing moves when the first key is already nonnegative or no
                                // key is.
                                for (int i = 0; i < oSortedArray.Length; i++)
                                {
                                    if (oSortedArray[i] >= 0)
                                    {
                                        if (i == 0)
                                        {
                                            break;
                                        }
                                        if (oSortedArray[i - 1] + oSortedArray[i] < 0)
                                        {
                                            oChance = oHist[oSortedArray[i - 1]] / 2;
                                        }
                                        else
                                        {
                                            oChance = -oHist[oSortedArray[i]] / 2;
                                        }
                                        break;
                                    }
                                }
                                oLower -= oChance;
                                oUpper += oChance;
                            }

                            // Color map from blue through cyan, white and magenta to red, split at the zero score
                            Dictionary<double, string> oColorMap = new Dictionary<double, string>();
                            // oGradient records colour stops at each key's position between the
                            // smallest and largest key, rounded to three places.
                            Dictionary<double, string> oGradient = new Dictionary<double, string>();
                            int oRunning = 0;
                            double oStop = 0.0;
                            oGradient.Add(oRunning / ((double)valueDiv * (double)valueDiv), "0000FF");
                            foreach (double oZKey in oSortedArray)
                            {
                                // Half the bin's pixels are added before and the rest after its
                                // colour is chosen, so each bin is placed at the middle of its
                                // cumulative rank.
                                oRunning += oHist[oZKey] / 2;
                                // Ranks below oLower fill 0 to 0.5 and the rest 0.5 to 1, so a z
                                // of zero sits at the colour midpoint whatever the balance of the
                                // two sides.
                                double oFraction = oRunning < oLower ? 0.5 * ((double)oRunning / (double)oLower) : 0.5 + 0.5 * ((double)(oRunning - oLower) / (double)oUpper);
                                string oColor = "";
                                // Quarter by quarter the colour runs blue to cyan, cyan to white,
                                // white to magenta and magenta to red. A fraction of 0.125 gives
                                // level 0.5, so 127.5 rounded to 128 and the code "0080FF".
                                if (oFraction < 0.25)
                                {
                                    double oLevel = oFraction * 4;
                                    oColor = "00" + ((int)Math.Round(oLevel * 255, 0)).ToString("X2") + "FF";
                                }
                                else if (oFraction < 0.5)
                                {
                                    double oLevel = (oFraction - 0.25) * 4;
                                    oColor = ((int)Math.Round(oLevel * 255, 0)).ToString("X2") + "FFFF";
                                }
                                else if (oFraction < 0.75)
                                {
                                    double oLevel = (0.75 - oFraction) * 4;
                                    oColor = "FF" + ((int)Math.Round(oLevel * 255, 0)).ToString("X2") + "FF";
                                }
                                else
                                {
                                    double oLevel = (1.0 - oFraction) * 4;
                                    oColor = "FF00" + ((int)Math.Round(oLevel * 255, 0)).ToString("X2");
                                }
                                oColorMap.Add(oZKey, oColor);
                                oRunning += (oHist[oZKey] + 1) / 2;

                                // With keys from -2 to 2, key 0 has stop 0.5.
                                oStop = Math.Round((oZKey - oSortedArray[0]) / (oSortedArray[oSortedArray.Length - 1] - oSortedArray[0]), 3);
                                if (!oGradient.ContainsKey(oStop))
                                {
                                    oGradient.Add(oStop, oColor);
                                }
                                else if (oFraction < 0.5)
                                {
                                    // When two keys round to the same stop, the later one replaces
                                    // the earlier only on the lower half.
                                    oGradient[oStop] = oColor;
                                }
                            }
                            // The last stop is set to red at 1.0 whatever the last key gave.
                            oStop = 1.0;
                            if (!oGradient.ContainsKey(oStop))
                            {
                                oGradient.Add(oStop, "FF0000");
                            }
                            else
                            {
                                oGradient[oStop] = "FF0000";
                            }
                            // Keys were added in ascending z order, which FindIndex below relies
                            // on to find the first key at or above a score.
                            List<double> oColorKeys = oColorMap.Keys.ToList();

                            // The bin width, 0.10 at factor 10, then one HZ line per bin and one
                            // CM line per colour entry go into the image header.
                            headers.Add(string.Format("{0}:\t{1}", "BinSize", (1.0 / oFactor).ToString("F2")));
                            foreach (KeyValuePair<double, int> oBin in oHist)
                            {
                                headers.Add(string.Format("{0}[]:\t{1}\t{2}", "HZ", oBin.Key.ToString("F2"), oBin.Value.ToString()));
                            }
                            foreach (KeyValuePair<double, string> oEntry in oColorMap)
                            {
                                headers.Add(string.Format("{0}[]:\t{1}\t{2}", "CM", oEntry.Key.ToString("F2"), oEntry.Value.ToString()));
                            }

                            // Statistics of the corrected, mapped pixels; these feed ColFP and
                            // RowFP.
                            rowHistogram.ComputeStatistics();
                            for (int i = 0; i < colHistograms.Length; i++)
                            {
                                colHistograms[i].ComputeStatistics();
                            }
                            for (int i = 0; i < rowHistograms.Length; i++)
                            {
                                rowHistograms[i].ComputeStatistics();
                            }

                            // ColFP is 1 minus the mean variance within each second-index group
                            // over the whole map's variance: a whole-map spread of 10 and a mean
                            // group variance of 80 give 1 - 80/100 = 0.2. RowFP does the same over
                            // the first-index groups.
                            double oSumPerRecordColFP = 0.0;
                            double oSumPerRecordRowFP = 0.0;

                            for (int i = 0; i < rowHistograms.Length; i++)
                            {
                                oSumPerRecordColFP = oSumPerRecordColFP + rowHistograms[i].Std * rowHistograms[i].Std;
                            }
                            oSumPerRecordColFP /= rowHistograms.Length;

                            double oColFP = 1 - oSumPerRecordColFP / (rowHistogram.Std * rowHistogram.Std);

                            for (int i = 0; i < colHistograms.Length; i++)
                            {
                                oSumPerRecordRowFP = oSumPerRecordRowFP + colHistograms[i].Std * colHistograms[i].Std;
                            }
                            oSumPerRecordRowFP /= colHistograms.Length;

                            double oRowFP = 1 - oSumPerRecordRowFP / (rowHistogram.Std * rowHistogram.Std);

                            headers.Add(string.Format("{0}:\t{1}", "ColFP", oColFP.ToString("F3")));
                            headers.Add(string.Format("{0}:\t{1}", "RowFP", oRowFP.ToString("F3")));

                            // Only the combined map adds a STATFPN line: model, bits, ISO, ColFP
                            // and RowFP.
                            if (color == -1)
                            {
                                oLine += "STATFPN:";
                                oLine += "\t" + IP.Get(IP.Property.Model);
                                oLine += "\t" + sumHC[0].Bits.ToString();
                                oLine += "\t" + IP.Get(IP.Property.ISO);
                                oLine += "\t" + oColFP.ToString("F3");
                                oLine += "\t" + oRowFP.ToString("F3");
                                oLine += "\r\n";
                            }

                            using (StreamWriter outputFile = new StreamWriter(oOutputDirectory + oFileName + ".pgm"))
                            {
                                // Plain PGM header with width from the second index, height from
                                // the first and maximum 65535, then the headers as # lines and one
                                // tab-separated line of values per row.
                                outputFile.WriteLine("P2 {0} {1} {2}", oPixels.GetUpperBound(1) + 1, oPixels.GetUpperBound(0) + 1, ushort.MaxValue);
                                foreach (string oHeader in headers)
                                {
                                    outputFile.WriteLine("# {0}", oHeader);
                                }
                                for (int row = 0; row <= oPixels.GetUpperBound(0); row++)
                                {
                                    for (int col = 0; col <= oPixels.GetUpperBound(1); col++)
                                    {
                                        if (col > 0)
                                            outputFile.Write("\t");
                                        int pixel = oPixels[row, col];
                                        outputFile.Write("{0}", pixel.ToString());
                                    }
                                    outputFile.WriteLine();
                                }
                            }

                            const byte oBytesPerPixel = 1;
                            // One palette index per pixel, rows in the same order as the PGM.
                            byte[] oIndexBytes = new byte[(oPixels.GetUpperBound(1) + 1) * (oPixels.GetUpperBound(0) + 1) * oBytesPerPixel];

                            int oIndex = 0;
                            for (int row = 0; row <= oPixels.GetUpperBound(0); row++)
                            {
                                for (int col = 0; col <= oPixels.GetUpperBound(1); col++)
                                {
                                    int wval = oPixels[row, col];
                                    // The stored 16-bit value is turned back into a z-score and
                                    // rounded to the final bin width, so it lines up with the
                                    // colour-map keys.
                                    double zw = PixelGetZscore(wval);
                                    zw = Math.Round(zw * oFactor, 0) / oFactor;

                                    // FindIndex gives the first key at or above the score; when
                                    // none is, -1 becomes index 255 through the byte cast, a black
                                    // padding entry unless the map has 256 colours.
                                    byte oPaletteIndex = (byte)oColorKeys.FindIndex(GE(zw));
                                    oIndexBytes[oIndex++] = oPaletteIndex;
                                }
                            }

                            // The PNG sits next to the PGM with the same name, coloured by the
                            // map's codes in key order.
                            string sOutputFilename = oOutputDirectory + oFileName + ".png";
                            SavePalettePng(sOutputFilename, oColorMap.Values, oIndexBytes, (oPixels.GetUpperBound(1) + 1), (oPixels.GetUpperBound(0) + 1), oBytesPerPixel);
                        } // end color loop


                        // After all five maps the whole report goes to the console and, as ASCII,
                        // to the C_PRNU or C_DSNU file.
                        Console.Write(oLine);
                        byte[] oBytes = System.Text.Encoding.ASCII.GetBytes(oLine);
                        oFPN.Write(oBytes, 0, oBytes.Length);
                        oFPN.Close();
                    }
                }

                // The C_PTC and C_Gain reports run whether or not C_FPN is set, but like the rest
                // need at least one successful file.
                if (FeatureList.HasFeature(FeatureList.Feature.C_PTC))
                {
                    string oLine = RawData.DumpPTC();
                    Console.Write(oLine);
                }
                // One C_GAIN line per bit depth and ISO key; the model printed is that of the last
                // file read.
                if (FeatureList.HasFeature(FeatureList.Feature.C_Gain) && oXY != null)
                {
                    string oOutputDirectory = (string)FeatureList.GetValue(FeatureList.Feature.OutputDirectory);
                    Stream oGainFile = new FileStream(oOutputDirectory + "C_Gain.txt", FileMode.Create, FileAccess.Write);

                    foreach (KeyValuePair<string, XY[]> oKV in oXY)
                    {
                        double[] oGain = new double[4];
                        double[] oIntercept = new double[4];
                        double[] oOverU = new double[4];
                        double[] oGaindB = new double[4];

                        // Each channel's points go through three filters before a least-squares
                        // line of noise squared against mean level.
                        for (int c = 0; c < 4; c++)
                        {
                            // Sort the temporary lists by key.
                            var oSortedXValues = oKV.Value[c].X.ToArray();
                            var oSortedYValues = oKV.Value[c].Y.ToArray();
                            Array.Sort(oSortedXValues, oSortedYValues);


                            var oXValues = new List<double>();
                            var oYValues = new List<double>();
                            double oPriorSlope = 0;
                            // First filter, in rising X order: a point is kept only if X / Y is at
                            // least the largest ratio kept so far, so (1000, 20) with ratio 50
                            // followed by (1500, 40) with ratio 37.5 drops the second.
                            for (int i = 0; i < oSortedXValues.Length; i++)
                            {
                                double oX = oSortedXValues[i];
                                double oY = oSortedYValues[i];
                                double oSlope = oX / oY;

                                if (oPriorSlope <= oSlope)
                                {
                                    oPriorSlope = oSlope;
                                    oXValues.Add(oX);
                                    oYValues.Add(oY);
                                }
                            }

                            oSortedXValues = oXValues.ToArray();
                            oSortedYValues = oYValues.ToArray();
                            // Second filter, from the largest Y downward: keeps points whose X is
                            // no more than the X of the highest-Y point.
                            Array.Sort(oSortedYValues, oSortedXValues);
                            oXValues = new List<double>();
                            oYValues = new List<double>();
                            double oPriorX = oSortedXValues[oSortedXValues.GetUpperBound(0)];
                            for (int i = oSortedXValues.GetUpperBound(0); i >= 0; i--)
                            {
                                double oX = oSortedXValues[i];
                                double oY = oSortedYValues[i];

                                if (oX <= oPriorX)
                                {
                                    oXValues.Add(oX);
                                    oYValues.Add(oY);
                                }
                            }

                            oSortedXValues = oXValues.ToArray();
                            oSortedYValues = oYValues.ToArray();
                            Array.Sort(oSortedXValues, oSortedYValues);
                            oXValues = new List<double>();
                            oYValues = new List<double>();
                            // Third filter, from the largest X downward: keeps a point only if its
                            // Y is no more than the smallest Y kept so far.
                            double oPriorY = oSortedYValues[oSortedYValues.GetUpperBound(0)];
                            for (int i = oSortedYValues.GetUpperBound(0); i >= 0; i--) 
                            {
                                double oX = oSortedXValues[i];
                                double oY = oSortedYValues[i];

                                if (oY <= oPriorY)
                                {
                                    oPriorY = oY;
                                    oXValues.Add(oX);
                                    oYValues.Add(oY);
                                }
                            }

                            oSortedXValues = oXValues.ToArray();
                            oSortedYValues = oYValues.ToArray();
                            Array.Sort(oSortedXValues, oSortedYValues);

                            double n = 0;
                            double ox = 0;
                            double ox2 = 0;
                            double oy = 0;
                            double oy2 = 0;
                            double oxy = 0;

                            for (int i = 0; i < oSortedXValues.Length; i++)
                            {
                                double vx = oSortedXValues[i];
                                double vy = oSortedYValues[i];
                                // Y is squared, so the line is fitted to noise variance against
                                // mean: points (1000, 20) and (2000, √800) give variances 400 and
                                // 800 and a slope of 0.4.
                                vy *= vy;
                                n = n + 1;
                                ox = ox + vx;
                                ox2 = ox2 + vx * vx;
                                oy = oy + vy;
                                oxy = oxy + vx * vy;
                                oy2 = oy2 + vy * vy;
                            }

                            // Least-squares slope and intercept; a channel whose filtered X values
                            // are all equal makes the shared denominator zero.
                            oGain[c] = (n * oxy - ox * oy) / (n * ox2 - ox * ox);
                            oIntercept[c] = (oy * ox2 - ox * oxy) / (n * ox2 - ox * ox);
                            // oOverU is (Σxy)² / (Σx² · Σy²) with y the variance, an uncentred
                            // measure of how closely the points follow a line through the origin.
                            oOverU[c] = (oxy * oxy) / (ox2 * oy2);
                            // The reported value is the inverse slope: a slope of 0.4 gives 2.500.
                            oGaindB[c] = 1.0 / oGain[c];
                        }

                        // Plain average of the four channels' inverse slopes.
                        double oAveGainDb = 0;
                        for (int c = 0; c < 4; c++)
                        {
                            oAveGainDb += oGaindB[c];
                        }
                        oAveGainDb /= 4;

                        string oLine = "";
                        oLine += ("C_GAIN:");
                        oLine += ("\t" + IP.Get(IP.Property.Model));
                        oLine += "\t" + oKV.Key;
                        for (int c = 0; c < 4; c++)
                        {
                            oLine += "\t" + oGaindB[c].ToString("F3");
                        }
                        oLine += "\t" + oAveGainDb.ToString("F3");
                        oLine += "\r\n";
                        
                        // Each key's line is appended to C_Gain.txt as ASCII and not echoed to the
                        // console.
                        byte[] oBytes = System.Text.Encoding.ASCII.GetBytes(oLine);
                        oGainFile.Write(oBytes, 0, oBytes.Length);

                    }

                    oGainFile.Close();
                }
                // The ISS summary needs at least two successful files and receives their count.
                if (FeatureList.HasFeature(FeatureList.Feature.C_ISS) && count > 1)
                {
                    RawData.DumpIss(count);
                }
            }
        }
        #endregion
    }
}
