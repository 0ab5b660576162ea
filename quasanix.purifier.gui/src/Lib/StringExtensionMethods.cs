/*
 * String helpers for display: measuring a string's rendered width and shortening file paths to a
 * character budget by replacing middle directories with "...". RoverAbbreviateName keeps the
 * volume, the file name and as many trailing directories as fit. EllipsisFilePath splits on a
 * chosen delimiter and drops segments before the last one until the result is short enough.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Media;
using Alphaleonis.Win32.Filesystem;
using PurifierApiExtensionMethods;

namespace quasanix.purifier.gui.Lib
{
    public static class StringExtensionMethods
    {
        /// <summary>
        /// Measures the width in device-independent units with FormattedText in the current
        /// culture; the brush does not affect the width.
        /// </summary>
        public static double Width(this string str, Typeface typeface, double fntSize)
        {
            if (str == null)
            {
                throw new ArgumentNullException("str");
            }
            if (typeface == null)
            {
                throw new ArgumentNullException("typeface");
            }
            if (fntSize <= 0)
            {
                throw new ArgumentOutOfRangeException("fntSize");
            }

            return new FormattedText(str, CultureInfo.CurrentCulture, FlowDirection.LeftToRight, typeface, fntSize, Brushes.Black).Width;
        }

        //******************************************************************
        //  Abbreviate the specified path by replacing the middle part 
        //  with ellipses...
        //
        //  Return:
        //      the abbreviated path, the file name alone, or an empty
        //      string when not even the file name fits
        //******************************************************************
        public static string RoverAbbreviateName(this string lpszCanon, int cchMax, bool bAtLeastName = true)
        {
            int cchFullPath, cchFileName;
            string szTemp = lpszCanon;
            string filename = Alphaleonis.Win32.Filesystem.Path.GetFileName(lpszCanon);
            cchFullPath = lpszCanon.Length;
            cchFileName = filename.Length;

            // Budget checks run from cheapest to most specific: whole path, file name alone, then
            // volume plus "...\" plus file name, where the 4 is the length of "...\".
            if (cchMax >= cchFullPath)
            {
                //******************************************************************
                //  Exit-Case: The string fits into the specified buffer. 
                //******************************************************************
                return lpszCanon;
            }
            if (cchMax < cchFileName)
            {
                //******************************************************************
                //  Exit-Case: Can't fit the filename into the buffer. 
                //******************************************************************
                return bAtLeastName ? filename : string.Empty;
            }

            string vol = Path.AddTrailingDirectorySeparator(Alphaleonis.Win32.Filesystem.Path.GetPathRoot(lpszCanon));

            if (cchMax < (vol.Length + 4 + cchFileName))
            {
                //******************************************************************
                //  The volume portion is taking up too much space, 
                //  just return the file name...
                //******************************************************************
                return filename;
            }

            // An empty file name is not passed to Replace because String.Replace throws when the
            // value to replace is empty.
            szTemp = filename.Length == 0 ? lpszCanon.Replace(vol, "") : lpszCanon.Replace(vol, "").Replace(filename, "");

            //delete the volume name and file name from the string, and split the remaining
            //string into it's constituent directories
            char[] delim = { Alphaleonis.Win32.Filesystem.Path.DirectorySeparatorChar, Alphaleonis.Win32.Filesystem.Path.AltDirectorySeparatorChar };
            string[] dirs = szTemp.Split(delim, StringSplitOptions.RemoveEmptyEntries);

            string shortname = string.Empty;

            //**************************************************************
            //  Try to add back each consecutive directory, starting from 
            //  the rightmost, until there is no room left...
            //**************************************************************
            for (int iElement = dirs.Length - 1; iElement >= 0; --iElement)
            {
                StringBuilder newshortname = new StringBuilder();
                newshortname.Append(vol);
                newshortname.Append("...\\");
                for (int i = iElement; i < dirs.Length; i++)
                {
                    newshortname.Append(Path.AddTrailingDirectorySeparator(dirs[i]));
                }
                newshortname.Append(filename);

                if (newshortname.Length > cchMax)
                {
                    break;
                }

                shortname = newshortname.ToString();
            }

            // No directory fit, as with "C:\a\b\c\file.txt" and cchMax 16, where
            // "C:\...\c\file.txt" is 17 characters, so the result is "C:\...\file.txt".
            if (shortname.IsNullOrWhiteSpace())
                return vol + "...\\" + filename;
            return shortname;
        }

        public static string EllipsisFilePath(this string path, int maxLength, char delimiter = '\\', bool bAtLeastName = true)
        {
            if (path.Length <= maxLength) return path;
            string filename = Alphaleonis.Win32.Filesystem.Path.GetFileName(path);
            if (maxLength < filename.Length)
            {
                //******************************************************************
                //  Exit-Case: Can't fit the filename into the buffer. 
                //******************************************************************
                return bAtLeastName ? filename : string.Empty;
            }    
            // Reserves three characters for the "..." segment, and the length test below is
            // strict, so the result is shorter than the reduced budget.
            maxLength = maxLength - 3;
            string shortened = path;
            int i = 0;
            // Each pass splits the original path afresh and removes i segments just before the
            // last one. Example: "C:\a\bb\ccc\f.txt" with maxLength 16 (13 after the reduction)
            // tries lengths 17, 14 and 12, returning "C:\...\f.txt"; with maxLength 15 it keeps
            // removing segments until only "f.txt" remains.
            while (i++ < 100)
            {
                List<string> segments = path.Split(new char[] { delimiter }).ToList();
                segments.RemoveRange(segments.Count - 1 - i, i);
                if (segments.Count == 1)
                {
                    return segments.Last(); 
                }
                segments.Insert(segments.Count - 1, "...");
                shortened = string.Join(delimiter.ToString(), segments);
                if (shortened.Length < maxLength)
                {
                    return shortened; 
                }
            }
            // After 100 attempts without a fit, only the last segment is returned.
            return path.Split(new char[] { delimiter }).ToList().Last();
        }
    }
}
