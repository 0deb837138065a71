using System.Collections.Generic;
using MelbeRel.Mobile.DB;

namespace MelbeRel.Common
{
    /// <summary>Kind of one entry of a song's note stream.</summary>
    public enum AudioClipKeyType
    {
        Note = 0,
        Rest = 1,
        Tie = 2,
        Slur = 3
    }

    /// <summary>Language of a song (Song.Lang is an int, so these are int constants).</summary>
    public static class SongLanguage
    {
        public const int English = 0;
        public const int Chinese = 1;
    }

    /// <summary>One playable note (clip) of a song: where it is in the song's audio and what it shows.
    /// Id is its position counted from 1 (ScreenPiano plays audioClipKeys[Id - 1] for the tile keyed Id).</summary>
    public class AudioClipKey
    {
        public string Id { get; set; }
        public float StartTime { get; set; }
        public float Duration { get; set; }
        public bool IsFirstInSongSection { get; set; }
        public string Text { get; set; }
        public string Note { get; set; }
        /// <summary>Counts up each time the note differs from the one before, so repeated notes keep their column.</summary>
        public int DistinctIndex { get; set; }
        public AudioClipKeyType KeyType { get; set; }

        /// <summary>The song's stored note streams (sections in play order, each a stream of keys) as clip keys.</summary>
        public static List<AudioClipKey> FromSections(List<SongSection> sections)
        {
            List<AudioClipKey> keys = new List<AudioClipKey>();
            if (sections == null)
                return keys;
            // Starting at -1 makes the first key index 0. A first key with a null note equals
            // lastNote and leaves it at -1, hence the clamp below.
            int distinct = -1;
            string lastNote = null;
            foreach (SongSection section in sections)
            {
                // Only the first key of each section is marked. An empty section adds no keys.
                bool first = true;
                foreach (SongSection.Key k in section.GetKeys())
                {
                    // Raw notes are compared before the ?? below, so a null note and an empty one
                    // count as different.
                    if (k.Note != lastNote)
                        distinct++;
                    lastNote = k.Note;
                    // Id is taken before Add, so it is the 1-based position across all sections,
                    // not within one.
                    keys.Add(new AudioClipKey
                    {
                        Id = (keys.Count + 1).ToString(),
                        StartTime = k.StartTime,
                        Duration = k.Duration,
                        IsFirstInSongSection = first,
                        Text = k.Text ?? string.Empty,
                        Note = k.Note ?? string.Empty,
                        DistinctIndex = distinct < 0 ? 0 : distinct,
                        KeyType = (AudioClipKeyType)k.KeyType
                    });
                    first = false;
                }
            }
            return keys;
        }

        /// <summary>Index of the first clip that carries lyric text (0 when none does).</summary>
        public static int FirstLyricsIndex(List<AudioClipKey> keys)
        {
            // keys must not be null. The result is 0 both when the first clip has text and when
            // none has.
            int i = keys.FindIndex(k => !string.IsNullOrEmpty(k.Text));
            return i < 0 ? 0 : i;
        }

        /// <summary>Piano key offset of a song key ("C" = 0, "D" = 2, ...), for NoteHelper.GetKeyIndexOfNote.</summary>
        public static int KeyOffsetOfSongKey(string songKey)
        {
            if (TelneNex.NoteHelper.SongKeyKeyNo == null)
                TelneNex.NoteHelper.Initiate();
            int keyNo;
            // An empty or unknown song key gives 0, the same as "C".
            if (string.IsNullOrEmpty(songKey) || !TelneNex.NoteHelper.SongKeyKeyNo.TryGetValue(songKey, out keyNo))
                return 0;
            // Offsets are relative to "C", so SongKeyKeyNo must contain "C" or this lookup throws.
            return keyNo - TelneNex.NoteHelper.SongKeyKeyNo["C"];
        }
    }
}
