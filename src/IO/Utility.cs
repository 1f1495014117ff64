/*
 * Provides shared helpers for the command-line utilities: display text for enum constants, a
 * greatest common divisor, rational-number formatting and a process-wide feature table. The enum
 * helpers read a StringValueAttribute on the constant's field and otherwise rebuild text from the
 * field name. FeatureList keeps all features in one static dictionary. Its OptionListChanged
 * handler turns each option change reported by OptionList into entries: flags stored as null,
 * settings stored as values, and ReadRaw, Grid and GridVerbose kept as int use counts. The handler
 * is attached only when FeatureList.Get is first read, so option changes raised before that leave
 * the table untouched.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

using ValteTra.NEFUtil;

namespace ValteTra.IO
{
    /// <summary>
    /// Shared helpers for command-line utilities that use NEFUtil file support.
    /// </summary>
    /// <remarks>Revised Jan13,13</remarks>
    public class Utility
    {
        // === Starting of StringValue enum extension ===
        /// <summary>Returns the string enum attribute.</summary>
        /// <remarks>Revised Aug6,12</remarks>
        /// <param name="vObject">supplies the object being extended</param>
        /// <returns>the named value</returns>
        public static string EnumGetStringValue(object vObject)
        {
            string esReturn = "";
            Type hType = vObject.GetType();
            // The constant's ToString text is used as the field name. A defined constant such as
            // Mode.On finds the public static field On, while an undefined numeric value prints as
            // a number and finds no field.
            FieldInfo hfieldInfo = hType.GetField(vObject.ToString());
            // When no field matches, as for (Mode)5, the result is "n/a(5)" rather than an
            // exception.
            if (hfieldInfo != null)
            {
                // GetCustomAttributes returns an array of the requested attribute type, so the as
                // cast gives a typed array. Only the first attribute is used, and a field with
                // none falls back to converting its name.
                StringValueAttribute[] hattrs = hfieldInfo.GetCustomAttributes(
                    typeof(StringValueAttribute), false) as StringValueAttribute[];
                if (hattrs.Length > 0) esReturn = hattrs[0].Value;
                else esReturn = EnumFieldNameToStringValue(vObject.ToString());
            }
            else esReturn = "n/a(" + vObject.ToString() + ")";
            return esReturn;

        }
        /// <summary>Converts a field name a more readable string</summary>
        /// <remarks>Created Aug6,12</remarks>
        /// <param name="vFieldName">supplies the field name</param>
        /// <returns>converted string</returns>
        public static string EnumFieldNameToStringValue(string vFieldName)
        {
            // The named tokens are replaced before the bare underscore, because replacing "_"
            // first would split them apart. For example "Mode_colon_On" becomes "Mode: On" and
            // "Auto_dash_Focus" becomes "Auto-Focus".
            string esReturn = vFieldName;
            esReturn = esReturn.Replace("_amp_", "&");
            esReturn = esReturn.Replace("_colon_", ": ");
            esReturn = esReturn.Replace("_comma_", ",");
            esReturn = esReturn.Replace("_dash_", "-");
            esReturn = esReturn.Replace("_dot_", ".");
            esReturn = esReturn.Replace("_gt_", ">");
            esReturn = esReturn.Replace("_lparen_", "(");
            esReturn = esReturn.Replace("_rparen_", ")");
            esReturn = esReturn.Replace("_plus_", "+");
            esReturn = esReturn.Replace("_slash_", "/");
            // Leftover underscores become spaces and the trim drops those at the ends, so
            // "_1_dot_5x" becomes "_1.5x", then " 1.5x", then "1.5x".
            esReturn = esReturn.Replace("_", " ");
            esReturn = esReturn.Trim(new char[] { ' ' });
            return esReturn;

        }
        // === Ending of StringValue enum extension ===
        // === Starting of GreatestCommonDivisor ===
        /// <summary>Return greatest common divisor</summary>
        /// <remarks>Created Aug6,12</remarks>
        /// <param name="vNum">supplies the numerator</param>
        /// <param name="vDen">supplies the denominator</param>
        /// <returns>the greatest common divisor</returns>
        /// <remarks>Converted from .NET Framework at RosettaCode.org</remarks>
        public static uint GreatestCommonDivisor(int vNum, uint vDen)
        {
            // Euclid's algorithm; for example 12 and 18 step 12%18=12, 18%12=6, 12%6=0 and
            // return 6.
            uint lNum = (uint)(vNum >= 0 ? vNum : -vNum);
            // A zero denominator is treated as 1, so the modulo never divides by zero; with vDen 0
            // the loop stops at once and returns 1.
            uint lDen = (uint)(vDen != 0 ? (int)vDen : 1);
            while (true)
            {
                // A zero numerator also stops at once, so GreatestCommonDivisor(0, 5) returns 5;
                // otherwise lDen holds the divisor when the remainder first reaches zero.
                uint lc = lNum % lDen;
                if (lc == 0) break;
                lNum = lDen; lDen = lc;
            }
            return lDen;
        }
        // === Ending of GreatestCommonDivisor ===
        public enum RationalFormatOption { Normal, Fraction, Decimal };
        /// <summary>Format rational</summary>
        /// <param name="vNum">first element of rational</param>
        /// <param name="vDen">second element of rational</param>
        public static string RationalFormat(int vNum, uint vDen, RationalFormatOption vRationalProcOption)
        {
            // Normal writes a mixed number, Fraction writes vNum/vDen exactly as given, and
            // Decimal writes up to nine decimal places; none of them reduce the fraction.
            string esReturn = "";
            switch (vRationalProcOption)
            {
            case RationalFormatOption.Normal:
            {
                // Only the Normal case guards a zero denominator; with vDen 0 it divides by 1 and
                // prints vNum as a whole number.
                uint ldenominator = vDen != 0 ? vDen : 1;
                // Integer division truncates toward zero, so the quotient keeps the sign, and vNum
                // is then made positive so the remainder is never negative. For -7/2 the quotient
                // is -3 and the remainder is 1, giving "-3 1/2".
                int lQuotient = vNum / (int)ldenominator;
                bool boolIsNegative = vNum < 0;
                if (boolIsNegative) vNum = -vNum;
                int lRemainder = vNum % (int)ldenominator;
                // A zero quotient carries no sign, so the sign is added back by hand: -1/2 prints
                // "-1/2". The fraction part is left unreduced, so 6/4 prints "1 2/4", while 6/3
                // has no remainder and prints "2".
                if (lRemainder == 0) esReturn += String.Format("{0:D}", lQuotient);
                else if (lQuotient == 0) esReturn += (boolIsNegative ? "-" : "")
                    + String.Format("{0:D}/{1:D}", vNum, vDen);
                else esReturn += String.Format("{0:D} {1:D}/{2:D}", lQuotient, lRemainder, vDen);
                break;
            }
            case RationalFormatOption.Fraction:
            {
                esReturn += String.Format("{0:D}/{1:D}", vNum, vDen);
                break;
            }
            case RationalFormatOption.Decimal:
            {
                double ddouble = (double)vNum / (double)vDen;
                // F9 rounds to nine places, then trailing zeros and a bare point are trimmed: 1/4
                // gives "0.250000000" and then "0.25", and 2/1 gives "2.000000000", "2." and then
                // "2".
                esReturn += String.Format("{0:F9}", ddouble).TrimEnd(new char[] { '0' }).TrimEnd(new char[] { '.' });
                break;
            }
            }
            return esReturn;

        }
        /// <summary>Simple class that implements custom string value attribute for enumerated constants.</summary>
        public class StringValueAttribute : Attribute
        {
            /// <summary>
            /// Holds the display text that EnumGetStringValue returns in place of the field name.
            /// </summary>
            private string _value;
            public StringValueAttribute(string value)
            {
                _value = value;
            }
            // Public properties
            public string Value
            {
                get
                {
                    return _value;
                }
            }

        }
        /// <summary>Global dictionary of features to control utility</summary>
        /// <remarks>Revised Nov28,17</remarks>
        public class FeatureList
        {
            /// <summary>
            /// The first read creates the one instance and, in the same step, subscribes it to
            /// OptionList change events. Only after that does an option change reach the feature
            /// table.
            /// </summary>
            public static FeatureList Get
            {
                get
                {
                    if (sFeatureListSingleton == null)
                    {
                        sFeatureListSingleton = new FeatureList();
                        OptionList.Get.OnOptionListChanged += sFeatureListSingleton.OptionListChanged;
                    }
                    return sFeatureListSingleton;
                }
            }
            /// <summary>
            /// The instance exists only to receive events; all data lives in the static dictionary
            /// below.
            /// </summary>
            static FeatureList sFeatureListSingleton = null;

            /// <summary>
            /// A key's presence, not its value, means the feature is on. Plain flags hold null,
            /// settings hold a double, int or string, and ReadRaw, Grid and GridVerbose hold a
            /// boxed int use count.
            /// </summary>
            static Dictionary<Feature, object> _FeatureList = new Dictionary<Feature, object>();
            /// <summary>
            /// Each member is one key of the table; the trailing comments give the option that sets
            /// it.
            /// </summary>
            public enum Feature
            {
                BlackLevel,             // -L
                BadPhotosites,          // -B
                BadPhotositesThreshhold,// -B
                BadPhotositesVerbose,   // -B
                BadPhotositesZScore,    // -B

                C_CIE,           // +C
                C_Corrupt,       // +C
                C_FPN,           // +C
                C_Gain,          // +C
                C_ISS,           // +C
                C_LensData,      // +C
                C_PDR,           // +C
                C_PGM,           // +C
                C_PTC,           // +C
                C_SC,            // +C
                C_WB,            // +C

                Development,        // -D

                FilesLimit,         // -F

                JpegExtract,        // -J
                JpegExtractThumbnail,// -J
                JpegVerbose,        // -J

                Grid,               // No -Z

                GridVerbose,        // -Z

                Histograms,         // -H

                Metadata,           // -M
                
                OutputDirectory,    // -O
                OutputDirectoryFollowsFile,

                PostingExposure,    // +P
                PostingFocus,       // +P
                PostingLighting,    // +P
                PostingSummary,     // +P

                ProcessAccumulation,    // Set with +C fpn
                ProcessDirectoryOptional,// Set with +C pdr
                ProcessDirectoryRequired,// Set with +C fpn
                ProcessPairs,           // Set with +C ptc2 or gain

                ReadRaw,            // No -E

                Statistics,         // -S
                StatisticsColRow,   // -S Col/row statistics

                Write               // -W
            }
            /// <summary>Remove a feature</summary>
            /// <param name="vKey">supplies the feature</param>
            /// <remarks>Revised Sep23,17</remarks>
            static void DecrementFeature(Feature vKey)
            {
                // Several options share the counted features, so each one releases only its own
                // count, and the key is removed when the count reaches zero. For example, +H and
                // +S leave ReadRaw at 2, -H leaves it at 1, and -S then removes it. An absent key
                // is left alone.
                if (HasFeature(vKey))
                {
                    _FeatureList[vKey] = ((int)_FeatureList[vKey]) - 1;
                    if (((int)_FeatureList[vKey]) == 0) ResetFeature(vKey);
                }
            }

            public static object GetValue(Feature vKey)
            {
                // Unlike Value, this indexes the dictionary directly, so an absent key throws
                // KeyNotFoundException.
                return _FeatureList[vKey];
            }
            /// <summary>Test for existence of key</summary>
            /// <param name="vKey">supplies the key</param>
            public static bool HasFeature(Feature vKey)
            {
                return _FeatureList.ContainsKey(vKey);

            }
            /// <summary>Add a feature</summary>
            /// <param name="vKey">supplies the feature</param>
            /// <remarks>Revised Sep23,17</remarks>
            static void IncrementFeature(Feature vKey)
            {
                // A missing counter starts at 0, so the first increment stores 1; the casts expect
                // the stored value to be a boxed int.
                if (!HasFeature(vKey)) SetFeature(vKey, 0);
                _FeatureList[vKey] = ((int)_FeatureList[vKey]) + 1;
            }
            /// <summary>Remove a key</summary>
            /// <param name="vKey">supplies the key</param>
            public static void ResetFeature(Feature vKey)
            {
                // Removing an absent key does nothing.
                if (HasFeature(vKey)) _FeatureList.Remove(vKey);

            }
            /// <summary>Set a key with an opaque value</summary>
            /// <param name="vKey">supplies the key</param>
            /// <param name="vValue">supplies the value</param>
            public static void SetFeature(Feature vKey, object vValue)
            {
                // Adds or overwrites, so a repeated option keeps only its last value.
                if (!HasFeature(vKey)) _FeatureList.Add(vKey, vValue);
                else _FeatureList[vKey] = vValue;
            }
            /// <summary>Set a key</summary>
            /// <param name="vKey">supplies the key</param>
            public static void SetFeature(Feature vKey)
            {
                // The flag form stores null, overwriting any value already stored for the key.
                SetFeature(vKey, null);
            }
            /// <summary>Return value associated with key</summary>
            /// <param name="vKey">supplies the key</param>
            /// <returns>the associated value</returns>
            public static object Value(Feature vKey)
            {
                // === Reserved value is null
                object oReturn = null;
                // Null comes back both for an absent key and for a flag set without a value, so
                // HasFeature must be used to tell whether a flag is on.
                if (HasFeature(vKey)) oReturn = _FeatureList[vKey];

                return oReturn;
            }
            /// <summary>Private constructor prevents accidental instantiation</summary>
            private FeatureList()
            {
                // === Force use of singleton
            }
            /// <summary>Set FeatureList</summary>
            /// <param name="sender">supplies the sender</param>
            /// <param name="e">supplies the changed option and its value</param>
            public void OptionListChanged(object sender, OptionList.OptionListChangedEventArgs e)
            {
                // e.Value is null when an option is turned off, empty when it is turned on with no
                // modifiers, and otherwise holds the modifier text. A rejected modifier throws an
                // Exception whose message names the option.
                ValteTra.NEFUtil.OptionList.Option key = e.Key;
                string vValue = e.Value;
                switch (key)
                {
                case ValteTra.NEFUtil.OptionList.Option.B:
                    // === -B disabled?
                    if (vValue == null)
                    {
                        // Disabling releases the ReadRaw and Grid counts taken when the option was
                        // enabled and clears all four bad-photosite keys.
                        DecrementFeature(Feature.ReadRaw);
                        ResetFeature(Feature.BadPhotosites);
                        ResetFeature(Feature.BadPhotositesThreshhold);
                        ResetFeature(Feature.BadPhotositesVerbose);
                        ResetFeature(Feature.BadPhotositesZScore);
                        DecrementFeature(Feature.Grid);
                    }
                    else
                    {
                        // === No modifiers, "V" for verbose, "Zvalue" for stdDev, or "number"
                        IncrementFeature(Feature.ReadRaw);
                        SetFeature(Feature.BadPhotosites);
                        IncrementFeature(Feature.Grid);
                        // Modifiers are read in a fixed order: an optional V, then an optional Z,
                        // then a number. "VZ5" sets verbose and z-score with threshold 5.0, "ZV"
                        // leaves "V" as the number and throws, and an empty rest keeps 8.0.
                        string ssValue = OptionList.GetValue(key);
                        if (ssValue.ToUpper().StartsWith("V"))
                        {
                            SetFeature(Feature.BadPhotositesVerbose);
                            ssValue = ssValue.Substring(1);
                        }
                        if (ssValue.ToUpper().StartsWith("Z"))
                        {
                            SetFeature(Feature.BadPhotositesZScore);
                            ssValue = ssValue.Substring(1);
                        }
                        double ddouble = 8.0;
                        if (ssValue != "")
                            try { ddouble = Convert.ToDouble(ssValue); }
                            catch { throw new Exception("Invalid value (" + ssValue + ")"); }
                        // The counts and the BadPhotosites flag are already taken at this point,
                        // so a rejected value such as 3 throws after they were set.
                        if (ddouble < 4.0)
                            throw new Exception("Value must be at least 4.0 (" + ddouble + ")");
                        SetFeature(Feature.BadPhotositesThreshhold, ddouble);
                    }
                    break;

                case ValteTra.NEFUtil.OptionList.Option.C:
                    // === -C disabled?
                    if (vValue == null) throw new Exception("-C is not allowed");
                    else if (vValue == "") throw new Exception("At least one modifier is required for +C");
                    else
                    {
                        // === Comma separated list
                        string[] ssModifiers = vValue.Split(new char[] { ',' });
                        // The list is split on commas without trimming, so "cie,fpn" works but
                        // "cie, fpn" reaches the default case as " fpn" and throws. Modifiers
                        // before a rejected one stay applied, and since +C has no disabling path,
                        // the ReadRaw and Grid counts it takes are kept.
                        foreach (string ssValue in ssModifiers)
                        {
                            // === +C ISS " in focal plane mm" for Image Sensor Frame
                            if (ssValue.ToLower().StartsWith("iss"))
                            {
                                // Whatever follows "iss" is stored as a string without parsing, so
                                // "iss36" stores "36" and a bare "iss" stores an empty string.
                                string ssHorizonDim = ssValue.Substring("iss".Length);
                                SetFeature(Feature.C_ISS, ssHorizonDim);
                                SetFeature(Feature.ProcessDirectoryRequired);
                                IncrementFeature(Feature.ReadRaw);
                            }
                            // === +C pdrDX" for processing direcory ratio factored
                            else if (ssValue.ToLower().StartsWith("pdrdx"))
                            {
                                // A bare "pdrdx" stores 1.5 and "pdrdx1.3" stores 1.3, while other
                                // trailing text makes double.Parse throw. A plain "pdr" does not
                                // match this prefix and stores 1.0 in the switch below.
                                double ddouble = 1.5;
                                string ssDouble = ssValue.Substring("pdrdx".Length);
                                if (ssDouble != "") ddouble = double.Parse(ssDouble);
                                SetFeature(Feature.C_PDR, ddouble);
                                IncrementFeature(Feature.ReadRaw);
                                IncrementFeature(Feature.Grid);
                                SetFeature(Feature.ProcessDirectoryOptional);
                            }
                            else switch (ssValue.ToLower())
                                {
                                case "cie":
                                    SetFeature(Feature.C_CIE);
                                    IncrementFeature(Feature.ReadRaw);
                                    break;
                                case "corrupt":
                                    SetFeature(Feature.C_Corrupt);
                                    SetFeature(Feature.ProcessDirectoryOptional);
                                    break;
                                case "fpn":
                                    SetFeature(Feature.C_FPN);
                                    SetFeature(Feature.ProcessDirectoryRequired);
                                    SetFeature(Feature.ProcessAccumulation);
                                    IncrementFeature(Feature.ReadRaw);
                                    break;
                                case "gain":
                                    SetFeature(Feature.C_Gain);
                                    SetFeature(Feature.ProcessDirectoryRequired);
                                    SetFeature(Feature.ProcessPairs);
                                    IncrementFeature(Feature.ReadRaw);
                                    break;
                                case "grid":
                                    // Of the modifiers, only grid also counts GridVerbose.
                                    IncrementFeature(Feature.ReadRaw);
                                    IncrementFeature(Feature.Grid);
                                    IncrementFeature(Feature.GridVerbose);
                                    SetFeature(Feature.ProcessDirectoryOptional);
                                    break;
                                case "lensdata":
                                    SetFeature(Feature.C_LensData);
                                    SetFeature(Feature.ProcessDirectoryRequired);
                                    break;
                                case "pdr":
                                    SetFeature(Feature.C_PDR, 1.0);
                                    IncrementFeature(Feature.ReadRaw);
                                    IncrementFeature(Feature.Grid);
                                    SetFeature(Feature.ProcessDirectoryOptional);
                                    break;
                                case "pgm":
                                    SetFeature(Feature.C_PGM);
                                    IncrementFeature(Feature.ReadRaw);
                                    break;
                                case "ptc":
                                    SetFeature(Feature.C_PTC);
                                    IncrementFeature(Feature.ReadRaw);
                                    IncrementFeature(Feature.Grid);
                                    SetFeature(Feature.ProcessDirectoryRequired);
                                    break;
                                case "ptc2":
                                    SetFeature(Feature.C_PTC);
                                    IncrementFeature(Feature.ReadRaw);
                                    IncrementFeature(Feature.Grid);
                                    SetFeature(Feature.ProcessDirectoryRequired);
                                    SetFeature(Feature.ProcessPairs);
                                    break;
                                case "sc":
                                    SetFeature(Feature.C_SC);
                                    IncrementFeature(Feature.ReadRaw);
                                    break;
                                case "wb":
                                    SetFeature(Feature.C_WB);
                                    SetFeature(Feature.ProcessDirectoryOptional);
                                    break;
                                default: throw new Exception("Invalid modifier (" + ssValue + ") for +C");
                                }// switch ssValue.ToLower...
                        }
                    }
                    break;

                case ValteTra.NEFUtil.OptionList.Option.F:
                    // === -F disabled?
                    if (vValue == null) throw new Exception("-F is not allowed");
                    else
                    {
                        // +F needs a number: "+F10" stores 10, while an empty value or non-numeric
                        // text throws.
                        string ssValue = OptionList.GetValue(key);
                        if (ssValue == "")
                            throw new Exception("Value expected for +F");
                        int lValue = int.MaxValue;
                        if (ssValue != "")
                            try { lValue = Convert.ToInt32(ssValue); }
                            catch { throw new Exception("Invalid value (" + ssValue + ")"); }
                        SetFeature(Feature.FilesLimit, lValue);
                    }
                    break;

                case ValteTra.NEFUtil.OptionList.Option.H:
                    // === -H disabled?
                    if (vValue == null)
                    {
                        // -H clears Histograms and gives back one ReadRaw count; +H accepts no
                        // modifiers.
                        ResetFeature(Feature.Histograms);
                        DecrementFeature(Feature.ReadRaw);
                    }
                    else if (vValue != "")
                        throw new Exception("No modifiers allowed for +H");
                    else
                    {
                        SetFeature(Feature.Histograms);
                        IncrementFeature(Feature.ReadRaw);
                    }
                    break;

                case ValteTra.NEFUtil.OptionList.Option.J:
                    // === -J disabled?
                    if (vValue == null)
                    {
                        ResetFeature(Feature.JpegExtract);
                        ResetFeature(Feature.JpegExtractThumbnail);
                    }
                    // === "T" for thumbnail
                    else if (vValue != "")
                    {
                        // Each character must be T, in either case. +JT sets only the thumbnail
                        // flag and leaves JpegExtract unset, while a bare +J sets JpegExtract.
                        string ssValue = vValue.ToUpper();
                        foreach (char cOption in ssValue)
                        {
                            switch (cOption)
                            {
                            case 'T': SetFeature(Feature.JpegExtractThumbnail); break;
                            default: throw new Exception("Invalid modifier (" + cOption + ") for +J");
                            }
                        }
                    }
                    else
                    {
                        SetFeature(Feature.JpegExtract);
                    }
                    break;

                case ValteTra.NEFUtil.OptionList.Option.L:
                    // === -L disabled?
                    if (vValue == null) ResetFeature(Feature.BlackLevel);
                    else
                    {
                        // A bare +L stores NaN, so HasFeature is true without a numeric level,
                        // while "+L600" stores 600.0.
                        string ssValue = OptionList.GetValue(key);
                        // === "nnn" for assert black level
                        double ddouble = double.NaN;
                        if (ssValue != "")
                            try { ddouble = Convert.ToDouble(ssValue); }
                            catch { throw new Exception("Invalid value (" + ssValue + ")"); }
                        SetFeature(Feature.BlackLevel, ddouble);
                    }
                    break;

                case ValteTra.NEFUtil.OptionList.Option.M:
                    // Any modifier enables Metadata, but only exactly "V", in either case, adds
                    // JpegVerbose; other text is accepted with no further effect.
                    if (vValue == null) ResetFeature(Feature.Metadata);
                    // === "V" for Jpeg verbose
                    else
                    {
                        SetFeature(Feature.Metadata);
                        if (vValue.ToUpper() == "V") SetFeature(Feature.JpegVerbose);
                    }
                    break;

                // Both -O and a bare +O set OutputDirectory to the current directory. They differ
                // only in OutputDirectoryFollowsFile, which -O clears and +O sets.
                case ValteTra.NEFUtil.OptionList.Option.O:
                    // === -O disabled?
                    if (vValue == null || vValue == "")
                    {
                        // === No modifiers
                        SetFeature(Feature.OutputDirectory,
                        Environment.CurrentDirectory.TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar })
                        + System.IO.Path.DirectorySeparatorChar);
                        if (vValue == null)
                            ResetFeature(Feature.OutputDirectoryFollowsFile);
                        else
                            SetFeature(Feature.OutputDirectoryFollowsFile);
                    }
                    else
                    {
                        try
                        {
                            // Trimming the separators and adding one back leaves exactly one at
                            // the end, so "out" under C:\work becomes "C:\work\out\". Errors from
                            // GetFullPath are rethrown as "Unable to access", and
                            // OutputDirectoryFollowsFile keeps its earlier state.
                            SetFeature(Feature.OutputDirectory,
                            System.IO.Path.GetFullPath(vValue).TrimEnd(new char[] { System.IO.Path.DirectorySeparatorChar })
                            + System.IO.Path.DirectorySeparatorChar);
                        }
                        catch { throw new Exception("Unable to access (" + vValue + ")"); }
                    }
                    break;

                case ValteTra.NEFUtil.OptionList.Option.P:
                    {
                        if (vValue == null)
                        {
                            ResetFeature(Feature.PostingExposure);
                            ResetFeature(Feature.PostingFocus);
                            ResetFeature(Feature.PostingLighting);
                            ResetFeature(Feature.PostingSummary);
                        }
                        else if (vValue == "")
                            throw new Exception("At least one modifier is required for +P");
                        else
                        {
                            // The letters E, F, L and S may be combined in either case; "+Pef"
                            // sets exposure and focus. +P only adds flags, and -P clears all four.
                            string ssValue = vValue.ToUpper();
                            foreach (char cOption in ssValue)
                            {
                                switch (cOption)
                                {
                                case 'E': SetFeature(Feature.PostingExposure); break;
                                case 'F': SetFeature(Feature.PostingFocus); break;
                                case 'L': SetFeature(Feature.PostingLighting); break;
                                case 'S': SetFeature(Feature.PostingSummary); break;
                                default: throw new Exception("Invalid modifier (" + cOption + ") for +P");
                                }
                            }
                        }
                        break;
                    }


                case ValteTra.NEFUtil.OptionList.Option.S:
                    // === -S disabled?
                    if (vValue == null)
                    {
                        ResetFeature(Feature.Statistics);
                        ResetFeature(Feature.StatisticsColRow);
                        DecrementFeature(Feature.ReadRaw);
                    }
                    else
                    {
                        // Every character is checked before Statistics and ReadRaw are touched, so
                        // "+Sx" throws without taking a count, though "+S1x" has already set
                        // StatisticsColRow. An empty value just enables Statistics.
                        string ssValue = vValue.ToUpper();
                        foreach (char cOption in ssValue)
                        {
                            switch (cOption)
                            {
                            // === "1" for column/row statistics
                            case '1': SetFeature(Feature.StatisticsColRow); break;
                            default: throw new Exception("Invalid modifier (" + cOption + ") for +S");
                            }
                        }// foreach
                        SetFeature(Feature.Statistics);
                        IncrementFeature(Feature.ReadRaw);
                    }
                    break;

                case ValteTra.NEFUtil.OptionList.Option.W:
                    // === -W disabled?
                    if (vValue == null)
                    {
                        // Only a write that was on gives back its ReadRaw count.
                        if (HasFeature(Feature.Write)) DecrementFeature(Feature.ReadRaw);
                        ResetFeature(Feature.Write);
                    }
                    else
                    {
                        // === "string" for output name
                        SetFeature(Feature.Write, vValue);
                        // The modifier text, which may be empty, is stored as the Write value.
                        // Each +W takes another ReadRaw count, while -W gives back at most one.
                        IncrementFeature(Feature.ReadRaw);
                    }
                    break;
                }// switch key
            }
        }
    }
}
