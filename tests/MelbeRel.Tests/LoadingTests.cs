// The Loading screen's error path: a play mode with no song downloaded alerts and returns to the root menu.
using Xunit;

namespace MelbeRel.Tests
{
    public class LoadingTests
    {
        [Fact]
        public void Loading_PlayModeWithoutSongsAlertsAndReturnsToRoot()
        {
            PlayerHost player = Game.Start();
            string screen = player.Run("click #AlertDlgButton0", "click #ModeClassical", "wait 0.5");
            Assert.Contains("== screen Loading ==", screen);
            Assert.Contains("== dialog AlertDlg ==", screen);
            screen = player.Run("click #AlertDlgButton0", "wait 0.5");
            Assert.Contains("== screen RootMenu ==", screen);
            Assert.DoesNotContain("AlertDlg", screen);
        }
    }
}
