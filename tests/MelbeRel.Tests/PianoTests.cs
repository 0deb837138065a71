// The piano modes from the Player (classical, arcade, arcade plus, quit, game reports,
// and the root menu's notes count after a game) with a song downloaded through the game's own flow, and the rules they rest on.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MelbeRel.Common;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Model;
using PowerUI;
using Xunit;

using static MelbeRel.Tests.Game;

namespace MelbeRel.Tests
{
    /// <summary>
    /// The tests share the "EngineHost" collection with the karaoke and loading tests, so xUnit
    /// never runs them at the same time. They all drive the same static UI document and
    /// SystemManager instances.
    /// </summary>
    [Collection("EngineHost")]
    public class PianoTests
    {
        /// <summary>
        /// Tap n is checked against keys[n - 1] in the Classical test, so this count must match the
        /// song's note list one for one.
        /// </summary>
        const int LastRow = 14;        // song 1001 has 14 notes: a row each after the start row

        /// <summary>The tile to tap in row n with the default fingering 1234 (Classical, Arcade).</summary>
        static string Tile(int n) { return "#row" + n + "_" + ((n - 1) % 4 + 1); }

        /// <summary>
        /// Returns an element's computed top in pixels, or -9999 when no element has that id, so a
        /// check such as Top(...) &gt;= 0 is false for rows not in the document.
        /// </summary>
        static int Top(string id)
        {
            Element e = UI.document.getElementById(id);
            return e == null ? -9999 : e.Style.Computed.OffsetTop;
        }

        /// <summary>A shown ArcadePlus tile holding the given mark, with its top within [min, max).</summary>
        static Element Marked(string markClass, int min, int max)
        {
            // A tile may sit in either layer, so both are searched, skipping a layer whose display
            // is none.
            foreach (string layer in new[] { "PianoLayer1", "PianoLayer2" })
            {
                Element l = UI.document.getElementById(layer);
                if (l.style.display == "none") continue;
                foreach (Element e in l.getElementsWithProperty("class", "piano-block"))
                {
                    // The match needs the tile's whole inner HTML to be exactly one empty div of
                    // the mark class. A tile hidden by display or visibility, or lying outside
                    // [min, max), is passed over.
                    int top = e.Style.Computed.OffsetTop;
                    if (e.innerHTML == "<div class=\"" + markClass + "\"></div>" && e.style.display != "none"
                        && e.style.visibility != "hidden" && top >= min && top < max) return e;
                }
            }
            // Null means nothing fits yet; the ArcadePlus loop then waits a frame instead of
            // tapping.
            return null;
        }

        /// <summary>The root menu shows this notes count (a line of its own).</summary>
        static bool Shows(string screen, int notes)
        {
            // The count must be a whole trimmed line, so 303 does not match a line reading 1303 or
            // 303 notes.
            return screen.Contains("== screen RootMenu") && screen.Split('\n').Any(l => l.Trim() == notes.ToString());
        }

        static int Int(string screen, string label)
        {
            // Takes the first integer, sign allowed, after the label and whitespace. If nothing
            // matches, Groups[1].Value is empty and int.Parse throws a FormatException.
            return int.Parse(Regex.Match(screen, Regex.Escape(label) + @"\s+(-?\d+)").Groups[1].Value);
        }

        static int Score(string screen)
        {
            // Regex.Escape turns the format's {0} into \{0} because it escapes '{' but not '}';
            // the Replace then swaps that for a capture group. If the text were "Score: {0}", a
            // screen line "Score: 1000" would give 1000.
            return int.Parse(Regex.Match(screen, Regex.Escape(V("Score")).Replace(@"\{0}", @"(-?\d+)")).Groups[1].Value);
        }

        /// <summary>From the finished game's report: back, no share, to the song list, then back to the root.</summary>
        static string ReportToRoot(PlayerHost p)
        {
            string s = p.Run("click #GameReportL2ReturnToParent", "wait 0.3");
            // The alert does not always appear, so its button is clicked only when shown.
            // Otherwise ListToRoot would wait on a screen still containing AlertDlg and fail after
            // 5 s.
            if (s.Contains("#AlertDlgButton2")) p.Command("click #AlertDlgButton2");
            return ListToRoot(p);
        }

        [Fact]
        public void Classical_RightTapsPlayAndScroll_LastTileOpensCountingReport_RootKeepsNotes()
        {
            string data;
            // The data folder is kept so that the end of the test can start the game again on the
            // same data.
            PlayerHost p = Game.StartWithDownloadedSong(out data);
            int notes = StaticConfig.TotalSavedPianoKeys;
            string s = Open(p, "ModeClassical");
            Assert.Contains(V("Start"), s);
            Assert.Contains("#row2_", s);
            Assert.DoesNotContain("#row3_", s);

            List<AudioClipKey> keys;
            using (SongDatabase db = new SongDatabase())
                keys = AudioClipKey.FromSections(db.SongSectionGetByKaraokeId(1001));
            // Before the start tap only rows 1 and 2 exist; after it, row 3 is created.
            s = p.Run("click key=start", "wait 1.05");                                                 // the prelude, up to the first note
            Assert.Contains("#row3_", s);
            for (int n = 1; n <= LastRow; n++)
            {
                Assert.Contains("[click " + Tile(n) + "] (div.piano-block #7233ff)", s);                // the theme-coloured target
                float start = keys[n - 1].StartTime;                                                    // the music waits where its note starts:
                // The music stops at each note's start until its tile is tapped, so the audio time
                // sits within -0.01 to +0.1 s of that note's StartTime.
                Assert.InRange(SystemManager.MusicInstance.GetAudioTime(), start - 0.01f, start + 0.1f); // each tile played its own note
                // Notes longer than 0.5 s get 1.1 s to play before the next tap, others 0.6 s. The
                // last tap only reads the screen, so the report's count-up is caught from its
                // first frame.
                s = p.Run("click " + Tile(n), n == LastRow ? "screen" : keys[n - 1].Duration > 0.5f ? "wait 1.1" : "wait 0.6");
                // After tap n the window reaches row n + 3 and no further; this is checked for the
                // first ten taps.
                if (n <= LastRow - 4)
                {
                    Assert.Contains("#row" + (n + 3) + "_", s);                                  // scrolled one row
                    Assert.DoesNotContain("#row" + (n + 4) + "_", s);
                }
            }
            var shown = new List<int>();
            // Forty frames are sampled with Wait(0), so seeing two or more distinct scores proves
            // the score counts up rather than appearing at once.
            for (int i = 0; i < 40; i++, p.Wait(0)) if ((s = p.Screen()).Contains("== screen GameReportL2 ==")) shown.Add(Score(s));
            Assert.True(shown.Distinct().Count() > 1, "score counts up: " + string.Join(",", shown.Distinct()));
            s = p.Screen();
            string[] types = ScreenGameReport.GetReportsTypes();
            Assert.Equal(0, Int(s, types[2]));
            int offset = Int(s, V("TimeOffset"));
            // Fifteen right tiles at 300 each give 4500. Each too-fast tap takes off 1000 and each
            // offset unit 500, with a floor of 500. For example, one too-fast tap and offset 2
            // give 4500 - 1000 - 1000 = 2500.
            Assert.Equal(Math.Max(500, 15 * 300 - 1000 * Int(s, types[3]) - 500 * offset), Score(s));   // score sum

            ReportToRoot(p);
            // Fifteen notes are added: the start tile plus the 14 note tiles.
            Assert.True(Shows(Until(p, x => Shows(x, notes + 15), 2), notes + 15));
            Assert.True(Shows(Game.Start(data).Screen(), notes + 15));                                   // kept across starts
        }

        [Fact]
        public void Classical_WrongTileFails_OtherRowsIgnored_ReviveCostsNotesAndIsRefusedWithout()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            // The fresh copy holds exactly the daily bonus, which is the price of one revive.
            Assert.Equal(300, StaticConfig.TotalSavedPianoKeys);
            Open(p, "ModeClassical");
            // Row 1 is the target, so row1_1 counts. Row 3 is not yet the target, so the tap on it
            // changes nothing and the window scrolls only one row.
            string s = p.Run("click key=start", "wait 0.2", "click #row1_1", "wait 0.2", "click #row3_4", "wait 0.2");
            Assert.DoesNotContain("GameFailedDlg", s);                                              // not the target row: ignored
            Assert.DoesNotContain("#row5_", s);

            s = p.Run("click #row2_1", "wait 0.2");                                                 // wrong tile of the target row
            Assert.Contains("== dialog GameFailedDlg ==", s);
            Assert.Contains("[click #row2_1] (div.piano-block #ff0000)", s);
            s = p.Run("click #GameFailedContinue", "wait 0.1");
            Assert.Contains(string.Format(V("ReviveNeedNote"), 300), s);
            // Reviving spends all 300 notes, leaving 0.
            s = p.Run("click #AlertDlgButton1", "wait 0.2");                                       // ensure: revive
            Assert.Equal(0, StaticConfig.TotalSavedPianoKeys);
            Assert.DoesNotContain("GameFailedDlg", s);
            s = p.Run("click #row2_2", "wait 0.3");                                                 // plays on
            Assert.Contains("#row5_", s);

            // The second failure finds 0 notes, so the revive is refused and button 0 ends the
            // game.
            s = p.Run("click #row3_1", "wait 0.2", "click #GameFailedContinue", "wait 0.1");
            Assert.Contains(string.Format(V("NotEnoughNotesToRevive"), 300), s);
            s = p.Run("click #AlertDlgButton0", "wait 0.1");
            s = ListToRoot(p);
            // The 3 counts the start tile and the two right taps, all added after the revive
            // emptied the count.
            Assert.Equal(3, StaticConfig.TotalSavedPianoKeys);                                       // start + 2 right taps
            Assert.True(Shows(Until(p, x => Shows(x, 3), 2), 3));
        }

        [Fact]
        public void Arcade_StartMovesMusicAndRows_TappingThePassingTilesReachesTheReport()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            Open(p, "ModeArchade");
            p.Run("click key=start", "wait 1");
            Assert.True(SystemManager.MusicInstance.GetAudioTime() > 1f);
            Assert.Contains("#row3_", Until(p, x => x.Contains("#row3_"), 2));                       // rows moved by themselves
            for (int n = 1; n <= LastRow; n++)
            {
                int row = n;
                // Each row is waited on until its top reaches 640 px; the last row only needs to
                // be in view. The wait also stops early on a failure dialog, so the assertions
                // report that failure, and it gives up after 4 s.
                string s = Until(p, x => Top("row" + row) >= 640 || (row == LastRow && Top("row" + row) >= 0) || x.Contains("GameFailedDlg"), 4);
                Assert.Contains("[click " + Tile(n) + "] (div.piano-block #7233ff)", s);              // it comes into view
                s = p.Run("click " + Tile(n));
                Assert.DoesNotContain("GameFailedDlg", s);
            }
            string r = Until(p, x => x.Contains("== screen GameReportL2"), 3);
            Assert.Contains(ScreenGameReport.GetReportsTypes()[2] + " 0", r);
        }

        [Fact]
        public void Arcade_TapsAheadHoldTheRows_FallingFourRowsBehindFails()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            Open(p, "ModeArchade");
            // Rows 1 and 2 are tapped at once, so after 1.3 s row 3 has still not appeared.
            string s = p.Run("click key=start", "click #row1_1", "click #row2_2", "wait 1.3");   // taps ahead: rows wait
            Assert.DoesNotContain("#row3_", s);
            s = p.Run("wait 1");
            Assert.DoesNotContain("GameFailedDlg", s);
            Assert.Contains("#row4_", s);                                                            // then the music moves them
            s = Until(p, x => x.Contains("GameFailedDlg"), 4);
            Assert.Contains("== dialog GameFailedDlg ==", s);
            Assert.Contains("#row6_", s);                                                            // 4 rows moved past the target
            Assert.DoesNotContain("#row7_", s);
        }

        [Fact]
        public void ArcadePlus_Autoplays_TapAndHoldScore_EndOpensReport()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            Open(p, "ModeArchadePlus");
            int taps = 0, holds = 0;
            string s = p.Screen();
            for (int i = 0; i < 150 && !s.Contains("== screen GameReportL2"); i++)
            {
                // At most one hold is made, on a tile whose top lies in [315, 645). Taps are
                // capped at three, on tiles in [316, 965); otherwise a 0.1 s frame passes, for at
                // most 150 rounds.
                Element hold = holds == 0 ? Marked("piano-key-hold", 315, 645) : null;
                Element tap = Marked("piano-key-char", 316, 965);
                if (hold != null) { p.Command("hold #" + hold.id + " 1.2"); holds++; }
                else if (tap != null && taps < 3)
                {
                    p.Command("click #" + tap.id);
                    Assert.Equal("none", tap.style.display);                                        // the tile is cleared
                    taps++;
                }
                else p.Wait(0.1);
                s = p.Screen();
            }
            Assert.True(taps == 3 && holds == 1, "taps " + taps + ", holds " + holds);
            s = Until(p, x => x.Contains("== screen GameReportL2"), 3);
            Assert.Contains(V("TapHits") + " 3", s);
            Assert.Contains(V("HoldHits") + " 1", s);
            Until(p, x => Score(x) == 1000, 2);
            // The expected score is three taps at 300 plus one hold at 100, which is 1000. It is
            // read only after the count-up reaches that value.
            Assert.Equal(3 * 300 + 100, Score(p.Screen()));
            ReportToRoot(p);
            // The root shows 304: the 300 bonus notes plus 3 taps and 1 hold.
            Assert.True(Shows(Until(p, x => Shows(x, 304), 2), 304));
        }

        [Fact]
        public void Quit_BackOrTopRowAsks_CancelPlaysOn_EnsureReturnsWithNotes()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            Open(p, "ModeClassical");
            string s = p.Run("click key=start", "wait 0.2", "click #row1_1", "wait 0.2", "back", "wait 0.1");
            Assert.Contains(V("ConfirmToQuit"), s);
            // Button 0 cancels the quit. The next right tap on row 2 scrolls the window to row 5.
            s = p.Run("click #AlertDlgButton0", "wait 0.1", "click #row2_2", "wait 0.3");          // cancel: plays on
            Assert.Contains("#row5_", s);
            p.Run("back", "wait 0.1", "click #AlertDlgButton1");                                   // ensure: the list, then the root
            ListToRoot(p);
            // The root shows 303: the 300 bonus notes plus the start tile and the two right taps
            // made before quitting.
            Assert.True(Shows(Until(p, x => Shows(x, 303), 3), 303));

            Open(p, "ModeArchadePlus");
            p.Wait(0.6);
            Element top = null;
            Until(p, x => (top = TopRowTile()) != null, 2);
            s = p.Run("click #" + top.id, "wait 0.1");
            Assert.Contains(V("ConfirmToQuit"), s);
            s = p.Run("click #AlertDlgButton1", "wait 0.3");
            Assert.Contains("== screen RootMenu", ListToRoot(p));
        }

        /// <summary>
        /// Finds the first piano-block whose top lies in [0, 5) in a shown layer. Hidden layers are
        /// skipped inside the inner loop, tile by tile.
        /// </summary>
        static Element TopRowTile()
        {
            foreach (string layer in new[] { "PianoLayer1", "PianoLayer2" })
                foreach (Element e in UI.document.getElementById(layer).getElementsWithProperty("class", "piano-block"))
                    if (e.Style.Computed.OffsetTop >= 0 && e.Style.Computed.OffsetTop < 5 && UI.document.getElementById(layer).style.display != "none") return e;
            return null;
        }

        [Fact]
        public void GameReports_ListTheEightStatistics_AggregatedPerSongOverGames()
        {
            PlayerHost p = Game.StartWithDownloadedSong();
            // game 1: start, 8 fast right taps (the second section's first note, tile 8, comes too fast), a wrong tap, finish;
            // game 2: start, a wrong tap, finish
            Open(p, "ModeClassical");
            string s = p.Run("click key=start", "wait 0.2");
            // Taps made 0.02 s apart reach row 8 faster than its note allows, which brings up the
            // TapSlower hint.
            for (int n = 1; n <= 8; n++) s = p.Run("click " + Tile(n), "wait 0.02");
            Assert.Contains(V("TapSlower"), s);
            // Row 9's target is column 1, since (9 - 1) % 4 + 1 = 1, so row9_2 is a wrong tile and
            // fails the game.
            p.Run("click #row9_2", "wait 0.1", "click #GameFailedFinish");
            ListToRoot(p);
            Open(p, "ModeClassical");
            p.Run("click key=start", "wait 0.2", "click #row1_2", "wait 0.1", "click #GameFailedFinish");
            ListToRoot(p);

            s = p.Run("click #ToSettings", "wait 0.3", "click #ToGameReport", "wait 0.3");
            string[] types = ScreenGameReport.GetReportsTypes();
            for (int i = 0; i < 8; i++) Assert.Contains("[click rowid=" + (i + 1) + "] " + types[i], s);
            string song = "Twinkle Twinkle Little Star";
            // Taps total 10: game one's start tile and 8 rows, plus game two's start tile. Index 1
            // is not checked by number.
            int[] expected = { 2, -1, 2, 1, 10 };                                                    // games, -, wrong taps, too fast, taps
            for (int i = 0; i < expected.Length; i++)
            {
                if (expected[i] < 0) continue;
                s = p.Run("click rowid=" + (i + 1), "wait 0.3");
                Assert.Contains("== screen GameReportL2", s);
                Assert.Contains(types[i], s);
                Assert.Contains(song + " " + expected[i], s);
                p.Run("click #GameReportL2ReturnToParent", "wait 0.3");
            }
            // Row 2's report lists the fingering and the count of games played with it.
            s = p.Run("click rowid=2", "wait 0.3");
            Assert.Contains("1234 2", s);                                                            // fingering used
        }
    }
}
