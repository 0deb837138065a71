using PowerUI;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Util;

/// <summary>
/// Member center of a logged-on user: shows the user and leads to ChangePassword and to the customer
/// service message (SingleTextarea with StartContactToCSR), and to the uploaded shows to share (DownloadedSongs, StartShareShows).
/// </summary>
public class ScreenMemberCenter : ScreenBase
{
    public const string TAG = "ScreenMemberCenter";

    private Element elemUserName;

    public ScreenMemberCenter(string elementId, ScreenPage parent) : base(elementId, parent)
    {
        currentScreen = ScreenPage.MemberCenter;
    }

    public static ScreenMemberCenter Instance {
        get { return (ScreenMemberCenter)ScreenBase.Controls[ScreenPage.MemberCenter]; }
    }

    public override void OnStartScreen(ScreenBundle bundle)
    {
        if (isDebugging)
            LogUtil.D(TAG, "OnStartScreen() entered.");

        if (elemUserName != null) {
            // Shows the full name when it is known, and the logon id otherwise.
            elemUserName.innerHTML = string.IsNullOrEmpty(StaticConfig.CurUserFullName)
                ? StaticConfig.LogonID : StaticConfig.CurUserFullName;
        }

        base.OnStartScreen(bundle);
    }

    public override void SetEventHandlers()
    {
        Element elem = HtmlElement.getElementByAttribute("id", "MemberCenterReturn");
        if (elem != null) elem.OnClick += OnClickReturn;

        elem = HtmlElement.getElementByAttribute("id", "ToChangePassword");
        if (elem != null) elem.OnClick += OnClickToChangePassword;

        elem = HtmlElement.getElementByAttribute("id", "ToContactCSR");
        if (elem != null) elem.OnClick += OnClickToContactCSR;

        elem = HtmlElement.getElementByAttribute("id", "ToShareShows");
        if (elem != null) elem.OnClick += OnClickToShareShows;

        elemUserName = HtmlElement.getElementByAttribute("id", "MemberCenterUserName");
    }

    private void OnClickToChangePassword(UIEvent uiEvent)
    {
        // ChangePassword needs no command.
        StartScreen(ScreenPage.ChangePassword, new ScreenBundle() {
            Command = ScreenCommand.Unknown
        });
    }

    private void OnClickToContactCSR(UIEvent uiEvent)
    {
        StartScreen(ScreenPage.SingleTextarea, new ScreenBundle() {
            Command = ScreenCommand.StartContactToCSR
        });
    }

    // The member's uploaded recordings, to share one to WeChat (DownloadedSongs returns here in this mode).
    private void OnClickToShareShows(UIEvent uiEvent)
    {
        StartScreen(ScreenPage.DownloadedSongs, new ScreenBundle() {
            Command = ScreenCommand.StartShareShows
        });
    }

    public override void OnScreenResult(ScreenBundle bundle)
    {
        if (isDebugging)
            LogUtil.D(TAG, "OnScreenResult() entered.");

        // Also reached as the upload list's result without having been started: shows the user and returns with that bundle.
        if (dataBundle == null) dataBundle = bundle;
        // Runs OnStartScreen again, base part included, before base.OnScreenResult, so the user is
        // shown again on return.
        OnStartScreen(dataBundle);
        base.OnScreenResult(bundle);
    }
}
