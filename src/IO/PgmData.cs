/*
 * Reads the pixel body of a plain-text P2 grey map into a row-major int array, and keeps its "#"
 * comment lines. When the Histograms or Statistics feature is on, it fills one histogram for the
 * whole image, one per row and one per column, plus float histograms of the row and column means.
 * Unless the comments mark the image as Depth 1 from Black, it fits straight lines to the relative
 * column and row means and divides every pixel by both fits. It then rebuilds every histogram and
 * writes the corrected map back as P2. It also builds a contrast-stretched grey PNG and an indexed
 * PNG coloured by the CM comment map; each file is written only into a "Publish" folder beside the
 * input file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

using System.Windows.Media.Imaging;
using System.Windows.Media;

using static ValteTra.IO.Utility;
using static ValteTra.IO.RawData;
using static ValteTra.IO.Statistical;


namespace ValteTra.IO
{
	public class PgmData : FileElement
	{
		/// <summary>
		/// Pixel values indexed [row][column], Height rows of Width each.
		/// </summary>
		int[][] _ImageData = null;

		/// <summary>
		/// Whole-image histogram; it stays null when neither feature is set, and a null here turns
		/// off all statistics and the flat-field correction below.
		/// </summary>
		Histogram H2 = null;
		Histogram[] HRow = null;
		Histogram[] HCol = null;
		/// <summary>
		/// Hr receives one sample per row (that row's mean), Hc one per column.
		/// </summary>
		HistogramFloat Hr = null;
		HistogramFloat Hc = null;

		/// <summary>
		/// Comment text with the leading '#' removed and trimmed.
		/// </summary>
		List<string> CommentList = null;

		/// <summary>
		/// On a bad magic or surplus values it sets LastError and returns early, before Parent is
		/// assigned.
		/// </summary>
		public PgmData(ref FileElement rParent, ref StreamReader rStreamReader, PgmHeader.pgmHeader vHeader)
		{
			switch (vHeader.Magic)
			{
				case "P2":
					{
						_ImageData = new int[vHeader.Height][];
						if (FeatureList.HasFeature(FeatureList.Feature.Histograms)
						 || FeatureList.HasFeature(FeatureList.Feature.Statistics)
						)
						{
							H2 = new Histogram(16, false, false);
							HRow = new Histogram[vHeader.Height];
							HCol = new Histogram[vHeader.Width];
							Hr = new HistogramFloat(16, 0d);
							Hc = new HistogramFloat(16, 0d);
						}
						for (int i = 0; i < vHeader.Height; i++)
						{
							_ImageData[i] = new int[vHeader.Width];
						}
						if (HRow != null)
						{
							for (int i = 0; i < vHeader.Height; i++)
							{
								HRow[i] = new Histogram(16, false, false);
							}
						}
						if (HCol != null)
						{
							for (int j = 0; j < vHeader.Width; j++)
							{
								HCol[j] = new Histogram(16, false, false);
							}
						}
						// A cursor that fills the array row-major regardless of line breaks; with
						// Width 3, the fourth value lands in [1][0].
						int irow = 0, jcol = 0;

						CommentList = new List<string>();

						while (!rStreamReader.EndOfStream)
						{
							string sLine = rStreamReader.ReadLine();
							// Comment lines may appear anywhere among the value lines.
							if (sLine.StartsWith("#"))
							{
								CommentList.Add(sLine.Substring(1).Trim());
							}
							else
							{
								// Values are separated by tabs or spaces; doubled separators give
								// no empty values.
								string[] vals = sLine.Split(new char[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries);
								foreach (string valStr in vals)
								{
									// Once every row is filled, any further value sets LastError;
									// this break leaves the foreach and the check after it leaves
									// the while.
									if (irow >= vHeader.Height)
									{
										LastError = new FileError("Too many values");
										break;
									}
									// int.Parse throws on a non-integer token; fewer than
									// Width*Height values leaves the remaining pixels zero without
									// an error.
									int val = int.Parse(valStr);
									_ImageData[irow][jcol] = val;
									if (H2 != null)
									{
										H2.Add(val);
									}
									if (HRow != null)
									{
										HRow[irow].Add(val);
									}
									if (HCol != null)
									{
										HCol[jcol].Add(val);
									}
									jcol++;
									if (jcol >= vHeader.Width)
									{
										jcol = 0;
										irow++;
									}
								}
								if (LastError != null)
								{
									break; // while
								}
							}
						}
					}
					break;
				default:
					LastError = new FileError("PgmHeader Magic");
					break;
			}
			if (LastError != null)
			{
				return;
			}
			// Maps a name either to a string (from "Name:\tvalue") or to a
			// Dictionary<double,string> (from "Name[]:\tkey\tvalue").
			var dict = new Dictionary<string, object>();
			foreach (string s in CommentList)
			{
				//# Source:	Black
				//# Depth:	1
				//# BinSize:	0.1
				//# CM[]:	0.0	7F008B
				string[] commentLine;
				if ((commentLine = (s.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries))).Length == 0)
				{
					continue;
				}
				else if (commentLine[0].EndsWith("[]:"))
				{
					// Array entries need exactly three tab fields; "CM[]:\t0.0\t7F008B" adds key
					// 0.0 with "7F008B" under "CM", and a repeated key makes Add throw.
					if (commentLine.Length == 3)
					{
						string name = commentLine[0].Substring(0, commentLine[0].Length - 3);
						if (!dict.ContainsKey(name))
						{
							dict.Add(name, new Dictionary<double, string>());
						}
						double key = double.Parse(commentLine[1]);
						string value = commentLine[2];

						(dict[name] as Dictionary<double, string>).Add(key, value);
					}
				}
				else if (commentLine[0].EndsWith(":") && (commentLine.Length == 2))
				{
					// For scalar entries, the first occurrence of a name wins and later ones are
					// ignored.
					string name = commentLine[0].Substring(0, commentLine[0].Length - 1);
					object value = commentLine[1];
					if (!dict.ContainsKey(name))
					{
						dict.Add(name, value);
					}
				}
				else
				{
					continue;
				}
			}

			// The per-row and per-column histograms are finalised here because their Ave values
			// are read below.
			if (H2 != null)
			{
				H2.ComputeCountAndRange();
				H2.ComputeStatistics();
			}
			if (HRow != null)
			{
				for (int i = 0; i < vHeader.Height; i++)
				{
					HRow[i].ComputeCountAndRange();
					HRow[i].ComputeStatistics();
				}
			}
			if (HCol != null)
			{
				for (int j = 0; j < vHeader.Width; j++)
				{
					HCol[j].ComputeCountAndRange();
					HCol[j].ComputeStatistics();
				}
			}
			if (Hr != null)
			{
				for (int i = 0; i < vHeader.Height; i++)
				{
					Hr.Add((float)HRow[i].Ave);
				}
				Hr.ComputeStatistics();
			}
			if (Hc != null)
			{
				for (int j = 0; j < vHeader.Width; j++)
				{
					Hc.Add((float)HCol[j].Ave);
				}
				Hc.ComputeStatistics();
			}
			// The Depth and Source comments are required, because the indexer throws when a key is
			// absent. Without histograms (neither +S nor +H) there are no means to correct with.
			if ((H2 == null) || ((dict["Depth"].ToString() == "1") && (dict["Source"].ToString() == "Black")))
			{
				// Don't do anything
			}
			else
			{
				// Fits, over column index j, each column mean divided by the image mean; Solve
				// returns intercept first, matching Polynomial.X. If column means rise linearly
				// from 0.9 to 1.1 of the image mean, rowPoly.X(j) runs from about 0.9 to 1.1.
				var rowFPN = new FitPolynomial(1);
				for (int j = 0; j < HCol.Length; j++)
				{
					rowFPN.Add(j, HCol[j].Ave / H2.Ave);
				}
				var rowPoly = new Statistical.Polynomial(rowFPN.Solve());

				var colFPN = new FitPolynomial(1);
				for (int i = 0; i < HRow.Length; i++)
				{
					colFPN.Add(i, HRow[i].Ave / H2.Ave);
				}
				var colPoly = new Statistical.Polynomial(colFPN.Solve());

				// The histograms are emptied so they can be refilled with the corrected values.
				if (H2 != null)
				{
					H2.Clear();
				}
				if (HRow != null)
				{
					for (int i = 0; i < vHeader.Height; i++)
					{
						HRow[i].Clear();
					}
				}
				if (HCol != null)
				{
					for (int j = 0; j < vHeader.Width; j++)
					{
						HCol[j].Clear();
					}
				}
				Hr.Clear();
				Hc.Clear();

				for (int i = 0; i < vHeader.Height; i++)
				{
					double ycCol = colPoly.X(i);
					for (int j = 0; j < vHeader.Width; j++)
					{
						double xcRow = rowPoly.X(j);
						// Divides by the product of the row-index and column-index fits; pixel
						// 1000 with ycCol 0.9 and xcRow 1.1 (product 0.99) becomes round(1010.1) =
						// 1010.
						int val = (int)Math.Round(_ImageData[i][j] / (ycCol * xcRow));
						_ImageData[i][j] = val;
						if (H2 != null)
						{
							H2.Add(val);
						}
						if (HRow != null)
						{
							HRow[i].Add(val);
						}
						if (HCol != null)
						{
							HCol[j].Add(val);
						}
					}
				}
				if (H2 != null)
				{
					H2.ComputeCountAndRange();
					H2.ComputeStatistics();
				}
				if (HRow != null)
				{
					for (int i = 0; i < vHeader.Height; i++)
					{
						HRow[i].ComputeCountAndRange();
						HRow[i].ComputeStatistics();
					}
				}
				if (HCol != null)
				{
					for (int j = 0; j < vHeader.Width; j++)
					{
						HCol[j].ComputeCountAndRange();
						HCol[j].ComputeStatistics();
					}
				}
				if (Hr != null)
				{
					for (int i = 0; i < vHeader.Height; i++)
					{
						Hr.Add((float)HRow[i].Ave);
					}
					Hr.ComputeStatistics();
				}
				if (Hc != null)
				{
					for (int j = 0; j < vHeader.Width; j++)
					{
						Hc.Add((float)HCol[j].Ave);
					}
					Hc.ComputeStatistics();
				}
				if (true)
				{
					// The P2 copy keeps the input file name.
					string sInputFilename = ImageProperties.Get(ImageProperties.Property._InputFilename);
					string sPublishPath = Path.GetDirectoryName(sInputFilename);
					sPublishPath = Path.Combine(sPublishPath, "Publish");
					if (Directory.Exists(sPublishPath))
					{
						string sFilenameOut = Path.GetFileName(sInputFilename);
						var sw = new StreamWriter(sPublishPath + "\\" + sFilenameOut);
						// The header always declares 65535 as the maximum, whatever the values
						// are.
						sw.WriteLine("P2 {0} {1} {2}", vHeader.Width.ToString(), vHeader.Height.ToString(), ushort.MaxValue.ToString());
						foreach (string s in CommentList)
						{
							sw.WriteLine("# {0}", s);
						}
						for (int i = 0; i < vHeader.Height; i++)
						{
							for (int j = 0; j < vHeader.Width; j++)
							{
								if (j > 0)
								{
									sw.Write("\t");
								}
								int val = _ImageData[i][j];
								sw.Write("{0}", val.ToString());
							}
							sw.WriteLine();
						}
						sw.Close();
					}
				}
			}
			if (true)
			{
				// Scales to 0..1 of 65535, stretches by 8/3 about mid-grey, clamps and maps to
				// 0..255. For example, 40000 gives 0.6104, then 0.7943, then 202 after truncation.
				// Inputs below 0.3125 of full scale become 0, and those above 0.6875 become 255.
				var bMax = 255;
				var bData = new byte[vHeader.Width * vHeader.Height];
				int index = 0;
				for (int i = 0; i < vHeader.Height; i++)
				{
					for (int j = 0; j < vHeader.Width; j++)
					{
						double bVal = _ImageData[i][j] / (double)ushort.MaxValue;
						bVal = (bVal - 0.50) * (8.0 / 3) + 0.50;
						if (bVal < 0.0) { bVal = 0.0; }
						if (bVal > 1.0) { bVal = 1.0; }
						bVal *= bMax;
						bData[index++] = (byte)bVal;
					}
				}
				if (true)
				{
					string sInputFilename = ImageProperties.Get(ImageProperties.Property._InputFilename);
					string sPublishPath = Path.GetDirectoryName(sInputFilename);
					sPublishPath = Path.Combine(sPublishPath, "Publish");
					if (Directory.Exists(sPublishPath))
					{
						string sFilenameOut = Path.GetFileName(sInputFilename);
						// Drops the last four characters, for example ".pgm".
						sFilenameOut = sFilenameOut.Substring(0, sFilenameOut.Length - 4) + ".png";
						string outputFileName = sPublishPath + "\\" + sFilenameOut;
						SavePng(outputFileName, bData, vHeader.Width, vHeader.Height, null);
					}
				}
			}
			if (true)
			{
				// The CM and BinSize comments are also needed, since a missing key throws. cmwidth
				// is 1/BinSize truncated, so BinSize 0.1 gives 10.
				var cmdict = (dict["CM"] as Dictionary<double, string>);
				var cmkeys = cmdict.Keys.ToList();
				int cmwidth = (int)(1 / double.Parse((dict["BinSize"] as string)));

				var bData = new byte[vHeader.Width * vHeader.Height];
				int index = 0;
				for (int i = 0; i < vHeader.Height; i++)
				{
					for (int j = 0; j < vHeader.Width; j++)
					{
						double bVal = _ImageData[i][j] / (double)ushort.MaxValue;
						// FPN writes 32768 * (1 + z/8), so full scale maps back to z -8..+8.
						bVal = (bVal - 0.50) * 16;
						// Rounds to the BinSize step; a value of 1.234 with cmwidth 10 becomes
						// 1.2.
						bVal = (Math.Round(bVal * cmwidth, 0)) / cmwidth;
						// Takes the position of the first key at or above the value, in the order
						// Keys enumerates. When no key qualifies, FindIndex returns -1, which
						// casts to 65535 and then to byte 255, one of the black padding entries
						// unless CM has 256 colours.
						ushort cmindex = (ushort)cmkeys.FindIndex(GE(bVal));
						bData[index++] = (byte)cmindex;
					}
				}
				// Values enumerate in the same order as the keys, so pixel index i picks the
				// colour of key i.
				var cmvalues = cmdict.Values;
				if (true)
				{
					string sInputFilename = ImageProperties.Get(ImageProperties.Property._InputFilename);
					string sPublishPath = Path.GetDirectoryName(sInputFilename);
					sPublishPath = Path.Combine(sPublishPath, "Publish");
					if (Directory.Exists(sPublishPath))
					{
						string sFilenameOut = Path.GetFileName(sInputFilename);
						sFilenameOut = sFilenameOut.Substring(0, sFilenameOut.Length - 4) + "_I8.png";
						string outputFileName = sPublishPath + "\\" + sFilenameOut;
						SavePng(outputFileName, bData, vHeader.Width, vHeader.Height, cmvalues);
					}
				}
			}
			Parent = rParent;
			return;
		}
		/// <summary>
		/// Saves a grey image, or with a colour map (RRGGBB strings) an indexed one, as PNG. WPF is
		/// named only here, so the reader runs where WPF is missing until a Publish folder exists.
		/// </summary>
		private static void SavePng(string outputFileName, byte[] bData, int vWidth, int vHeight, IEnumerable<string> cmvalues)
		{
			System.Windows.Media.Imaging.BitmapPalette cmpalette = null;
			if (cmvalues != null)
			{
				var cmlist = new List<System.Windows.Media.Color>(256);
				foreach (string cmstr in cmvalues)
				{
					// Each entry is read as hexadecimal RR, GG and BB pairs.
					byte r = System.Convert.ToByte(cmstr.Substring(0, 2), 16);
					byte g = System.Convert.ToByte(cmstr.Substring(2, 2), 16);
					byte b = System.Convert.ToByte(cmstr.Substring(4, 2), 16);
					cmlist.Add(System.Windows.Media.Color.FromRgb(r, g, b));
				}
				// Pads the palette to 256 entries so every byte value has a colour.
				while (cmlist.Count < Byte.MaxValue + 1)
				{
					cmlist.Add(System.Windows.Media.Colors.Black);
				}
				cmpalette = new System.Windows.Media.Imaging.BitmapPalette(cmlist); 
			}
			// The stride equals the width because both formats use one byte per pixel.
			var bBitmapSource = BitmapSource.Create(vWidth, vHeight, 96, 96, cmpalette == null ? System.Windows.Media.PixelFormats.Gray8 : System.Windows.Media.PixelFormats.Indexed8, cmpalette, bData, vWidth);
			using (FileStream gStream = new FileStream(outputFileName, FileMode.Create))
			{
				PngBitmapEncoder gEncoder = new PngBitmapEncoder();
				gEncoder.Frames.Add(BitmapFrame.Create(bBitmapSource));
				gEncoder.Save(gStream);
				gStream.Close();
			}
		}
		/// <summary>
		/// Builds a predicate true for values greater than or equal to vTarget, which picks the
		/// first colour-map key at or above a pixel.
		/// </summary>
		private static Predicate<double> GE(double vTarget) => ((double obj) => (obj >= vTarget));

		/// <summary>
		/// Returns one tab-separated line: label, min, max, mean and standard deviation to three
		/// decimals, ending in CRLF.
		/// </summary>
		private string DumpHistogram(string vLabel, ValteTra.IO.RawData.Histogram vH)
		{
			string sValue = "";
			string sLabel = vLabel;
			var sb = new StringBuilder(sValue, sValue.Length + 1024);
			sb.Append(sLabel);
			sb.Append("\t" + vH.Min.ToString("F3"));
			sb.Append("\t" + vH.Max.ToString("F3"));
			sb.Append("\t" + vH.Ave.ToString("F3"));
			sb.Append("\t" + vH.Std.ToString("F3"));
			sb.Append("\r\n");
			sValue = sb.ToString();
			return sValue;
		}
		/// <summary>
		/// Gives the same one-line layout for the float histograms of row and column means.
		/// </summary>
		private string DumpHistogram(string vLabel, ValteTra.IO.RawData.HistogramFloat vH)
		{
			string sValue = "";
			string sLabel = vLabel;
			var sb = new StringBuilder(sValue, sValue.Length + 1024);
			sb.Append(sLabel);
			sb.Append("\t" + vH.Min.ToString("F3"));
			sb.Append("\t" + vH.Max.ToString("F3"));
			sb.Append("\t" + vH.Ave.ToString("F3"));
			sb.Append("\t" + vH.Std.ToString("F3"));
			sb.Append("\r\n");
			sValue = sb.ToString();
			return sValue;
		}

		/// <summary>
		/// Returns an empty string when no histograms were built.
		/// </summary>
		public string ToDump()
		{
			string sValue = "";
			if (H2 == null)
			{
				return sValue;
			}
			sValue += DumpHistogram("H2:", H2);
			sValue += DumpHistogram("HR:", Hr);
			sValue += DumpHistogram("HC:", Hc);
			sValue += "STATFPN:";

			// rowSig2 averages the within-column variances, and rowP2 = 1 − rowSig2 / total
			// variance. With an image std of 10 (variance 100) and a mean column variance of 90,
			// rowP2 is 0.100. colP2 does the same over rows.
			double rowSig2 = 0;
			double colSig2 = 0;
			for (int i = 0; i < HCol.Length; i++)
			{
				rowSig2 += HCol[i].Std * HCol[i].Std;
			}
			rowSig2 /= HCol.Length;
			double rowP2 = 1 - (rowSig2) / (H2.Std * H2.Std);
			for (int i = 0; i < HRow.Length; i++)
			{
				colSig2 += HRow[i].Std * HRow[i].Std;
			}
			colSig2 /= HRow.Length;
			double colP2 = 1 - (colSig2) / (H2.Std * H2.Std);

			sValue += "\t" + rowP2.ToString("F3");
			sValue += "\t" + colP2.ToString("F3");
			sValue += "\r\n";

			return sValue;
		}
	}
}
