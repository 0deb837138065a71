// The song screens through the Player (server songs, download, song request, purchase,
// downloaded songs, full notes) with the server stand-in, and the rules they rest on.
using System;
using System.IO;
using System.Linq;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Model;
using PowerUI;
using Xunit;

using static MelbeRel.Tests.Game;

namespace MelbeRel.Tests
{
    /// <summary>
    /// xUnit runs the tests of one collection one after another. These tests change shared statics
    /// such as StaticConfig and the server store.
    /// </summary>
    [Collection("EngineHost")]
    public class SongsTests
    {
        /// <summary>Root → downloaded songs → download more: the server's first page.</summary>
        static string ToServerSongs(PlayerHost p)
        {
            // The usage help dialog shows on the first visit to downloaded songs with fresh data,
            // so it is closed by a tap before the download button is pressed.
            p.Run("click #ToDownloadedSongs", "wait 0.3", "click #UsageHelpDlg", "click #DownloadedSongsToDownload");
            // The list comes from the server, so the helper waits until rowid=1001 appears, which
            // shows the first page has arrived.
            return Until(p, s => s.Contains("== screen ServerSongs") && s.Contains("rowid=1001"));
        }

        /// <summary>From root: downloads the songs one after the other; ends on downloaded songs.</summary>
        static string Download(PlayerHost p, params int[] ids)
        {
            string s = ToServerSongs(p);
            foreach (int id in ids)
            {
                // After each download the player lands on downloaded songs. So for every id after
                // the first, it goes back to the server list and waits for the first page again.
                if (!s.Contains("== screen ServerSongs")) { p.Command("click #DownloadedSongsToDownload"); Until(p, x => x.Contains("== screen ServerSongs") && x.Contains("rowid=1001")); }
                p.Command("click rowid=" + id);
                // The helper waits until downloaded songs lists the new id before moving to the
                // next one.
                s = Until(p, x => x.Contains("== screen DownloadedSongs") && x.Contains("rowid=" + id));
            }
            return s;
        }

        static string Row(string screen, int id)
        {
            // Single throws if no line or more than one line carries the click marker for that id,
            // so a missing or doubled row fails the test.
            return screen.Split('\n').Single(l => l.Contains("[click rowid=" + id + "]"));
        }

        /// <summary>
        /// This is the tick marker as it appears in the screen text of a row.
        /// </summary>
        const string Tick = "(div.listview-tick-img)";

        [Fact]
        public void ServerSongs_ListIsPagedOnScrollAndNarrowedBySearch()
        {
            PlayerHost p = StartAtRoot(Game.NewDataDir());
            string s = ToServerSongs(p);
            Assert.Contains("== screen ServerSongs ==", s);
            // The title is formatted with 6, the number of server songs, yet the first page lists
            // only three rows: 1001 to 1003.
            Assert.Contains(string.Format(V("ServerSongs"), 6), s);
            Assert.Contains("rowid=1003", s);
            Assert.DoesNotContain("rowid=1004", s);

            // Pull up loads the next page, after which rows 1001 through 1006 are all present.
            s = p.Run("click #SSPullUpToRefresh", "wait 0.1");
            Assert.Contains("rowid=1001", s);
            Assert.Contains("rowid=1006", s);

            p.Run("click #KeywordsToSearch", "type #KeywordsToSearch tigers");
            // Search results arrive later, so the test waits for 1001 to drop out before checking
            // that exactly one row remains.
            s = Until(p, x => !x.Contains("rowid=1001"));
            Assert.Contains("[click rowid=1002] Two Tigers", s);
            Assert.Single(s.Split('\n'), l => l.Contains("[click rowid="));
        }

        [Fact]
        public void ServerSongs_PagingStopsAtTheEndAndSearchMatchesSingersAndClears()
        {
            PlayerHost p = StartAtRoot(Game.NewDataDir());
            ToServerSongs(p);
            // After the second pull up the list ends. The row count stays at 6 and the pull-up
            // control is no longer offered.
            string s = p.Run("click #SSPullUpToRefresh", "wait 0.1", "click #SSPullUpToRefresh", "wait 0.1", "click #SSPullUpToRefresh", "wait 0.1");
            Assert.Equal(6, s.Split('\n').Count(l => l.Contains("[click rowid=")));
            Assert.DoesNotContain("#SSPullUpToRefresh", s);

            // Search also matches singers regardless of case: "BEETHOVEN" finds Ode to Joy by
            // Beethoven.
            p.Command("type #KeywordsToSearch BEETHOVEN");
            s = Until(p, x => !x.Contains("rowid=1001"));
            Assert.Contains("[click rowid=1003] Ode to Joy Beethoven", s);
            Assert.Single(s.Split('\n'), l => l.Contains("[click rowid="));

            p.Command("type #KeywordsToSearch no such song");
            s = Until(p, x => !x.Contains("rowid=1003"));
            // A search with no match leaves no rows.
            Assert.DoesNotContain("[click rowid=", s);

            // An empty search restores only the first page, with pull up offered again.
            p.Command("type #KeywordsToSearch");
            s = Until(p, x => x.Contains("rowid=1001"));
            Assert.Contains("rowid=1003", s);
            Assert.DoesNotContain("rowid=1004", s);
            Assert.Contains("#SSPullUpToRefresh", s);

            p.Command("type #KeywordsToSearch no such song");                 // a word searched before the list was cleared
            Assert.DoesNotContain("[click rowid=", Until(p, x => !x.Contains("rowid=1001")));
        }

        [Fact]
        public void DownloadSong_ShowsProgressThenTheSongIsDownloadedAndSelectedAcrossStarts()
        {
            string data = Game.NewDataDir();
            PlayerHost p = StartAtRoot(data);
            ToServerSongs(p);
            // Command runs the tap with no wait, so the screen read right after it is still the
            // download progress.
            p.Command("click rowid=1002");
            string s = p.Screen();
            Assert.Contains("== screen Progress ==", s);
            Assert.Contains("Two Tigers", s);
            Assert.Contains(V("Downloading"), s);

            s = Until(p, x => x.Contains("== screen DownloadedSongs"));
            // Once the download finishes, the count in the title is 1 and the new song is ticked
            // as selected.
            Assert.Contains(string.Format(V("DownloadedSongs"), 1), s);
            Assert.Contains(Tick, Row(s, 1002));

            p = StartAtRoot(data);
            s = p.Run("click #ToDownloadedSongs", "wait 0.3", "click #UsageHelpDlg");
            Assert.Contains(Tick, Row(s, 1002));
            // After a new start, the kept selection is also in StaticConfig.CurKaraokeID, and the
            // database holds the song's two sections.
            Assert.Equal(1002, StaticConfig.CurKaraokeID);
            using (SongDatabase db = new SongDatabase())
            {
                Assert.Equal(2, db.SongSectionGetByKaraokeId(1002).Count);
            }
            p.Command("click #DownloadedSongsToDownload");
            s = Until(p, x => x.Contains("== screen ServerSongs") && x.Contains("rowid=1001"));
            // The server list also marks the downloaded, selected song with the tick.
            Assert.Contains(Tick, Row(s, 1002));
            Assert.DoesNotContain(Tick, Row(s, 1001));
        }

        [Fact]
        public void SongRequest_PaidUserSearchesElseSendsTheRequest()
        {
            // Paid state and the Weixin-installed flag are changed for this test and put back in
            // finally, so later tests in the collection see the defaults.
            StaticConfig.IsPaidUser = true;
            UniWebViewPlugin.SetWeixinInstalledForTest(false);
            try
            {
                PlayerHost p = StartAtRoot(Game.NewDataDir());
                string s = ToServerSongs(p);
                // For a paid user the not-found entry reads NotFound, while an unpaid user sees
                // WholeSong there.
                Assert.Contains("[click #ServerSongsNotFound] " + V("NotFound"), s);

                // Submitting with no song name stays on SongRequest and shows the required-name
                // message.
                s = p.Run("click #ServerSongsNotFound", "wait 0.3", "click #SongRequestSubmit");
                Assert.Contains("== screen SongRequest ==", s);
                Assert.Contains(V("SongNameRequired"), s);

                // A song name that matches a server song returns to the server list narrowed to
                // that song. The store check below confirms "tigers" was never sent as a request.
                p.Run("click #SongName", "type #SongName tigers", "click #SongRequestSubmit");
                s = Until(p, x => x.Contains("== screen ServerSongs") && !x.Contains("rowid=1001"));
                Assert.Contains("[click rowid=1002] Two Tigers", s);

                // A name with no match, given with a singer, is sent as a request and a
                // confirmation alert appears.
                p.Run("click #ServerSongsNotFound", "wait 0.3", "type #SongName Yesterday", "type #SingerName The Beatles", "click #SongRequestSubmit");
                s = Until(p, x => x.Contains(V("YourSongRequestSubmitted")));
                s = p.Run("click #AlertDlgButton0", "wait 0.5");
                Assert.Contains("== screen ServerSongs ==", s);
                // The server's request list is read while holding the store's Gate lock.
                lock (Game.Server.Store.Gate)
                {
                    Assert.Contains(Game.Server.Store.SongRequests, e => e.Text1 == "Yesterday" && e.Text2 == "The Beatles");
                    Assert.DoesNotContain(Game.Server.Store.SongRequests, e => e.Text1 == "tigers");
                }
            }
            finally
            {
                StaticConfig.IsPaidUser = false;
                UniWebViewPlugin.SetWeixinInstalledForTest(true);
            }
        }

        [Fact]
        public void Purchase_StoreAnswersUnpaidSoFailureIsShownAndUserStaysUnpaid()
        {
            string data = Game.NewDataDir();
            PlayerHost p = StartAtRoot(data);
            string s = ToServerSongs(p);
            // An unpaid user sees WholeSong on this entry, and it opens Purchase.
            Assert.Contains("[click #ServerSongsNotFound] " + V("WholeSong"), s);

            s = p.Run("click #ServerSongsNotFound", "wait 0.3");
            Assert.Contains("== screen Purchase ==", s);
            // The store answers unpaid, so both buying and restoring end in the failure alert.
            s = p.Run("click #PurchaseOne", "wait 0.2");
            Assert.Contains(V("PurchaseFailed"), s);
            s = p.Run("click #AlertDlgButton0", "wait 0.2", "click #PurchaseRestore", "wait 0.2");
            Assert.Contains(V("PurchaseFailed"), s);
            s = p.Run("click #AlertDlgButton0", "wait 0.2", "click #PurchaseReturnToParent", "wait 0.5");
            Assert.Contains("== screen ServerSongs ==", s);
            Assert.False(StaticConfig.IsPaidUser);

            // A new start on the same data still shows the unpaid entry and leaves the user
            // unpaid.
            s = ToServerSongs(StartAtRoot(data));
            Assert.Contains("[click #ServerSongsNotFound] " + V("WholeSong"), s);
            Assert.False(StaticConfig.IsPaidUser);
        }

        [Fact]
        public void DownloadedSongs_TapTicksAndUnticksKeptAcrossStarts_LongPressDeletes()
        {
            string data = Game.NewDataDir();
            PlayerHost p = StartAtRoot(data);
            string s = Download(p, 1001, 1002);
            Assert.Contains(Tick, Row(s, 1001));
            Assert.Contains(Tick, Row(s, 1002));

            // The tap may untick 1002 here because 1001 stays ticked.
            s = p.Run("click rowid=1002", "wait 0.1");
            Assert.DoesNotContain(Tick, Row(s, 1002));

            p = StartAtRoot(data);
            s = p.Run("click #ToDownloadedSongs", "wait 0.3", "click #UsageHelpDlg");
            Assert.Contains(Tick, Row(s, 1001));
            Assert.DoesNotContain(Tick, Row(s, 1002));
            s = p.Run("click rowid=1002", "wait 0.1");
            Assert.Contains(Tick, Row(s, 1002));

            // Holding a row for 1.5 s opens a Delete alert. Button 1 keeps the row, and button 0
            // deletes it.
            s = p.Run("hold rowid=1002 1.5", "wait 0.1");
            Assert.Contains("== dialog AlertDlg ==", s);
            Assert.Contains("[click #AlertDlgButton0] " + V("Delete"), s);
            s = p.Run("click #AlertDlgButton1", "wait 0.2");
            Assert.Contains("rowid=1002", s);
            s = p.Run("hold rowid=1002 1.5", "wait 0.1", "click #AlertDlgButton0", "wait 0.2");
            Assert.DoesNotContain("rowid=1002", s);

            s = StartAtRoot(data).Run("click #ToDownloadedSongs", "wait 0.3", "click #UsageHelpDlg");
            Assert.Contains("rowid=1001", s);
            Assert.DoesNotContain("rowid=1002", s);
            using (SongDatabase db = new SongDatabase())
            {
                // Deleting also removes the song's sections from the database.
                Assert.Equal(0, db.SongSectionGetCount(1002));
            }
        }

        [Fact]
        public void SelectedSongRule_OneStaysSelected_DeletingTheSelectedSelectsAnother()
        {
            string data = Game.NewDataDir();
            PlayerHost p = StartAtRoot(data);
            Download(p, 1001, 1002);
            // Once 1002 is unticked, a tap on 1001, now the only ticked song, leaves it ticked.
            string s = p.Run("click rowid=1002", "wait 0.1", "click rowid=1001", "wait 0.1");
            Assert.Contains(Tick, Row(s, 1001));
            Assert.DoesNotContain(Tick, Row(s, 1002));

            // Deleting 1001, the only selected song, makes 1002 the selected one after a new
            // start.
            p.Run("hold rowid=1001 1.5", "wait 0.1", "click #AlertDlgButton0", "wait 0.2");
            p = StartAtRoot(data);
            s = p.Run("click #ToDownloadedSongs", "wait 0.3", "click #UsageHelpDlg");
            Assert.DoesNotContain("rowid=1001", s);
            Assert.Contains(Tick, Row(s, 1002));
            // A tap on the only ticked song keeps it ticked.
            s = p.Run("click rowid=1002", "wait 0.1");
            Assert.Contains(Tick, Row(s, 1002));
        }

        [Fact]
        public void FullNotes_FreeSongOpensItsNotePage_OtherSongGoesToPurchase()
        {
            PlayerHost p = StartAtRoot(Game.NewDataDir());
            Download(p, 1001, 1003);
            string s = p.Run("back", "wait 0.3", "click #ToFullNotes", "wait 0.3");
            Assert.Contains(V("SelectSongToPlay"), s);

            // The tap's printed output is captured. A free song opens its note page at the
            // MELBEREL_SERVER address with note id 101 for song 1001.
            string printed = Printed(() => p.Run("click rowid=1001", "wait 0.1"));
            Assert.Contains("OpenURL: " + Environment.GetEnvironmentVariable("MELBEREL_SERVER") + "/Songs/Notes/101", printed);
            // Song 1003 is not free, so an unpaid tap goes to Purchase instead.
            s = p.Run("click rowid=1003", "wait 0.3");
            Assert.Contains("== screen Purchase ==", s);
        }

        [Fact]
        public void FreePaidGate_PaidSongOpensOnceTheStoreAnswersPaid()
        {
            PlayerHost p = StartAtRoot(Game.NewDataDir());
            Download(p, 1003);
            p.Run("back", "wait 0.3", "click #ToFullNotes", "wait 0.3");
            // While the user is unpaid, the tap opens no URL.
            string printed = Printed(() => p.Run("click rowid=1003", "wait 0.3"));
            Assert.DoesNotContain("OpenURL", printed);
            // The store answers paid for the rest of the test. The finally block resets both the
            // store and the user's paid state.
            AppStore.SetPaidForTest(true);
            try
            {
                // Buying on the Purchase screen marks the user paid and returns to song selection,
                // where 1003 now opens its notes.
                string s = p.Run("click #PurchaseOne", "wait 0.5");
                Assert.True(StaticConfig.IsPaidUser);
                Assert.Contains(V("SelectSongToPlay"), s);
                printed = Printed(() => p.Run("click rowid=1003", "wait 0.1"));
                Assert.Contains("/Songs/Notes/103", printed);
            }
            finally
            {
                AppStore.SetPaidForTest(false);
                StaticConfig.IsPaidUser = false;
            }
        }

    }
}
