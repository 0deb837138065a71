namespace Melberel.Mobile.Util
{
    /// <summary>
    /// Conversions of attribute values that may be missing or malformed.
    /// </summary>
    public static class SafeConvert
    {
        /// <summary>The number in s; 0 when s is null, empty or not a number.</summary>
        public static int ToInt32(string s)
        {
            int value;
            // Trimmed, so " 12 " gives 12; a number too large for int also gives 0.
            if (string.IsNullOrEmpty(s) || !int.TryParse(s.Trim(), out value))
                return 0;
            return value;
        }

        /// <summary>True for "1" (or any other non-zero number) and "true"; false for null, empty and anything else.</summary>
        public static bool ToBoolean(string s)
        {
            if (string.IsNullOrEmpty(s))
                return false;
            s = s.Trim();
            bool flag;
            // "True" and "False" parse in any case, before the number check.
            if (bool.TryParse(s, out flag))
                return flag;
            return ToInt32(s) != 0;
        }
    }
}
