using System;

namespace Melberel.Mobile.Util
{
    /// <summary>
    /// Log lines (debug, warning, error) written to standard error, so they never mix with what the Player prints.
    /// </summary>
    public static class LogUtil
    {
        public static void D(string tag, string format, params object[] args)
        {
            Write("D", tag, format, args);
        }

        public static void W(string tag, string format, params object[] args)
        {
            Write("W", tag, format, args);
        }

        public static void E(string tag, string format, params object[] args)
        {
            Write("E", tag, format, args);
        }

        private static void Write(string level, string tag, string format, object[] args)
        {
            // The message goes in as an argument, so braces inside it are not read as a format
            // again.
            Console.Error.WriteLine("{0}/{1}: {2}", level, tag, Format(format, args));
        }

        /// <summary>
        /// The message: format filled with args; a null format gives "null", a bad format the format and args as they are.
        /// </summary>
        public static string Format(string format, object[] args)
        {
            if (format == null)
                format = "null";
            // Without args the format is returned untouched, so literal braces log as written.
            if (args == null || args.Length == 0)
                return format;
            try {
                return string.Format(format, args);
            } catch (FormatException) {
                // For example, Format("{1}", {"a"}) gives "{1} [a]" instead of throwing from a log
                // call.
                return format + " [" + string.Join(", ", args) + "]";
            }
        }
    }
}
