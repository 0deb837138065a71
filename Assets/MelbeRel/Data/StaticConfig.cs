using System;
using System.Globalization;
using MelbeRel.Mobile.DB;

namespace MelbeRel.Mobile.Model
{
    /// <summary>
    /// The user's settings and state, kept across starts in PlayerPrefs (written at once on each change and by
    /// SaveConfigDataToCookie). IsPaidUser is not kept: only the purchase (or a test's own call) sets it.
    /// </summary>
    public static class StaticConfig
    {
        public const string PlayUserLogonID = "guest";
        public const string PlayUserLogonPassword = "guest";

        /// <summary>
        /// Not in PlayerPrefs, so it is false again at every start.
        /// </summary>
        private static bool isPaidUser;

        /// <summary>Set only by ScreenPurchase.OnPurchaseDone (the app store never answers paid) or a test's own call.</summary>
        public static bool IsPaidUser
        {
            get { return isPaidUser; }
            set { isPaidUser = value; }
        }

        /// <summary>True while the guest plays (nobody logged on).</summary>
        public static bool IsPlayingUser
        {
            get
            {
                string id = LogonID;
                // An empty id counts as the guest. Setting LogonID to null stores "", which also
                // reads as the guest.
                return string.IsNullOrEmpty(id) || id == PlayUserLogonID;
            }
        }

        public static string LogonID
        {
            get { return GetString("LogonID", PlayUserLogonID); }
            set { SetString("LogonID", value); }
        }

        public static string LogonPassword
        {
            get { return GetString("LogonPassword", PlayUserLogonPassword); }
            set { SetString("LogonPassword", value); }
        }

        public static string CurUserFullName
        {
            get { return GetString("CurUserFullName", string.Empty); }
            set { SetString("CurUserFullName", value); }
        }

        public static int TotalSavedPianoKeys
        {
            // The stored key is spelled "TotalSavedPiaoKeys". Changing it would lose counts
            // already saved.
            get { return UnityEngine.PlayerPrefs.GetInt("TotalSavedPiaoKeys", 0); }
            set { UnityEngine.PlayerPrefs.SetInt("TotalSavedPiaoKeys", value); UnityEngine.PlayerPrefs.Save(); }
        }

        /// <summary>Last day the app was opened (UTC), DateTime.MinValue before the first start.</summary>
        public static DateTime LastTimeAccessApp
        {
            get
            {
                long ticks;
                // PlayerPrefs has no long, so the ticks are kept as text. Text that is missing,
                // unparseable or 0 or less reads as DateTime.MinValue.
                if (long.TryParse(GetString("LastTimeAccessApp", "0"), NumberStyles.Integer, CultureInfo.InvariantCulture, out ticks) && ticks > 0)
                    return new DateTime(ticks, DateTimeKind.Utc);
                return DateTime.MinValue;
            }
            // A value of kind Unspecified is taken as local time by ToUniversalTime.
            set { SetString("LastTimeAccessApp", value.ToUniversalTime().Ticks.ToString(CultureInfo.InvariantCulture)); }
        }

        /// <summary>Karaoke id of the song to play.</summary>
        public static int CurKaraokeID
        {
            get { return UnityEngine.PlayerPrefs.GetInt("CurKaraokeID", 0); }
            set { UnityEngine.PlayerPrefs.SetInt("CurKaraokeID", value); UnityEngine.PlayerPrefs.Save(); }
        }

        /// <summary>True when the song (server song id) is free, as the server says.</summary>
        public static bool IsFreeSong(int songId)
        {
            // Opens and closes a database connection on every call.
            using (SongDatabase db = new SongDatabase())
            {
                return db.SongIsFree(songId);
            }
        }

        /// <summary>Writes the settings to PlayerPrefs' file.</summary>
        public static void SaveConfigDataToCookie()
        {
            UnityEngine.PlayerPrefs.Save();
        }

        private static string GetString(string key, string def)
        {
            return UnityEngine.PlayerPrefs.GetString(key, def);
        }

        private static void SetString(string key, string value)
        {
            // null is stored as "", so the getter returns "" rather than its default. Every change
            // is written to disk at once.
            UnityEngine.PlayerPrefs.SetString(key, value ?? string.Empty);
            UnityEngine.PlayerPrefs.Save();
        }
    }
}
