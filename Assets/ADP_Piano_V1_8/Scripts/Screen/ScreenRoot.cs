/*
 * Drives the main menu screen. SetEventHandlers looks up elements by id and attaches click
 * handlers, and each handler starts another screen with a ScreenBundle that names a command. The
 * piano-mode handlers first store their command in the static lastPianoCommand, exposed through
 * LastPianoCommand, and then route through the Loading page. Most handlers do nothing while
 * ToolbarRoot.Instance.IsActionScreened() is true. CoroutineShowNewSavedKeys shows a "+N" gain and
 * refreshes the saved-key total. It uses the two element fields that SetEventHandlers caches, so
 * SetEventHandlers must run before OnScreenResult or CheckDailyAccess can start it.
 */
using System.Collections;
using PowerUI;
using UnityEngine;
using Melberel.Mobile.Util;
using Melberel.Mobile.Logic;
using MelbeRel.Mobile.Model;

/// <summary>
/// 主界面的逻辑。
/// </summary>
public class ScreenRoot : ScreenBase
{
    private const string TAG = "ScreenRoot";
    
    /// <summary>
    /// Static, so the value is kept across instances. Only the six piano-mode handlers write it:
    /// Classical, Arcade, ArcadePlus, Play, SingInTap and SingInShow. FullNotes, downloaded songs,
    /// settings and member center leave it unchanged.
    /// </summary>
    private static ScreenCommand lastPianoCommand;
    
    /// <summary>
    /// Cached by SetEventHandlers, which fills it with StaticConfig.TotalSavedPianoKeys at setup
    /// time. CoroutineShowNewSavedKeys rewrites it without a null check.
    /// </summary>
    private Element elementSavedPianoKeys;
    
    /// <summary>
    /// Floating "+N" label. It gets no click handler and is only shown, animated and hidden by
    /// CoroutineShowNewSavedKeys, which dereferences it without a null check.
    /// </summary>
    private Element elementNewSavedKeyCount;
    
    public bool IsRequestMicrophone = false;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenRoot"/> class.
    /// </summary>
    /// <param name="elementId">Element id.</param>
    public ScreenRoot (string elementId)
        : base (elementId, ScreenPage.Root)
    {
        // The base already receives ScreenPage.Root, and currentScreen is set to the same page
        // here.
        currentScreen = ScreenPage.Root;
        IsRequestMicrophone=false;
    }
    
    /// <summary>
    /// Gets or sets the last piano command.
    /// </summary>
    /// <value>
    /// The last piano command.
    /// </value>
    public static ScreenCommand LastPianoCommand {
        get {
            return ScreenRoot.lastPianoCommand;
        }
        set {
            ScreenRoot.lastPianoCommand = value;
        }
    }
    
    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static ScreenRoot Instance {
        get {
            // Resolves the instance from the shared ScreenBase.Controls registry by page key. The
            // `as` cast yields null if the stored entry is not a ScreenRoot.
            return ScreenBase.Controls [ScreenPage.Root] as ScreenRoot;
        }
    }
    
    /// <summary>
    /// Sets the event handlers for UI elements.
    /// </summary>
    /// <returns>The event handlers.</returns>
    public override void SetEventHandlers ()
    {
        //Settings
        Element elem = HtmlElement.getElementByAttribute ("id", "ToSettings");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnSettings);
        }
        
        //2.Classical
        elem = HtmlElement.getElementByAttribute ("id", "ModeClassical");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickModeClassical);                        
        }
        
        //13.Arcade
        elem = HtmlElement.getElementByAttribute ("id", "ModeArchade");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickModeArchade);
        } 
        
        //16.FullNotes
        elem = HtmlElement.getElementByAttribute ("id", "ToFullNotes");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToFullNotes);
        }
        
        //20.ModeArchadePlus
        elem = HtmlElement.getElementByAttribute("id", "ModeArchadePlus");
        if (elem != null)
        {
            elem.OnClick += new EventHandler(this.OnClickModeArchadePlus);
        }
        
        //Play
        elem = HtmlElement.getElementByAttribute ("id", "ModePlay");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickModePlay);
        }
        
        //Sing In Tap
        elem = HtmlElement.getElementByAttribute ("id", "ModeSingInTap");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickModeSingInTap);
        }
        
        //Sing In Show
        elem = HtmlElement.getElementByAttribute ("id", "ModeSingInShow");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickModeSingInShow);
        }
        
        // Downloaded songs
        elem = HtmlElement.getElementByAttribute ("id", "ToDownloadedSongs");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickSettingsDownloadedSongs);
        }
        elem = HtmlElement.getElementByAttribute ("id", "ToMemberCenter");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickToMemberCenter);
        }
        
        // The chained assignment also leaves elem pointing at this element. The text is a
        // snapshot, so later changes to the total appear only after CoroutineShowNewSavedKeys
        // rewrites it.
        elementSavedPianoKeys = elem = HtmlElement.getElementByAttribute ("id", "TotalSavedPianoKeys");            
        if (elementSavedPianoKeys != null) {
            elementSavedPianoKeys.innerHTML = StaticConfig.TotalSavedPianoKeys.ToString ();            
        }
        
        elementNewSavedKeyCount = HtmlElement.getElementByAttribute ("id", "NewSavedKeyCount");            
    }
       
    public override void OnScreenResult (ScreenBundle bundle)
    {
        if (isDebugging) {
            LogUtil.D (TAG, "OnScreenResult() entered.");
        }
        base.OnScreenResult (bundle);
        
        // Results from a StartLoading command never animate. Any other result with ResultInt above
        // zero shows the gain, for example ResultInt 5 shows "+ 5". The total is not changed here,
        // because the coroutine only re-reads StaticConfig.TotalSavedPianoKeys, so the returning
        // screen must already have added the keys.
        if (bundle.Command != ScreenCommand.StartLoading) {
            
            if (bundle.ResultInt > 0) {
                DoEnumerator (CoroutineShowNewSavedKeys (bundle.ResultInt));
            }
        }
    }
    
    public void CheckDailyAccess ()
    {
        // The elapsed time is measured in UTC against the stored last-access time. For example, 25
        // hours elapsed gives 25 > 24 and shows the dialog, while exactly 24 hours does not.
        System.TimeSpan timeLastAccess = System.DateTime.UtcNow - StaticConfig.LastTimeAccessApp;
        if (timeLastAccess.TotalHours > 24) {
            
            ToolbarRoot.Instance.PopAlertDialog (string.Format (UI.Variables ["GotNotesOnEverydayAccess"], ScreenPiano.NotesPerDayAccess),
                                                 null, delegate(int selectedIndex) {
                // The notes are added only inside the dialog callback, that is when the single
                // "Ensure" button reports a selection, and the gain animation starts after the
                // total has been updated.
                StaticConfig.TotalSavedPianoKeys += ScreenPiano.NotesPerDayAccess;
                DoEnumerator (CoroutineShowNewSavedKeys (ScreenPiano.NotesPerDayAccess));
            }, new string[]{ UI.Variables ["Ensure"] }, null, false); 
            // The timestamp is stamped as soon as the dialog is shown rather than when the
            // callback runs, so a second call within 24 hours shows no second dialog.
            StaticConfig.LastTimeAccessApp = System.DateTime.UtcNow;
        }
    }

    private IEnumerator CoroutineShowNewSavedKeys (int count)
    {
        // The label starts visible at half height and then slides to 5% over 0.5 seconds.
        elementNewSavedKeyCount.style.display = "block";
        elementNewSavedKeyCount.style.top = "50%";
        elementNewSavedKeyCount.innerHTML = string.Format ("+ {0}", count);            
        
        elementNewSavedKeyCount.animate ("top:5%;", 0.5f);            
        // Yielding on the nested coroutine, which runs on ToolbarRoot.Instance, pauses this
        // coroutine until the one-second wait finishes. Only then is the label hidden and the
        // total re-read.
        yield return ToolbarRoot.Instance.StartCoroutine (Wait.WaitForSecRealtime (1f));
        
        elementNewSavedKeyCount.style.display = "none";
        elementSavedPianoKeys.innerHTML = StaticConfig.TotalSavedPianoKeys.ToString ();            
    }
    
    /// <summary>
    /// This handler has no IsActionScreened check. Users for whom IsPlayingUser is true are sent to
    /// Logon with a member-center command, and all others go directly to MemberCenter.
    /// </summary>
    private void OnClickToMemberCenter (UIEvent uiEvent)
    {
        if (StaticConfig.IsPlayingUser) {
            StartScreen (ScreenPage.Logon, new ScreenBundle () {
                        Command = ScreenCommand.StartLogonToMemberCenter
                    });
            return;
        } else {
            StartScreen (ScreenPage.MemberCenter, new ScreenBundle () {
                        Command = ScreenCommand.StartMemberCenter
                    });
        }
    }
            
    /// <summary>
    /// Like the other mode handlers, it ignores the click while an action is screened. Otherwise it
    /// records the command so LastPianoCommand can report it later, then opens Loading with
    /// CommandInt 0.
    /// </summary>
    private void OnClickModeArchadePlus(UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened())
        {
            return;
        }

        lastPianoCommand = ScreenCommand.StartPianoArcadePlus;
        StartScreen(ScreenPage.Loading, new ScreenBundle()
        {
            Command = ScreenCommand.StartPianoArcadePlus,
            CommandInt = 0,
        });
    }
        
    private void OnClickToFullNotes (UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened()) {
            return;
        }
        
        // Full-notes mode goes through Loading but does not update lastPianoCommand.
        StartScreen (ScreenPage.Loading, new ScreenBundle () {
                        Command = ScreenCommand.StartFullNotes,
                        CommandInt = 0
                    });
    }
    
    private void OnClickSettingsDownloadedSongs (UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened ()) {
            return;
        }
        
        StartScreen (ScreenPage.Loading, new ScreenBundle () {
                        Command = ScreenCommand.StartDownloadedSongs,
                        CommandInt = 0
                    });
    }
    
    private void OnClickModeArchade (UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened ()) {
            return;
        }
        
        lastPianoCommand = ScreenCommand.StartPianoArcade;
        StartScreen (ScreenPage.Loading, new ScreenBundle () {
                        Command = ScreenCommand.StartPianoArcade,
                        CommandInt = 0
                    });
    }
    
    private void OnClickModePlay (UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened ()) {
            return;
        }
        
        lastPianoCommand = ScreenCommand.StartPianoPlay;
        StartScreen (ScreenPage.Loading, new ScreenBundle () {
                        Command = ScreenCommand.StartPianoPlay,
                        CommandInt = 0
                    });
    }
    
    private void OnClickModeSingInTap (UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened ()) {
            return;
        }
        
        lastPianoCommand = ScreenCommand.StartPianoSingInTap;
        StartScreen (ScreenPage.Loading, new ScreenBundle () {
                        Command = ScreenCommand.StartPianoSingInTap,
                        CommandInt = 0
                    });
    }
    
    /// <summary>
    /// Must be run as a coroutine, since calling it without enumeration does nothing. It starts the
    /// microphone, waits 10 seconds of real time on a ToolbarRoot coroutine, and then stops
    /// recording.
    /// </summary>
    public IEnumerator CheckMicrophoneAccess()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "CoroutineAutoPlay() ENTERED.");
        }

        SystemManager.MicrophoneInstance.StartRecording();
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(10));
        SystemManager.MicrophoneInstance.StopRecording();
    }
    
    private void OnClickModeSingInShow (UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened ()) {
            return;
        }
        
        lastPianoCommand = ScreenCommand.StartPianoSingInShow;
        StartScreen (ScreenPage.Loading, new ScreenBundle () {
                        Command = ScreenCommand.StartPianoSingInShow,
                        CommandInt = 0
                    });
    }
    
    private void OnSettings (UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened ()) {
            return;
        }
        
        // Settings opens directly, without passing through the Loading page.
        StartScreen (ScreenPage.Settings, new ScreenBundle () {
                        Command = ScreenCommand.StartSettings,
                        CommandInt = 0
                    });
    }
    
    private void OnClickModeClassical (UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened ()) {
            return;
        }
        
        lastPianoCommand = ScreenCommand.StartPianoClassical;
        StartScreen (ScreenPage.Loading, new ScreenBundle () {
                        Command = ScreenCommand.StartPianoClassical,
                        CommandInt = 0
                    });
    }        
}
