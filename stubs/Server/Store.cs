// Part of the server stand-in: its data (songs with their note streams, users, song requests, messages, uploads,
// shares, learn records), kept as JSON files in the data folder; songs are seeded on the first start.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using MelbeRel.Mobile.Model;

namespace MelbeRel.Server
{
    public class SongRecord
    {
        public ServerSong Info { get; set; }
        public List<ServerSection> Sections { get; set; }
    }

    public class UserRecord
    {
        public string LogonID { get; set; }
        public string PasswordHash { get; set; }
        public string FullName { get; set; }
        public DateTime Registered { get; set; }
    }

    /// <summary>Something a user sent: a song request, a message, an upload, a share, a learn record.</summary>
    public class Entry
    {
        public int Id { get; set; }
        public string User { get; set; }
        public string DeviceId { get; set; }
        public int Int1 { get; set; }
        public int Int2 { get; set; }
        public int Int3 { get; set; }
        public string Text1 { get; set; }
        public string Text2 { get; set; }
        public string File { get; set; }
        public long FileSize { get; set; }
        public DateTime Time { get; set; }
    }

    public class Store
    {
        public const float Beat = 0.5f;          // seconds a note token lasts
        public const float SongStart = 1.0f;     // seconds before the first note
        public const int BeatsPerSection = 8;
        public const int SampleRate = 22050;

        private static readonly JsonSerializerOptions json = new JsonSerializerOptions { WriteIndented = true };
        private readonly object gate = new object();
        public string Dir { get; private set; }

        public List<SongRecord> Songs { get; private set; }
        public List<UserRecord> Users { get; private set; }
        public List<Entry> SongRequests { get; private set; }
        public List<Entry> Messages { get; private set; }
        public List<Entry> Uploads { get; private set; }
        public List<Entry> Shares { get; private set; }
        public List<Entry> LearnRecords { get; private set; }

        public object Gate { get { return gate; } }

        public string UploadDir { get { return Path.Combine(Dir, "uploads"); } }

        public Store(string dir)
        {
            Dir = dir;
            Directory.CreateDirectory(dir);
            Directory.CreateDirectory(UploadDir);
            Songs = Load<SongRecord>("songs.json");
            if (Songs.Count == 0)
            {
                Songs = SeedSongs();
                Save("songs.json", Songs);
            }
            Users = Load<UserRecord>("users.json");
            SongRequests = Load<Entry>("songrequests.json");
            Messages = Load<Entry>("messages.json");
            Uploads = Load<Entry>("uploads.json");
            Shares = Load<Entry>("shares.json");
            LearnRecords = Load<Entry>("learnrecords.json");
        }

        private List<T> Load<T>(string name)
        {
            string path = Path.Combine(Dir, name);
            if (!File.Exists(path)) return new List<T>();
            return JsonSerializer.Deserialize<List<T>>(File.ReadAllText(path), json) ?? new List<T>();
        }

        public void Save<T>(string name, List<T> list)
        {
            string path = Path.Combine(Dir, name);
            string tmp = path + ".tmp";
            File.WriteAllText(tmp, JsonSerializer.Serialize(list, json));
            File.Move(tmp, path, true);
        }

        public static string Hash(string password)
        {
            return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? string.Empty)));
        }

        public UserRecord FindUser(string logonId)
        {
            return Users.FirstOrDefault(u => string.Equals(u.LogonID, logonId, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The user when the name and password match, else null.</summary>
        public UserRecord Authenticate(string logonId, string password)
        {
            UserRecord u = FindUser(logonId);
            return (u != null && u.PasswordHash == Hash(password)) ? u : null;
        }

        public static int NextId(List<Entry> list)
        {
            return list.Count == 0 ? 1 : list.Max(e => e.Id) + 1;
        }

        public SongRecord FindSong(int karaokeId)
        {
            return Songs.FirstOrDefault(s => s.Info.KaraokeID == karaokeId);
        }

        /// <summary>Length in seconds of a song's note stream.</summary>
        public static float SongLength(SongRecord s)
        {
            float end = 0;
            foreach (ServerSection sec in s.Sections) end = Math.Max(end, sec.StartTime + sec.Duration);
            return end;
        }

        #region seed
        // Note letters are NoteHelper's (TelneNex): 1..7 middle octave, g a b the low 5 6 7; "-" holds the note before one more beat.
        private class Seed
        {
            public int KaraokeID, SongID, Lang, Status, HintComp;
            public string Name, NameEn, Singer, SingerEn, User;
            public bool IsFree, HasComp = true;
            public string[] Notes, Lyrics;
        }

        private static readonly Seed[] seeds = new Seed[]
        {
            new Seed { KaraokeID = 1001, SongID = 101, Name = "小星星", NameEn = "Twinkle Twinkle Little Star", Singer = "儿歌", SingerEn = "Nursery rhyme",
                Lang = 1, IsFree = true, HintComp = 1,
                Notes = new[] { "1 1 5 5 6 6 5 -", "4 4 3 3 2 2 1 -" }, Lyrics = new[] { "一 闪 一 闪 亮 晶 晶", "满 天 都 是 小 星 星" } },
            new Seed { KaraokeID = 1002, SongID = 102, Name = "两只老虎", NameEn = "Two Tigers", Singer = "儿歌", SingerEn = "Nursery rhyme",
                Lang = 1, IsFree = true,
                Notes = new[] { "1 2 3 1 1 2 3 1", "3 4 5 - 3 4 5 -" }, Lyrics = new[] { "两 只 老 虎 两 只 老 虎", "跑 得 快 跑 得 快" } },
            new Seed { KaraokeID = 1003, SongID = 103, Name = "欢乐颂", NameEn = "Ode to Joy", Singer = "贝多芬", SingerEn = "Beethoven",
                Lang = 1, IsFree = false, HintComp = 1,
                Notes = new[] { "3 3 4 5 5 4 3 2", "1 1 2 3 3 2 2 -" }, Lyrics = new[] { "欢 乐 女 神 圣 洁 美 丽", "灿 烂 光 芒 照 大 地" } },
            new Seed { KaraokeID = 1004, SongID = 104, Name = "生日快乐", NameEn = "Happy Birthday", Singer = "传统歌曲", SingerEn = "Traditional",
                Lang = 0, IsFree = false,
                Notes = new[] { "g g a g 1 b - -", "g g a g 2 1 - -" }, Lyrics = new[] { "Hap py birth day to you", "Hap py birth day to you" } },
            new Seed { KaraokeID = 1005, SongID = 105, Name = "茉莉花", NameEn = "Jasmine Flower", Lang = 1, Status = 2, IsFree = false,
                Notes = new[] { "3 3 5 6 6 5 - -", "5 5 3 5 6 5 - -" }, Lyrics = new[] { "好 一 朵 美 丽 的", "茉 莉 花 呀 茉 莉" } },
            new Seed { KaraokeID = 1006, SongID = 106, Name = "划船歌", NameEn = "Row Row Row Your Boat", Lang = 0, Status = 1, User = "Lily", IsFree = true,
                Notes = new[] { "1 1 1 2 3 - - -", "3 2 3 4 5 - - -" }, Lyrics = new[] { "Row row row your boat", "Gent ly down the stream" } },
        };

        private static List<SongRecord> SeedSongs()
        {
            List<SongRecord> list = new List<SongRecord>();
            int order = 0;
            foreach (Seed s in seeds)
            {
                SongRecord r = new SongRecord
                {
                    Info = new ServerSong
                    {
                        KaraokeID = s.KaraokeID, SongID = s.SongID, Name = s.Name, NameEn = s.NameEn,
                        SingerName = s.Singer, SingerNameEn = s.SingerEn, Lang = s.Lang, Status = s.Status, DisplayUserName = s.User,
                        IsFree = s.IsFree, HasComp = s.HasComp, HintComp = s.HintComp, SongKey = "C", TapPerBar = 4,
                        SortIndex = ++order, Image = string.Empty
                    },
                    Sections = new List<ServerSection>()
                };
                for (int i = 0; i < s.Notes.Length; i++)
                {
                    r.Sections.Add(MakeSection(s.KaraokeID, i, s.Notes[i], s.Lyrics[i], i == s.Notes.Length - 1));
                }
                r.Info.SectionCount = r.Sections.Count;
                r.Info.Size = 44 + (long)Math.Ceiling((SongLength(r) + 1) * SampleRate) * 2;
                list.Add(r);
            }
            return list;
        }

        /// <summary>A section from note tokens and lyric tokens: each note token (not "-") takes the next lyric token.
        /// The song's last section ends with the song's end: a rest with no note or text where the last note ends
        /// (the game takes a stream's last key as its end, not as a note).</summary>
        private static ServerSection MakeSection(int karaokeId, int index, string notes, string lyrics, bool isLast)
        {
            string[] n = notes.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string[] t = lyrics.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            float sectionStart = SongStart + index * BeatsPerSection * Beat;
            List<float[]> times = new List<float[]>();
            List<string> keyNotes = new List<string>();
            for (int i = 0; i < n.Length; i++)
            {
                if (n[i] == "-")
                {
                    if (times.Count > 0) times[times.Count - 1][1] += Beat;
                    continue;
                }
                times.Add(new float[] { sectionStart + i * Beat, Beat });
                keyNotes.Add(n[i]);
            }
            StringBuilder sb = new StringBuilder();
            for (int k = 0; k < keyNotes.Count; k++)
            {
                if (k > 0) sb.Append(';');
                string text = k < t.Length ? t[k] : string.Empty;
                sb.AppendFormat(CultureInfo.InvariantCulture, "{0},{1},{2},{3},{4}", times[k][0], times[k][1], keyNotes[k], text, times[k][1] > Beat ? 2 : 0);
            }
            if (isLast) sb.AppendFormat(CultureInfo.InvariantCulture, ";{0},0,,,1", times[times.Count - 1][0] + times[times.Count - 1][1]);
            return new ServerSection
            {
                KaraokeID = karaokeId,
                SectionIndex = index,
                StartTime = sectionStart,
                Duration = n.Length * Beat,
                Lyrics = string.Join(IsEnglish(t) ? " " : string.Empty, t),
                Streams = sb.ToString()
            };
        }

        private static bool IsEnglish(string[] tokens)
        {
            return tokens.Length > 0 && tokens[0].All(c => c < 128);
        }
        #endregion
    }
}
