/*
 * Runs navigation between HTML screens drawn with PowerUI, where each instance wraps one element
 * and one static dictionary maps every ScreenPage to its instance and parent page. Going forward
 * pushes the current element off to the left, records on the target where it came from, hands the
 * target a bundle and makes it active. Returning pushes the current element to the right and
 * reveals the recorded source. The reveal itself is queued to the main thread after the state
 * change. Initiate must run before anything else, because constructors, DoUpdate and the static
 * dialog helpers all read the shared Controls, ActiveScreen and help-dialog state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using PowerUI;

using MelbeRel.Common;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;
using TelneNex;

public class ScreenBase {
    const string TAG="ScreenBase";
    public const float InitialPower = 0.001f;
    public const bool isUseAnimation = true;
    ScreenCommand enterPlayCommand;
    public ScreenCommand EnterPlayCommand {
        get { return enterPlayCommand; }
        set { enterPlayCommand = value; }
    }
    public static float TimerToUpdate;
    protected static Element dialogUsageHelp=null;
    protected bool needReloadBeforeShowing=false;
    protected int curPageNo=1; // it starts from 1 for totalCount<12.
    /// <summary>
    /// Item count on the last partly filled page of four; FillCurCountInPage4FirstPage derives it
    /// from the first batch of items.
    /// </summary>
    protected int curCountInPage=0;

    static bool isWordsPlaneInitiated=false;
    public static bool IsWordsPlaneInitiated {
        get { return isWordsPlaneInitiated; }
        set { isWordsPlaneInitiated=value; }
    }
    protected static bool isShowingDialogUsage=true;

    /// <summary>
    /// Key of the screen now on display; StartScreen does nothing unless the calling instance's
    /// currentScreen equals it.
    /// </summary>
    static ScreenPage activeScreen;
    public static ScreenPage ActiveScreen {
        get { return activeScreen; }
        set { activeScreen=value; }
    }
	/// <summary>
	/// The dictionary indexer throws if ActiveScreen has no entry, so this only works after
	/// Initiate has registered that page.
	/// </summary>
	public static ScreenBase ActiveScreenInstance {
		get { return Controls[ActiveScreen]; }
	}
	
	/// <summary>
	/// Page to reveal when this screen returns. It is written by another instance's StartScreen,
	/// not by this one.
	/// </summary>
	protected ScreenPage swapSourceScreen;
	protected ScreenPage currentScreen;
    protected ScreenPage parentScreen;
    /// <summary>
    /// Bundle the caller passed in StartScreen; OnClickReturn hands the same object back to the
    /// source screen.
    /// </summary>
    protected ScreenBundle dataBundle;
    // Control Screen Selector, default to unregistered.
    public static Dictionary<ScreenPage, ScreenBase> Controls;
    // minus left should hideForwardCSS; positive left should hideBackwardCSS;
    protected String hideForwardCSS;
    protected String hideBackwardCSS;
    /// <summary>
    /// Holds bare percentages for style.left when not sliding, or whole "left:" declarations for
    /// animate().
    /// </summary>
    protected String showCSS;
    protected float animateSpeedTime;
    Element htmlElement;
    public Element HtmlElement {
        get { return htmlElement; }
        set { htmlElement = value; }
    }
    protected Element parentElement;
    bool isUseSlide=false; //animate css or preset css
    protected string pressHereToTalkId = "PressHereToTalk";
    protected bool isDebugging = true;

	public virtual void SetEventHandlers() {
		if (dialogUsageHelp==null)
			dialogUsageHelp = UI.document.getElementById("UsageHelpDlg");
	}
	
    /// <summary>
    /// Constructors run inside Initiate's Add calls, so parentElement is found only if the parent
    /// page was added earlier; a parent added later leaves it null.
    /// </summary>
    public ScreenBase(string elementId, ScreenPage parent) {
        parentScreen = parent;
        htmlElement = UI.document.getElementById(elementId);
        isUseSlide=false;
        if(!isUseSlide) {
			showCSS="0%";
	        hideForwardCSS="-100%";
	        hideBackwardCSS="100%";
        }
        else {
	        showCSS = "left:0%;";
	        hideForwardCSS = "left:-100%;";
	        hideBackwardCSS = "left:100%;";
        }
        animateSpeedTime = 0.1f;
        if (!Controls.ContainsKey(parent)) {
            parentElement = null;
        } else {
            parentElement = Controls[parent].HtmlElement;
        }
        curPageNo = 1;
        needReloadBeforeShowing = false;
    }
    protected virtual void SetHtml() {
    }

    /// <summary>
    /// The base version only logs; StartScreen and SetScreenResult call it after moving the
    /// element, so overrides can close their own popups there.
    /// </summary>
    public virtual void HideScreenPopups() {
        if (isDebugging)
            LogUtil.D(TAG, "HideScreenPopups() entered with currentScreen={0},ScreenBase.ActiveScreen={1}.", currentScreen, ScreenBase.ActiveScreen);
    }
    /// <summary>
    /// DoUpdate also calls this with a null event when Escape is released, so overrides must not
    /// rely on uiEvent.
    /// </summary>
    public virtual void OnClickReturn(UIEvent uiEvent) {
        BaseUI.ResetResources();
        SetScreenResult(dataBundle);
    }
	public virtual void StartScreen(ScreenPage targetPage, ScreenBundle bundle) {
		StartScreen(targetPage, bundle, false);
	}

	/// <summary>
	/// Hides this screen, wires the target's return path and bundle, runs its OnStartScreen, then
	/// switches ActiveScreen; the reveal is deferred to the main-thread queue.
	/// </summary>
	protected void StartScreen(ScreenPage targetPage, ScreenBundle bundle, bool isJump) {
		try {
			if (isDebugging)
            	LogUtil.D(TAG, "StartScreen() entered with currentScreen={0},ScreenBase.ActiveScreen={1},targetPage={2}.", currentScreen, ScreenBase.ActiveScreen, targetPage);
			// The early return leaves the method entirely, so no reveal is queued for an ignored
			// request.
			if(ScreenBase.ActiveScreen!=currentScreen) {
            	LogUtil.E(TAG, "StartScreen({2}) IGNORED AS  currentScreen({0})!=ScreenBase.ActiveScreen({1}).", currentScreen,ScreenBase.ActiveScreen,targetPage);
				return;
			}
			BaseUI.ResetResources();
            if (!isUseSlide) {
                // -100% moves the outgoing element off to the left, the opposite side from the
                // +100% that SetScreenResult uses for a return.
                htmlElement.style.left = hideForwardCSS;
            } else {
                htmlElement.animate(hideForwardCSS, animateSpeedTime);
            }
            HideScreenPopups();
            // On a jump the target returns to its own parent rather than to the caller. For
            // example, OnLogonResponse jumps to MemberCenter, whose parent is Root, so Return from
            // MemberCenter goes to Root and not back to Logon.
            if (!isJump) {
                Controls[targetPage].swapSourceScreen = currentScreen;
            } else {
                Controls[targetPage].swapSourceScreen =
                    Controls[targetPage].parentScreen;
            }
            Controls[targetPage].dataBundle = bundle;
			// Called before ActiveScreen changes, so the target's override still sees the old
			// active page.
			Controls[targetPage].OnStartScreen(bundle);
			ScreenBase.ActiveScreen=targetPage;
		}
		catch (Exception e) {
        	LogUtil.E(TAG, "StartScreen() got exception message:{0},StackTrace:{1}.", e.Message, e.StackTrace);
		}
		Loom.QueueOnMainThread(() => {
			if(isDebugging)
		        LogUtil.D(TAG, "StartScreen() show with animation for targetPage={0}.",targetPage);
            if (!isUseSlide) {
                Controls[targetPage].htmlElement.style.left = showCSS;
            } else {
                Controls[targetPage].htmlElement.animate(showCSS, animateSpeedTime);
            }
        });
	}
	
    /// <summary>
    /// Reverse of StartScreen: hides this element to the right, gives the bundle to the source's
    /// OnScreenResult and makes the source active. Unlike StartScreen, it does not check
    /// ActiveScreen first.
    /// </summary>
    public virtual void SetScreenResult(ScreenBundle bundle) {
        if (isDebugging)
            LogUtil.D(TAG, "SetScreenResult() ENTERED WITH  " +
            "currentScreen={0},swapSourceScreen={1}.", currentScreen, swapSourceScreen);
		try {
            if (!isUseSlide) {
                htmlElement.style.left = hideBackwardCSS;
            } else {
                htmlElement.animate(hideBackwardCSS, animateSpeedTime);
            }
			HideScreenPopups();
			Controls[swapSourceScreen].OnScreenResult(bundle);
			ScreenBase.ActiveScreen=swapSourceScreen;
		}
		catch (Exception e) {
        	LogUtil.E(TAG, "SetScreenResult() got exception message:{0},StackTrace:{1}.", e.Message, e.StackTrace);
		}
		// The reveal runs later on the main thread, after the source's OnScreenResult has already
		// updated it.
		Loom.QueueOnMainThread(() => {
			if(!Controls.ContainsKey(swapSourceScreen)) {
	        	LogUtil.E(TAG, "SetScreenResult() got ERROR:!Controls.ContainsKey(swapSourceScreen={0}).", swapSourceScreen);
				return;
			}
            if (!isUseSlide) {
                Controls[swapSourceScreen].htmlElement.style.left=showCSS;
            } else {
			    Controls[swapSourceScreen].htmlElement.animate(showCSS, animateSpeedTime);
            }
			if(isDebugging)
				LogUtil.D(TAG, "SetScreenResult() animate() DONE for swapSourceScreen={0}.", swapSourceScreen);
	    });
	}

    /// <summary>
    /// Waits 0.2 s of real time before returning, so the result is applied through ToolbarRoot's
    /// coroutine runner.
    /// </summary>
    public void DoSetScreenResultCoRoutine(ScreenBundle bundle) {
        ToolbarRoot.Instance.StartCoroutine(SetScreenResultCoRoutine(bundle,0.2f));
    }

    IEnumerator SetScreenResultCoRoutine(ScreenBundle bundle, float seconds) {
        yield return ToolbarRoot.Instance.StartCoroutine(
            Wait.WaitForSecRealtime(seconds));
        SetScreenResult(bundle); 
    }

    /// <summary>
    /// EnterPlayCommand is filled only here, so an override that skips the base call leaves the
    /// previous command in place; a null bundle throws.
    /// </summary>
    public virtual void OnStartScreen(ScreenBundle bundle) {
        enterPlayCommand = bundle.Command;
    }
    public virtual void OnScreenResult(ScreenBundle bundle) {
    }
    /// <summary>
    /// The 0.01 s real-time delay moves the switch out of the current call into a coroutine;
    /// StartScreen still runs on this instance, so this.currentScreen must match ActiveScreen.
    /// </summary>
    public void DoStartScreenCoRoutine(ScreenPage screen, ScreenBundle bundle, bool isJump) {
        ToolbarRoot.Instance.StartCoroutine(StartScreenCoRoutine(screen, bundle, isJump, 0.01f));
    }
    public IEnumerator StartScreenCoRoutine(ScreenPage screen, ScreenBundle bundle, bool isJump, float seconds) {
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(seconds));
        StartScreen(screen, bundle, isJump);
    }
    /// <summary>
    /// After one real-time second, sets the screen's left to 0% and forces a layout, unless it is
    /// already exactly "0%".
    /// </summary>
    IEnumerator EnsureAnimateOK(ScreenPage screen) {
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(1f));
        string leftCSS = Controls[screen].htmlElement.style.left;
        if (leftCSS == "0%") {
            if (isDebugging)
                LogUtil.D(TAG, "EnsureAnimateOK(screen={0}) IGNORED AS leftCSS == '0%' ALREADY.", screen);
            yield break;
        }
        Controls[screen].htmlElement.style.left = "0%";
        Controls[screen].htmlElement.RequireLayout();
    }

    /// <summary>
    /// Rebuilds the whole registry, so calling it again replaces every screen instance and resets
    /// ActiveScreen to Root.
    /// </summary>
    public static void Initiate() {
		NoteHelper.Initiate();
        isWordsPlaneInitiated = false;
        // Create every screen in game. Add them to the Dictionary collection.
        Controls = new Dictionary<ScreenPage, ScreenBase> ();
        // Root goes in first because every later constructor looks up its parent in Controls, and
        // Root is the top parent.
        Controls.Add (ScreenPage.Root, new ScreenRoot ("RootMenu"));
        Controls.Add (ScreenPage.Settings, new ScreenSettings ("Settings", ScreenPage.Root));
        Controls.Add (ScreenPage.DownloadedSongs, new ScreenDownloadedSongs ("DownloadedSongs", ScreenPage.Root));
        Controls.Add (ScreenPage.Piano, new ScreenPiano ("Piano", ScreenPage.Root));
        Controls.Add (ScreenPage.Karaoke, new ScreenKaraoke ("Karaoke", ScreenPage.Root));
        Controls.Add (ScreenPage.MemberCenter, new ScreenMemberCenter ("MemberCenter", ScreenPage.Root));
        Controls.Add (ScreenPage.Loading, new ScreenLoading ("Loading", ScreenPage.Piano));
        Controls.Add (ScreenPage.Fingering, new ScreenFingering ("Fingering", ScreenPage.Settings));
        Controls.Add (ScreenPage.Theme, new ScreenTheme ("Theme", ScreenPage.Settings));
        Controls.Add (ScreenPage.Language, new ScreenLanguage ("Language", ScreenPage.Settings));
        Controls.Add (ScreenPage.GameReport, new ScreenGameReport ("GameReport", ScreenPage.Settings));
        Controls.Add (ScreenPage.Logon, new ScreenLogon ("Logon", ScreenPage.Settings));
        Controls.Add (ScreenPage.Register, new ScreenRegister ("Register", ScreenPage.Logon));
		Controls.Add (ScreenPage.ChangePassword, new ScreenChangePassword ("ChangePassword", ScreenPage.MemberCenter));
		Controls.Add (ScreenPage.SingleTextarea, new ScreenSingleTextarea ("SingleTextarea", ScreenPage.MemberCenter));
        Controls.Add (ScreenPage.GameReportL2, new ScreenGameReportL2 ("GameReportL2", ScreenPage.GameReport));
        Controls.Add (ScreenPage.ServerSongs, new ScreenServerSongs ("ServerSongs", ScreenPage.DownloadedSongs));
        Controls.Add (ScreenPage.Progress, new ScreenProgress ("Progress", ScreenPage.ServerSongs));
        Controls.Add (ScreenPage.SongRequest, new ScreenSongRequest ("SongRequest", ScreenPage.ServerSongs));
        Controls.Add (ScreenPage.Purchase, new ScreenPurchase ("Purchase", ScreenPage.ServerSongs));
		Controls.Add (ScreenPage.Browser, new ScreenBrowser ("Browser", ScreenPage.Settings));

		// Handlers are set up only after every Add, so each screen's setup sees a complete
		// dictionary.
		List<ScreenPage> pages=new List<ScreenPage>(Controls.Keys);
		for(int i=0,count=pages.Count;i<count;i++)
			Controls[pages[i]].SetEventHandlers();
        // Set active and current screen to root
        ActiveScreen = ScreenPage.Root;
    }
	
	/// <summary>
    /// Get header & footer height for next/previous piece.
    /// </summary>
    protected virtual int GetHeaderFooterHeight() {
	    // Screens taller than 960 px get a fixed 80; shorter ones get 16 percent, e.g. height 800
	    // gives 128 and height 960 gives 153.
	    if (Screen.height > 960) {
		    return 80;
	    } else {
		    return (int)(Screen.height * 0.16f);
	    }
    }
    public virtual void OnScrollToEndUp() {
    }
    public virtual void OnScrollToEndBottom() {
    }
    public virtual bool OnDownloadDataResponse(RequestType type, string result, int code, string msg) {
        return false;
    }
    /// <summary>
    /// The pull-to-refresh element shows only when there are at least 4 items; 0 to 3 hides it.
    /// </summary>
    public static void SwitchPullToRefresh(string id, int count) {
	    if (count >= 4) {
            BaseUI.ShowElementById(id); 
	    } else {
            BaseUI.HideElementById(id); 
	    }
    }
    /// <summary>
    /// Examples: null gives a count of 0; 12 or more items give page 3 with a count of 4; 7 gives
    /// 3; 8 gives 0. Below 12, curPageNo keeps whatever value it had.
    /// </summary>
    public void FillCurCountInPage4FirstPage(IList items) {
	    if(items==null) {
		    curCountInPage=0; 
	    } else {
		    curCountInPage=items.Count;
		    if(curCountInPage>=12) {
			    curPageNo=3; // becasue of initial page#1
			    curCountInPage=4;
		    } else {
			    curCountInPage=curCountInPage%4;
		    }
	    }
	    if(isDebugging)
		    LogUtil.D(TAG, "FillCurCountInPage4FirstPage() DONE with curPageNo={0},curCountInPage={1}.", curPageNo, curCountInPage);
    }
    /// <summary>
    /// Releasing Escape acts as Return on the active screen; in any other call, the active screen's
    /// Update runs. Both paths do nothing if Initiate hasn't run or the page isn't registered.
    /// </summary>
    public static void DoUpdate() {
		if (!Input.GetKeyUp(KeyCode.Escape)) {
	        if (Controls == null || !Controls.ContainsKey(ActiveScreen)) return;
	        Controls[ActiveScreen].Update();
		} else {
            if (Controls == null || !Controls.ContainsKey(ActiveScreen)) {
                LogUtil.E(TAG, "DoUpdate() IGNORED AS !Controls.ContainsKey(ActiveScreen={0}).", ActiveScreen);
                return;    
            }
            Controls[ActiveScreen].OnClickReturn(null);
		}
    }
    public virtual void Update() {
    }
    public void DoEnumerator(IEnumerator function) {
        ToolbarRoot.Instance.StartCoroutine(function);
    }
    /// <summary>
    /// Callback registered by DoStopRecording. It writes the recorded audio to a WAV file and logs,
    /// rather than throws, if the save fails or raises.
    /// </summary>
    protected virtual void OnRecordingStopped() {
        try {
            if (isDebugging)
                LogUtil.D(TAG, "OnRecordingStopped() entered.");
            if (!SystemManager.MicrophoneInstance.SaveAudioDataToWavFile()) {
                LogUtil.E(TAG, "OnRecordingStopped() IGNORED AS "+
                    "SaveAudioDataToWavFile() RETURNED FALSE.");
                return;    
            }
        }catch (Exception e) {
            LogUtil.E(TAG, "OnRecordingStopped() GOT exception message:{0}," +
                "StackTrace:{1}.", e.Message, e.StackTrace);
        }
    }
    /// <summary>
    /// Quits at once if the microphone isn't recording. Otherwise it waits 0.1 s and sets the
    /// callback before StopRecording, so the callback is in place when stopping completes.
    /// </summary>
    protected IEnumerator DoStopRecording() {
        if (!SystemManager.MicrophoneInstance.IsRecording) {
            yield break;
        }
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(0.1f));
        SystemManager.MicrophoneInstance.RecordingStoppedCallBack = OnRecordingStopped;
        SystemManager.MicrophoneInstance.StopRecording();
    }
    /// <summary>
    /// Needs dialogUsageHelp cached by SetEventHandlers. The message goes into the inner element
    /// before the dialog is shown, and LineBreaking is then run on that text.
    /// </summary>
    public static void SwitchFullScreenAlertMsg(bool show, string msg) {
        if (show) {
            Element elemDlgMsg = dialogUsageHelp.getElementByAttribute("id", "UsageHelpDlgMsg");
            elemDlgMsg.innerHTML=msg;
            dialogUsageHelp.style.display="block";
            elemDlgMsg.LineBreaking();
            isShowingDialogUsage=true;
        } else {
            dialogUsageHelp.style.display="none";
            isShowingDialogUsage=false;
        }
    }
    public static void SwitchShowUsageHelpDlg(bool show, ScreenCommand playCommand) {
        // The 0.1 s delay runs the switch later through ToolbarRoot instead of in the caller's
        // frame.
        ToolbarRoot.Instance.DoActionAfterDelay(0.1f, delegate() {
            string strMsg=string.Empty;
            if (show) {
                switch(playCommand) {
                case ScreenCommand.StartPianoPlay:
                    strMsg=UI.Variables["HelpPlayMode"];
                    break;
                case ScreenCommand.StartPianoSingInShow:
                    strMsg=UI.Variables["HelpSingInShowMode"];
                    break;
                case ScreenCommand.StartPianoClassical:
                    strMsg=UI.Variables["HelpClassicalMode"];
                    break;
                case ScreenCommand.StartPianoSingInTap:
                    strMsg=UI.Variables["HelpSingInTapMode"];
                    break;
                case ScreenCommand.StartPianoArcade:
                    strMsg=UI.Variables["HelpArcadeMode"];
                    break;
                case ScreenCommand.StartPianoArcadePlus:
                	strMsg=UI.Variables["HelpArcadePlusMode"];
                	break;
                case ScreenCommand.StartDownloadedSongs:
                    strMsg=UI.Variables["HelpDownloadedSongs"];
                    break;
                // Commands without a help text leave the message empty; the dialog still opens.
                // When hiding, the message is ignored.
                default:
                    break;
                }
            }
            SwitchFullScreenAlertMsg(show, strMsg);
        });
    }
    /// <summary>
    /// Closes the dialog on the main thread and tells Piano or Karaoke, if either is active, that
    /// the help was dismissed; other screens get no notice.
    /// </summary>
    public static void HideUsageHelpDlg(UIEvent uiEvent) {
        Loom.QueueOnMainThread(() => {
            dialogUsageHelp.style.display = "none";
            isShowingDialogUsage = false;
            if (ActiveScreen == ScreenPage.Piano) {
                ScreenPiano.Instance.OnClosedUsageHelpDlg();
            } else if (ActiveScreen == ScreenPage.Karaoke) {
                ScreenKaraoke.Instance.OnClosedUsageHelpDlg();
            }
        });
    }
    protected bool IsWeixinInstalled() {
        if (!UniWebViewPlugin.IsWeixinInstalled()) {
            LogUtil.E(TAG, "CheckAndPopShareWebPageToWeixinDlg() IGNORED AS UniWebViewPlugin.IsWeixinInstalled()=false.");
            return false;
        }
        return true;
    }
    protected void DoWeixinShare(string title, string url, string desc, string thumbnailImg, bool isTimeline) {
        UniWebViewPlugin.ShareWebPageToWeixin(isTimeline, thumbnailImg, url, 
            title, desc);
        LogUtil.D(TAG, "DoWeixinShare() called UniWebViewPlugin.ShareWebPageToWeixin() " +
            "with thumbnailImg:{0},url={1}.", thumbnailImg, url);    
    }
    /// <summary>
    /// Returns true only when Weixin is installed and PopShareToWeixinDlg returned without
    /// throwing; an exception is logged and gives false.
    /// </summary>
    protected bool CheckAndPopShareWebPageToWeixinDlg() {
        try {
            if (isDebugging)
                LogUtil.D(TAG, "CheckAndPopShareWebPageToWeixinDlg() ENTERED.");
            if (!IsWeixinInstalled()) {
                return false;
            }
            PopShareToWeixinDlg();
            return true;
        } catch (Exception e) {
            LogUtil.E(TAG, "CheckAndPopShareWebPageToWeixinDlg() got exception message:{0},StackTrace:{1}.", 
                e.Message, e.StackTrace);
        }
        return false;
    }
    
    protected virtual void PopShareToWeixinDlg() {
    }
    /// <summary>
    /// A playing user returns before the loading box is dismissed. A failed logon shows a
    /// one-button alert and stays on the current screen.
    /// </summary>
    public void OnLogonResponse(string result, string msg) {
        if (StaticConfig.IsPlayingUser) {
            return;
        }
        BaseUI.SwitchLoadingMsgBoxDialog(false);
        if (result != ConstantData.ACTION_RESULT_OK) {
            ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], msg,
                delegate(int selectedIndex) {
                    return;
                },
                new string[] {UI.Variables["Ensure"]}, null, true
            );  
            return;
        }
        // Both branches jump with isJump true, so the target's return path is its own parent, not
        // Logon. The upload command sends the user to DownloadedSongs with StartUploadProgress;
        // any other command opens MemberCenter.
        if (ScreenLogon.Instance.EnterPlayCommand != ScreenCommand.StartLogonToUpload) {
            DoStartScreenCoRoutine(ScreenPage.MemberCenter, 
                new ScreenBundle() {Command=ScreenCommand.StartMemberCenter, 
                    FromScreen=ScreenPage.Logon}, true);
        } else {
            DoStartScreenCoRoutine(ScreenPage.DownloadedSongs,
                new ScreenBundle() {Command=ScreenCommand.StartUploadProgress, 
                    FromScreen=ScreenPage.Logon}, true);
        }
    }
}
