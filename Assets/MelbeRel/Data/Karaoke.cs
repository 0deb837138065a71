using System;

namespace MelbeRel.Mobile.DB
{
    /// <summary>A recording the user made of a song (sung: Show, tapped: Practise).</summary>
    public class Karaoke
    {
        /// <summary>Local id.</summary>
        public int ID { get; set; }

        /// <summary>The song's karaoke id.</summary>
        public int KaraokeID { get; set; }

        public int SongID { get; set; }

        /// <summary>
        /// Copied from the Song at save time, so a recording can be listed without its Song row.
        /// </summary>
        public string SongName { get; set; }

        public string SongNameEn { get; set; }

        /// <summary>(int)KaraokeType.</summary>
        public int Type { get; set; }

        /// <summary>(int)KaraokeStatus.</summary>
        public int Status { get; set; }

        /// <summary>The recording (MP3), relative to UnitySystemUtil.LocalFileDir.</summary>
        public string AudioPath { get; set; }

        /// <summary>The WAV it was made from, relative to UnitySystemUtil.LocalFileDir.</summary>
        public string WavPath { get; set; }

        public int TimeUsed { get; set; }

        /// <summary>Id the server gave the upload, 0 until uploaded.</summary>
        public int UploadedKaraokeID { get; set; }

        /// <summary>
        /// SaveKaraokeToDB stores DateTime.UtcNow here. ShowInfoHelper.GetPrettyDate treats any
        /// non-Local time as UTC.
        /// </summary>
        public DateTime EnterTime { get; set; }
    }
}
