/*
 * Logon form whose two inputs show a localized hint as their text until first clicked.
 * SetEventHandlers must run before OnStartScreen, because the element fields stay null until then
 * and every hint step is skipped. On submit, both fields are checked against empty text and their
 * own hint. Valid values are stored in StaticConfig and a manual logon request is sent. A loading
 * box stays shown until the return button hides it.
 */
using PowerUI;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;

/// <summary>
/// Logon screen: name and password, sent with SendLogonRequest; the answer reaches ScreenBase.OnLogonResponse
/// (member center, or downloaded songs for an upload, by the command this screen was started with). Leads to Register.
/// </summary>
public class ScreenLogon : ScreenBase
{
    public const string TAG = "ScreenLogon";

    private Element elemLogonName;
    private Element elemLogonPassword;

    private string logonNameHint;
    private string logonPasswordHint;

    public ScreenLogon(string elementId, ScreenPage parent) : base(elementId, parent)
    {
        currentScreen = ScreenPage.Logon;
    }

    public static ScreenLogon Instance {
        get { return (ScreenLogon)ScreenBase.Controls[ScreenPage.Logon]; }
    }

    public override void OnStartScreen(ScreenBundle bundle)
    {
        if (isDebugging)
            LogUtil.D(TAG, "OnStartScreen() entered.");

        // The hint is rebuilt from UI.Variables and written back on every start, so whatever was
        // typed before is replaced each time the screen opens.
        if (elemLogonName != null) {
            logonNameHint = string.Format(UI.Variables["InputHintTemplate"], UI.Variables["LogonName"]);
            elemLogonName.value = logonNameHint;
            elemLogonName.className = "search-text-hint";
        }

        if (elemLogonPassword != null) {
            logonPasswordHint = string.Format(UI.Variables["InputHintTemplate"], UI.Variables["LogonPassword"]);
            // While the password field holds its hint it is a text input, so the hint can be read;
            // OnClickLogonPassword turns it into a password input once the hint is cleared.
            elemLogonPassword["type"] = "text";
            elemLogonPassword.value = logonPasswordHint;
            elemLogonPassword.className = "search-text-hint";
        }

        base.OnStartScreen(bundle);
    }

    public override void SetEventHandlers()
    {
        Element elem = HtmlElement.getElementByAttribute("id", "LogonReturn");
        if (elem != null) elem.OnClick += OnClickReturn;

        elem = HtmlElement.getElementByAttribute("id", "LogonSubmit");
        if (elem != null) elem.OnClick += OnClickLogonSubmit;

        elemLogonName = HtmlElement.getElementByAttribute("id", "LogonName");
        if (elemLogonName != null) elemLogonName.OnClick += OnClickLogonName;

        elemLogonPassword = HtmlElement.getElementByAttribute("id", "LogonPassword");
        if (elemLogonPassword != null) elemLogonPassword.OnClick += OnClickLogonPassword;

        elem = HtmlElement.getElementByAttribute("id", "ToRegister");
        if (elem != null) elem.OnClick += OnClickToRegister;
    }

    private void OnClickLogonName(UIEvent uiEvent)
    {
        // Only a field still holding its hint is cleared, so text the user typed survives later
        // clicks. The element is not null-checked because this handler is attached only when it
        // exists.
        if (elemLogonName.value == logonNameHint) {
            elemLogonName.value = string.Empty;
            elemLogonName.className = "search-text-input";
        }
    }

    private void OnClickLogonPassword(UIEvent uiEvent)
    {
        if (elemLogonPassword.value == logonPasswordHint) {
            elemLogonPassword.value = string.Empty;
            elemLogonPassword.className = "search-text-input";
            elemLogonPassword["type"] = "password";
        }
    }

    private void OnClickToRegister(UIEvent uiEvent)
    {
        StartScreen(ScreenPage.Register, new ScreenBundle() {
            Command = EnterPlayCommand
        });
    }

    private void OnClickLogonSubmit(UIEvent uiEvent)
    {
        string logonName = elemLogonName == null ? null : elemLogonName.value;
        string logonPassword = elemLogonPassword == null ? null : elemLogonPassword.value;

        // A value equal to the hint counts as not entered. The name is checked before the
        // password, so at most one toast is shown per press.
        if (string.IsNullOrEmpty(logonName) || logonName == logonNameHint) {
            ToolbarRoot.Instance.ToastMessageShow(
                string.Format(UI.Variables["FieldRequiredTemplate"], UI.Variables["LogonName"]));
            return;
        }

        if (string.IsNullOrEmpty(logonPassword) || logonPassword == logonPasswordHint) {
            ToolbarRoot.Instance.ToastMessageShow(
                string.Format(UI.Variables["FieldRequiredTemplate"], UI.Variables["LogonPassword"]));
            return;
        }

        // The loading box is shown before the request is sent; OnClickReturn is where this screen
        // hides it again.
        BaseUI.SwitchLoadingMsgBoxDialog(true);

        // Only the name is trimmed. Both setters save to PlayerPrefs at once, so these values are
        // kept even if the logon then fails.
        StaticConfig.LogonID = logonName.Trim();
        StaticConfig.LogonPassword = logonPassword;
        ToolbarRoot.Instance.MainActivityLogic.SendLogonRequest(TelneNex.LogonType.ManualLogon);
    }

    public override void OnScreenResult(ScreenBundle bundle)
    {
        if (isDebugging)
            LogUtil.D(TAG, "OnScreenResult() entered.");

        base.OnScreenResult(bundle);
    }

    public override void OnClickReturn(UIEvent uiEvent)
    {
        // The box is hidden after the base return has run, so a box left by a submit does not stay
        // over the next screen.
        base.OnClickReturn(uiEvent);
        BaseUI.SwitchLoadingMsgBoxDialog(false);
    }
}
