// The start (the Player's scene → ToolbarRoot → ScreenBase.Initiate → root menu) and the view's CSS
// reaching ComputedStyle offsets through the project's own StyleSheet.
using PowerUI;
using PowerUI.Css;
using Xunit;

namespace MelbeRel.Tests
{
    public class StartTests
    {
        [Fact]
        public void Start_ShowsRootMenuWithDailyBonusOnceAndKeepsNotes()
        {
            // The same data directory is passed to the second start below, so whatever the first
            // run saves is what that start loads.
            string data = Game.NewDataDir();
            var player = Game.Start(data);
            string screen = player.Screen();
            Assert.Contains("== screen RootMenu ==", screen);
            Assert.Contains("[click #ToSettings]", screen);
            Assert.Contains("[click #AlertDlgButton0]", screen);

            // Dismissing the dialog through its first button and then waiting removes it from the
            // screen and leaves 300 shown.
            screen = player.Run("click #AlertDlgButton0", "wait 1.5");
            Assert.DoesNotContain("AlertDlg", screen);
            Assert.Contains("300", screen);

            screen = player.Run("click #ToSettings", "wait 0.3");
            Assert.Contains("== screen Settings ==", screen);
            screen = player.Run("back", "wait 0.3");
            Assert.Contains("== screen RootMenu ==", screen);

            // A fresh start on the same data still shows 300 but no dialog, so the bonus appears
            // once and the value is kept.
            screen = Game.Start(data).Screen();
            Assert.Contains("300", screen);
            Assert.DoesNotContain("AlertDlg", screen);
        }

        [Fact]
        public void ViewCss_GivesPianoRowsAndColumnsTheirOffsets()
        {
            Game.Start();
            // Both positions are pinned at 0% before the offsets are read.
            UI.document.getElementById("Piano").style.left = "0%";
            Element layer = UI.document.getElementById("PianoLayer1");
            layer.style.display = "block";
            layer.style.top = "0%";
            // Four rows, where only the first holds two block borders.
            layer.innerHTML = "<div class='piano-row'><div class='piano-block-border'></div><div class='piano-block-border'></div></div>"
                + "<div class='piano-row'></div><div class='piano-row'></div><div class='piano-row'></div>";
            var rows = layer.childNodes;
            Assert.Equal(0, rows[0].Style.Computed.OffsetTop);
            // Rows step by 320, so row 1 sits at 320 and row 3 at 3 × 320 = 960.
            Assert.Equal(320, rows[1].Style.Computed.OffsetTop);
            Assert.Equal(960, rows[3].Style.Computed.OffsetTop);
            // The second border of row 0 sits 180 from the left.
            Assert.Equal(180, rows[0].childNodes[1].Style.Computed.OffsetLeft);
            // a rule's last declaration may end at '}' without its ';'
            Assert.Equal(2, new StyleSheet(UI.document, ".a{top:1px;left:2px}").GetStyleBySelector(".a").Properties.Count);
        }
    }
}
