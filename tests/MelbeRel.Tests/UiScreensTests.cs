// The UI's own screens: Loading (list commands go on to DownloadedSongs; a play mode without any song alerts and
// returns), Logon (refused with the server's message, then member center) and MemberCenter (leads on), and
// ToolbarRoot's alert dialog (buttons in order, the callback gets the pressed index).
using System;
using PowerUI;
using Xunit;

namespace MelbeRel.Tests
{
    public class UiScreensTests
    {
        static PlayerHost StartAtRoot(string data = null)
        {
            PlayerHost player = Game.Start(data);
            if (player.Screen().Contains("#AlertDlgButton0"))
                player.Run("click #AlertDlgButton0");
            return player;
        }

        [Fact]
        public void AlertDialog_ButtonsInOrderCallbackGetsIndex()
        {
            PlayerHost player = StartAtRoot();
            int pressed = -1;
            ToolbarRoot.Instance.PopAlertDialog("Title", null, i => pressed = i, new[] { "No", "Yes" });
            Assert.True(ToolbarRoot.Instance.IsPopUpOn());
            Assert.True(ToolbarRoot.Instance.IsActionScreened());
            Assert.False(ToolbarRoot.Instance.IsActionScreened(false));
            string screen = player.Screen();
            Assert.True(screen.IndexOf("[click #AlertDlgButton0] No") < screen.IndexOf("[click #AlertDlgButton1] Yes"));
            player.Run("click #AlertDlgButton1");
            Assert.Equal(1, pressed);
            Assert.False(ToolbarRoot.Instance.IsPopUpOn());
            Assert.DoesNotContain("AlertDlg", player.Screen());
        }

        [Fact]
        public void Toast_ShowsAndHidesItself()
        {
            PlayerHost player = StartAtRoot();
            ToolbarRoot.Instance.ToastMessageShow("hello toast");
            Assert.Contains("hello toast", player.Screen());
            Assert.DoesNotContain("hello toast", player.Run("wait 2.3"));
        }

        [Fact]
        public void Loading_ListCommandGoesToDownloadedSongsAndBack()
        {
            PlayerHost player = StartAtRoot();
            string screen = player.Run("click #ToFullNotes", "wait 0.6", "click #UsageHelpDlg");
            Assert.Contains("== screen DownloadedSongs ==", screen);
            screen = player.Run("back", "wait 0.6");
            Assert.Contains("== screen RootMenu ==", screen);
            Assert.DoesNotContain("== screen Loading ==", screen);
        }

        [Fact]
        public void Loading_PlayModeWithoutSongsAlertsAndReturnsToRoot()
        {
            PlayerHost player = StartAtRoot();
            string screen = player.Run("click #ModeClassical", "wait 0.5");
            Assert.Contains("== screen Loading ==", screen);
            Assert.Contains("== dialog AlertDlg ==", screen);
            screen = player.Run("click #AlertDlgButton0", "wait 0.5");
            Assert.Contains("== screen RootMenu ==", screen);
            Assert.DoesNotContain("AlertDlg", screen);
        }

        [Fact]
        public void Logon_RefusedWithServersMessageThenMemberCenterLeadsOn()
        {
            string name = "ui" + Guid.NewGuid().ToString("N").Substring(0, 8);
            PlayerHost player = StartAtRoot();
            string screen = player.Run("click #ToMemberCenter", "wait 0.3", "click #ToRegister", "wait 0.3",
                "click #RegisterName", "type #RegisterName " + name, "click #RegisterPassword", "type #RegisterPassword secret1",
                "click #RegisterNickName", "type #RegisterNickName Nick1", "click #RegisterSubmit", "wait 2");
            Assert.Contains("== screen MemberCenter ==", screen);

            player = StartAtRoot();
            player.Run("click #ToMemberCenter", "wait 0.3");
            player.Run("click #ToRegister", "wait 0.3", "click #RedirectToLogon", "wait 0.4");
            screen = player.Run("click #LogonSubmit");
            Assert.Contains(string.Format(UI.Variables["FieldRequiredTemplate"], UI.Variables["LogonName"]), screen);
            screen = player.Run("click #LogonName", "type #LogonName " + name, "click #LogonPassword",
                "type #LogonPassword wrong11", "click #LogonSubmit", "wait 2");
            Assert.Contains("== screen Logon ==", screen);
            Assert.Contains("== dialog AlertDlg ==", screen);
            screen = player.Run("click #AlertDlgButton0", "type #LogonPassword secret1", "click #LogonSubmit", "wait 2");
            Assert.Contains("== screen MemberCenter ==", screen);
            Assert.Contains("Nick1", screen);
            Assert.Contains("== screen ChangePassword ==", player.Run("click #ToChangePassword", "wait 0.3"));
            Assert.Contains("== screen MemberCenter ==", player.Run("back", "wait 0.4"));
            Assert.Contains("== screen SingleTextarea ==", player.Run("click #ToContactCSR", "wait 0.3"));
            Assert.Contains("== screen MemberCenter ==", player.Run("back", "wait 0.4"));
            Assert.Contains("== screen RootMenu ==", player.Run("back", "wait 0.4"));
        }
    }
}
