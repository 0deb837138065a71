using System;
using System.Collections;
using System.Timers;
using UnityEngine;
using PowerUI;
using MelbeRel.Common;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;
using MelbeRel.Mobile.Enums;

/// <summary>
/// The start of the game and the host of the screens (the scene's "ToolbarRoot" object).
/// Start: the progress bar, the kept language, every screen (ScreenBase.Initiate), the daily bonus.
/// Each frame: the main-thread queue (Loom), then the active screen (ScreenBase.DoUpdate).
/// It owns the alert dialog, the toast, the loading box, the tap effects, the game's short sounds and the timer.
/// </summary>
public class ToolbarRoot : MonoBehaviour
{
    private const string TAG = "ToolbarRoot";

    // Element ids of the dialogs in the view (Resources/index.html).
    public const string AlertDlgId = "AlertDlg";
    public const string AlertDlgTitleId = "AlertDlgTitle";
    public const string AlertDlgMsgId = "AlertDlgMsg";
    public const string AlertDlgButtonsId = "AlertDlgButtons";
    public const string AlertDlgButtonIdPrefix = "AlertDlgButton";
    public const string LoadingMsgBoxId = "LoadingMsgBox";
    public const string TapEffectId = "TapEffect";

    private const float ToastSeconds = 2f;
    private const float EffectSeconds = 0.15f;
    private const float AlertDelaySeconds = 0.5f;
    /// <summary>
    /// {0} is both the id suffix and the index attribute that OnClickAlertButton reads back; the
    /// button text is put in as html.
    /// </summary>
    private const string AlertButtonTemplate = "<div class='alert-button' id='" + AlertDlgButtonIdPrefix + "{0}' index='{0}'>{1}</div>";

    private static ToolbarRoot instance;
    public static ToolbarRoot Instance {
        get { return instance; }
    }

    // Scene objects of ScreenKaraoke's uGUI controls, set by the scene.
    public GameObject VolumeSliderGO;
    public GameObject PianoButtonGO;
    public GameObject VolumeTextGO;

    private MainActivityLogic mainActivityLogic;
    /// <summary>The request logic, created once.</summary>
    public MainActivityLogic MainActivityLogic {
        get {
            // Created on first use, not in Start.
            if (mainActivityLogic == null)
                mainActivityLogic = new MainActivityLogic();
            return mainActivityLogic;
        }
    }

    private bool isAlertShown;
    private IntToVoidCallBack alertCallBack;
    private VoidToVoidCallBack alertClosedCallBack;
    private bool isLoadingBoxShown;
    private int toastVersion;
    private VoidToVoidCallBack toastHiddenCallBack;
    private int effectVersion;
    private Timer timer;
    private readonly object timerLock = new object();

    #region Sounds
    private static AudioClip levelFailedClip;
    private static AudioClip tapClip;
    private static AudioClip levelCompleteClip;

    /// <summary>Played when a game is lost: a falling tone.</summary>
    public static AudioClip LevelFailedClip {
        get {
            // Built once and kept in a static field, so it is shared by every screen.
            if (levelFailedClip == null)
                levelFailedClip = CreateToneClip("LevelFailed", new float[] { 392f, 330f, 262f }, 0.2f);
            return levelFailedClip;
        }
    }

    /// <summary>Played on a tap that is too fast: a short click.</summary>
    public static AudioClip TapClip {
        get {
            if (tapClip == null)
                tapClip = CreateToneClip("Tap", new float[] { 1047f }, 0.05f);
            return tapClip;
        }
    }

    /// <summary>Played when a game is won: a rising arpeggio.</summary>
    public static AudioClip LevelCompleteClip {
        get {
            if (levelCompleteClip == null)
                levelCompleteClip = CreateToneClip("LevelComplete", new float[] { 523f, 659f, 784f, 1047f }, 0.15f);
            return levelCompleteClip;
        }
    }

    /// <summary>A mono clip playing the given frequencies one after another, each for noteSeconds, with a short fade.</summary>
    private static AudioClip CreateToneClip(string name, float[] frequencies, float noteSeconds)
    {
        const int sampleRate = 22050;
        // At 22050 Hz, 0.2 s gives 4410 samples per note, so the three-note failed clip has 13230
        // samples.
        int perNote = (int)(sampleRate * noteSeconds);
        float[] data = new float[perNote * frequencies.Length];
        for (int n = 0; n < frequencies.Length; n++) {
            for (int i = 0; i < perNote; i++) {
                // Fades in and out over 10 ms (220.5 samples) at both ends of each note, so notes
                // do not click where they join.
                float fade = Math.Min(1f, Math.Min(i, perNote - i) / (sampleRate * 0.01f));
                // An amplitude of 0.5 keeps the wave at half of full scale.
                data[n * perNote + i] = 0.5f * fade * (float)Math.Sin(2 * Math.PI * frequencies[n] * i / sampleRate);
            }
        }
        // Not streamed, so SetData can fill the whole clip at once.
        AudioClip clip = AudioClip.Create(name, data.Length, 1, sampleRate, false);
        clip.SetData(data, 0);
        return clip;
    }
    #endregion

    #region Lifecycle
    void Awake()
    {
        // Set in Awake, so other scripts' Start methods can already use Instance.
        instance = this;
    }

    void Start()
    {
        LogUtil.D(TAG, "Start() ENTERED.");
        // Drops any actions queued before this start.
        Loom.Clear();
        // The kept language first: screens read UI.Variables while they set up. Until one is kept, English (the view's).
        UI.Language = PlayerPrefs.GetString(ScreenLanguage.LanguageSetting, "en");
        // Only "cn" maps to Mandarin; any other kept language uses English.
        UnitySystemUtil.Language = UI.Language == "cn" ? LanguageCode.Mandarin : LanguageCode.English;
        ScreenProgress.Init();
        ScreenBase.Initiate();
        // Dialogs are hidden after the screens are set up, so none stays visible from the view's
        // html at start.
        SwitchLoadingMsgBox(false);
        HidePopAlertDialog();
        ToastMessageHide();
        // Done last, once every screen exists.
        ScreenRoot.Instance.CheckDailyAccess();
    }

    void Update()
    {
        // Queued actions run before the screen update, so their effects are seen in the same
        // frame.
        Loom.DrainQueue();
        ScreenBase.DoUpdate();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // A pause can arrive before the screens exist, or while no screen is registered as active.
        if (ScreenBase.Controls == null || !ScreenBase.Controls.ContainsKey(ScreenBase.ActiveScreen))
            return;
        ScreenBaseSong songScreen = ScreenBase.ActiveScreenInstance as ScreenBaseSong;
        if (songScreen != null)
            songScreen.OnApplicationPause(pauseStatus);
    }

    void OnDestroy()
    {
        // Stopped here so its handler cannot fire after this object is gone.
        StopTimer();
        // Cleared only if this is the instance; a newer one is kept.
        if (instance == this)
            instance = null;
    }
    #endregion

    #region Alert dialog
    /// <summary>
    /// Shows the alert dialog: title, message (may be null) and the buttons in order. A tap on a button hides the
    /// dialog and calls onSelected with the button's index. A new alert replaces the one shown.
    /// onClosed (may be null) is called after onSelected; isCancelable and isOnTop are accepted for the callers
    /// and change nothing: the dialog always waits for a button.
    /// </summary>
    public void PopAlertDialog(string title, string message, IntToVoidCallBack onSelected, string[] buttons,
        VoidToVoidCallBack onClosed = null, bool isCancelable = false, bool isOnTop = false)
    {
        Element dlg = BaseUI.GetElement(AlertDlgId);
        if (dlg == null) {
            LogUtil.E(TAG, "PopAlertDialog() IGNORED AS #{0} is missing; title={1}.", AlertDlgId, title);
            return;
        }
        SetTextOrHide(BaseUI.GetElement(AlertDlgTitleId), title);
        SetTextOrHide(BaseUI.GetElement(AlertDlgMsgId), message);

        Element elemButtons = BaseUI.GetElement(AlertDlgButtonsId);
        // With no buttons it gets a single Ensure button, so the dialog can always be closed.
        if (buttons == null || buttons.Length == 0)
            buttons = new string[] { UI.Variables["Ensure"] };
        if (elemButtons != null) {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < buttons.Length; i++)
                sb.AppendFormat(AlertButtonTemplate, i, buttons[i]);
            elemButtons.innerHTML = sb.ToString();
            // Handlers are attached after innerHTML, which creates new button elements.
            for (int i = 0; i < buttons.Length; i++) {
                Element elemButton = elemButtons.getElementByAttribute("id", AlertDlgButtonIdPrefix + i);
                if (elemButton != null)
                    elemButton.OnClick += OnClickAlertButton;
            }
        }
        // Callbacks of an alert replaced here are dropped without being called.
        alertCallBack = onSelected;
        alertClosedCallBack = onClosed;
        isAlertShown = true;
        dlg.style.display = "block";
    }

    /// <summary>PopAlertDialog after a short delay (the screen behind has time to show).</summary>
    public void PopAlertDialogAfterDelay(string title, string message, IntToVoidCallBack onSelected, string[] buttons)
    {
        DoActionAfterDelay(AlertDelaySeconds, delegate() {
            PopAlertDialog(title, message, onSelected, buttons);
        });
    }

    /// <summary>Hides the alert dialog without calling its callbacks.</summary>
    public void HidePopAlertDialog()
    {
        isAlertShown = false;
        alertCallBack = null;
        alertClosedCallBack = null;
        Element dlg = BaseUI.GetElement(AlertDlgId);
        if (dlg != null)
            dlg.style.display = "none";
    }

    /// <summary>True while the alert dialog is shown.</summary>
    public bool IsPopUpOn()
    {
        return isAlertShown;
    }

    private void OnClickAlertButton(UIEvent uiEvent)
    {
        if (!isAlertShown || uiEvent == null || uiEvent.target == null)
            return;
        Element target = uiEvent.target;
        // A tap may land on a child of a button, so the walk goes up to the element with an index.
        while (target != null && target["index"] == null)
            target = target.parentNode;
        if (target == null)
            return;
        int index = SafeConvert.ToInt32(target["index"]);
        // Taken before hiding, which clears them; a callback may pop a new alert, and that one
        // then stays.
        IntToVoidCallBack onSelected = alertCallBack;
        VoidToVoidCallBack onClosed = alertClosedCallBack;
        HidePopAlertDialog();
        if (onSelected != null)
            onSelected(index);
        if (onClosed != null)
            onClosed();
    }

    private static void SetTextOrHide(Element elem, string text)
    {
        if (elem == null)
            return;
        elem.innerHTML = text ?? string.Empty;
        // Empty text hides the element, so no blank title or message line is left.
        elem.style.display = string.IsNullOrEmpty(text) ? "none" : "block";
    }
    #endregion

    #region Toast and loading box
    /// <summary>
    /// Shows msg in the toast. With isAutoHide it hides itself after 2 seconds (then onHidden is called);
    /// otherwise it stays until ToastMessageHide. A toast replaced by the next one is hidden first (its onHidden runs).
    /// </summary>
    public void ToastMessageShow(string msg, VoidToVoidCallBack onHidden = null, bool isAutoHide = true)
    {
        Element toast = BaseUI.DialogToastMessage;
        if (toast == null) {
            LogUtil.E(TAG, "ToastMessageShow() IGNORED AS #{0} is missing; msg={1}.", BaseUI.ToastMessageId, msg);
            return;
        }
        // A toast with onHidden is hidden first so its callback runs; one without is just
        // overwritten.
        if (toastHiddenCallBack != null)
            ToastMessageHide();
        toast.innerHTML = msg ?? string.Empty;
        toast.style.display = "block";
        toastHiddenCallBack = onHidden;
        // An auto-hide timer acts only if no toast was shown or hidden in the 2 seconds after it
        // started.
        int version = ++toastVersion;
        if (isAutoHide) {
            DoActionAfterDelay(ToastSeconds, delegate() {
                if (version == toastVersion)
                    ToastMessageHide();
            });
        }
    }

    public void ToastMessageHide()
    {
        // Bumping the version voids any pending auto-hide.
        toastVersion++;
        Element toast = BaseUI.DialogToastMessage;
        if (toast != null)
            toast.style.display = "none";
        VoidToVoidCallBack onHidden = toastHiddenCallBack;
        // Cleared before the call, so a callback that shows or hides a toast does not run twice.
        toastHiddenCallBack = null;
        if (onHidden != null)
            onHidden();
    }

    /// <summary>Shows or hides the "please wait" box.</summary>
    public void SwitchLoadingMsgBox(bool show)
    {
        // The flag is set even when the box is missing, so taps are still screened.
        isLoadingBoxShown = show;
        Element box = BaseUI.GetElement(LoadingMsgBoxId);
        if (box == null)
            return;
        if (show)
            box.innerHTML = UI.Variables["PleaseWait"];
        box.style.display = show ? "block" : "none";
    }

    /// <summary>
    /// True when a tap on a menu must be ignored: the loading box is shown, or (with isCheckPopUp) the alert dialog.
    /// </summary>
    public bool IsActionScreened(bool isCheckPopUp = true)
    {
        return isLoadingBoxShown || (isCheckPopUp && isAlertShown);
    }
    #endregion

    #region Effects
    /// <summary>Flashes the tap effect over a tapped column (of tapPerBar columns).</summary>
    public void ShowClickedEffect(int column, int tapPerBar)
    {
        ShowEffect("tap-effect-clicked", column, tapPerBar);
    }

    /// <summary>Flashes the effect of a held tile over its column; called again while the tile is held.</summary>
    public void ShowPressedEffect(int column, int tapPerBar)
    {
        ShowEffect("tap-effect-pressed", column, tapPerBar);
    }

    private void ShowEffect(string className, int column, int tapPerBar)
    {
        Element effect = BaseUI.GetElement(TapEffectId);
        if (effect == null)
            return;
        // 0 or less is treated as 4 columns, so there is no division by zero.
        if (tapPerBar <= 0)
            tapPerBar = 4;
        effect.className = className;
        // Integer percent: column 1 of 3 gives left 33% and width 33%.
        effect.style.left = (column * 100 / tapPerBar) + "%";
        effect.style.width = (100 / tapPerBar) + "%";
        effect.style.display = "block";
        // A newer flash keeps the effect shown; only the last flash's timer hides it.
        int version = ++effectVersion;
        DoActionAfterDelay(EffectSeconds, delegate() {
            if (version == effectVersion)
                effect.style.display = "none";
        });
    }
    #endregion

    #region Delays and timer
    /// <summary>Runs action on the main thread after seconds of real time.</summary>
    public void DoActionAfterDelay(float seconds, VoidToVoidCallBack action)
    {
        StartCoroutine(CoroutineActionAfterDelay(seconds, action));
    }

    private IEnumerator CoroutineActionAfterDelay(float seconds, VoidToVoidCallBack action)
    {
        yield return StartCoroutine(Wait.WaitForSecRealtime(seconds));
        if (action != null)
            action();
    }

    /// <summary>
    /// Starts the timer: handler runs once, on a timer thread, after milliseconds (callers go back to the main
    /// thread through Loom). A new timer replaces the running one.
    /// </summary>
    public void StartTimer(int milliseconds, ElapsedEventHandler handler)
    {
        lock (timerLock) {
            // The running timer is stopped under the same lock, so two timers never run together.
            StopTimerLocked();
            // Timer rejects an interval of 0 or less, so 0 or negative milliseconds become 1.
            timer = new Timer(Math.Max(1, milliseconds));
            // AutoReset off: the handler fires once.
            timer.AutoReset = false;
            // Elapsed is raised on a thread-pool thread, not Unity's main thread.
            timer.Elapsed += handler;
            timer.Start();
        }
    }

    public void StopTimer()
    {
        lock (timerLock) {
            StopTimerLocked();
        }
    }

    private void StopTimerLocked()
    {
        if (timer != null) {
            timer.Stop();
            timer.Dispose();
            timer = null;
        }
    }
    #endregion
}
