using System;

namespace MelbeRel.Mobile.DB
{
    /// <summary>One played game (a row), or one aggregate of played games (Count).</summary>
    public class GameReport
    {
        public int ID { get; set; }
        public int SongId { get; set; }
        public string SongName { get; set; }
        public string SongNameEn { get; set; }
        /// <summary>(int)ScreenCommand of the mode: 5 classical, 6 arcade, 8 arcade plus.</summary>
        public int PlayMode { get; set; }
        public int FingeringId { get; set; }
        public int FailedCount { get; set; }
        public int OverSpeedCount { get; set; }
        public int TimeOffset { get; set; }
        public int TimeUsed { get; set; }
        public int TapCount { get; set; }
        public int Score { get; set; }
        /// <summary>The aggregate of a grouped query (or a shown value).</summary>
        public int Count { get; set; }
        public DateTime EnterTime { get; set; }

        /// <summary>SongName or SongNameEn by the user's language.</summary>
        public string LocalSongName
        {
            // Falls back to the other language's name when the chosen one is null or empty, and
            // never returns null.
            get { return Song.LocalText(SongName, SongNameEn); }
        }
    }
}
