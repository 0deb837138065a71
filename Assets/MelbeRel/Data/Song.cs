using System;
using MelbeRel.Mobile.Enums;
using Melberel.Mobile.Util;

namespace MelbeRel.Mobile.DB
{
    /// <summary>
    /// A song of the server's library as kept in the local database (primary key: KaraokeID).
    /// Lists of recordings also come back as Song rows (ID = the recording's local id).
    /// </summary>
    public class Song
    {
        /// <summary>Row id: the karaoke id for songs, the local Karaoke.ID for recordings.</summary>
        public int ID { get; set; }

        /// <summary>The server's karaoke (song version) id, the local primary key.</summary>
        public int KaraokeID { get; set; }

        /// <summary>The server's song id (a song may have several karaoke versions).</summary>
        public int SongID { get; set; }

        public string Name { get; set; }
        public string NameEn { get; set; }

        /// <summary>Language of the lyrics (SongLanguage: 1 = Chinese, 0 = English).</summary>
        public int Lang { get; set; }

        /// <summary>1 = published by a user (show DisplayUserName), 2 = backing track, 0 = library song.</summary>
        public int Status { get; set; }

        public string DisplayUserName { get; set; }

        public long Size { get; set; }

        public string LocalImage { get; set; }

        public bool IsFree { get; set; }

        /// <summary>True when the song has an accompaniment to sing with.</summary>
        public bool HasComp { get; set; }

        /// <summary>
        /// Held as an enum here. ServerSong carries the same value as the int HintComp.
        /// </summary>
        public HintCompType HintCompType { get; set; }

        /// <summary>Key of the song (NoteHelper.SongKeyKeyNo key, e.g. "C").</summary>
        public string SongKey { get; set; }

        /// <summary>Taps per bar (tiles per row in the piano modes).</summary>
        public int TapPerBar { get; set; }

        /// <summary>Number of song sections (note streams) on the server.</summary>
        public int SectionCount { get; set; }

        /// <summary>Position in the server's list.</summary>
        public int SortIndex { get; set; }

        /// <summary>
        /// Has no counterpart in ServerSong.
        /// </summary>
        public bool IsDownloaded { get; set; }

        public bool IsSelected { get; set; }

        public DateTime EnterTime { get; set; }

        public DateTime ModifiedTime { get; set; }

        public Singer OfSinger { get; set; }

        /// <summary>Name in the language the user chose.</summary>
        public string LocalName
        {
            get { return LocalText(Name, NameEn); }
        }

        /// <summary>
        /// The Chinese text comes first and the English second. Swapping the arguments swaps what
        /// each language sees.
        /// </summary>
        internal static string LocalText(string zh, string en)
        {
            // Every language other than English gets the Chinese text.
            bool english = UnitySystemUtil.Language == LanguageCode.English;
            string s = english ? en : zh;
            // Falls back when the chosen text is null or empty. For example, an English user sees
            // Name when NameEn is "".
            if (string.IsNullOrEmpty(s)) s = english ? zh : en;
            // When both texts are null the result is "", never null.
            return s ?? string.Empty;
        }
    }
}
