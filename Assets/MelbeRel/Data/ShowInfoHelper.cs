/*
 * Formats values for display: byte counts as short binary-unit sizes, and timestamps as relative
 * phrases in Chinese or English, falling back to a local calendar date after a week.
 */
using System;

namespace MelbeRel.Mobile.Utilities
{
    public static class ShowInfoHelper
    {
        /// <summary>Human readable size, e.g. 512B, 3.2K, 1.5M.</summary>
        public static string ToFileSize(long bytes)
        {
            if (bytes < 1024) return bytes + "B";
            // Each unit step divides by 1024 and prints at most one decimal with an invariant dot,
            // so 1536 bytes gives "1.5K" and 2048 gives "2K".
            if (bytes < 1024L * 1024) return (bytes / 1024.0).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "K";
            if (bytes < 1024L * 1024 * 1024) return (bytes / (1024.0 * 1024)).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "M";
            return (bytes / (1024.0 * 1024 * 1024)).ToString("0.#", System.Globalization.CultureInfo.InvariantCulture) + "G";
        }

        /// <summary>A date relative to now ("just now", "5 minutes ago", ...), or the date itself when older than a week.</summary>
        public static string GetPrettyDate(DateTime time, bool isChinese)
        {
            DateTime utc = time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : time;
            TimeSpan span = DateTime.UtcNow - utc;
            // Utc and Unspecified inputs are taken as UTC above; a time in the future clamps to
            // zero here and so reads as "just now".
            if (span.TotalSeconds < 0) span = TimeSpan.Zero;
            if (span.TotalMinutes < 1) return isChinese ? "刚刚" : "just now";
            if (span.TotalHours < 1) return isChinese ? string.Format("{0}分钟前", (int)span.TotalMinutes) : string.Format("{0} minutes ago", (int)span.TotalMinutes);
            if (span.TotalDays < 1) return isChinese ? string.Format("{0}小时前", (int)span.TotalHours) : string.Format("{0} hours ago", (int)span.TotalHours);
            if (span.TotalDays < 7) return isChinese ? string.Format("{0}天前", (int)span.TotalDays) : string.Format("{0} days ago", (int)span.TotalDays);
            return utc.ToLocalTime().ToString("yyyy-MM-dd");
        }
    }
}
