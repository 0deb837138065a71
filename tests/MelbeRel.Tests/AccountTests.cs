// Logon, register, member center, change password, contact service, upload, share through the
// Player with the server stand-in; the internet check and the WeChat component through the game's own calls;
// then the rules they rest on (each form check, refused logon, refused register, refused password change).
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Enums;
using MelbeRel.Mobile.Model;
using MelbeRel.Server;
using Melberel.Mobile.Util;
using PowerUI;
using UnityEngine;
using Xunit;

using static MelbeRel.Tests.Game;

namespace MelbeRel.Tests
{
    /// <summary>
    /// Each test drives the game through a PlayerHost with text commands (click, type, wait, back)
    /// and checks the screen text it returns, the game's static state and the in-process server's
    /// Store; StartAtRoot, Until, V, Printed and Start come from Game through the using static
    /// import.
    /// </summary>
    public class AccountTests
    {
        /// <summary>
        /// Builds the expected required-field message from the localized template and the field's
        /// localized name, so Required("CSRMsg") is string.Format(V("FieldRequiredTemplate"),
        /// V("CSRMsg")) and follows whatever text V gives.
        /// </summary>
        static string Required(string field) { return string.Format(V("FieldRequiredTemplate"), V(field)); }
        /// <summary>
        /// "ac" plus the first 8 hex digits of a new GUID: 10 letters and digits, new in each call
        /// so the shared server store is unlikely to hold it already; callers take Substring(2, 4),
        /// the four digits after "ac", for nicks such as Nick3f9a.
        /// </summary>
        static string NewName() { return "ac" + Guid.NewGuid().ToString("N").Substring(0, 8); }

        /// <summary>
        /// Both helpers give back what Until returns once the alert dialog's or the named screen's
        /// marker is in the text, so callers read the screen at that point.
        /// </summary>
        static string Dialog(PlayerHost p) { return Until(p, s => s.Contains("== dialog AlertDlg ==")); }
        static string OnScreen(PlayerHost p, string id) { return Until(p, s => s.Contains("== screen " + id + " ==")); }

        /// <summary>Taps a field (clearing its hint) and types into it.</summary>
        static string Fill(PlayerHost p, params string[] idText)
        {
            // Steps over id, text pairs: each field is clicked, then typed into; an odd count
            // makes idText[i + 1] run past the array and throw IndexOutOfRangeException. The
            // screen is read once after all pairs.
            for (int i = 0; i < idText.Length; i += 2) p.Run("click #" + idText[i], "type #" + idText[i] + " " + idText[i + 1]);
            return p.Screen();
        }

        /// <summary>Fills the register form and submits it (the form's own checks answer at once).</summary>
        static string Register(PlayerHost p, string name, string password, string nick)
        {
            // Hides any toast from an earlier submit, so in the loops over form cases one case's
            // message is not still shown when the next case's text is checked.
            ToolbarRoot.Instance.ToastMessageHide();
            Fill(p, "RegisterName", name, "RegisterPassword", password, "RegisterNickName", nick);
            // Returns straight after the submit with no wait; a server answer (registered, or a
            // taken name) is awaited by the caller through OnScreen or Dialog.
            return p.Run("click #RegisterSubmit");
        }

        static string LogOn(PlayerHost p, string name, string password)
        {
            Fill(p, "LogonName", name, "LogonPassword", password);
            p.Run("click #LogonSubmit");
            // Waits for either end of a logon: the Logon screen gone (accepted) or the alert
            // dialog up (refused).
            return Until(p, s => !s.Contains("== screen Logon ==") || s.Contains("== dialog AlertDlg =="));
        }

        /// <summary>A new start with a user registered through root → member center → logon → register.</summary>
        static PlayerHost Registered(string name, string password = "secret1", string data = null)
        {
            PlayerHost p = StartAtRoot(data);
            p.Run("click #ToMemberCenter", "wait 0.3", "click #ToRegister", "wait 0.3");
            // The nick is "Nick" plus the four characters after "ac", e.g. ac3f9a12cd gives
            // Nick3f9a, which later tests look for on the member center.
            Register(p, name, password, "Nick" + name.Substring(2, 4));
            // Returns only once the member center shows, that is after the server accepted the
            // registration and the user is logged on.
            OnScreen(p, "MemberCenter");
            return p;
        }

        /// <summary>A recording kept the game's way: the microphone records, SaveKaraokeToDB keeps it (Show, song 1001).</summary>
        static Karaoke Record(PlayerHost p)
        {
            UniversalMicrophone mic = SystemManager.MicrophoneInstance;
            mic.StartRecording();
            p.Wait(1.2);
            mic.StopRecording();
            ToolbarRoot.Instance.MainActivityLogic.SaveKaraokeToDB(KaraokeType.Show, new Song { KaraokeID = 1001, SongID = 101, Name = "小星星" }, 1);
            Karaoke k = null;
            // The row is looked for every 0.1 s, up to 100 times (about 10 s), so a save that
            // completes after SaveKaraokeToDB returns is still found; past that Assert.NotNull
            // fails.
            for (int i = 0; i < 100 && k == null; i++)
            {
                p.Wait(0.1);
                using (SongDatabase db = new SongDatabase()) k = db.KaraokeGetByKaraokeId(1);   // the first one of a new data folder
            }
            Assert.NotNull(k);
            p.Wait(0.5);
            return k;
        }

        /// <summary>Downloaded songs (upload mode) → the recording → intro → upload progress → done → member center.</summary>
        static string Upload(PlayerHost p, Karaoke k, string intro)
        {
            // The recording's row is picked by its ID, then the intro is typed on the
            // SingleTextarea screen.
            p.Run("click rowid=" + k.ID, "wait 0.3");
            Fill(p, "SingleTextareaMsg", intro);
            // Read only 0.05 s after submitting, so the Progress screen with V("Uploading") is
            // caught before the upload ends and the success dialog replaces it.
            string s = p.Run("click #SingleTextareaSubmit", "wait 0.05");
            Assert.Contains("== screen Progress ==", s);
            Assert.Contains(V("Uploading"), s);
            s = Dialog(p);
            Assert.Contains(V("UploadOKHint"), s);
            // The success dialog's first button leads back to the member center, whose text is
            // returned.
            p.Run("click #AlertDlgButton0");
            return OnScreen(p, "MemberCenter");
        }

        static Entry Stored(Func<Store, Entry> find)
        {
            // Reads the server's store under its Gate lock, so the lookup does not run while
            // something else holding Gate changes the store; a finder built on FirstOrDefault
            // gives null when nothing matches.
            lock (Game.Server.Store.Gate) return find(Game.Server.Store);
        }


        [Fact]
        public void Logon_GuestReachesLogon_ServerKeepsTheUserAcrossARestart()
        {
            string name = NewName();
            Registered(name);
            // the server restarts on its data; the user logs on from another phone
            string url = "http://127.0.0.1:" + FreePort(), old = Environment.GetEnvironmentVariable("MELBEREL_SERVER");
            // A second ServerApp on a free port over the same store folder; with the game pointed
            // at it through MELBEREL_SERVER, the logon below depends on that server finding the
            // user in the data the first one wrote. old holds the previous value, put back in
            // finally.
            using (ServerApp restarted = ServerApp.Start(url, Game.Server.Store.Dir))
            {
                Environment.SetEnvironmentVariable("MELBEREL_SERVER", url);
                try
                {
                    PlayerHost p = StartAtRoot();
                    // The new start is a guest, so the member center button leads to the Logon
                    // screen first.
                    Assert.True(StaticConfig.IsPlayingUser);
                    string s = p.Run("click #ToMemberCenter", "wait 0.3");
                    Assert.Contains("== screen Logon ==", s);
                    // secret2 is not the registered password: the refusal shows in the dialog
                    // while the Logon screen stays.
                    s = LogOn(p, name, "secret2");
                    Assert.Contains("Wrong name or password.", s);
                    Assert.Contains("== screen Logon ==", s);
                    // The name typed earlier stays in its field, so only the password is typed
                    // again before submitting.
                    p.Run("click #AlertDlgButton0", "type #LogonPassword secret1", "click #LogonSubmit");
                    s = OnScreen(p, "MemberCenter");
                    Assert.Contains("Nick" + name.Substring(2, 4), s);
                    Assert.Equal(name, StaticConfig.LogonID);
                }
                finally { Environment.SetEnvironmentVariable("MELBEREL_SERVER", old); }
            }
        }

        [Fact]
        public void Register_ChecksTheFormThenRegistersAndLogsOn()
        {
            string name = NewName();
            PlayerHost p = StartAtRoot();
            p.Run("click #ToMemberCenter", "wait 0.3", "click #ToRegister", "wait 0.3");
            string s = Register(p, name, "abc", "Nick1");
            Assert.Contains(ValidationHelper.Password.ValidationMessage, s);     // a short password
            Assert.Contains("== screen Register ==", s);
            // Only the password is retyped; the name and nick from the refused submit are kept and
            // the form now goes to the server.
            p.Run("type #RegisterPassword abcdef", "click #RegisterSubmit");
            s = OnScreen(p, "MemberCenter");
            Assert.Contains("Nick1", s);
            // IsPlayingUser is false: registering also logs the new user on.
            Assert.False(StaticConfig.IsPlayingUser);
            UserRecord u;
            // Checked on the server's side too: the nick is kept as the user's FullName.
            lock (Game.Server.Store.Gate) u = Game.Server.Store.FindUser(name);
            Assert.Equal("Nick1", u.FullName);
        }

        [Fact]
        public void MemberCenter_LoggedOnUserGoesStraightThereAfterARestartAndItLeadsOn()
        {
            // Both starts share one data folder, so the second start keeps the logon from the
            // first and ToMemberCenter goes straight to the member center instead of Logon.
            string name = NewName(), data = Game.NewDataDir();
            Registered(name, "secret1", data);
            PlayerHost p = StartAtRoot(data);
            string s = p.Run("click #ToMemberCenter", "wait 0.3");
            Assert.Contains("== screen MemberCenter ==", s);
            Assert.Contains("Nick" + name.Substring(2, 4), s);
            // Each entry of the member center is opened and left with back, 0.4 s allowed for the
            // return; ToShareShows lands on the DownloadedSongs list.
            Assert.Contains("== screen ChangePassword ==", p.Run("click #ToChangePassword", "wait 0.3"));
            Assert.Contains("== screen MemberCenter ==", p.Run("back", "wait 0.4"));
            Assert.Contains(V("ContactCSR"), p.Run("click #ToContactCSR", "wait 0.3"));
            Assert.Contains("== screen MemberCenter ==", p.Run("back", "wait 0.4"));
            Assert.Contains("== screen DownloadedSongs ==", p.Run("click #ToShareShows", "wait 0.3"));
        }

        [Fact]
        public void ChangePassword_ServerChangesItAndOnlyTheNewOneLogsOn()
        {
            string name = NewName();
            PlayerHost p = Registered(name);
            p.Run("click #ToChangePassword", "wait 0.3");
            // The confirmation differs from the new password, which the form refuses with
            // NewPasswordNotMatched.
            Fill(p, "ChangePasswordOld", "secret1", "ChangePasswordNew", "secret9", "ChangePasswordConfirm", "secret8");
            Assert.Contains(V("NewPasswordNotMatched"), p.Run("click #ChangePasswordSubmit"));
            // Only the confirmation is retyped to match secret9; the old and new fields keep their
            // text.
            p.Run("type #ChangePasswordConfirm secret9", "click #ChangePasswordSubmit");
            Assert.Contains(V("ActionDone"), Dialog(p));
            p.Run("click #AlertDlgButton0");
            OnScreen(p, "MemberCenter");
            // The phone keeps the new password locally as well.
            Assert.Equal("secret9", StaticConfig.LogonPassword);

            // A new start, from which the old password is refused and only secret9 logs on, so the
            // change reached the server and not only this phone.
            p = StartAtRoot();
            p.Run("click #ToMemberCenter", "wait 0.3");
            Assert.Contains("Wrong name or password.", LogOn(p, name, "secret1"));
            p.Run("click #AlertDlgButton0", "type #LogonPassword secret9", "click #LogonSubmit");
            OnScreen(p, "MemberCenter");
        }

        [Fact]
        public void ContactService_MessageReachesTheServer()
        {
            string name = NewName();
            PlayerHost p = Registered(name);
            p.Run("click #ToContactCSR", "wait 0.3");
            // An empty message is refused by the form, which stays on SingleTextarea.
            Assert.Contains(Required("CSRMsg"), p.Run("click #SingleTextareaSubmit"));
            Assert.Contains("== screen SingleTextarea ==", p.Screen());
            Fill(p, "SingleTextareaMsg", "Please add more songs");
            p.Run("click #SingleTextareaSubmit");
            Assert.Contains(V("ActionDone"), Dialog(p));
            p.Run("click #AlertDlgButton0");
            OnScreen(p, "MemberCenter");
            // The server's Messages hold an entry from this user with the text sent.
            Assert.NotNull(Stored(st => st.Messages.FirstOrDefault(e => e.User == name && e.Text1 == "Please add more songs")));
        }

        [Fact]
        public void Upload_GuestLogsOnPicksARecordingWritesAnIntro_ServerStoresIt()
        {
            string name = NewName();
            PlayerHost p = StartAtRoot();
            // The recording is made as a guest, before any account exists.
            Karaoke k = Record(p);
            // Upload needs a logon, so a guest is sent to Logon first.
            string s = p.Run("click #ToSettings", "wait 0.3", "click #ToUpload", "wait 0.3");
            Assert.Contains("== screen Logon ==", s);
            p.Run("click #ToRegister", "wait 0.3");
            Register(p, name, "secret1", "Singer1");
            // After registering, the upload flow goes on to DownloadedSongs rather than the member
            // center, and lists the recording by its row ID.
            s = OnScreen(p, "DownloadedSongs");
            Assert.Contains("rowid=" + k.ID, s);
            // Submitting the intro screen with nothing typed is refused with the Intro field's
            // required message.
            s = p.Run("click rowid=" + k.ID, "wait 0.3", "click #SingleTextareaSubmit");
            Assert.Contains(Required("Intro"), s);                               // no intro yet
            p.Run("back", "wait 0.4");
            p.Run("back", "wait 0.4");                                           // the list returns to the member center, never opened
            Assert.Contains("Singer1", OnScreen(p, "MemberCenter"));
            // Leaves the member center, then opens Upload again; now logged on, it goes straight
            // to DownloadedSongs.
            p.Run("back", "wait 0.4");
            s = p.Run("click #ToSettings", "wait 0.3", "click #ToUpload", "wait 0.5");
            Assert.Contains("== screen DownloadedSongs ==", s);
            Upload(p, k, "My first show");

            Entry e = Stored(st => st.Uploads.FirstOrDefault(x => x.User == name));
            Assert.Equal("My first show", e.Text1);
            // The server's stored file equals, byte for byte, the recording's audio in the game's
            // local file folder.
            Assert.Equal(File.ReadAllBytes(Path.Combine(UnitySystemUtil.LocalFileDir, k.AudioPath)),
                File.ReadAllBytes(Path.Combine(Game.Server.Store.UploadDir, e.File)));
            // The local Karaoke row records the server's upload Id as UploadedKaraokeID, linking
            // the two.
            using (SongDatabase db = new SongDatabase())
                Assert.Equal(e.Id, db.KaraokeGetByKaraokeId(k.ID).UploadedKaraokeID);
        }

        [Fact]
        public void Share_AnUploadedShowGoesToWeChatAndIsReportedToTheServer()
        {
            string name = NewName();
            PlayerHost p = Registered(name);
            // Leaves the member center before recording, so Settings and Upload are reached as in
            // the Upload test.
            p.Run("back", "wait 0.4");
            Karaoke k = Record(p);
            p.Run("click #ToSettings", "wait 0.3", "click #ToUpload", "wait 0.5");
            Upload(p, k, "Share me");
            // The server's Id for this upload, which the shared link must carry.
            int uploadId = Stored(st => st.Uploads.First(x => x.User == name)).Id;

            // Picking the uploaded recording in the share list opens a dialog titled with its song
            // name.
            string s = p.Run("click #ToShareShows", "wait 0.3", "click rowid=" + k.ID, "wait 0.1");
            Assert.Contains(string.Format(V("ShareShowTitle"), k.SongName), s);
            string printed = Printed(() => p.Run("click #AlertDlgButton0", "wait 0.3"));
            // The shared link is the server's page for the upload, e.g. .../Share/Karaoke/7 for
            // upload Id 7, and fetching it returns a page holding the intro.
            string url = Environment.GetEnvironmentVariable("MELBEREL_SERVER") + "/Share/Karaoke/" + uploadId;
            Assert.Contains("UniWebView share: to=timeline", printed);
            Assert.Contains("url=" + url, printed);
            Assert.Contains("Share me", new HttpClient().GetStringAsync(url).Result);     // the page shared
            OnScreen(p, "MemberCenter");
            Entry e = null;
            // The share report reaches the server later, so the store is searched every 0.1 s, up
            // to 50 times (about 5 s); if none arrives, e stays null and the next line throws
            // NullReferenceException.
            for (int i = 0; i < 50 && e == null; i++) { p.Wait(0.1); e = Stored(st => st.Shares.FirstOrDefault(x => x.User == name)); }
            // The server keeps the share kind in Int1 and the description, formatted with the song
            // name, in Text1.
            Assert.Equal((int)WeiboType.ShareToWeChatGroup, e.Int1);
            Assert.Equal(string.Format(V("ShareShowToWechatDescription"), k.SongName), e.Text1);
        }

        [Fact]
        public void InternetCheck_AsksTheServersHelloAndRecordsTheNetwork()
        {
            PlayerHost p = Game.Start();
            // Cleared first, so a true afterwards shows this check set it.
            UnitySystemUtil.SavedNetworkStatus = false;
            // With realtime at, say, 1.0 s, the wait is 3.5 s; Math.Max makes it 0 once 4.5 s have
            // passed.
            p.Wait(Math.Max(0, 4.5 - Time.realtimeSinceStartup));              // the game skips checks 3 s apart
            SystemManager.Instance.SendTestInternetConnectionRequest();
            // Polls up to 50 times 0.1 s (about 5 s) for the check's answer.
            for (int i = 0; i < 50 && !UnitySystemUtil.SavedNetworkStatus; i++) p.Wait(0.1);
            Assert.True(UnitySystemUtil.SavedNetworkStatus);
            Assert.Equal(Application.internetReachability, UnitySystemUtil.NetworkType);
        }

        /// <summary>The lines the WeChat SDK stand-in (lib__Internal.so) received since last asked.</summary>
        [DllImport("__Internal")] static extern IntPtr wechat_sdk_received();

        [Fact]
        public void WeChat_ComponentRunsThroughTheSdkStandIn()
        {
            PlayerHost p = Game.Start();
            // The previous platform is kept so it can be put back; the finally restores it even
            // when an assertion fails.
            RuntimePlatform was = Application.platform;
            Application.platform = RuntimePlatform.IPhonePlayer;                   // the binding calls the SDK only there
            try
            {
                WeChat wc = WeChat.Instance;
                // The component's GameObject is named after the app, the same name the SDK
                // registration line gives as listener.
                Assert.Equal(V("AppName"), wc.gameObject.name);
                Assert.True(wc.IsWXAppInstalledAndSupported(true));
                wc.ShareTextContent("hello", true);
                // wechat_content.png gets the 4×3 texture; bytes 16 to 19 of a PNG hold its width
                // big-endian, so byte 19 is the low byte, 4 here.
                wc.ShareImageContent(new Texture2D(2, 2), new Texture2D(4, 3), false);
                byte[] content = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "wechat_content.png"));
                Assert.Equal(4, content[19]);                                       // PNG width
                // The thumbnail is fetched from the server's URL, so the test waits 1 s before
                // reading wechat_thumbnail.png, whose width byte 1 matches the server's 1×1 image.
                wc.ShareNewsContent("t", "d", Environment.GetEnvironmentVariable("MELBEREL_SERVER") + "/Content/thumbnail.png", "http://x/", true);
                p.Wait(1);
                byte[] thumb = File.ReadAllBytes(Path.Combine(Application.persistentDataPath, "wechat_thumbnail.png"));
                Assert.Equal(1, thumb[19]);                                         // the server's 1x1 image, downloaded
                // The music and video shares also go out with wechat_thumbnail.png as their
                // thumbnail, as the expected lines show.
                wc.ShareMusicContent("t", "d", new Texture2D(1, 1), "http://x/", "http://x/a.mp3", false);
                wc.ShareVideoContent("t", "d", new Texture2D(1, 1), "http://x/", false);
                Assert.Equal(new[] {
                    "registered app " + WeChat.WeChatAppId + ", listener " + V("AppName"),
                    "share text to timeline: hello",
                    "share image to session: wechat_thumbnail.png | wechat_content.png",
                    "share news to timeline: t | d | wechat_thumbnail.png | http://x/",
                    "share music to session: t | d | wechat_thumbnail.png | http://x/ | http://x/a.mp3",
                    "share video to session: t | d | wechat_thumbnail.png | http://x/" },
                    Marshal.PtrToStringUTF8(wechat_sdk_received()).TrimEnd('\n').Split('\n'));
                // Put back before the last check, so IsWXAppInstalledAndSupported runs off the
                // iPhone; the finally then sets the same value again.
                Application.platform = was;
                Assert.False(wc.IsWXAppInstalledAndSupported());                   // off the iPhone the SDK is not there
            }
            finally { Application.platform = was; }
        }

        // ---- rules ----

        [Fact]
        public void RegisterForm_EachCheck_AndATakenNameIsRefusedWithTheServersMessage()
        {
            // A name registered first, which the form must later refuse as taken.
            string taken = NewName();
            Registered(taken);
            PlayerHost p = StartAtRoot();
            p.Run("click #ToMemberCenter", "wait 0.3", "click #ToRegister", "wait 0.3");
            // An empty submit asks for the name.
            Assert.Contains(Required("LogonName"), p.Run("click #RegisterSubmit"));
            // Each case: name, password, nick and the message expected; a 5-digit password and 3-
            // and 16-character nicks are among the refusals, and each time the form stays on
            // Register.
            var cases = new[] {
                new[] { "ab", "secret1", "Nick1", ValidationHelper.UserName.ValidationMessage },          // name too short
                new[] { "a_b-c!", "secret1", "Nick1", ValidationHelper.UserName.ValidationMessage },      // name not letters/digits
                new[] { "x@y", "secret1", "Nick1", V("InvalidEmail") },
                new[] { "abcd", "12345", "Nick1", ValidationHelper.Password.ValidationMessage },
                new[] { "abcd", "123456", "Nic", ValidationHelper.NickName.ValidationMessage },
                new[] { "abcd", "123456", "Nick567890123456", ValidationHelper.NickName.ValidationMessage } };
            foreach (string[] c in cases)
            {
                string s = Register(p, c[0], c[1], c[2]);
                Assert.Contains(c[3], s);
                Assert.Contains("== screen Register ==", s);
            }
            // The taken name in capitals is still refused by the server, so names differing only
            // in case count as the same; the user stays a guest.
            Register(p, taken.ToUpperInvariant(), "secret1", "Nick1");
            Assert.Contains("The name " + taken.ToUpperInvariant() + " is taken.", Dialog(p));
            Assert.True(StaticConfig.IsPlayingUser);
            p.Run("click #AlertDlgButton0");
            // An e-mail address is accepted as a name where x@y was not, and a 15-character nick
            // is short enough, so this one registers.
            Register(p, NewName() + "@example.com", "secret1", "Nick567890abcde");  // an e-mail name, a 15-letter nick
            OnScreen(p, "MemberCenter");
        }

        [Fact]
        public void LogonForm_RequiresBothFields_RefusedLogonKeepsTheGuest()
        {
            PlayerHost p = StartAtRoot();
            p.Run("click #ToMemberCenter", "wait 0.3");
            // An empty form asks for the name.
            Assert.Contains(Required("LogonName"), p.Run("click #LogonSubmit"));
            Fill(p, "LogonName", NewName());
            // With only a name filled in, the password is asked for.
            Assert.Contains(Required("LogonPassword"), p.Run("click #LogonSubmit"));
            // A fresh name nobody registered is refused with the same message as a wrong password.
            string s = LogOn(p, NewName(), "secret1");                               // nobody of that name
            Assert.Contains("Wrong name or password.", s);
            Assert.True(StaticConfig.IsPlayingUser);
            // LogonReturn leaves the Logon screen; going to the member center again still shows
            // Logon, so nothing was logged on.
            s = p.Run("click #AlertDlgButton0", "click #LogonReturn", "wait 0.4", "click #ToMemberCenter", "wait 0.3");
            Assert.Contains("== screen Logon ==", s);
        }

        [Fact]
        public void ChangePasswordForm_EachCheck_AndTheServerRefusesAStaleOldPassword()
        {
            string name = NewName();
            PlayerHost p = Registered(name);
            p.Run("click #ToChangePassword", "wait 0.3");
            // The empty form asks for the old password.
            Assert.Contains(Required("OldPassword"), p.Run("click #ChangePasswordSubmit"));
            // Cases: a wrong old password, a 5-digit new password and a confirmation that differs;
            // each message is read from the text the submit returns, without waiting for a dialog.
            var cases = new[] {
                new[] { "wrong11", "secret2", "secret2", V("OldPasswordWrong") },
                new[] { "secret1", "12345", "12345", ValidationHelper.Password.ValidationMessage },
                new[] { "secret1", "secret2", "secret3", V("NewPasswordNotMatched") } };
            foreach (string[] c in cases)
            {
                ToolbarRoot.Instance.ToastMessageHide();
                Fill(p, "ChangePasswordOld", c[0], "ChangePasswordNew", c[1], "ChangePasswordConfirm", c[2]);
                Assert.Contains(c[3], p.Run("click #ChangePasswordSubmit"));
            }
            // changed on the server meanwhile (another phone): this phone's old password no longer logs on there
            lock (Game.Server.Store.Gate) Game.Server.Store.FindUser(name).PasswordHash = Store.Hash("elsewhere1");
            // The fields keep the last case (secret1, secret2, secret3); retyping the confirmation
            // as secret2 passes the form's checks and the request reaches the server.
            p.Run("type #ChangePasswordConfirm secret2", "click #ChangePasswordSubmit");
            // The server's refusal comes as a dialog, and the phone keeps secret1 as its password.
            Assert.Contains("the old password is wrong", Dialog(p));
            Assert.Equal("secret1", StaticConfig.LogonPassword);
        }

        [Fact]
        public void InternetCheck_NoServerRecordsOffline()
        {
            PlayerHost p = Game.Start();
            // MELBEREL_SERVER is pointed at a port nobody listens on, so the request fails; the
            // old value is put back in finally.
            string old = Environment.GetEnvironmentVariable("MELBEREL_SERVER");
            Environment.SetEnvironmentVariable("MELBEREL_SERVER", "http://127.0.0.1:" + FreePort());
            try
            {
                // Set true first, so a false afterwards shows the failure was recorded.
                UnitySystemUtil.SavedNetworkStatus = true;
                bool failed = false, ok = false;
                // The coroutine is started directly, with callbacks for success and failure that
                // each only set a flag.
                SystemManager.Instance.StartCoroutine(SystemManager.TestInternetConnection(true, () => ok = true, () => failed = true));
                // Up to 50 waits of 0.1 s; the loop ends at the first callback.
                for (int i = 0; i < 50 && !failed && !ok; i++) p.Wait(0.1);
                // Only the failure callback may have run.
                Assert.True(failed && !ok);
                Assert.False(UnitySystemUtil.SavedNetworkStatus);
            }
            finally { Environment.SetEnvironmentVariable("MELBEREL_SERVER", old); }
        }

        static int FreePort()
        {
            // Port 0 lets the system choose a free loopback port; the listener is stopped at once
            // so the caller can bind it, and the port is known free only at that moment.
            var l = new TcpListener(System.Net.IPAddress.Loopback, 0);
            l.Start();
            int port = ((System.Net.IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }
    }
}
