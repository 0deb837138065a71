/*
 * Wraps one SQLite connection to the app's local database file and maps its Song, SongSection,
 * Karaoke and GameReport tables to objects of the same names. Every statement goes through
 * Command, which binds positional arguments as @p0, @p1 and so on after ToDb converts bools, enums
 * and DateTimes. The Str, Int, Long and Time readers turn NULL columns into null, 0 or
 * DateTime.MinValue. The constructor opens the connection and runs CreateSchema unless it already
 * did so for this path in the process and the file is non-empty; Dispose closes the connection.
 * SongDeleteByKaraokeId and SongSetDownloaded call EnsureOneSelected so a downloaded song stays
 * selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;
using MelbeRel.Mobile.Enums;

namespace MelbeRel.Mobile.DB
{
    /// <summary>
    /// The game's local database (SQLite, file MelbeRel.db in Application.persistentDataPath): the server's song list
    /// with what the user downloaded and selected, the songs' sections (note streams), the user's recordings and the
    /// played games' reports. Open one per use (using).
    /// </summary>
    public class SongDatabase : IDisposable
    {
        public const string FileName = "MelbeRel.db";

        /// <summary>
        /// Static, so every instance shares it: it serializes the schema check and remembers the
        /// path whose tables were already created in this process.
        /// </summary>
        private static readonly object schemaLock = new object();
        private static string schemaReadyFor;

        /// <summary>
        /// Set to null by Dispose; any query after that fails on the null connection.
        /// </summary>
        private SqliteConnection conn;

        /// <summary>Full path of the database file.</summary>
        public static string DbPath
        {
            get { return Path.Combine(UnityEngine.Application.persistentDataPath, FileName); }
        }

        public SongDatabase()
        {
            string path = DbPath;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // With pooling off, each instance opens its own connection and Dispose releases the
            // file; DefaultTimeout is the command timeout in seconds.
            conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = path, Pooling = false, DefaultTimeout = 30 }.ToString());
            conn.Open();
            lock (schemaLock)
            {
                // Open has already created the file, but it stays zero bytes until something is
                // written, so an empty file reruns CreateSchema; the IF NOT EXISTS clauses make a
                // rerun harmless.
                if (schemaReadyFor != path || !File.Exists(path) || new FileInfo(path).Length == 0)
                {
                    CreateSchema();
                    schemaReadyFor = path;
                }
            }
        }

        public void Dispose()
        {
            if (conn != null)
            {
                // Nulling the field makes a second Dispose call do nothing.
                conn.Dispose();
                conn = null;
            }
        }

        /// <summary>
        /// Runs all statements in one command. Song is keyed by the server's karaoke id; the other
        /// three tables use autoincrement ids, and SongSection's index on (KaraokeID, SectionIndex)
        /// is not unique.
        /// </summary>
        private void CreateSchema()
        {
            Execute(@"CREATE TABLE IF NOT EXISTS Song(
                KaraokeID INTEGER PRIMARY KEY, SongID INTEGER NOT NULL DEFAULT 0, Name TEXT, NameEn TEXT,
                SingerName TEXT, SingerNameEn TEXT, Lang INTEGER NOT NULL DEFAULT 0, Status INTEGER NOT NULL DEFAULT 0,
                DisplayUserName TEXT, Size INTEGER NOT NULL DEFAULT 0, Image TEXT, IsFree INTEGER NOT NULL DEFAULT 0,
                HasComp INTEGER NOT NULL DEFAULT 0, HintComp INTEGER NOT NULL DEFAULT 0, SongKey TEXT,
                TapPerBar INTEGER NOT NULL DEFAULT 4, SectionCount INTEGER NOT NULL DEFAULT 0, SortIndex INTEGER NOT NULL DEFAULT 0,
                DLD INTEGER NOT NULL DEFAULT 0, SLTD INTEGER NOT NULL DEFAULT 0, ET INTEGER NOT NULL DEFAULT 0, MT INTEGER NOT NULL DEFAULT 0);
              CREATE TABLE IF NOT EXISTS SongSection(
                ID INTEGER PRIMARY KEY AUTOINCREMENT, KaraokeID INTEGER NOT NULL, SectionIndex INTEGER NOT NULL,
                StartTime REAL NOT NULL DEFAULT 0, Duration REAL NOT NULL DEFAULT 0, Lyrics TEXT, Streams TEXT);
              CREATE INDEX IF NOT EXISTS IX_SongSection_KaraokeID ON SongSection(KaraokeID, SectionIndex);
              CREATE TABLE IF NOT EXISTS Karaoke(
                ID INTEGER PRIMARY KEY AUTOINCREMENT, KaraokeID INTEGER NOT NULL, SongID INTEGER NOT NULL DEFAULT 0,
                SongName TEXT, SongNameEn TEXT, Type INTEGER NOT NULL, Status INTEGER NOT NULL, AudioPath TEXT, WavPath TEXT,
                TimeUsed INTEGER NOT NULL DEFAULT 0, UploadedKaraokeID INTEGER NOT NULL DEFAULT 0, ET INTEGER NOT NULL DEFAULT 0);
              CREATE TABLE IF NOT EXISTS GameReport(
                ID INTEGER PRIMARY KEY AUTOINCREMENT, SongId INTEGER NOT NULL DEFAULT 0, SongName TEXT, SongNameEn TEXT,
                PlayMode INTEGER NOT NULL DEFAULT 0, FingeringId INTEGER NOT NULL DEFAULT 0, FailedCount INTEGER NOT NULL DEFAULT 0,
                OverSpeedCount INTEGER NOT NULL DEFAULT 0, TimeOffset INTEGER NOT NULL DEFAULT 0, TimeUsed INTEGER NOT NULL DEFAULT 0,
                TapCount INTEGER NOT NULL DEFAULT 0, Score INTEGER NOT NULL DEFAULT 0, ET INTEGER NOT NULL DEFAULT 0);");
        }

        #region helpers
        private SqliteCommand Command(string sql, params object[] args)
        {
            SqliteCommand cmd = conn.CreateCommand();
            cmd.CommandText = sql;
            for (int i = 0; i < args.Length; i++)
            {
                cmd.Parameters.AddWithValue("@p" + i, ToDb(args[i]));
            }
            return cmd;
        }

        /// <summary>
        /// Maps values to what SQLite stores: null becomes DBNull, bools 1 or 0, enums their int
        /// value, DateTimes UTC ticks (Local and Unspecified kinds are converted as local time);
        /// anything else passes through.
        /// </summary>
        private static object ToDb(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is bool) return ((bool)v) ? 1 : 0;
            if (v is DateTime) return ((DateTime)v).ToUniversalTime().Ticks;
            if (v is Enum) return Convert.ToInt32(v);
            return v;
        }

        private int Execute(string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sql, args))
            {
                return cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns the first column of the first row as a long; no row, or a NULL such as MAX over
        /// no rows, gives 0.
        /// </summary>
        private long Scalar(string sql, params object[] args)
        {
            using (SqliteCommand cmd = Command(sql, args))
            {
                object o = cmd.ExecuteScalar();
                return (o == null || o is DBNull) ? 0 : Convert.ToInt64(o);
            }
        }

        /// <summary>
        /// Reads every row into the list before the reader and command are disposed; read is called
        /// once per row with the reader positioned on it.
        /// </summary>
        private List<T> Query<T>(Func<SqliteDataReader, T> read, string sql, params object[] args)
        {
            List<T> list = new List<T>();
            using (SqliteCommand cmd = Command(sql, args))
            using (SqliteDataReader r = cmd.ExecuteReader())
            {
                while (r.Read()) list.Add(read(r));
            }
            return list;
        }

        private static string Str(SqliteDataReader r, string col)
        {
            int i = r.GetOrdinal(col);
            return r.IsDBNull(i) ? null : r.GetString(i);
        }

        /// <summary>
        /// Reads the column as a 64-bit integer and narrows it; a value outside int range makes
        /// Convert.ToInt32 throw OverflowException.
        /// </summary>
        private static int Int(SqliteDataReader r, string col)
        {
            int i = r.GetOrdinal(col);
            return r.IsDBNull(i) ? 0 : Convert.ToInt32(r.GetInt64(i));
        }

        private static long Long(SqliteDataReader r, string col)
        {
            int i = r.GetOrdinal(col);
            return r.IsDBNull(i) ? 0 : r.GetInt64(i);
        }

        private static DateTime Time(SqliteDataReader r, string col)
        {
            long t = Long(r, col);
            // Ticks were written as UTC by ToDb, so they come back with Utc kind; 0 or NULL reads
            // as DateTime.MinValue, which KaraokeCreate and GameReportCreate treat as unset.
            return t > 0 ? new DateTime(t, DateTimeKind.Utc) : DateTime.MinValue;
        }

        /// <summary>
        /// Builds the paging clause as literal text: pageSize 0 or less gives no clause (all rows),
        /// and a pageNo below 1 is treated as 1.
        /// </summary>
        private static string Limit(int pageNo, int pageSize)
        {
            if (pageSize <= 0) return string.Empty;
            if (pageNo < 1) pageNo = 1;
            // Example: pageNo 3, pageSize 20 gives " LIMIT 20 OFFSET 40", the rows 41 to 60.
            return string.Format(" LIMIT {0} OFFSET {1}", pageSize, (pageNo - 1) * pageSize);
        }
        #endregion

        #region Song
        private static Song ReadSong(SqliteDataReader r)
        {
            Song s = new Song();
            s.KaraokeID = Int(r, "KaraokeID");
            // For library rows the row id mirrors the karaoke id; recording lists fill ID
            // differently in KaraokeGetAllOfCategoryInPageToSong.
            s.ID = s.KaraokeID;
            s.SongID = Int(r, "SongID");
            s.Name = Str(r, "Name");
            s.NameEn = Str(r, "NameEn");
            s.Lang = Int(r, "Lang");
            s.Status = Int(r, "Status");
            s.DisplayUserName = Str(r, "DisplayUserName");
            s.Size = Long(r, "Size");
            s.LocalImage = Str(r, "Image");
            s.IsFree = Int(r, "IsFree") != 0;
            s.HasComp = Int(r, "HasComp") != 0;
            s.HintCompType = (HintCompType)Int(r, "HintComp");
            s.SongKey = Str(r, "SongKey");
            s.TapPerBar = Int(r, "TapPerBar");
            s.SectionCount = Int(r, "SectionCount");
            s.SortIndex = Int(r, "SortIndex");
            s.IsDownloaded = Int(r, "DLD") != 0;
            s.IsSelected = Int(r, "SLTD") != 0;
            s.EnterTime = Time(r, "ET");
            s.ModifiedTime = Time(r, "MT");
            // OfSinger stays null when both singer names are null or empty, so readers of Song
            // must handle a missing singer.
            string singer = Str(r, "SingerName"), singerEn = Str(r, "SingerNameEn");
            if (!string.IsNullOrEmpty(singer) || !string.IsNullOrEmpty(singerEn))
            {
                s.OfSinger = new Singer { Name = singer, NameEn = singerEn };
            }
            return s;
        }

        private static string SongWhere(bool onlyDownloaded, bool onlySelected)
        {
            // The always-true start lets every filter, here and in SongGetAllInPage, be appended
            // with " AND".
            string w = " WHERE 1=1";
            if (onlyDownloaded) w += " AND DLD=1";
            if (onlySelected) w += " AND SLTD=1";
            return w;
        }

        /// <summary>A page of songs: all of the server's list (onlyDownloaded false) or the downloaded ones; keyword and singer narrow it when given.</summary>
        public List<Song> SongGetAllInPage(bool onlyDownloaded, int pageNo, int pageSize, string keyword, string singer, bool onlySelected)
        {
            string sql = "SELECT * FROM Song" + SongWhere(onlyDownloaded, onlySelected);
            List<object> args = new List<object>();
            if (!string.IsNullOrEmpty(keyword))
            {
                // The placeholder number is args.Count, so the keyword binds as @p0 and the singer
                // as @p0 or @p1 depending on whether a keyword came first; one value serves both
                // name columns. Example: keyword "love" alone gives "(Name LIKE @p0 OR NameEn LIKE
                // @p0)" bound to "%love%".
                sql += " AND (Name LIKE @p" + args.Count + " OR NameEn LIKE @p" + args.Count + ")";
                args.Add("%" + keyword + "%");
            }
            if (!string.IsNullOrEmpty(singer))
            {
                sql += " AND (SingerName LIKE @p" + args.Count + " OR SingerNameEn LIKE @p" + args.Count + ")";
                args.Add("%" + singer + "%");
            }
            // KaraokeID breaks ties in SortIndex, which keeps the order, and so the pages, stable
            // between calls.
            sql += " ORDER BY SortIndex, KaraokeID" + Limit(pageNo, pageSize);
            return Query(ReadSong, sql, args.ToArray());
        }

        /// <summary>A page (pageSize 0 = all) of the songs, the downloaded ones only or all; only the selected ones when asked.</summary>
        public List<Song> SongGetAllInPage(int pageNo, int pageSize, bool onlyDownloaded, bool onlySelected)
        {
            return SongGetAllInPage(onlyDownloaded, pageNo, pageSize, null, null, onlySelected);
        }

        /// <summary>A page of the downloaded songs that have an accompaniment to sing with.</summary>
        public List<Song> SongGetAllInPageWithComp(int pageNo, int pageSize)
        {
            // Takes no keyword or selection filters; the downloaded and accompaniment flags are
            // fixed.
            return Query(ReadSong, "SELECT * FROM Song WHERE DLD=1 AND HasComp=1 ORDER BY SortIndex, KaraokeID" + Limit(pageNo, pageSize));
        }

        public int SongGetTotalCount(bool onlyDownloaded)
        {
            // Counts all or only downloaded songs; the selected flag plays no part here.
            return (int)Scalar("SELECT COUNT(*) FROM Song" + SongWhere(onlyDownloaded, false));
        }

        /// <summary>The song of a karaoke id, null when unknown.</summary>
        public Song SongGetByKaraokeId(bool p1, int karaokeId, bool withSinger)
        {
            // Reuses the primary-key lookup and, when withSinger is false, drops the singer that
            // ReadSong built.
            Song s = SongSimpleGetByPrimaryKey(karaokeId);
            if (s != null && !withSinger) s.OfSinger = null;
            return s;
        }

        public Song SongSimpleGetByPrimaryKey(int karaokeId)
        {
            List<Song> list = Query(ReadSong, "SELECT * FROM Song WHERE KaraokeID=@p0", karaokeId);
            return list.Count > 0 ? list[0] : null;
        }

        public bool SongIsFree(int songId)
        {
            // Matches on the server's SongID, so one free karaoke version of a song makes the
            // whole song count as free.
            return Scalar("SELECT COUNT(*) FROM Song WHERE SongID=@p0 AND IsFree=1", songId) > 0;
        }

        /// <summary>
        /// Whitelist for SongUpdateSpecificFieldsFromKaraokeID, whose column names go into the SQL
        /// text rather than being bound; KaraokeID is absent, so the key cannot be changed there.
        /// </summary>
        private static readonly HashSet<string> songColumns = new HashSet<string> {
            "SongID", "Name", "NameEn", "SingerName", "SingerNameEn", "Lang", "Status", "DisplayUserName", "Size", "Image",
            "IsFree", "HasComp", "HintComp", "SongKey", "TapPerBar", "SectionCount", "SortIndex", "DLD", "SLTD", "ET", "MT" };

        /// <summary>Sets the named columns (e.g. SLTD = selected, MT = modified time) of one song; values end with the karaoke id.</summary>
        public int SongUpdateSpecificFieldsFromKaraokeID(bool p1, string[] fields, object[] valuesPlusKey)
        {
            // Example: fields {"SLTD", "MT"} with values {true, now, 42} builds "UPDATE Song SET
            // SLTD=@p0,MT=@p1 WHERE KaraokeID=@p2", with true stored as 1 and now as UTC ticks.
            if (fields == null || valuesPlusKey == null || valuesPlusKey.Length != fields.Length + 1)
                throw new ArgumentException("valuesPlusKey must hold one value per field and the karaoke id last.");
            List<string> sets = new List<string>();
            for (int i = 0; i < fields.Length; i++)
            {
                if (!songColumns.Contains(fields[i])) throw new ArgumentException("Unknown Song field: " + fields[i]);
                sets.Add(fields[i] + "=@p" + i);
            }
            // Returns the number of rows changed, 0 when the karaoke id is unknown; no
            // EnsureOneSelected runs here, even when SLTD is cleared.
            return Execute("UPDATE Song SET " + string.Join(",", sets) + " WHERE KaraokeID=@p" + fields.Length, valuesPlusKey);
        }

        /// <summary>Deletes a song (its sections are deleted apart); when no downloaded song stays selected, the first one is selected.</summary>
        public void SongDeleteByKaraokeId(bool p1, int karaokeId)
        {
            // Only the Song row goes; SongSectionDeleteByKaraokeId removes the sections
            // separately.
            Execute("DELETE FROM Song WHERE KaraokeID=@p0", karaokeId);
            EnsureOneSelected();
        }

        /// <summary>Keeps the rule that one downloaded song at least is selected for play.</summary>
        public void EnsureOneSelected()
        {
            // Does nothing while some downloaded song is selected.
            if (Scalar("SELECT COUNT(*) FROM Song WHERE DLD=1 AND SLTD=1") == 0)
            {
                // Selects the first downloaded song in list order and stamps MT; with no
                // downloaded songs the subquery yields NULL and no row changes.
                Execute("UPDATE Song SET SLTD=1, MT=@p0 WHERE KaraokeID=(SELECT KaraokeID FROM Song WHERE DLD=1 ORDER BY SortIndex, KaraokeID LIMIT 1)", DateTime.UtcNow);
            }
        }

        /// <summary>Inserts or updates a song's server fields, keeping what the user did with it (downloaded, selected).</summary>
        public void SongSaveFromServer(Song s)
        {
            // An upsert: a new row starts with DLD and SLTD at 0 and ET and MT both set from @p18,
            // while a known karaoke id only gets its server columns replaced, leaving downloaded,
            // selected and the two times as they were. The 19 arguments below must stay in the
            // order of @p0 to @p18.
            Execute(@"INSERT INTO Song(KaraokeID, SongID, Name, NameEn, SingerName, SingerNameEn, Lang, Status, DisplayUserName, Size, Image,
                    IsFree, HasComp, HintComp, SongKey, TapPerBar, SectionCount, SortIndex, DLD, SLTD, ET, MT)
                VALUES(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11,@p12,@p13,@p14,@p15,@p16,@p17,0,0,@p18,@p18)
                ON CONFLICT(KaraokeID) DO UPDATE SET SongID=excluded.SongID, Name=excluded.Name, NameEn=excluded.NameEn,
                    SingerName=excluded.SingerName, SingerNameEn=excluded.SingerNameEn, Lang=excluded.Lang, Status=excluded.Status,
                    DisplayUserName=excluded.DisplayUserName, Size=excluded.Size, Image=excluded.Image, IsFree=excluded.IsFree,
                    HasComp=excluded.HasComp, HintComp=excluded.HintComp, SongKey=excluded.SongKey, TapPerBar=excluded.TapPerBar,
                    SectionCount=excluded.SectionCount, SortIndex=excluded.SortIndex",
                s.KaraokeID, s.SongID, s.Name, s.NameEn, s.OfSinger == null ? null : s.OfSinger.Name, s.OfSinger == null ? null : s.OfSinger.NameEn,
                s.Lang, s.Status, s.DisplayUserName, s.Size, s.LocalImage, s.IsFree, s.HasComp, (int)s.HintCompType, s.SongKey,
                s.TapPerBar, s.SectionCount, s.SortIndex, DateTime.UtcNow);
        }

        /// <summary>Removes the songs the server no longer lists, unless the user downloaded them.</summary>
        public int SongDeleteNotDownloadedExcept(ICollection<int> keepKaraokeIds)
        {
            // Loads the ids of every non-downloaded song, then deletes one at a time those absent
            // from keepKaraokeIds; downloaded songs are never candidates.
            List<int> ids = Query(r => Int(r, "KaraokeID"), "SELECT KaraokeID FROM Song WHERE DLD=0");
            int n = 0;
            foreach (int id in ids)
            {
                // The count sums the rows each DELETE removed; sections of these songs are left in
                // SongSection.
                if (!keepKaraokeIds.Contains(id)) n += Execute("DELETE FROM Song WHERE KaraokeID=@p0", id);
            }
            return n;
        }

        /// <summary>Marks a song downloaded and selected for play.</summary>
        public void SongSetDownloaded(int karaokeId, bool isDownloaded)
        {
            // @p1 feeds both flags, so downloading also selects the song and undownloading
            // deselects it; ET and MT are both reset to now.
            Execute("UPDATE Song SET DLD=@p1, SLTD=@p1, ET=@p2, MT=@p2 WHERE KaraokeID=@p0", karaokeId, isDownloaded, DateTime.UtcNow);
            // If the song just undownloaded was the only selected one, another downloaded song
            // gets selected.
            EnsureOneSelected();
        }

        /// <summary>Local flags (downloaded) of a song, for search answers.</summary>
        public bool SongIsDownloaded(int karaokeId)
        {
            return Scalar("SELECT COUNT(*) FROM Song WHERE KaraokeID=@p0 AND DLD=1", karaokeId) > 0;
        }
        #endregion

        #region SongSection
        /// <summary>
        /// StartTime and Duration are read directly as doubles; their columns are NOT NULL with
        /// default 0, so no NULL check is needed.
        /// </summary>
        private static SongSection ReadSection(SqliteDataReader r)
        {
            return new SongSection
            {
                ID = Int(r, "ID"),
                KaraokeID = Int(r, "KaraokeID"),
                SectionIndex = Int(r, "SectionIndex"),
                StartTime = (float)r.GetDouble(r.GetOrdinal("StartTime")),
                Duration = (float)r.GetDouble(r.GetOrdinal("Duration")),
                Lyrics = Str(r, "Lyrics"),
                Streams = Str(r, "Streams")
            };
        }

        public int SongSectionDeleteByKaraokeId(int karaokeId)
        {
            return Execute("DELETE FROM SongSection WHERE KaraokeID=@p0", karaokeId);
        }

        public void SongSectionCreate(SongSection s)
        {
            // Floats are widened to double for the REAL columns; since the index is not unique, a
            // song's earlier sections stay unless SongSectionDeleteByKaraokeId removes them.
            Execute("INSERT INTO SongSection(KaraokeID, SectionIndex, StartTime, Duration, Lyrics, Streams) VALUES(@p0,@p1,@p2,@p3,@p4,@p5)",
                s.KaraokeID, s.SectionIndex, (double)s.StartTime, (double)s.Duration, s.Lyrics, s.Streams);
        }

        /// <summary>The song's sections in order.</summary>
        public List<SongSection> SongSectionGetByKaraokeId(int karaokeId)
        {
            // SectionIndex ordering returns the sections in song order whatever order they were
            // inserted in.
            return Query(ReadSection, "SELECT * FROM SongSection WHERE KaraokeID=@p0 ORDER BY SectionIndex", karaokeId);
        }

        public int SongSectionGetCount(int karaokeId)
        {
            return (int)Scalar("SELECT COUNT(*) FROM SongSection WHERE KaraokeID=@p0", karaokeId);
        }
        #endregion

        #region Karaoke
        private static Karaoke ReadKaraoke(SqliteDataReader r)
        {
            return new Karaoke
            {
                ID = Int(r, "ID"),
                KaraokeID = Int(r, "KaraokeID"),
                SongID = Int(r, "SongID"),
                SongName = Str(r, "SongName"),
                SongNameEn = Str(r, "SongNameEn"),
                Type = Int(r, "Type"),
                Status = Int(r, "Status"),
                AudioPath = Str(r, "AudioPath"),
                WavPath = Str(r, "WavPath"),
                TimeUsed = Int(r, "TimeUsed"),
                UploadedKaraokeID = Int(r, "UploadedKaraokeID"),
                EnterTime = Time(r, "ET")
            };
        }

        /// <summary>Stores a recording; returns its local id.</summary>
        public int KaraokeCreate(Karaoke k)
        {
            // An unset EnterTime gets the current time, written back to the passed object.
            if (k.EnterTime == DateTime.MinValue) k.EnterTime = DateTime.UtcNow;
            Execute(@"INSERT INTO Karaoke(KaraokeID, SongID, SongName, SongNameEn, Type, Status, AudioPath, WavPath, TimeUsed, UploadedKaraokeID, ET)
                VALUES(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10)",
                k.KaraokeID, k.SongID, k.SongName, k.SongNameEn, k.Type, k.Status, k.AudioPath, k.WavPath, k.TimeUsed, k.UploadedKaraokeID, k.EnterTime);
            // last_insert_rowid belongs to this connection, so it is the id of the INSERT above;
            // it is also stored in k.ID.
            k.ID = (int)Scalar("SELECT last_insert_rowid()");
            return k.ID;
        }

        /// <summary>A recording by its local id, null when unknown.</summary>
        public Karaoke KaraokeGetByKaraokeId(int localKaraokeId, bool p2 = false)
        {
            // Looks up the local row id, not the server's KaraokeID column.
            List<Karaoke> list = Query(ReadKaraoke, "SELECT * FROM Karaoke WHERE ID=@p0", localKaraokeId);
            return list.Count > 0 ? list[0] : null;
        }

        public int KaraokeDeleteById(int localKaraokeId)
        {
            return Execute("DELETE FROM Karaoke WHERE ID=@p0", localKaraokeId);
        }

        /// <summary>Marks a recording uploaded with the id the server gave it.</summary>
        public int KaraokeSetUploaded(int localKaraokeId, int uploadedKaraokeId)
        {
            // Sets the status to Uploaded along with the server's id; returns 0 when no recording
            // has that local id.
            return Execute("UPDATE Karaoke SET UploadedKaraokeID=@p1, Status=@p2 WHERE ID=@p0", localKaraokeId, uploadedKaraokeId, (int)KaraokeStatus.Uploaded);
        }

        /// <summary>
        /// The recordings of a type (Show / Practise) and status (KaraokeStatus.All: any) as Song rows:
        /// ID = the recording's local id, KaraokeID = its song's karaoke id, EnterTime = when recorded.
        /// </summary>
        public List<Song> KaraokeGetAllOfCategoryInPageToSong(int pageNo, int pageSize, KaraokeType type, KaraokeStatus status)
        {
            // Aliases keep the joined columns apart, since Karaoke and Song share names such as
            // KaraokeID, SongID and Status. The LEFT JOIN keeps recordings whose song is no longer
            // in Song; their image is null and Lang, HasComp and HintComp read as 0.
            string sql = @"SELECT k.ID AS KID, k.KaraokeID AS KKaraokeID, k.SongID AS KSongID, k.SongName AS KSongName, k.SongNameEn AS KSongNameEn,
                    k.ET AS KET, s.Image AS SImage, s.Lang AS SLang, s.HasComp AS SHasComp, s.HintComp AS SHintComp
                FROM Karaoke k LEFT JOIN Song s ON s.KaraokeID = k.KaraokeID WHERE k.Type=@p0";
            // The status filter, with its @p1, is added only for a specific status.
            if (status != KaraokeStatus.All) sql += " AND k.Status=@p1";
            // Highest local id first, so the newest recordings lead each page.
            sql += " ORDER BY k.ID DESC" + Limit(pageNo, pageSize);
            // Read once and put on every row as DisplayUserName, since the recordings shown are
            // the current user's.
            string user = MelbeRel.Mobile.Model.StaticConfig.CurUserFullName;
            return Query(r => new Song
            {
                ID = Int(r, "KID"),
                KaraokeID = Int(r, "KKaraokeID"),
                SongID = Int(r, "KSongID"),
                Name = Str(r, "KSongName"),
                NameEn = Str(r, "KSongNameEn"),
                EnterTime = Time(r, "KET"),
                LocalImage = Str(r, "SImage"),
                Lang = Int(r, "SLang"),
                HasComp = Int(r, "SHasComp") != 0,
                HintCompType = (HintCompType)Int(r, "SHintComp"),
                DisplayUserName = user,
                IsDownloaded = true
            }, sql, (int)type, (int)status);
        }
        #endregion

        #region GameReport
        public int GameReportCreate(GameReport g)
        {
            // Same as KaraokeCreate: an unset EnterTime becomes now, and the new row id is written
            // back to g.ID.
            if (g.EnterTime == DateTime.MinValue) g.EnterTime = DateTime.UtcNow;
            Execute(@"INSERT INTO GameReport(SongId, SongName, SongNameEn, PlayMode, FingeringId, FailedCount, OverSpeedCount, TimeOffset, TimeUsed, TapCount, Score, ET)
                VALUES(@p0,@p1,@p2,@p3,@p4,@p5,@p6,@p7,@p8,@p9,@p10,@p11)",
                g.SongId, g.SongName, g.SongNameEn, g.PlayMode, g.FingeringId, g.FailedCount, g.OverSpeedCount, g.TimeOffset, g.TimeUsed,
                g.TapCount, g.Score, g.EnterTime);
            g.ID = (int)Scalar("SELECT last_insert_rowid()");
            return g.ID;
        }

        // Names of a report's song: the stored ones, else the song's in the library.
        private const string SongNames = @"COALESCE(MAX(g.SongName), (SELECT s.Name FROM Song s WHERE s.SongID = g.SongId LIMIT 1)) AS SName,
                COALESCE(MAX(g.SongNameEn), (SELECT s.NameEn FROM Song s WHERE s.SongID = g.SongId LIMIT 1)) AS SNameEn";

        /// <summary>
        /// aggregate and where are pasted into the SQL text, and args bind to placeholders in
        /// where. Groups are ordered by the aggregate, largest first, with SongId breaking ties;
        /// the name columns use SongNames, so a report without stored names shows the library's
        /// names for that SongID. Only SongId, the two names and Count are filled.
        /// </summary>
        private List<GameReport> GroupBySong(string aggregate, string where, params object[] args)
        {
            string sql = "SELECT g.SongId AS SongId, " + SongNames + ", " + aggregate + " AS Cnt FROM GameReport g"
                + (string.IsNullOrEmpty(where) ? string.Empty : " WHERE " + where)
                + " GROUP BY g.SongId ORDER BY Cnt DESC, g.SongId";
            return Query(r => new GameReport
            {
                SongId = Int(r, "SongId"),
                SongName = Str(r, "SName"),
                SongNameEn = Str(r, "SNameEn"),
                Count = Int(r, "Cnt")
            }, sql, args);
        }

        /// <summary>Games played per song.</summary>
        public List<GameReport> GameReportGetCountGroupBySongId()
        {
            // Count of reports per song; a song with no reports is absent, not 0.
            return GroupBySong("COUNT(*)", null);
        }

        /// <summary>Games played per fingering pattern.</summary>
        public List<GameReport> GameReportGetCountGroupByFingeringId()
        {
            // Only FingeringId and Count are filled; most-used patterns come first.
            return Query(r => new GameReport { FingeringId = Int(r, "FingeringId"), Count = Int(r, "Cnt") },
                "SELECT FingeringId, COUNT(*) AS Cnt FROM GameReport GROUP BY FingeringId ORDER BY Cnt DESC, FingeringId");
        }

        public List<GameReport> GameReportGetFailedSumGroupBySongId()
        {
            // Totals FailedCount across all of each song's games.
            return GroupBySong("SUM(g.FailedCount)", null);
        }

        public List<GameReport> GameReportGetOverSpeedSumGroupBySongId()
        {
            // Totals OverSpeedCount across each song's games.
            return GroupBySong("SUM(g.OverSpeedCount)", null);
        }

        public List<GameReport> GameReportGetTapSumGroupBySongId()
        {
            // Totals TapCount across each song's games.
            return GroupBySong("SUM(g.TapCount)", null);
        }

        /// <summary>Best score per song in a mode ((int)ScreenCommand: 5 classical, 6 arcade, 8 arcade plus).</summary>
        public List<GameReport> GameReportGetHighScoreOfModeGroupBySongId(int playMode)
        {
            // The mode filter runs before grouping, so songs never played in that mode are absent
            // from the result.
            return GroupBySong("MAX(g.Score)", "g.PlayMode=@p0", playMode);
        }
        #endregion
    }
}
