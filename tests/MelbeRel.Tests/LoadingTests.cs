// The Loading screen's error path: a song tapped in a mode's list that is no longer in the song data alerts and
// returns to the list, whose back returns to the root menu.
using MelbeRel.Mobile.DB;
using Xunit;

using static MelbeRel.Tests.Game;

namespace MelbeRel.Tests
{
    [Collection("EngineHost")]
    public class LoadingTests
    {
        [Fact]
        public void Loading_SongGoneAlertsAndReturnsToTheList()
        {
            PlayerHost player = Game.StartWithDownloadedSong();
            player.Command("click #ModeClassical");
            Until(player, s => s.Contains("rowid=1001"), 3);
            // Deleting the song after the list has shown row 1001 leaves a tappable row whose song
            // data is gone, which is the error path under test.
            using (SongDatabase db = new SongDatabase()) db.SongDeleteByKaraokeId(true, 1001);
            string screen = player.Run("click rowid=1001", "wait 0.5");
            Assert.Contains("== screen Loading ==", screen);
            Assert.Contains("== dialog AlertDlg ==", screen);
            player.Command("click #AlertDlgButton0");
            Assert.Contains("== screen RootMenu ==", ListToRoot(player));
        }
    }
}
