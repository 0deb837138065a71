/*
 * Sends the game's requests to its server as JSON POSTs and hands each answer back to the Unity
 * main thread. Each public Send method builds a ServerRequest and passes the work to
 * RunInBackground, which runs Post synchronously on a pool thread. The result is then stored in
 * SongDatabase or StaticData.BufferSongs, and a callback is queued through Loom. An exception
 * thrown inside the work goes to the onError delegate, and most of those delegates answer "NO" so
 * the waiting screen still gets a reply. Upload and download progress pass through RequestHelper's
 * static fields, which the stream download and audio upload reset before posting and set to 1 on
 * success.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Enums;
using MelbeRel.Mobile.Model;
using MelbeRel.Mobile.Utilities;
using Melberel.Mobile.Util;

namespace Melberel.Mobile.Logic
{
    /// <summary>
    /// The game's requests to its server (format: MelbeRel.Mobile.Model.ServerRequest/ServerResponse as JSON, POST /Api/{RequestType}).
    /// Each request runs off the main thread; its answer reaches the screens on the main thread (Loom):
    /// SendDownloadDataRequest answers ScreenBase.ActiveScreenInstance.OnDownloadDataResponse(type, result, code, msg),
    /// the others their named callbacks.
    /// </summary>
    public class BaseLogonedActivityLogic
    {
        private const string TAG = "ActivityLogic";

        /// <summary>Songs per page the server is asked for (the server songs screen shows 3 per page).</summary>
        public const int SongsPageSize = 3;

        /// <summary>
        /// One client is shared by every request on every thread. Because Post asks for
        /// ResponseHeadersRead, the 90-second timeout covers the wait up to the answer's headers,
        /// and the body is read from the stream after that.
        /// </summary>
        private static readonly HttpClient http = new HttpClient { Timeout = TimeSpan.FromSeconds(90) };

        #region transport
        /// <summary>Sends a request and reads the answer; progress of the upload goes to RequestHelper.RequestProgress and
        /// of the answer's download to RequestHelper.ResponseProgress when asked.</summary>
        protected static ServerResponse Post(ServerRequest request, bool reportUpload = false, bool reportDownload = false)
        {
            // Credentials are filled in only when the caller left them unset. LogonID is tested
            // with IsNullOrEmpty, but Password and DeviceId are tested for null only, so an empty
            // password is sent as it is.
            if (string.IsNullOrEmpty(request.LogonID)) request.LogonID = StaticConfig.LogonID;
            if (request.Password == null) request.Password = StaticConfig.LogonPassword;
            if (request.DeviceId == null) request.DeviceId = UnitySystemUtil.DeviceId;
            string url = ConstantData.GetServerUrl() + ServerMessage.ApiPath + request.Type;
            byte[] body = Encoding.UTF8.GetBytes(ServerMessage.ToJson(request));

            using (HttpRequestMessage msg = new HttpRequestMessage(HttpMethod.Post, url))
            {
                // The body is wrapped in ProgressContent so its upload can report progress; that
                // class also sets the JSON content type.
                msg.Content = new ProgressContent(body, reportUpload);
                msg.Headers.ConnectionClose = true; // no pooled connection outlives a server restart
                // This is a synchronous send on the calling pool thread. ResponseHeadersRead
                // returns as soon as the headers arrive, so the body below can be read chunk by
                // chunk for progress.
                using (HttpResponseMessage resp = http.Send(msg, HttpCompletionOption.ResponseHeadersRead))
                using (Stream s = resp.Content.ReadAsStream())
                using (MemoryStream ms = new MemoryStream())
                {
                    // A missing Content-Length becomes 0, and the total > 0 test then suppresses
                    // download progress. For example, with a 40960-byte answer the first 8192-byte
                    // chunk reports 0.2.
                    long total = resp.Content.Headers.ContentLength ?? 0;
                    byte[] buf = new byte[8192];
                    int n;
                    while ((n = s.Read(buf, 0, buf.Length)) > 0)
                    {
                        ms.Write(buf, 0, n);
                        if (reportDownload && total > 0) RequestHelper.ResponseProgress = (float)ms.Length / total;
                    }
                    // The whole body is decoded before the status check so that a non-200 answer
                    // puts the server's text into the IOException. RunInBackground catches that
                    // exception and hands it to onError.
                    string text = Encoding.UTF8.GetString(ms.ToArray());
                    if (resp.StatusCode != HttpStatusCode.OK)
                        throw new IOException(string.Format("{0} answered {1}: {2}", url, (int)resp.StatusCode, text));
                    // A body of JSON null deserializes to null, which IsOk treats as not OK. Empty
                    // or malformed text throws JsonException instead.
                    return ServerMessage.FromJson<ServerResponse>(text);
                }
            }
        }

        /// <summary>A request body written in chunks so the upload's progress can be told.</summary>
        private class ProgressContent : HttpContent
        {
            private readonly byte[] data;
            private readonly bool report;

            public ProgressContent(byte[] data, bool report)
            {
                this.data = data;
                this.report = report;
                Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/json") { CharSet = "utf-8" };
            }

            protected override void SerializeToStream(Stream stream, TransportContext context, CancellationToken cancellationToken)
            {
                // The body is written in 16 KiB chunks. An empty body skips the loop entirely, so
                // the division below never runs with a zero length.
                const int chunk = 16384;
                for (int i = 0; i < data.Length; i += chunk)
                {
                    stream.Write(data, i, Math.Min(chunk, data.Length - i));
                    // Progress is capped at 0.99 so that only a successful answer reaches 1. For
                    // example, with 40000 bytes the first chunk reports 16384 / 40000 * 0.99 ≈
                    // 0.405, and the last chunk reports 0.99.
                    if (report) RequestHelper.RequestProgress = (float)Math.Min(data.Length, i + chunk) / data.Length * 0.99f;
                }
                stream.Flush();
            }

            /// <summary>
            /// The async path calls the synchronous writer and returns an already completed task,
            /// so the write happens on whatever thread HttpClient calls this from.
            /// </summary>
            protected override Task SerializeToStreamAsync(Stream stream, TransportContext context)
            {
                SerializeToStream(stream, context, CancellationToken.None);
                return Task.CompletedTask;
            }

            /// <summary>
            /// Reporting a known length lets HttpClient send a Content-Length header instead of
            /// chunked encoding.
            /// </summary>
            protected override bool TryComputeLength(out long length)
            {
                length = data.Length;
                return true;
            }
        }

        /// <summary>Runs work off the main thread; an exception is logged and handed to onError.</summary>
        protected static void RunInBackground(string what, Action work, Action<Exception> onError)
        {
            // Nobody waits for this task. onError runs on the same pool thread as the work, which
            // is why every callback that touches screens goes through Loom. An exception thrown
            // inside onError itself is not caught here.
            Task.Run(() =>
            {
                try
                {
                    work();
                }
                catch (Exception ex)
                {
                    LogUtil.E(TAG, "{0} FAILED: {1}", what, ex.Message);
                    if (onError != null) onError(ex);
                }
            });
        }

        /// <summary>Hands an answer to the active screen on the main thread.</summary>
        protected static void AnswerActiveScreen(RequestType type, string result, int code, string msg)
        {
            Loom.QueueOnMainThread(() =>
            {
                // The check runs on the main thread when the queued action executes, not when it
                // is queued. If the screen table is not built or the active screen is not in it,
                // the answer is dropped.
                if (ScreenBase.Controls == null || !ScreenBase.Controls.ContainsKey(ScreenBase.ActiveScreen)) return;
                ScreenBase.ActiveScreenInstance.OnDownloadDataResponse(type, result, code, msg);
            });
        }

        protected static bool IsOk(ServerResponse r)
        {
            // Success means Result equals "OK" exactly, compared as an ordinal string, so a null
            // response counts as failure.
            return r != null && r.Result == ConstantData.ACTION_RESULT_OK;
        }

        private static string MessageOf(ServerResponse r)
        {
            // The result is never null, so it can go straight to screens and logs.
            return r == null ? string.Empty : (r.Msg ?? string.Empty);
        }
        #endregion

        #region songs
        /// <summary>
        /// ID and KaraokeID both come from the server's KaraokeID. The singer is null only when
        /// both of its names are empty, and Image becomes LocalImage. HintComp is cast straight to
        /// HintCompType, so the server's numbers must match that enum's values.
        /// </summary>
        internal static Song ToSong(ServerSong s)
        {
            return new Song
            {
                ID = s.KaraokeID,
                KaraokeID = s.KaraokeID,
                SongID = s.SongID,
                Name = s.Name,
                NameEn = s.NameEn,
                OfSinger = (string.IsNullOrEmpty(s.SingerName) && string.IsNullOrEmpty(s.SingerNameEn)) ? null
                    : new Singer { Name = s.SingerName, NameEn = s.SingerNameEn },
                Lang = s.Lang,
                Status = s.Status,
                DisplayUserName = s.DisplayUserName,
                Size = s.Size,
                LocalImage = s.Image,
                IsFree = s.IsFree,
                HasComp = s.HasComp,
                HintCompType = (HintCompType)s.HintComp,
                SongKey = s.SongKey,
                TapPerBar = s.TapPerBar,
                SectionCount = s.SectionCount,
                SortIndex = s.SortIndex
            };
        }

        /// <summary>
        /// A request whose answer goes to the active screen's OnDownloadDataResponse(type, result, code, msg).
        /// p1: (int)TelneNex.DownloadDataType (1 = Initiate). Per type:
        /// Songs (p3 = first page): the server's song list, page by page, kept in the database; code = songs received.
        /// Songs_Relative / SearchSong (s1 = keyword): the matches in StaticData.BufferSongs; code = their count.
        /// SongRequest (s1 = song, s2 = singer). ContactCustomerService (s1 = message).
        /// ChangePassword (s1 = new, s2 = confirm): result "OK" or the server's message.
        /// DownloadSongStreamsProgressInfo (p2 = karaoke id): the song kept; code = its section count.
        /// DownloadSongStreams (p2 = count, p3 = karaoke id): the sections kept, the song downloaded and selected (progress in RequestHelper.ResponseProgress).
        /// ShowAndShareDelete (p2 = uploaded id, p3 = local recording id): the upload removed from the server.
        /// </summary>
        public void SendDownloadDataRequest(RequestType type, int p1, int p2 = 0, int p3 = 0, string s1 = null, string s2 = null)
        {
            LogUtil.D(TAG, "SendDownloadDataRequest({0}, {1}, {2}, {3}, {4}, {5})", type, p1, p2, p3, s1, s2);
            RunInBackground("SendDownloadDataRequest(" + type + ")", () =>
            {
                // Every request carries all six arguments whatever its type, and Post adds the
                // credentials and device id.
                ServerRequest req = new ServerRequest { Type = type.ToString(), Int1 = p1, Int2 = p2, Int3 = p3, Text1 = s1, Text2 = s2 };
                switch (type)
                {
                    case RequestType.Songs:
                        DoDownloadSongs(req, p3);
                        return;
                    // SearchSong has the same value as Songs_Relative, so it arrives at this case
                    // too.
                    case RequestType.Songs_Relative: // also SearchSong
                    case RequestType.SingerSearch:
                        DoSearchSongs(type, req);
                        return;
                    case RequestType.DownloadSongStreamsProgressInfo:
                        DoDownloadSongInfo(req, p2);
                        return;
                    case RequestType.DownloadSongStreams:
                        DoDownloadSongStreams(req, p3);
                        return;
                    case RequestType.ChangePassword:
                        {
                            ServerResponse r = Post(req);
                            // ChangePassword answers "OK" on success and otherwise the server's
                            // message, which may be empty. The default case answers "NO" instead.
                            AnswerActiveScreen(type, IsOk(r) ? ConstantData.ACTION_RESULT_OK : MessageOf(r), r == null ? 0 : r.Code, MessageOf(r));
                            return;
                        }
                    default:
                        {
                            ServerResponse r = Post(req);
                            // This covers SongRequest, ContactCustomerService, ShowAndShareDelete
                            // and every other type not listed above. Only the success flag, the
                            // code and the message come back.
                            AnswerActiveScreen(type, IsOk(r) ? ConstantData.ACTION_RESULT_OK : ConstantData.ACTION_RESULT_NO, r == null ? 0 : r.Code, MessageOf(r));
                            return;
                        }
                }
            }, ex =>
            {
                // On failure, the search types clear BufferSongs before answering so a screen does
                // not show the previous results. ChangePassword gets the exception message as its
                // result, and every type gets code 0.
                if (type == RequestType.Songs_Relative || type == RequestType.SingerSearch)
                    StaticData.BufferSongs = new List<Song>();
                AnswerActiveScreen(type, type == RequestType.ChangePassword ? ex.Message : ConstantData.ACTION_RESULT_NO, 0, ex.Message);
            });
        }

        /// <summary>
        /// Asks for pages one after another starting at firstPage, collecting every song in memory.
        /// The database is written only after the last page arrives.
        /// </summary>
        private void DoDownloadSongs(ServerRequest req, int firstPage)
        {
            // A page below 1 is raised to 1, so a call with p3 = 0 asks for the whole list.
            if (firstPage < 1) firstPage = 1;
            List<ServerSong> all = new List<ServerSong>();
            int page = firstPage;
            int total = 0;
            while (true)
            {
                req.Int3 = page;
                req.PageSize = SongsPageSize;
                ServerResponse r = Post(req);
                // A failure on any page abandons the whole download. Nothing is saved, not even
                // pages that were already received.
                if (!IsOk(r))
                {
                    AnswerActiveScreen(RequestType.Songs, ConstantData.ACTION_RESULT_NO, 0, MessageOf(r));
                    return;
                }
                total = r.Total;
                int n = r.Songs == null ? 0 : r.Songs.Count;
                if (n > 0) all.AddRange(r.Songs);
                // Example with page size 3: starting at page 1 with total 7, pages 1 and 2 give 6
                // songs and page 3 gives 1, which is short and stops the loop. With total 6, the
                // loop stops after page 2 because 6 >= 6. Starting at page 2, the 3 songs before
                // it count toward the total. If total is 0, only a short page stops the loop.
                if (n < SongsPageSize || (total > 0 && all.Count + (firstPage - 1) * SongsPageSize >= total)) break;
                page++;
            }
            using (SongDatabase db = new SongDatabase())
            {
                HashSet<int> ids = new HashSet<int>();
                foreach (ServerSong s in all)
                {
                    db.SongSaveFromServer(ToSong(s));
                    ids.Add(s.KaraokeID);
                }
                // Only a refresh that starts at page 1 holds the whole list, so only then is
                // SongDeleteNotDownloadedExcept called with the ids received. A refresh from a
                // later page must not prune songs it never asked for.
                if (firstPage == 1) db.SongDeleteNotDownloadedExcept(ids);
            }
            // The code is the number of songs received across all pages, not the server's Total.
            AnswerActiveScreen(RequestType.Songs, ConstantData.ACTION_RESULT_OK, all.Count, string.Empty);
        }

        private void DoSearchSongs(RequestType type, ServerRequest req)
        {
            // Search is a single request with no paging. Each match is marked with whether the
            // local database holds it as downloaded.
            ServerResponse r = Post(req);
            List<Song> found = new List<Song>();
            if (IsOk(r) && r.Songs != null)
            {
                using (SongDatabase db = new SongDatabase())
                {
                    foreach (ServerSong s in r.Songs)
                    {
                        Song song = ToSong(s);
                        song.IsDownloaded = db.SongIsDownloaded(s.KaraokeID);
                        found.Add(song);
                    }
                }
            }
            // The buffer is replaced before the answer is queued, so the screen can read it in its
            // callback. On failure it becomes an empty list.
            StaticData.BufferSongs = found;
            AnswerActiveScreen(type, IsOk(r) ? ConstantData.ACTION_RESULT_OK : ConstantData.ACTION_RESULT_NO, found.Count, MessageOf(r));
        }

        private void DoDownloadSongInfo(ServerRequest req, int karaokeId)
        {
            // Progress is reset for the info step, which passes no download progress flag to Post
            // and so leaves it at 0.
            RequestHelper.ResponseProgress = 0;
            ServerResponse r = Post(req);
            if (!IsOk(r) || r.Songs == null || r.Songs.Count == 0)
            {
                AnswerActiveScreen(RequestType.DownloadSongStreamsProgressInfo, ConstantData.ACTION_RESULT_NO, 0, MessageOf(r));
                return;
            }
            using (SongDatabase db = new SongDatabase())
            {
                // Only the first song of the answer is stored.
                db.SongSaveFromServer(ToSong(r.Songs[0]));
            }
            // The code passed on is the server's Code as received.
            AnswerActiveScreen(RequestType.DownloadSongStreamsProgressInfo, ConstantData.ACTION_RESULT_OK, r.Code, string.Empty);
        }

        private void DoDownloadSongStreams(ServerRequest req, int karaokeId)
        {
            RequestHelper.ResponseProgress = 0;
            // This is the only request here that reports download progress, through
            // ResponseProgress.
            ServerResponse r = Post(req, false, true);
            if (!IsOk(r) || r.Sections == null || r.Sections.Count == 0)
            {
                AnswerActiveScreen(RequestType.DownloadSongStreams, ConstantData.ACTION_RESULT_NO, 0, MessageOf(r));
                return;
            }
            using (SongDatabase db = new SongDatabase())
            {
                // Existing sections for this id are deleted before the new ones are inserted, so a
                // repeated download does not duplicate them. The id used is the karaokeId argument
                // taken from p3, not the one in each ServerSection.
                db.SongSectionDeleteByKaraokeId(karaokeId);
                foreach (ServerSection s in r.Sections)
                {
                    db.SongSectionCreate(new SongSection
                    {
                        KaraokeID = karaokeId,
                        SectionIndex = s.SectionIndex,
                        StartTime = s.StartTime,
                        Duration = s.Duration,
                        Lyrics = s.Lyrics,
                        Streams = s.Streams
                    });
                }
                // The song is marked downloaded only after all of its sections are written.
                db.SongSetDownloaded(karaokeId, true);
            }
            // Progress is set to 1 only after the database writes, so a full bar means the
            // sections are stored.
            RequestHelper.ResponseProgress = 1;
            AnswerActiveScreen(RequestType.DownloadSongStreams, ConstantData.ACTION_RESULT_OK, r.Sections.Count, string.Empty);
        }

        /// <summary>Checks the downloaded songs: a song whose sections are missing is no longer counted downloaded.</summary>
        public void SendScanMediaDataRequest()
        {
            RunInBackground("SendScanMediaDataRequest", () =>
            {
                using (SongDatabase db = new SongDatabase())
                {
                    // Each song returned by this query whose section count is 0 is marked not
                    // downloaded. No screen is answered, and with onError null any failure is only
                    // logged.
                    foreach (Song s in db.SongGetAllInPage(1, 0, true, false))
                    {
                        if (db.SongSectionGetCount(s.KaraokeID) == 0) db.SongSetDownloaded(s.KaraokeID, false);
                    }
                }
            }, null);
        }
        #endregion

        #region account
        /// <summary>Registers StaticConfig.LogonID / LogonPassword / CurUserFullName; answers ScreenRegister.OnRegisterResponse(result, msg).</summary>
        public void SendRegisterRequest()
        {
            // The request is built on the calling thread, so StaticConfig is read at call time and
            // later changes do not affect it. Because LogonID and Password are set here, Post
            // substitutes them only if LogonID is empty or Password is null.
            ServerRequest req = new ServerRequest
            {
                Type = RequestType.Register.ToString(),
                LogonID = StaticConfig.LogonID,
                Password = StaticConfig.LogonPassword,
                Text1 = StaticConfig.CurUserFullName
            };
            RunInBackground("SendRegisterRequest", () =>
            {
                ServerResponse r = Post(req);
                AnswerRegister(IsOk(r) ? ConstantData.ACTION_RESULT_OK : ConstantData.ACTION_RESULT_NO, MessageOf(r));
            }, ex => AnswerRegister(ConstantData.ACTION_RESULT_NO, ex.Message));
        }

        private static void AnswerRegister(string result, string msg)
        {
            Loom.QueueOnMainThread(() =>
            {
                // This answers the register screen even when another screen is active. It does
                // nothing if Controls is not built or the entry is not a ScreenRegister.
                ScreenRegister screen = ScreenBase.Controls == null ? null : ScreenBase.Controls[ScreenPage.Register] as ScreenRegister;
                if (screen != null) screen.OnRegisterResponse(result, msg);
            });
        }

        /// <summary>Logs on with StaticConfig.LogonID / LogonPassword; answers ScreenBase.OnLogonResponse(result, msg) on the active screen.
        /// On success the server's full name is kept; on failure the guest is back after the answer.</summary>
        public void SendLogonRequest(TelneNex.LogonType type)
        {
            ServerRequest req = new ServerRequest
            {
                Type = RequestType.Logon.ToString(),
                LogonID = StaticConfig.LogonID,
                Password = StaticConfig.LogonPassword,
                Int1 = (int)type
            };
            RunInBackground("SendLogonRequest", () =>
            {
                ServerResponse r = Post(req);
                AnswerLogon(IsOk(r), r == null ? null : r.FullName, MessageOf(r));
            }, ex => AnswerLogon(false, null, ex.Message));
        }

        private static void AnswerLogon(bool ok, string fullName, string msg)
        {
            Loom.QueueOnMainThread(() =>
            {
                // On success the full name is stored before the callback so the screen can read
                // it. On failure the callback runs first and the guest credentials are restored
                // afterwards, so the screen still sees the attempted logon during its callback.
                if (ok && fullName != null) StaticConfig.CurUserFullName = fullName;
                if (ScreenBase.Controls != null && ScreenBase.Controls.ContainsKey(ScreenBase.ActiveScreen))
                    ScreenBase.ActiveScreenInstance.OnLogonResponse(ok ? ConstantData.ACTION_RESULT_OK : ConstantData.ACTION_RESULT_NO, msg);
                if (!ok)
                {
                    StaticConfig.LogonID = StaticConfig.PlayUserLogonID;
                    StaticConfig.LogonPassword = StaticConfig.PlayUserLogonPassword;
                    StaticConfig.CurUserFullName = string.Empty;
                }
            });
        }

        /// <summary>Uploads a recording's file with its intro (progress in RequestHelper.RequestProgress);
        /// answers ScreenProgress.Instance.OnPostAudioResponse(result, uploaded id) and marks the recording uploaded.</summary>
        public void SendPostAudioRequest(int songId, string audioFilePath, int karaokeId, string intro)
        {
            // Progress is reset on the calling thread before the background work starts, so a bar
            // polled right away shows 0.
            RequestHelper.RequestProgress = 0;
            RunInBackground("SendPostAudioRequest", () =>
            {
                // A missing file answers "NO" without contacting the server.
                if (!File.Exists(audioFilePath))
                {
                    AnswerPostAudio(ConstantData.ACTION_RESULT_NO, 0);
                    return;
                }
                // The whole file is read into memory and sent inside the JSON as base64.
                ServerRequest req = new ServerRequest
                {
                    Type = RequestType.PostAudio.ToString(),
                    Int1 = songId,
                    Int2 = karaokeId,
                    Text1 = intro,
                    FileName = Path.GetFileName(audioFilePath),
                    FileData = File.ReadAllBytes(audioFilePath)
                };
                ServerResponse r = Post(req, true, false);
                // Success needs both "OK" and a positive Code. That Code is taken as the server's
                // upload id, stored against karaokeId and passed to the screen.
                if (IsOk(r) && r.Code > 0)
                {
                    using (SongDatabase db = new SongDatabase())
                    {
                        db.KaraokeSetUploaded(karaokeId, r.Code);
                    }
                    // This lifts progress from ProgressContent's 0.99 cap to 1 only after the
                    // database records the upload.
                    RequestHelper.RequestProgress = 1;
                    AnswerPostAudio(ConstantData.ACTION_RESULT_OK, r.Code);
                }
                else
                {
                    AnswerPostAudio(ConstantData.ACTION_RESULT_NO, 0);
                }
            }, ex => AnswerPostAudio(ConstantData.ACTION_RESULT_NO, 0));
        }

        private static void AnswerPostAudio(string result, int code)
        {
            Loom.QueueOnMainThread(() => ScreenProgress.Instance.OnPostAudioResponse(result, code));
        }

        /// <summary>Reports a share (WeChat group or friend) to the server.</summary>
        public void SendAddWeiboRequest(WeiboType type, string description)
        {
            // This is fire and forget: no screen is answered, and the result or any failure is
            // only logged.
            ServerRequest req = new ServerRequest { Type = RequestType.AddWeibo.ToString(), Int1 = (int)type, Text1 = description };
            RunInBackground("SendAddWeiboRequest", () =>
            {
                ServerResponse r = Post(req);
                LogUtil.D(TAG, "SendAddWeiboRequest() answered {0} {1}.", r == null ? null : r.Result, MessageOf(r));
            }, null);
        }

        /// <summary>Reports a played game (learning mode, score, time) to the server.</summary>
        public void SaveUserLearnRecord(int learningMode, int score, int timeUsed)
        {
            // Like SendAddWeiboRequest, this only logs the answer; no screen waits for it.
            ServerRequest req = new ServerRequest { Type = RequestType.UserLearnRecord.ToString(), Int1 = learningMode, Int2 = score, Int3 = timeUsed };
            RunInBackground("SaveUserLearnRecord", () =>
            {
                ServerResponse r = Post(req);
                LogUtil.D(TAG, "SaveUserLearnRecord() answered {0} {1}.", r == null ? null : r.Result, MessageOf(r));
            }, null);
        }
        #endregion
    }
}
