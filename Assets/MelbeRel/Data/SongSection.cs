using System.Collections.Generic;
using System.Globalization;

namespace MelbeRel.Mobile.DB
{
    /// <summary>
    /// One section (lyric line) of a song's note stream.
    /// Streams: the keys of the section, "startTime,duration,note,text,keyType" joined by ';'
    /// (times in seconds from the start of the song's audio; note = NoteHelper note letters, e.g. "5" or "1c";
    /// keyType = (int)AudioClipKeyType: 0 note, 1 rest, 2 tie, 3 slur; text has no ',' or ';').
    /// The last key of a song's last section is the song's end (a rest where the last note ends), not a note.
    /// </summary>
    public class SongSection
    {
        public int ID { get; set; }
        public int KaraokeID { get; set; }
        public int SectionIndex { get; set; }
        public float StartTime { get; set; }
        public float Duration { get; set; }
        public string Lyrics { get; set; }
        public string Streams { get; set; }

        /// <summary>One key of the stream.</summary>
        public class Key
        {
            public float StartTime;
            public float Duration;
            public string Note;
            public string Text;
            public int KeyType;
        }

        /// <summary>The keys of Streams, in order.</summary>
        public List<Key> GetKeys()
        {
            // Null or empty Streams gives an empty list.
            List<Key> keys = new List<Key>();
            if (string.IsNullOrEmpty(Streams)) return keys;
            foreach (string item in Streams.Split(';'))
            {
                // Skips empty parts, such as the one after a trailing ';'.
                if (item.Length == 0) continue;
                string[] f = item.Split(',');
                // An item with fewer than five fields is skipped, and fields past the fifth are
                // ignored.
                if (f.Length < 5) continue;
                // Invariant culture reads "1.5" on any device locale; a malformed number throws
                // FormatException. For example, "0.5,0.25,5,la,0" gives start 0.5, duration 0.25,
                // note "5", text "la" and key type 0.
                keys.Add(new Key
                {
                    StartTime = float.Parse(f[0], CultureInfo.InvariantCulture),
                    Duration = float.Parse(f[1], CultureInfo.InvariantCulture),
                    Note = f[2],
                    Text = f[3],
                    KeyType = int.Parse(f[4], CultureInfo.InvariantCulture)
                });
            }
            return keys;
        }
    }
}
