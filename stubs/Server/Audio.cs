// Part of the server stand-in: the audio bundle the game downloads (/ClientBin/<os>/<name>.zip), a zip holding
// <name>.wav, a 16-bit mono PCM WAV generated from the first song's note stream and long enough for every song.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using MelbeRel.Mobile.Model;

namespace MelbeRel.Server
{
    public static class Audio
    {
        // Piano key numbers of NoteHelper's note letters (key 49 = A4 = 440 Hz).
        private static readonly Dictionary<string, int> keyOfNote = new Dictionary<string, int>
        {
            { "c", 28 }, { "d", 30 }, { "e", 32 }, { "f", 33 }, { "g", 35 }, { "a", 37 }, { "b", 39 },
            { "1", 40 }, { "2", 42 }, { "3", 44 }, { "4", 45 }, { "5", 47 }, { "6", 49 }, { "7", 51 }
        };

        public static double Frequency(string note)
        {
            int key;
            if (string.IsNullOrEmpty(note) || !keyOfNote.TryGetValue(note.Substring(0, 1), out key)) return 0;
            return 440.0 * Math.Pow(2, (key - 49) / 12.0);
        }

        /// <summary>The WAV: the first song's melody, as long as the longest song plus one second.</summary>
        public static byte[] MakeWav(Store store)
        {
            List<SongRecord> songs;
            lock (store.Gate) songs = store.Songs.OrderBy(s => s.Info.SortIndex).ToList();
            float seconds = 1f + (songs.Count == 0 ? 0 : songs.Max(s => Store.SongLength(s)));
            int rate = Store.SampleRate;
            int count = (int)Math.Ceiling(seconds * rate);
            short[] pcm = new short[count];
            if (songs.Count > 0)
            {
                foreach (ServerSection sec in songs[0].Sections)
                {
                    foreach (string key in (sec.Streams ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries))
                    {
                        string[] f = key.Split(',');
                        float start = float.Parse(f[0], CultureInfo.InvariantCulture);
                        float dur = float.Parse(f[1], CultureInfo.InvariantCulture);
                        double hz = Frequency(f[2]);
                        if (hz <= 0) continue;
                        int from = (int)(start * rate), len = (int)(dur * rate);
                        for (int i = 0; i < len && from + i < count; i++)
                        {
                            double env = Math.Min(1.0, i / (0.01 * rate)) * Math.Max(0.0, 1.0 - (double)i / len);
                            pcm[from + i] = (short)(Math.Sin(2 * Math.PI * hz * i / rate) * env * 12000);
                        }
                    }
                }
            }
            using (MemoryStream ms = new MemoryStream())
            using (BinaryWriter w = new BinaryWriter(ms))
            {
                int bytes = count * 2;
                w.Write("RIFF".ToCharArray()); w.Write(36 + bytes); w.Write("WAVE".ToCharArray());
                w.Write("fmt ".ToCharArray()); w.Write(16); w.Write((short)1); w.Write((short)1);
                w.Write(rate); w.Write(rate * 2); w.Write((short)2); w.Write((short)16);
                w.Write("data".ToCharArray()); w.Write(bytes);
                foreach (short s in pcm) w.Write(s);
                w.Flush();
                return ms.ToArray();
            }
        }

        /// <summary>The bundle: a zip with one entry, name + ".wav".</summary>
        public static byte[] MakeBundle(Store store, string name)
        {
            byte[] wav = MakeWav(store);
            using (MemoryStream ms = new MemoryStream())
            {
                using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
                {
                    ZipArchiveEntry e = zip.CreateEntry(name + ".wav", CompressionLevel.Fastest);
                    using (Stream s = e.Open()) s.Write(wav, 0, wav.Length);
                }
                return ms.ToArray();
            }
        }
    }
}
