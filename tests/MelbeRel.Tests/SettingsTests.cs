// Settings, usage help, theme, language, fingering, about us and the back key,
// played through the Player as a user plays them, with kept settings checked after a new start.
using System.Collections.Generic;
using PowerUI;
using UnityEngine;
using Xunit;

namespace MelbeRel.Tests
{
    /// <summary>
    /// Each test builds its own player on a data directory from Game.NewDataDir. Tests that check
    /// kept values start again on the same directory string and read the ticks or PlayerPrefs
    /// afresh.
    /// </summary>
    public class SettingsTests
    {
        /// <summary>A start with the daily bonus taken, on the Settings screen.</summary>
        static PlayerHost StartInSettings(string data)
        {
            PlayerHost player = Game.Start(data);
            // The daily bonus alert is dismissed only when it is on screen, so the same helper can
            // be used whether or not a start shows the alert.
            if (player.Screen().Contains("#AlertDlgButton0"))
                player.Run("click #AlertDlgButton0");
            // The wait gives the screen change time to finish before the returned screen text is
            // checked for the Settings heading.
            string screen = player.Run("click #ToSettings", "wait 0.3");
            Assert.Contains("== screen Settings ==", screen);
            return player;
        }

        static bool IsTicked(Element row)
        {
            // A row counts as ticked when its markup holds the tick image text anywhere. This is a
            // substring match, so a tick on any descendant of the row also counts.
            return row.innerHTML.Contains("tick-img");
        }

        [Fact]
        public void Settings_EachEntryOpensItsScreenAndBackReturns()
        {
            PlayerHost player = StartInSettings(Game.NewDataDir());
            // Keys are the selectors of the Settings entries and values are the screen names each
            // must open. About us opens Browser, and both member center and upload land on Logon
            // with fresh data.
            var entries = new Dictionary<string, string> {
                { "#ToFingering", "Fingering" }, { "#ToTheme", "Theme" }, { "#ToLanguage", "Language" },
                { "#ToGameReport", "GameReport" }, { "#ToAboutUs", "Browser" },
                { "#ToMemberCenter", "Logon" }, { "#ToUpload", "Logon" } };
            foreach (var entry in entries)
            {
                string screen = player.Run("click " + entry.Key, "wait 0.3");
                Assert.Contains("== screen " + entry.Value + " ==", screen);
                // Back waits a little longer than the forward tap before checking that Settings is
                // shown again.
                screen = player.Run("back", "wait 0.4");
                Assert.Contains("== screen Settings ==", screen);
            }
            // Once every entry has come back, one more back leaves Settings for the root menu.
            string root = player.Run("back", "wait 0.4");
            Assert.Contains("== screen RootMenu ==", root);
        }

        [Fact]
        public void ShowUsage_TickTogglesBothWaysAndIsKept()
        {
            string data = Game.NewDataDir();
            PlayerHost player = StartInSettings(data);
            // The same Element is checked before and after the tap, so the test relies on the tap
            // updating that row in place.
            Element row = UI.document.getElementById("ShowUsageEveryTime");
            Assert.True(IsTicked(row));
            player.Run("click #ShowUsageEveryTime");
            Assert.False(IsTicked(row));
            // The default of 1 makes the check fail if the key was never written, so a result of 0
            // proves the tap saved the off state.
            Assert.Equal(0, PlayerPrefs.GetInt("ShowUsage", 1));

            StartInSettings(data);
            // The row is looked up again because the second start shows a new Settings screen.
            row = UI.document.getElementById("ShowUsageEveryTime");
            Assert.False(IsTicked(row));
            // A third start on the same data opens Settings and ticks the row back on in a single
            // Run chain.
            Game.Start(data).Run("click #ToSettings", "wait 0.3", "click #ShowUsageEveryTime");
            Assert.True(IsTicked(UI.document.getElementById("ShowUsageEveryTime")));
            // The default is now 0, so only a saved 1 passes the check.
            Assert.Equal(1, PlayerPrefs.GetInt("ShowUsage", 0));
        }

        [Fact]
        public void UsageHelp_ShownWhenOnClosedByATapAndNotShownWhenOff()
        {
            string data = Game.NewDataDir();
            PlayerHost player = Game.Start(data);
            player.Run("click #AlertDlgButton0");
            string screen = player.Run("click #ToDownloadedSongs", "wait 0.6");
            // Usage help is on with fresh data, so the first visit to downloaded songs shows the
            // help dialog with that screen's own help text.
            Assert.Contains("== dialog UsageHelpDlg ==", screen);
            Assert.Contains(UI.Variables["HelpDownloadedSongs"], screen);
            // One tap on the dialog closes it.
            screen = player.Run("click #UsageHelpDlg", "wait 0.2");
            Assert.DoesNotContain("UsageHelpDlg", screen);

            // This chain goes back to the root menu, unticks usage help in Settings, and returns
            // to the root menu.
            player.Run("back", "wait 0.4", "click #ToSettings", "wait 0.3", "click #ShowUsageEveryTime", "back", "wait 0.4");
            screen = player.Run("click #ToDownloadedSongs", "wait 0.6");
            Assert.Contains("== screen DownloadedSongs ==", screen);
            // The same screen now opens with no help dialog.
            Assert.DoesNotContain("UsageHelpDlg", screen);
        }

        [Fact]
        public void Theme_TapMovesTheTickAndIsKept()
        {
            string data = Game.NewDataDir();
            PlayerHost player = StartInSettings(data);
            player.Run("click #ToTheme", "wait 0.3");
            // Theme rows are found by their color attribute. With fresh data, the #7233ff row is
            // the ticked one.
            Element first = UI.document.getElementById("Theme").getElementByAttribute("color", "#7233ff");
            Assert.True(IsTicked(first));
            player.Run("click color=#cc3366");
            Element chosen = UI.document.getElementById("Theme").getElementByAttribute("color", "#cc3366");
            Assert.True(IsTicked(chosen));
            Assert.False(IsTicked(first));
            // The theme is saved as the color string itself, and a new start ticks the row with
            // the matching color.
            Assert.Equal("#cc3366", PlayerPrefs.GetString("Theme", ""));

            StartInSettings(data).Run("click #ToTheme", "wait 0.3");
            Assert.True(IsTicked(UI.document.getElementById("Theme").getElementByAttribute("color", "#cc3366")));
        }

        [Fact]
        public void Language_TapSwitchesTextsAndIsKeptAcrossStarts()
        {
            string data = Game.NewDataDir();
            PlayerHost player = StartInSettings(data);
            string english = player.Run("click #ToGameReport", "wait 0.3");
            // After a fresh start, the language includes "en".
            Assert.Contains("en", UI.Language);
            // The English text of the label is captured before the switch, so the test can show it
            // is gone afterwards.
            string gamesPlayed = UI.Variables["GamePlayedTimes"];
            Assert.Contains(gamesPlayed, english);
            // In the language list, rowid=0 sets "cn" and rowid=1 sets "en", as the checks here
            // and below show.
            player.Run("back", "wait 0.4", "click #ToLanguage", "wait 0.3", "click rowid=0", "back", "wait 0.4");
            Assert.Equal("cn", UI.Language);
            Assert.Equal("cn", PlayerPrefs.GetString("Language", ""));
            string chinese = player.Run("click #ToGameReport", "wait 0.3");
            Assert.DoesNotContain(gamesPlayed, chinese);
            // The label variable now holds the Chinese text, which the screen shows in place of
            // the English one.
            Assert.Contains(UI.Variables["GamePlayedTimes"], chinese);
            Assert.Contains("[click #GameReportReturnToParent] " + UI.Variables["Back"], chinese);   // the view's fixed &Back; label follows too

            player = StartInSettings(data);
            // The new start reads the kept language before any tap.
            Assert.Equal("cn", UI.Language);
            player.Run("click #ToLanguage", "wait 0.3", "click rowid=1");
            Assert.Equal("en", UI.Language);
            Assert.Equal("en", PlayerPrefs.GetString("Language", ""));
        }

        [Fact]
        public void Fingering_TapMovesTheTickIsKeptAndTheDemoBlinks()
        {
            string data;
            // The data directory comes back through the out parameter from a start that already
            // has a downloaded song, which the Classical game at the end plays.
            Game.StartWithDownloadedSong(out data);
            PlayerHost player = StartInSettings(data);
            player.Run("click #ToFingering", "wait 0.3");
            Element list = UI.document.getElementById("FingeringDataList");
            Assert.True(IsTicked(list.getElementByAttribute("rowid", "1")));
            player.Run("click rowid=7");
            Assert.True(IsTicked(list.getElementByAttribute("rowid", "7")));
            Assert.False(IsTicked(list.getElementByAttribute("rowid", "1")));
            // The default of 1 would also match the untouched pattern, so this check only passes
            // if 7 was saved.
            Assert.Equal(7, PlayerPrefs.GetInt("Fingering", 1));

            // The demo of pattern 7 (1;2;3;4;4;3;2;1) lights its first block, then puts it back.
            List<Element> blocks = list.getElementByAttribute("demoid", "7").getElementsByTagName("div");
            // The test polls up to 40 times, 0.05 s apart (about 2 s of play time), and stops once
            // the first block turns white. A single fixed wait could miss that moment, because the
            // demo puts the block back afterwards.
            bool lit = false;
            for (int i = 0; i < 40 && !lit; i++)
            {
                player.Wait(0.05);
                lit = blocks[0].style.backgroundColor == "#ffffff";
            }
            Assert.True(lit);
            string screen = player.Run("back", "wait 0.4");
            Assert.Contains("== screen Settings ==", screen);

            player = StartInSettings(data);
            screen = player.Run("click #ToFingering", "wait 0.3");
            Assert.True(IsTicked(UI.document.getElementById("FingeringDataList").getElementByAttribute("rowid", "7")));

            // The last pattern, Random, lies below the screen: scrolled to, ticked, kept.
            Assert.DoesNotContain("rowid=16", screen);
            // Row 16 is not in the screen text until the list is scrolled, so the scroll must come
            // before the click.
            player.Run("scroll 1000", "click rowid=16");
            Assert.True(IsTicked(UI.document.getElementById("FingeringDataList").getElementByAttribute("rowid", "16")));
            player = StartInSettings(data);
            player.Run("click #ToFingering", "wait 0.3");
            Assert.True(IsTicked(UI.document.getElementById("FingeringDataList").getElementByAttribute("rowid", "16")));

            // A Classical game then places its tiles at random columns: rows 1-13 follow none of the fixed patterns.
            player.Run("back", "wait 0.4", "back", "wait 0.4");
            Game.Open(player, "ModeClassical");
            string columns = "";
            // This builds a string of 1-based column numbers from each row's zero-based dataindex
            // for rows 1 to 13. For example, dataindex values 0, 1, 3 give "124".
            for (int n = 1; n <= 13; n++)
                columns += (int.Parse(UI.document.getElementById("row" + n)["dataindex"]) + 1).ToString();
            // Modes 1 to 15 are the fixed patterns, and 16 is Random. Each pattern's digits
            // repeated four times and cut to 13 gives the column string it would place. For
            // example, 1;2;3;4;4;3;2;1 gives "1234432112344".
            for (int mode = 1; mode < 16; mode++)
            {
                string pattern = ScreenPiano.ModeSequences[mode].Replace(";", "");
                Assert.NotEqual((pattern + pattern + pattern + pattern).Substring(0, 13), columns);
            }
        }

        [Fact]
        public void AboutUs_ShowsTitleAndText()
        {
            PlayerHost player = StartInSettings(Game.NewDataDir());
            string screen = player.Run("click #ToAboutUs", "wait 0.3");
            Assert.Contains("== screen Browser ==", screen);
            Assert.Contains(UI.Variables["AboutUs"], screen);
            // Besides the title, the Browser body must hold at least one paragraph of text.
            Assert.NotEmpty(UI.document.getElementById("BrowserInfo").getElementsByTagName("p"));
        }
    }
}
