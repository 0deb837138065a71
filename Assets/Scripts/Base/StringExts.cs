using System.Collections.Generic;
using System.Text;

namespace Melberel.Mobile.Util
{
    /// <summary>
    /// String helpers used by the screens (called as extensions and as static methods).
    /// </summary>
    public static class StringExts
    {
        /// <summary>s cut to at most maxLength characters (null stays null).</summary>
        public static string EnsureLessThan(this string s, int maxLength)
        {
            // A negative maxLength leaves s whole instead of making Substring throw.
            if (s == null || maxLength < 0 || s.Length <= maxLength)
                return s;
            return s.Substring(0, maxLength);
        }

        /// <summary>The numbers between the separators ("1;2;3" → {1,2,3}); empty parts are skipped, "" gives an empty array.</summary>
        public static int[] SplitToIntArray(this string s, string separator)
        {
            if (string.IsNullOrEmpty(s))
                return new int[0];
            // Empty parts are dropped: "1;;2" gives {1,2}.
            string[] parts = s.Split(new string[] { separator }, System.StringSplitOptions.RemoveEmptyEntries);
            List<int> values = new List<int>(parts.Length);
            for (int i = 0; i < parts.Length; i++) {
                // Parts that are only whitespace are skipped; a part that is not a number adds 0,
                // so "1;x" gives {1,0}.
                if (parts[i].Trim().Length > 0)
                    values.Add(SafeConvert.ToInt32(parts[i]));
            }
            return values.ToArray();
        }

        /// <summary>
        /// html the PowerUI parser reads as written: &amp;nbsp; becomes a plain space and control characters
        /// other than tab and line breaks are dropped.
        /// </summary>
        public static string ReplacePowerUIUnrecognizeText(this string html)
        {
            if (string.IsNullOrEmpty(html))
                return html;
            // &nbsp; becomes an ordinary space, not a non-breaking one.
            StringBuilder sb = new StringBuilder(html.Replace("&nbsp;", " "));
            // Walking backwards means a removal does not shift the characters still to check.
            for (int i = sb.Length - 1; i >= 0; i--) {
                char c = sb[i];
                if (char.IsControl(c) && c != '\t' && c != '\r' && c != '\n')
                    sb.Remove(i, 1);
            }
            return sb.ToString();
        }
    }
}
