// Stand-in for the game's server: an HttpListener answering the game's requests from the data in Store.
// Routes: GET /Account/Hello (internet check, "OK"); POST /Api/{RequestType} (ServerRequest -> ServerResponse, JSON);
// GET /ClientBin/{os}/{name}.zip (audio bundle); GET /Songs/Notes/{songId} (full notes page); GET /Share/Song/{karaokeId},
// /Share/Karaoke/{uploadId}, /Share/Score (share pages); GET /Uploads/{file}; GET /Content/thumbnail.png (blank placeholder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using MelbeRel.Mobile.Model;

namespace MelbeRel.Server
{
    public class ServerApp : IDisposable
    {
        public const string DefaultUrl = "http://127.0.0.1:5080";
        public const string OK = "OK";
        public const string NO = "NO";

        private readonly HttpListener listener = new HttpListener();
        private readonly Thread loop;
        private readonly Store store;
        private volatile bool stopping;

        public Store Store { get { return store; } }

        /// <summary>Starts the server on url (e.g. http://127.0.0.1:5080) with its data in dataDir; Dispose stops it.</summary>
        public static ServerApp Start(string url, string dataDir)
        {
            return new ServerApp(url, dataDir);
        }

        private ServerApp(string url, string dataDir)
        {
            store = new Store(dataDir);
            string prefix = url.TrimEnd('/') + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            loop = new Thread(Loop) { IsBackground = true, Name = "MelbeRel server" };
            loop.Start();
        }

        public void Dispose()
        {
            stopping = true;
            try { listener.Stop(); listener.Close(); } catch (Exception) { }
        }

        private void Loop()
        {
            while (!stopping)
            {
                HttpListenerContext ctx;
                try { ctx = listener.GetContext(); }
                catch (Exception) { if (stopping) return; continue; }
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                Console.WriteLine("[server] {0} {1}", ctx.Request.HttpMethod, path);
                if (path.Equals("/Account/Hello", StringComparison.OrdinalIgnoreCase))
                    Reply(ctx, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(OK));
                else if (path.StartsWith(ServerMessage.ApiPath, StringComparison.OrdinalIgnoreCase) && ctx.Request.HttpMethod == "POST")
                    HandleApi(ctx, path.Substring(ServerMessage.ApiPath.Length));
                else if (path.StartsWith("/ClientBin/", StringComparison.OrdinalIgnoreCase) && path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase))
                    Reply(ctx, 200, "application/zip", Audio.MakeBundle(store, Path.GetFileNameWithoutExtension(path)));
                else if (path.StartsWith("/Songs/Notes/", StringComparison.OrdinalIgnoreCase))
                    NotesPage(ctx, path.Substring("/Songs/Notes/".Length));
                else if (path.StartsWith("/Share/", StringComparison.OrdinalIgnoreCase))
                    SharePage(ctx, path.Substring("/Share/".Length));
                else if (path.StartsWith("/Uploads/", StringComparison.OrdinalIgnoreCase))
                    UploadFile(ctx, Path.GetFileName(path));
                else if (path.Equals("/Content/thumbnail.png", StringComparison.OrdinalIgnoreCase))
                    Reply(ctx, 200, "image/png", BlankPng);
                else
                    Reply(ctx, 404, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes("Not found: " + path));
            }
            catch (Exception ex)
            {
                Console.WriteLine("[server] error: " + ex);
                try { Reply(ctx, 500, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(ex.Message)); } catch (Exception) { }
            }
        }

        private static void Reply(HttpListenerContext ctx, int status, string type, byte[] body)
        {
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = body.Length;
            ctx.Response.OutputStream.Write(body, 0, body.Length);
            ctx.Response.OutputStream.Close();
        }

        private static void ReplyHtml(HttpListenerContext ctx, int status, string title, string body)
        {
            string html = "<!DOCTYPE html><html><head><meta charset=\"utf-8\"><title>" + WebUtility.HtmlEncode(title) + "</title></head><body><h1>"
                + WebUtility.HtmlEncode(title) + "</h1>" + body + "</body></html>";
            Reply(ctx, status, "text/html; charset=utf-8", Encoding.UTF8.GetBytes(html));
        }

        // A 1x1 transparent PNG: the placeholder for missing art.
        private static readonly byte[] BlankPng = Convert.FromBase64String(
            "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNkYPhfDwAChwGA60e6kgAAAABJRU5ErkJggg==");

        #region API
        private void HandleApi(HttpListenerContext ctx, string type)
        {
            string text;
            using (StreamReader r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) text = r.ReadToEnd();
            ServerRequest req = ServerMessage.FromJson<ServerRequest>(text) ?? new ServerRequest();
            if (string.IsNullOrEmpty(req.Type)) req.Type = type;
            ServerResponse resp;
            lock (store.Gate)
            {
                resp = Answer(req);
            }
            Reply(ctx, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(ServerMessage.ToJson(resp)));
        }

        private static ServerResponse Ok(int code = 0, string msg = "")
        {
            return new ServerResponse { Result = OK, Code = code, Msg = msg };
        }

        private static ServerResponse No(string msg)
        {
            return new ServerResponse { Result = NO, Msg = msg };
        }

        /// <summary>The answer to one request, computed from the stored data (called under the store's lock).</summary>
        public ServerResponse Answer(ServerRequest req)
        {
            switch (req.Type)
            {
                case "Songs": return SongsPage(req.Int3, req.PageSize);
                case "Songs_Relative":
                case "SearchSong":
                case "SingerSearch": return Search(req.Text1);
                case "SongRequest": return AddEntry(req, store.SongRequests, "songrequests.json", "Song name required.");
                case "ContactCustomerService": return AddEntry(req, store.Messages, "messages.json", "Message required.");
                case "ChangePassword": return ChangePassword(req);
                case "DownloadSongStreamsProgressInfo": return SongInfo(req.Int2);
                case "DownloadSongStreams": return SongStreams(req.Int3);
                case "ShowAndShareDelete": return DeleteUpload(req);
                case "Register": return Register(req);
                case "Logon": return Logon(req);
                case "PostAudio": return PostAudio(req);
                case "AddWeibo": return AddEntry(req, store.Shares, "shares.json", "Share text required.");
                case "UserLearnRecord": return AddEntry(req, store.LearnRecords, "learnrecords.json", null);
                default: return No("Unknown request: " + req.Type);
            }
        }

        private ServerResponse SongsPage(int pageNo, int pageSize)
        {
            List<ServerSong> all = store.Songs.Select(s => s.Info).OrderBy(s => s.SortIndex).ThenBy(s => s.KaraokeID).ToList();
            if (pageNo < 1) pageNo = 1;
            List<ServerSong> page = pageSize <= 0 ? all : all.Skip((pageNo - 1) * pageSize).Take(pageSize).ToList();
            ServerResponse r = Ok(page.Count);
            r.Total = all.Count;
            r.Songs = page;
            return r;
        }

        private ServerResponse Search(string keyword)
        {
            string k = (keyword ?? string.Empty).Trim();
            if (k.Length == 0) return No("Keyword required.");
            Func<string, bool> has = s => !string.IsNullOrEmpty(s) && s.IndexOf(k, StringComparison.OrdinalIgnoreCase) >= 0;
            List<ServerSong> found = store.Songs.Select(s => s.Info)
                .Where(s => has(s.Name) || has(s.NameEn) || has(s.SingerName) || has(s.SingerNameEn) || has(s.DisplayUserName))
                .OrderBy(s => s.SortIndex).ToList();
            ServerResponse r = Ok(found.Count);
            r.Total = found.Count;
            r.Songs = found;
            return r;
        }

        private ServerResponse AddEntry(ServerRequest req, List<Entry> list, string file, string textRequired)
        {
            if (textRequired != null && string.IsNullOrWhiteSpace(req.Text1)) return No(textRequired);
            Entry e = new Entry
            {
                Id = Store.NextId(list), User = UserName(req), DeviceId = req.DeviceId, Int1 = req.Int1, Int2 = req.Int2, Int3 = req.Int3,
                Text1 = req.Text1, Text2 = req.Text2, Time = DateTime.UtcNow
            };
            list.Add(e);
            store.Save(file, list);
            return Ok(e.Id);
        }

        /// <summary>The logged-on user's name, or "guest" when the name and password match no user.</summary>
        private string UserName(ServerRequest req)
        {
            UserRecord u = store.Authenticate(req.LogonID, req.Password);
            return u == null ? "guest" : u.LogonID;
        }

        private ServerResponse ChangePassword(ServerRequest req)
        {
            UserRecord u = store.Authenticate(req.LogonID, req.Password);
            if (u == null) return No("Log on first: the name or the old password is wrong.");
            if (string.IsNullOrEmpty(req.Text1) || req.Text1.Length < 6) return No("The new password needs 6 characters at least.");
            if (req.Text1 != req.Text2) return No("The new passwords do not match.");
            u.PasswordHash = Store.Hash(req.Text1);
            store.Save("users.json", store.Users);
            return Ok();
        }

        private ServerResponse SongInfo(int karaokeId)
        {
            SongRecord s = store.FindSong(karaokeId);
            if (s == null) return No("No song " + karaokeId + ".");
            ServerResponse r = Ok(s.Sections.Count);
            r.Songs = new List<ServerSong> { s.Info };
            return r;
        }

        private ServerResponse SongStreams(int karaokeId)
        {
            SongRecord s = store.FindSong(karaokeId);
            if (s == null) return No("No song " + karaokeId + ".");
            ServerResponse r = Ok(s.Sections.Count);
            r.Sections = s.Sections.OrderBy(x => x.SectionIndex).ToList();
            return r;
        }

        private ServerResponse Register(ServerRequest req)
        {
            string name = (req.LogonID ?? string.Empty).Trim();
            if (name.Length == 0) return No("A name is required.");
            if (name.Equals("guest", StringComparison.OrdinalIgnoreCase) || store.FindUser(name) != null)
                return No("The name " + name + " is taken.");
            if (string.IsNullOrEmpty(req.Password) || req.Password.Length < 6) return No("The password needs 6 characters at least.");
            store.Users.Add(new UserRecord { LogonID = name, PasswordHash = Store.Hash(req.Password), FullName = req.Text1 ?? name, Registered = DateTime.UtcNow });
            store.Save("users.json", store.Users);
            return Ok(store.Users.Count);
        }

        private ServerResponse Logon(ServerRequest req)
        {
            UserRecord u = store.Authenticate(req.LogonID, req.Password);
            if (u == null) return No("Wrong name or password.");
            ServerResponse r = Ok();
            r.FullName = string.IsNullOrEmpty(u.FullName) ? u.LogonID : u.FullName;
            return r;
        }

        private ServerResponse PostAudio(ServerRequest req)
        {
            UserRecord u = store.Authenticate(req.LogonID, req.Password);
            if (u == null) return No("Log on first.");
            if (req.FileData == null || req.FileData.Length == 0) return No("No recording was sent.");
            int id = Store.NextId(store.Uploads);
            string file = id + "_" + Path.GetFileName(string.IsNullOrEmpty(req.FileName) ? "recording.mp3" : req.FileName);
            File.WriteAllBytes(Path.Combine(store.UploadDir, file), req.FileData);
            store.Uploads.Add(new Entry
            {
                Id = id, User = u.LogonID, DeviceId = req.DeviceId, Int1 = req.Int1, Int2 = req.Int2, Text1 = req.Text1,
                File = file, FileSize = req.FileData.Length, Time = DateTime.UtcNow
            });
            store.Save("uploads.json", store.Uploads);
            return Ok(id);
        }

        private ServerResponse DeleteUpload(ServerRequest req)
        {
            UserRecord u = store.Authenticate(req.LogonID, req.Password);
            Entry e = store.Uploads.FirstOrDefault(x => x.Id == req.Int2);
            if (e == null) return No("No upload " + req.Int2 + ".");
            if (u == null || !string.Equals(e.User, u.LogonID, StringComparison.OrdinalIgnoreCase)) return No("Only its owner may delete an upload.");
            store.Uploads.Remove(e);
            store.Save("uploads.json", store.Uploads);
            string path = Path.Combine(store.UploadDir, e.File ?? string.Empty);
            if (File.Exists(path)) File.Delete(path);
            return Ok(e.Id);
        }
        #endregion

        #region pages
        private void NotesPage(HttpListenerContext ctx, string songIdText)
        {
            int songId;
            SongRecord s;
            lock (store.Gate) s = int.TryParse(songIdText, out songId) ? store.Songs.FirstOrDefault(x => x.Info.SongID == songId) : null;
            if (s == null)
            {
                ReplyHtml(ctx, 404, "Notes", "<p>No song " + WebUtility.HtmlEncode(songIdText) + ".</p>");
                return;
            }
            StringBuilder sb = new StringBuilder();
            sb.Append("<p>").Append(WebUtility.HtmlEncode(s.Info.NameEn ?? string.Empty)).Append(" — key ").Append(s.Info.SongKey).Append("</p><table>");
            foreach (ServerSection sec in s.Sections.OrderBy(x => x.SectionIndex))
            {
                string notes = string.Join(" ", (sec.Streams ?? string.Empty).Split(';', StringSplitOptions.RemoveEmptyEntries).Select(k => k.Split(',')[2]));
                sb.Append("<tr><td>").Append(WebUtility.HtmlEncode(notes)).Append("</td><td>").Append(WebUtility.HtmlEncode(sec.Lyrics ?? string.Empty)).Append("</td></tr>");
            }
            sb.Append("</table>");
            ReplyHtml(ctx, 200, s.Info.Name, sb.ToString());
        }

        private void SharePage(HttpListenerContext ctx, string rest)
        {
            string[] parts = rest.Split('/');
            int id = 0;
            if (parts.Length > 1) int.TryParse(parts[1], out id);
            lock (store.Gate)
            {
                if (parts[0] == "Song")
                {
                    SongRecord s = store.FindSong(id);
                    if (s == null) { ReplyHtml(ctx, 404, "Share", "<p>No song " + id + ".</p>"); return; }
                    ReplyHtml(ctx, 200, s.Info.Name, "<p>" + WebUtility.HtmlEncode(s.Info.NameEn ?? string.Empty) + "</p>");
                    return;
                }
                if (parts[0] == "Karaoke")
                {
                    Entry e = store.Uploads.FirstOrDefault(x => x.Id == id);
                    if (e == null) { ReplyHtml(ctx, 404, "Share", "<p>No recording " + id + ".</p>"); return; }
                    ReplyHtml(ctx, 200, "Recording " + id, "<p>" + WebUtility.HtmlEncode(e.User + ": " + e.Text1) + "</p><audio src=\"/Uploads/"
                        + WebUtility.HtmlEncode(e.File) + "\" controls></audio>");
                    return;
                }
                if (parts[0] == "Score")
                {
                    ReplyHtml(ctx, 200, "MelbeRel", "<p>" + store.Shares.Count + " shares.</p>");
                    return;
                }
            }
            ReplyHtml(ctx, 404, "Share", "<p>Not found.</p>");
        }

        private void UploadFile(HttpListenerContext ctx, string file)
        {
            string path = Path.Combine(store.UploadDir, file);
            if (!File.Exists(path)) { Reply(ctx, 404, "text/plain", Encoding.UTF8.GetBytes("Not found")); return; }
            Reply(ctx, 200, file.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase) ? "audio/mpeg" : "application/octet-stream", File.ReadAllBytes(path));
        }
        #endregion
    }
}
