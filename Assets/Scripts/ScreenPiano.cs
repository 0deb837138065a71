/*
 * Runs a tile-tapping piano game on top of a song's audio clip keys: it writes rows of HTML tiles
 * into two PowerUI layers, reacts to touches on those tiles, moves the layers, plays audio
 * segments and scores the run. OnStartScreen resets counters and calls InitPlayingSongData, which
 * picks the fingering sequence and row count in InitTapPerBarInfo and then rebuilds the board
 * through Init. CreateRowsHtml stores each target tile's clip key, its accepted ids ("right"), its
 * failing ids ("wrong") and the id of the following target ("nextid") as HTML attributes.
 * DoClickPianoKey, whether driven by a touch or by CoroutineAutoPlay, reads those attributes to
 * advance curRightKeys, curWrongKeys, curTargetKey and curTargetBlockId along the nextid chain. A
 * run ends in DoSucceededGameFinish or DoFailedGameFinish, which fill gameReport and dataBundle
 * and hand the result to the next screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using MelbeRel.Common;
using PowerUI;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Util;
using Melberel.Mobile.Logic;
using MelbeRel.Mobile.Enums;
using TelneNex;

/// <summary>
/// Screen controller reached through Instance under ScreenPage.Piano. Its per-run state lives in
/// the fields below and is cleared by OnStartScreen and ResetGameData. Layer, clip and song members
/// such as layer1, layerActive, audioClipKeys, totalClipCount and playedClipIndex are inherited.
/// </summary>
public class ScreenPiano : ScreenBaseSong
{
	private const string TAG = "ScreenPiano";
	
 
    //sub page name
    public const string KeyOfStart = "start";
    /// <summary>
    /// Score weights used by CoroutineCalculateScore. Click and press add points per counted tile,
    /// and the other three subtract per recorded count. ScorePerSecondOffset also serves as the
    /// lowest final score outside ArcadePlus. Example: 20 taps, 1 failure and 3 offset seconds give
    /// 6000 - 2000 - 1500 = 2500.
    /// </summary>
    public const int ScorePerClick = 300;
    public const int ScorePerPress = 100;
    public const int ScorePerFailed = 2000;
    public const int ScorePerOverSpeed = 1000;
    public const int ScorePerSecondOffset = 500;
    /// <summary>
    /// Cost of a revive, taken from StaticConfig.TotalSavedPianoKeys in OnClickGameFailedContinue;
    /// SaveGameReport adds each run's taps and presses back to that same total.
    /// </summary>
    public const int NotesPerRevive = 300;
    public const int NotesPerDayAccess = 300;

    /// <summary>
    /// Serves two purposes: it caps the lyric text shown per note through EnsureLessThan, and in
    /// DoClickPianoKey it is the clip-index threshold below which Play and SingInShow show no click
    /// effect.
    /// </summary>
    public const int MaxLettersPerNote = 12;
     public const int MaxLettersOnLineText = 30;
    public const int MaxLettersOnTitleText = 15;

 
	//template format for row of words
    protected const string rowTemplateBegin = @"
        <div class='piano-row' id='{0}'  dataindex='{1}'>
    ";
    /// <summary>
    /// Closes a row opened by rowTemplateBegin, whose {0} is the row id and {1} is the zero-based
    /// target column stored as "dataindex". The touch handlers read that column back through a
    /// tile's parentNode.parentNode.
    /// </summary>
    protected const string rowTemplateEnd = @"
        </div>
    ";

    /// <summary>
    /// Placeholders: {0} tile id, {1} background colour (the selected theme string or empty), {2}
    /// clip key, {3} accepted ids, {4} failing ids, {5} next target id, {6} inner content and {7}
    /// the border CSS class from cssBlockBorder. Only target tiles get non-empty key, right, wrong
    /// and nextid values.
    /// </summary>
    protected const string blockTemplate = @"
        <div class='{7}'>
            <div id='{0}' class='piano-block' key='{2}' right='{3}' wrong='{4}' nextid='{5}' style='background-color:{1};'>
                {6}
            </div>
        </div>
    ";
    /// <summary>
    /// Same tile markup, but without a right border; CreateRowsHtml uses it for the last column of
    /// each row.
    /// </summary>
    protected const string blockTemplateNoRightBorder = @"
        <div class='{7}' style='border-right:0px;'>
            <div id='{0}' class='piano-block' key='{2}' right='{3}' wrong='{4}' nextid='{5}' style='background-color:{1};'>
                {6}
            </div>
        </div>
    ";
    protected const string blockTextTemplate = @"
            <div class='piano-textpy'>{0}</div>
            <div class='piano-textbig'>{1}</div>
    ";
    /// <summary>
    /// OnClickPianoKey compares a tile's innerHTML to this exact string to recognise a tap tile in
    /// ArcadePlus, so the text written by CreateRowsHtml and the text compared must stay identical.
    /// </summary>
    protected const string blockCharTemplate = @"<div class=""piano-key-char""></div>";

    /// <summary>
    /// Hold-tile marker, matched by exact innerHTML comparison in OnClickPianoKey and
    /// CoroutineAutoPlay; changing its text breaks hold detection.
    /// </summary>
    protected const string blockHoldTemplate = @"<div class=""piano-key-hold""></div>";
    protected const string blockHoldGreyTemplate = @"
            <div class='piano-key-hold-grey'></div>
    ";

    protected const string blockTextTwoTemplate = @"
            <div class='piano-textbig'>{0}</div>
    ";
    /// <summary>
    /// Decorative base row appended only to the first layer. {0} is the border class, and {1}
    /// receives layerBottomRowBlock4 for a fourth cell unless the song uses three columns.
    /// </summary>
    protected const string layerBottomRow = @"
        <div class='piano-row' id='row-1'  dataindex='0'>
            <div class='{0}'>
                <div id='Row-1_1' class='piano-block-bottom'>
                </div>
            </div>
            <div class='{0}'>
                <div id='Row-1_2' class='piano-block-bottom'>
                </div>
            </div>
            <div class='{0}'>
                <div id='Row-1_3' class='piano-block-bottom'>
                </div>
            </div>
            {1}
        </div>
    ";
    protected const string layerBottomRowBlock4 = @"
            <div class='piano-block-border' style='border-right:0px;'>
                <div id='Row-1_4' class='piano-block-bottom'>
                </div>
            </div>
    ";
    /// <summary>
    /// Row and tile ids use 1-based numbers, e.g. row 12, column 3 gives "row12_3". OnClickPianoKey
    /// parses them back by removing "row" and splitting on '_', so the format must stay in step
    /// with that parsing.
    /// </summary>
    protected const string rowIdTemplate = @"row{0}";
    protected const string blockIdTemplate = @"row{0}_{1}";

    protected const string blockBlankBackColor = "";
    /// <summary>
    /// A near-zero duration, so animate calls using it move layers almost at once instead of
    /// visibly sliding.
    /// </summary>
    public const float animateTimeLayer = 0.001f;
	
	//test result page
    public const string countTimerTemplate = @"
        <div id='TestCountTimer' class='count-timer'>{0}</div>
    ";
 
	//Login page
    //template format for row of words
    protected const string wordNameTemplate = @"
        <div class=""word-name"">{0}</div>
    ";
    //template format for row of words
    protected const string sentenceTemplate = @"
        <div class=""sentence"">{0}</div>
    ";
    public const string HighlightTemplate = @"<span class='highlight-text'>{0}</span>";
	
	//option selector
	protected const string selectorOptionTemplate = @"
        <div class='popup-radio-line'>
    		    <input type='radio' name='selectorOption' value='{0}' class='popup-button-radio' />  {1}
        </div>
    ";
    protected const string playButtonHtml = "<img class='popup-button-img' src='Images/Play.png'/>";
    protected const string pauseButtonHtml = "<img class='popup-button-img' src='Images/Pause.png'/>";


    //test running mode sequence
    private int[] currentModeSequence;

    //fingering mode sequences
    public static string[] ModeSequences = {
        "1;2;3;4",
        "1;2;3;4",
        "4;3;2;1",
        "1;3;2;4",
        "1;3;4;2",

        "1;4;2;3",
        "1;2;4;3",
        "1;2;3;4;4;3;2;1",
        "1;2;3;2;4;2;3;2",
        "1;3;2;4;2;3;4;1",

        "1;1;1;3;2;2;2;4",
        "1;1;3;3;2;2;4;4",
        "1;4;2;3;1;4;3;2",
        "1;1;2;3;4;4;3;2",
        "1;2;2;3;4;3;3;2",

        "1;2;3;3;1;2;4;4",

        ""
    };
 
 
  //animation time on background-color

  public static float TimeAnimateBackground = 0.1f;

    public static string GoneBackground = @"background-color:#ffffff;";
    public static string ButtonBackground = @"background-color:#1b7e1e;";
    public static string GreenBackground = @"background-color:#00ff00;";
    /// <summary>
    /// Unlike the other colours, this one has no "background-color:" prefix because it is assigned
    /// directly to style.backgroundColor in DoClickPianoKey.
    /// </summary>
    public static string PassedBackground = @"#1b7e1e;";

    public static bool IsShowChinese = true;

    //Whether to show usage everytime entered
    public static bool IsShowUsageEverytime = true;

    //reference of flyScore UI Element
    private Element elemReceivedScore;
    //last time flychange content
    private float lastTimeFlyScore=0;
    //flyscore saved inside continual 1 second
    private int flyScoreSaved = 0;
  
 

    //whether bgAudio is paused
    protected bool isGamePaused = false;


    //reference of game failed dialog UI Element
    private Element gameFailedDlg = null;

    //reference of game failed dialog lyrics UI Elements
    private Element elementLyricsLineHighlight = null;
    private Element elementLyricsLineNext = null;
    //the current  left and top position of parent of clicked Element
    private int clickedOffsetLeft = 0;
    private int clickedOffsetTop = 0;
    //the last block key
    private string lastKeyBlockId;
    /// <summary>
    /// Id of the tile whose acceptance ends the run as a success. CreateRowsHtml sets it when asked
    /// to mark the final key, and ResetGameData clears it.
    /// </summary>
    private string finalGameKeyBlockId;
    //whether the game started. Used only when key = KeyOfStart
    private bool isGameStarted = false;

	//total score of current player
    public int TotalScore { get { return totalScore; } set { totalScore = value; } }

    //whether the current play uses the backing track
    public static bool IsBackingTrack
    {
        get
        {
            // True for both sing-in commands, or whenever the downloaded-songs screen is showing
            // the ShownSongs category, whatever the command.
            return ScreenRoot.LastPianoCommand == ScreenCommand.StartPianoSingInTap
                || ScreenRoot.LastPianoCommand == ScreenCommand.StartPianoSingInShow
                || ScreenDownloadedSongs.ShowCategory == SongCategoryToShow.ShownSongs;
        }
    }

    public static ScreenPiano Instance
    {
        // The cast requires the control registered for ScreenPage.Piano to be a ScreenPiano; any
        // other type throws InvalidCastException.
        get { return (ScreenPiano)ScreenBase.Controls[ScreenPage.Piano]; }
    }
  
    //current theme selected
    private string selectedTheme;
  
  
	//Current selected fingering id
    private int curFingeringId;

    //values for comparison of touch effect
    private int row3TopMin = 0;
    private int row3TopMax = 0;
    private int row1TopMax = 0;
    /// <summary>
    /// Set by SetHoldToClearRegion to a window of ±5 around the current press and zeroed by
    /// OnMouseUpPianoKey when the press ends.
    /// </summary>
    private int holdToClearTopMin = 0;
    private int holdToClearTopMax = 0;
    private int holdToClearLeftMin = 0;
    private int holdToClearLeftMax = 0;

    //index of column of latest bottom row of next layer
    private int nextLayerBottomRowColumnIndex = 0;

    //rows moved for checking game failed condition in Arcade mode
    private int rowMovedCount = 0;

    //click keys,used to calculate timeUsed
    private int clickKeyCount=0;
    /// <summary>
    /// Hold tiles cleared in ArcadePlus. CoroutineAutoPlay increments it when a held hold tile
    /// scrolls past. It is added to clickKeyCount for reports and revive credit.
    /// </summary>
    private int pressKeyCount = 0;
    //Total Score of Current Player
    private int totalScore=0;
    //current right keys and wrong keys
    private string curRightKeys;
    /// <summary>
    /// Current target state. CreateRowsHtml seeds it from the start tile, and DoClickPianoKey
    /// replaces it with the attributes of the tile named by the accepted tile's nextid.
    /// </summary>
    private string curWrongKeys;
    private string curTargetKey;
    private string curTargetBlockId;



    //current pressed key index of total count
    private int curPressedKeyIndex;


    //last time command
    private ScreenCommand playCommandLastTime;

     private AudioClipKey currentAudioClipKey;
    private float currentAudioTime;
    /// <summary>
    /// Duration of the clip played by the previous tap in Classical and SingInTap. The next
    /// section-start tap compares against twice this value to detect tapping ahead of the music; 0
    /// disables the check.
    /// </summary>
    private float currentDurationTime;
    /// <summary>
    /// Guards DoSucceededGameFinish against running twice, because both the tap path and
    /// CoroutineAutoPlay can reach it.
    /// </summary>
    private bool isGameDoneSucceeded = false;
    /// <summary>
    /// Keeps CoroutineShowPressedEffect looping. Clearing it stops the loop within one 0.2 s wait.
    /// </summary>
    private bool isShowingPressedEffect = false;
    private int pressingEffectColumnIndex = 0;

    //css class of block border
    private string cssBlockBorder = "piano-block-border";

 
    public ScreenPiano(string elementId,ScreenPage parent) :base(elementId,parent)
    {
       currentScreen=ScreenPage.Piano;
       // Enables the LogUtil.D calls guarded by isDebugging throughout this class.
       isDebugging = true;  
           
       
		//globe settings
		swapOffset = 25;
		swapMin =25;
		swapMax = 100;
		
    }

    /// <summary>
    /// Sets the event handlers.
    /// </summary>
    public override void SetEventHandlers()
    {
		// The base handlers are wired first; then this screen looks up its own dialogs and
		// elements by id, skipping any that are not in the document.
		base.SetEventHandlers();
		
        Element elem = PowerUI.UI.document.getElementById("GameFailedFinish");
        if (elem != null) elem.OnClick += OnClickGameFailedFinish;
        elem = PowerUI.UI.document.getElementById("GameFailedContinue");
        if (elem != null) elem.OnClick += OnClickGameFailedContinue;

        elemReceivedScore = HtmlElement.getElementByAttribute("id", "PianoReceivedScore");

        gameFailedDlg = PowerUI.UI.document.getElementById("GameFailedDlg");
        dialogLyrics = PowerUI.UI.document.getElementById("LyricsDlg");
        elementLyricsLineHighlight = PowerUI.UI.document.getElementById("LyricsLineHighlight");
        elementLyricsLineNext = PowerUI.UI.document.getElementById("LyricsLineNext");
        elemPianoPrelude = HtmlElement.getElementByAttribute("id", "PianoPrelude");
        elemRecordingFlag = HtmlElement.getElementByAttribute("id", "RecordingFlag");
        elemRecordingTime = HtmlElement.getElementByAttribute("id", "RecordingTime");

        EnterPlayCommand = ScreenCommand.Unknown;

        lastSongId = 0;

        // Touches are accepted only on tiles whose top lies between a quarter and three quarters
        // of the screen height, widened by 5. Example: for a 1920-pixel screen the bounds are 475
        // and 1445.
        row3TopMin = (int)(Screen.height * 0.25) - 5;
        row3TopMax = (int)(Screen.height * 0.75) + 5;

        // A touched tile whose top is below 5, i.e. at the very top of the screen, opens the quit
        // confirmation instead of counting as a tap.
        row1TopMax = 5;

        layer1 = HtmlElement.getElementByAttribute("id", "PianoLayer1");
		layer2= HtmlElement.getElementByAttribute("id", "PianoLayer2");
    }

    /// <summary>
    /// Shows the total addscore using flyscore animation. No animation when calling continously.
    /// </summary>
    /// <param name="score">Score to add.</param>
    private void ShowElemReceivedScore(int score)
    {
        if (elemReceivedScore == null) return;

        // Calls within 3 seconds of the last shown animation only add to flyScoreSaved. The first
        // call after that window shows the whole saved amount plus its own score and starts a new
        // window. Example: taps at 0 s, 1 s, 2 s and 4 s show +300, then nothing, nothing, then
        // +900. A saved amount is shown only when a later call arrives.
        if (Time.realtimeSinceStartup - lastTimeFlyScore < 3f)
        {
            //plus score saved
            flyScoreSaved += score;
        }
        else
        {
            flyScoreSaved += score;
            elemReceivedScore.style.display = "block";

            elemReceivedScore.style.top = "25%";
            elemReceivedScore.innerHTML = string.Format("+ {0}", flyScoreSaved);
            elemReceivedScore.animate("top:-25%;", 1);

            lastTimeFlyScore = Time.realtimeSinceStartup;

            flyScoreSaved = 0;
        }
    }
    private void OnClickGameFailedContinue(UIEvent uiEvent)
    {
        gameFailedDlg.style.display = "none";

        // Without enough saved notes, the only button ends the run. Otherwise the player can pay
        // NotesPerRevive to continue.
        if (StaticConfig.TotalSavedPianoKeys < NotesPerRevive)
        {
            ToolbarRoot.Instance.PopAlertDialog(
                string.Format(UI.Variables["NotEnoughNotesToRevive"], NotesPerRevive),
                null,
            (selectedIndex) =>
            {
                DoFailedGameFinish();
            }, new string[] { UI.Variables["Ensure"] });
        }
        else
        {
            ToolbarRoot.Instance.PopAlertDialog(
                string.Format(UI.Variables["ReviveNeedNote"], NotesPerRevive),
                null,
            (selectedIndex) =>
            {
                // Button 0 is Cancel. Any other choice deducts the cost, resumes play and shows
                // the lyrics dialog again.
                if (selectedIndex == 0)//Cancelled
                {
                    DoFailedGameFinish();
                }
                else //continue,flash effect
                {
                    StaticConfig.TotalSavedPianoKeys -= NotesPerRevive;
                    DoGameFailedContinue();

                    CheckAndShowLyricsDlg();
                }
            }, new string[] { UI.Variables["Cancel"], UI.Variables["Ensure"] });
        }
    }
    private void DoGameFailedContinue()
    {
        this.isGamePaused = false;

		// Arcade restarts from the section chosen by SetPlayedClipIndex and rebuilds the board.
		// InitPlayingSongData keeps playedClipIndex because DoFailedPianoKey left
		// isArcadeGameStopped true. The autoplay end time is set 0.3 s before the next clip, and
		// music resumes when the start tile is tapped. Every other mode resumes the music directly
		// from that clip's start time.
		if(EnterPlayCommand == ScreenCommand.StartPianoArcade)
		{
            //reset rowMovedCount
			SetPlayedClipIndex();
            rowMovedCount = 0;
            curAutoPlayIndex = playedClipIndex;
            InitPlayingSongData();
            curAutoPlayEndTime = audioClipKeys[curAutoPlayIndex + 1].StartTime-0.3f;
		}

        //resume Music
        if (EnterPlayCommand != ScreenCommand.StartPianoArcade)
            SystemManager.MusicInstance.UnpauseMusicDirectly(false, EnterPlayCommand == ScreenCommand.StartPianoClassical, audioClipKeys[playedClipIndex].StartTime);
    }
    private void OnClickGameFailedFinish(UIEvent uiEvent)
    {
        this.DoFailedGameFinish();
    }

    /// <summary>
    /// Hides the game layers.
    /// </summary>
    protected override void HideGameLayers()
    {
		isShowingPressedEffect = false;
		
        if (layer1 != null)
        {
            layer1.innerHTML = string.Empty;
            layer1.animate("top:-100%;", animateTimeLayer);
        }
        if (layer2 != null)
        {
            layer2.innerHTML = string.Empty;
            layer2.animate("top:-100%;", animateTimeLayer);
        }

        if (dialogLyrics != null) dialogLyrics.style.display = "none";

        if (elemRecordingFlag != null) elemRecordingFlag.style.display = "none";
        if (elemRecordingTime != null) elemRecordingTime.style.display = "none";
    }

    /// <summary>
    /// Dos the failed game finish, reset layer's position
    /// </summary>
    protected override void DoFailedGameFinish()
    {
		// Sing-in modes that are still recording stop the recording, go to the progress screen and
		// return early, so no report is saved for them.
		base.DoFailedGameFinish();
		
        if (EnterPlayCommand == ScreenCommand.StartPianoSingInTap || EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
        {
            if(SystemManager.MicrophoneInstance.IsRecording)
            {
                ToolbarRoot.Instance.StartCoroutine(DoStopRecording());

                gameFailedDlg.style.display = "none";

                RedirectToScreenProgress(); 

                return;
            }
        }

		// Setting the stop flag makes a running CoroutineAutoPlay exit at its next check.
		if(EnterPlayCommand ==ScreenCommand.StartPianoArcade )
		{
			isArcadeGameStopped = true;
		}


        // These three modes play the song through the cached sound, so it is stopped here; other
        // modes rely on the base class.
        if (EnterPlayCommand == ScreenCommand.StartPianoPlay || EnterPlayCommand == ScreenCommand.StartPianoSingInShow|| EnterPlayCommand == ScreenCommand.StartPianoArcadePlus)
            SystemManager.MusicInstance.StopCachedSound();

        gameFailedDlg.style.display = "none";

        HideGameLayers();

        //Setting data for gameprogress
        SetPlayedClipIndex();

        // Play and SingInShow report zero taps. The other modes report taps plus hold presses.
        if (EnterPlayCommand == ScreenCommand.StartPianoPlay || EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
            dataBundle.ResultInt = 0;
        else // classical modes
        {
            dataBundle.ResultInt = clickKeyCount + pressKeyCount;
        }


        // totalScore is zeroed after the result is handed over, so SaveGameReport stores 0 as the
        // score of a failed run.
        this.SetScreenResult(dataBundle);

        //reset total score for safe
        totalScore = 0;

        //check game result
        SaveGameReport();
    }

    /// <summary>
    /// Chooses where a restarted run begins. Within the last three clips, play starts again from
    /// clip 0; otherwise it starts from the first clip of the last reached song section, clamped to
    /// 0. Example: with 40 clips, a target of 38 restarts at 0, while a target of 20 with the last
    /// section starting at 16 restarts at 16.
    /// </summary>
    private void SetPlayedClipIndex()
    {
        //the game has finished completed,then set it back to the first
        if (curTargetClipIndex >= this.totalClipCount - 3)
        {
            playedClipIndex = 0;
        }
        else
        {
            playedClipIndex = lastFirstIndexInSongSection;
            if (playedClipIndex < 0)
                playedClipIndex = 0;
        }
    }

    /// <summary>
    /// Saves the game report.
    /// </summary>
    private void SaveGameReport()
    {
        // Play and SingInShow do not store reports or add to the saved-note total.
        if (EnterPlayCommand == ScreenCommand.StartPianoPlay || EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
            return;

        // Each run's taps and presses become saved notes, the currency OnClickGameFailedContinue
        // spends on revives.
        StaticConfig.TotalSavedPianoKeys += this.clickKeyCount + this.pressKeyCount;

        gameReport.TapCount = this.clickKeyCount + this.pressKeyCount;
        dataBundle.ResultInt = gameReport.TapCount;
        gameReport.PlayMode = (int)this.EnterPlayCommand;
        gameReport.SongId = curSong.SongID;
        gameReport.Score = this.totalScore;
        // The database is disposed once the single report row is written.
        using (SongDatabase db = new SongDatabase())
        {
            db.GameReportCreate(gameReport);
        }
    }

    /// <summary>
    /// Recomputes totalScore from the counters as a coroutine. On the 1st, 11th, 21st and so on
    /// item of each group it plays a sound and yields the running total, so a caller can animate
    /// the count. ArcadePlus sums taps and presses only, with no floor. The other modes add taps
    /// and subtract failures, over-speed taps and offset seconds, then raise the result to at least
    /// 500.
    /// </summary>
    public IEnumerator CoroutineCalculateScore()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "CoroutineCalculateScore() entered.");
        }

        this.totalScore = 0;
        int count = 0, i;
        int countPerSound = 10;

        // ArcadePlus example: 12 taps and 5 presses give 3600 + 500 = 4100, yielded at taps 1 and
        // 11 and at press 1.
        if (EnterPlayCommand == ScreenCommand.StartPianoArcadePlus)
        {
            count = this.clickKeyCount;
            i = 0;
            for (i = 0; i < count; i++)
            {
                totalScore += ScorePerClick;
                if (i % countPerSound == 0)
                {
                    SystemManager.AudioInstance.PlaySound(1);
                    yield return totalScore;
                }
            }
            SystemManager.AudioInstance.PlaySound(1);

            count = this.pressKeyCount;
            i = 0;
            for (; i < count; i++)
            {
                totalScore += ScorePerPress;
                if (i % countPerSound == 0)
                {
                    SystemManager.AudioInstance.PlaySound(1);
                    yield return totalScore;
                }
            }
            SystemManager.AudioInstance.PlaySound(1);
            yield break;
        }

        //ScreenCommand.StartPianoClassical
        //ScreenCommand.StartPianoArcade
        count = this.clickKeyCount;
        i = 0;
        for (i = 0; i < count; i++)
        {
            totalScore += ScorePerClick;
            if (i % countPerSound == 0)
            {
                SystemManager.AudioInstance.PlaySound(1);
                yield return totalScore;
            }
        }
        SystemManager.AudioInstance.PlaySound(1);

        count = gameReport.FailedCount;
        i = 0;
        for (; i < count; i++)
        {
            totalScore -= ScorePerFailed;
            if (i % countPerSound == 0)
            {
                SystemManager.AudioInstance.PlaySound(1);
                yield return totalScore;
            }
        }
        SystemManager.AudioInstance.PlaySound(1);

        count =  gameReport.OverSpeedCount;
        i = 0;
        for (; i < count; i++)
        {
            totalScore -= ScorePerOverSpeed;
            if (i % countPerSound == 0)
            {
                SystemManager.AudioInstance.PlaySound(1);
                yield return totalScore;
            }
        }
        SystemManager.AudioInstance.PlaySound(1);
        count = gameReport.TimeOffset;
        i = 0;
        for (; i < count; i++)
        {
            totalScore -= ScorePerSecondOffset;
            if (i % countPerSound == 0)
            {
                SystemManager.AudioInstance.PlaySound(1);
                yield return totalScore;
            }
        }
        SystemManager.AudioInstance.PlaySound(1);
        // Floor for the non-ArcadePlus modes. Example: 5 taps and 1 failure give 1500 - 2000 =
        // -500, which is raised to 500.
        if (totalScore < ScorePerSecondOffset)
            totalScore = ScorePerSecondOffset;

        //set the plus score needn't animation
        SystemManager.AudioInstance.PlaySound(1);

        yield return totalScore;

    }

    public List<GameReport> GetCurrentGameReport()
    {
		List<GameReport> reports = new List<GameReport>();
		
        // ArcadePlus reports tap hits and hold hits. The other modes report failures, over-speed
        // taps and time offset.
        if (EnterPlayCommand == ScreenCommand.StartPianoArcadePlus)
        {
            int missed = this.totalKeyCount - this.clickKeyCount - this.pressKeyCount;
            if (missed < 0) missed = 0;
			
            reports.Add(new GameReport() { SongName= UI.Variables["TapHits"] , SongNameEn=UI.Variables["TapHits"], Count=clickKeyCount});
			
            reports.Add(new GameReport() { SongName= UI.Variables["HoldHits"] , SongNameEn=UI.Variables["HoldHits"], Count=pressKeyCount });

            return reports;
        }

		// Entries 2 and 3 are taken by position, so GetReportsTypes must return at least four
		// labels.
		string [] reportsTypes =ScreenGameReport.GetReportsTypes();
		
		reports.Add(new GameReport() { SongName = reportsTypes[2] , Count=gameReport.FailedCount});
		
		reports.Add((new GameReport() { SongName= reportsTypes[3] , Count=gameReport.OverSpeedCount }));
		
		reports.Add((new GameReport() { SongName= UI.Variables["TimeOffset"] , Count=gameReport.TimeOffset}));
		System.GC.SuppressFinalize(reportsTypes);
		reportsTypes =null;

        return reports;
    }
    /// <summary>
    /// Raises the enter screen event. overrided from parent
    /// </summary>
    public override void OnStartScreen(ScreenBundle bundle)
    {
        // The previous command is captured before the base call so that InitPlayingSongData can
        // tell a repeated Classical run (which keeps its restart clip) from any other start.
        playCommandLastTime = EnterPlayCommand;

        //initiate data
        base.OnStartScreen(bundle);

        ScreenProgress.PowerBarGraphic.SetPower(0.001f);
		
		isShowingPressedEffect =false;

        // While a popup is open, the run state is left untouched.
        if (ToolbarRoot.Instance.IsPopUpOn()) return;

        isGameDoneSucceeded = false;
        //delete score animation inside 
        flyScoreSaved = 0;
        lastTimeFlyScore = 0;

        //clear time used variable
        this.totalScore = 0;
		this.totalKeyCount=0;
        this.clickKeyCount = 0;
        this.pressKeyCount = 0;

        //theme color
        selectedTheme = PlayerPrefs.GetString(ScreenTheme.ThemeSetting, ScreenTheme.DefaultTheme);

        // Without a selected karaoke id, counters are reset but no song data or board is built.
        if (StaticConfig.CurKaraokeID <= 0)
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "OnStartScreen() IGNORED AS StaticConfig.CurKaraokeID <= 0.");
            }
            return;
        }

        // The stored fingering id indexes ModeSequences in InitTapPerBarInfo, so it must lie
        // within that array.
        curFingeringId = PlayerPrefs.GetInt(ScreenFingering.PrefName, (int)FingeringMode.Mode1234);
        gameReport.FingeringId = curFingeringId;

        //result may set from parameter
        this.InitPlayingSongData();

        //check to see if usage should display
        if(ScreenBase.isShowingDialogUsage)
        {
            dialogLyrics.style.display = "none";
        }
    }

    public override void OnScreenResult(ScreenBundle bundle)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnScreenResult() entered with bundle.Command:{0}.", bundle.Command);
        }

        base.OnScreenResult(bundle);

        //check command first
        if (bundle.Command == ScreenCommand.StartConvertToMp3AndSaveToDB)
        {
            // After recording conversion, the result passed on is 0 for SingInShow and the tap
            // count otherwise, set only once the alert is dismissed.
            ToolbarRoot.Instance.PopAlertDialogAfterDelay(UI.Variables["RecordDone"], UI.Variables["PublishHint"], (int selectedIndex) =>
            {
                if (EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
                {
                    dataBundle.ResultInt = 0;
                }
                else //singin tape
                {
                    dataBundle.ResultInt = clickKeyCount;
                }
                this.SetScreenResult(dataBundle);
            }, new string[] { UI.Variables["Ensure"] });

            return;
        }

        //check command st
        if (bundle.Command == ScreenCommand.StartLoading)
        {
            // A loading result rebuilds the board and stops here, skipping share and result
            // handling.
            this.InitPlayingSongData();
            return;
        }
        else if (bundle.Command == ScreenCommand.StartGameReportL2)
        {
            // When the report screen returns, the report is saved before the share dialog or the
            // result coroutine runs.
            this.SaveGameReport();
        }

        //check whether to show share dialog,WebPage
        if (this.CheckAndPopShareWebPageToWeixinDlg())
            return;

        // Reached only when no share dialog was opened by the check above.
        DoSetScreenResultCoRoutine(dataBundle);
    }

    /// <summary>
    /// Inits the playing song data.
    /// </summary>
    protected override void InitPlayingSongData()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "InitPlayingSongData() ENTERED.");
        }

        base.InitPlayingSongData();
       
        InitTapPerBarInfo();

        // playedClipIndex and the section start are reset unless this is a repeat of a Classical
        // run, or Arcade was stopped by a failure (which a revive reuses).
        if (EnterPlayCommand != playCommandLastTime || EnterPlayCommand != ScreenCommand.StartPianoClassical)
        {
          if (!isArcadeGameStopped)
          {
            playedClipIndex = 0; 
            lastFirstIndexInSongSection = 0;
          }
        }

        currentDurationTime = 0;

        //player paused before bgaudio ready,remember to change it back to false
        SystemManager.MusicInstance.IsMusicPaused = true;
        //init other datas
        this.Init();

        //close the usagedialog if it is showing
        BaseUI.SwitchLoadingMsgBoxDialog(false);

        //Arcade Plus mode,autoplay when no usage. for ScreenBase.isShowingDialogUsage set at StartScreen() handler after OnScreen()
        if (!ScreenBase.isShowingDialogUsage&& EnterPlayCommand == ScreenCommand.StartPianoArcadePlus)
        {
            // ArcadePlus scrolls on its own. When the usage dialog is showing, the start is
            // deferred to OnClosedUsageHelpDlg.
            ToolbarRoot.Instance.StartCoroutine(CoroutineAutoPlay(curTargetBlockId, false));
        }
    }


    /// <summary>
    /// Must run after every rewrite of a layer's innerHTML, because the new tile elements carry no
    /// handlers. Both plain and active tiles get press and release handlers.
    /// </summary>
    protected void SetEventHandlers4PianoKey(Element area)
    {
        List<Element> elements = area.getElementsWithProperty("class", "piano-block");
        for (int i = 0, count = elements.Count; i < count; i++)
        {
            elements[i].OnMouseDown += this.OnClickPianoKey;
			elements[i].OnMouseUp +=this.OnMouseUpPianoKey;
        }

        elements = area.getElementsWithProperty("class", "piano-block-active");
        for (int i = 0, count = elements.Count; i < count; i++)
        {
            elements[i].OnMouseDown += this.OnClickPianoKey;
			elements[i].OnMouseUp +=this.OnMouseUpPianoKey;
        }
    }
	
	
		
    /// <summary>
    /// Coroutine to play 
    /// </summary>
    /// <returns>The show pressed effect.</returns>
    /// <param name="column">Column.</param>
    public IEnumerator CoroutineShowPressedEffect(int column)
    {
        // Repeats the pressed effect every 0.2 s of real time until the flag is cleared by
        // release, HideGameLayers or CoroutineAutoPlay.
        while (isShowingPressedEffect)
        {
            ToolbarRoot.Instance.ShowPressedEffect(column, this.tapPerBarOfSong);
            yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(0.2f));
        }
    }
    private void OnMouseUpPianoKey(UIEvent uiEvent)
    {
        if (this.isDebugging)
        {
            LogUtil.D(TAG, "OnMouseUpPianoKey() ENTERED!");
        }

        // Releasing any tile ends the hold and clears the stored press position and its window.
        isShowingPressedEffect = false;

        clickedOffsetLeft = 0;
        clickedOffsetTop = 0;
        holdToClearTopMin = 0;
        holdToClearTopMax = 0;
        holdToClearLeftMin = 0;
        holdToClearLeftMax = 0;
    }
 
    /// <summary>
    /// Sets the region values for touch and PressedEffect
    /// </summary>
    /// <param name="clickedTop">Clicked top.</param>
    /// <param name="clickedElement">Clicked element.</param>
    /// <param name="columnIndex">Column index.</param>
    private void SetHoldToClearRegion(int clickedTop, Element clickedElement, int columnIndex)
    {
        // Only the first call of a hold starts the effect coroutine; later calls just refresh the
        // window.
        if (!isShowingPressedEffect)
        {
            isShowingPressedEffect = true;

            ToolbarRoot.Instance.StartCoroutine(this.CoroutineShowPressedEffect(columnIndex));
            pressingEffectColumnIndex = columnIndex;
        }

        clickedOffsetLeft = clickedElement.Style.Computed.OffsetLeft;
        // The stored top is half the tile's offset, with a ±5 window around it and around the left
        // offset. Example: top 800 and left 270 give 395–405 and 265–275.
        clickedOffsetTop = clickedTop / 2;

        holdToClearTopMin = clickedOffsetTop - 5;
        holdToClearTopMax = clickedOffsetTop + 5;
        holdToClearLeftMin = clickedOffsetLeft - 5;
        holdToClearLeftMax = clickedOffsetLeft + 5;
    }
	
	 protected override void PopConfirmQuitDlg()
    {
         dialogLyrics.style.display = "none";

        ToolbarRoot.Instance.PopAlertDialog(
            UI.Variables["ConfirmToQuit"],
            null,
        (selectedIndex) =>
        {
            // Button 1 confirms and ends the run through the failure path. Cancel brings the
            // lyrics dialog back, which was hidden above.
            if (selectedIndex == 1)
            {
                DoFailedGameFinish();
            }
            else  
            {
                CheckAndShowLyricsDlg();
            }
        }, new string[] { UI.Variables["Cancel"], UI.Variables["Ensure"] });
    }

 
 
    private void ShowTargetDestroyedEffect(Element clickedElement, int columnIndex)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "ShowTargetDestroyedEffect() CREATED ClickedEffect for columnIndex={0}.", columnIndex);
        }
        
         // Hiding the tap tile prevents a second touch from counting it. Each call adds one tap
         // and ScorePerClick to the fly score.
         clickedElement.style.display = "none";
        ToolbarRoot.Instance.ShowClickedEffect(columnIndex, tapPerBarOfSong);
        clickKeyCount++;

        ShowElemReceivedScore(ScorePerClick);
    }

    /// <summary>
    /// Call or in coroutine to play audio
    /// </summary>
    /// <param name="uiEvent">UI event.</param>
    private void OnClickPianoKey(UIEvent uiEvent)
    {
        // Touches are dropped while the usage dialog is shown, so taps meant for the dialog do not
        // count.
        if (uiEvent == null || uiEvent.target == null)
        {
            LogUtil.E(TAG, "OnClickPianoKey() IGNORED AS uiEvent==null|| uiEvent.target==null");
            return;
        }
         
        if (ScreenBase.isShowingDialogUsage)
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "OnClickPianoKey() IGNORED AS BaseUI.IsShowingDialogUsage=true.");
            }

            return;
        }

        if (isDebugging)
        {
            LogUtil.D(TAG, "OnClickPianoKey() ENTERED WITH uiEvent.target['id']={0}.", uiEvent.target["id"]);
        }

        //now deal with touch to clear,restore value from row1_3
		//for ARCADE &ArcadePlus mode added
        if(EnterPlayCommand == ScreenCommand.StartPianoArcadePlus||
			EnterPlayCommand == ScreenCommand.StartPianoPlay||
			EnterPlayCommand == ScreenCommand.StartPianoSingInShow||
			EnterPlayCommand == ScreenCommand.StartPianoSingInTap)
        {
            // These four modes scroll by themselves through CoroutineAutoPlay; a touch is only
            // checked against the position window and, for ArcadePlus, for tap or hold tiles.
            Element elem = uiEvent.target;
            string clickedInner = elem.innerHTML;
            int clickedTop = elem.Style.Computed.OffsetTop;
            if (isDebugging)
            {
                LogUtil.D(TAG, "OnClickPianoKey() ENTERED WITH clickedTop={0}.", clickedTop);
            }
            // Example on a 1920-pixel screen: a tile at top 300 is ignored, and a tile at top 2
            // also opens the quit dialog before being ignored.
            if (clickedTop <= this.row3TopMin || clickedTop >= this.row3TopMax)
            {
                if (clickedTop < row1TopMax)
                {
                    this.PopConfirmQuitDlg();
                }

                if (isDebugging)
                {
                    LogUtil.D(TAG, "OnClickPianoKey() IGNORED WITH clickedTop={0},row3TopMin={1},row3TopMax={2}.", clickedTop, this.row3TopMin, row3TopMax);
                }
                return;
            }
            //weather continue
            if (EnterPlayCommand == ScreenCommand.StartPianoPlay || EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
            {
                // In Play and SingInShow, touches inside the window do nothing more; autoplay
                // accepts tiles itself.
                return;
            }

            // SingInTap scrolls through taps and uses the normal acceptance path.
            if ( EnterPlayCommand == ScreenCommand.StartPianoSingInTap)
            {
                this.DoClickPianoKey(uiEvent.target);
                return;
            }

            // The row's dataindex gives the zero-based column used for the effect.
            int columnIndex = SafeConvert.ToInt32(elem.parentNode.parentNode["dataindex"]);
            if (clickedInner == blockCharTemplate)
            {
                this.ShowTargetDestroyedEffect(elem, columnIndex);
                return;
            }
            else if (clickedInner == blockHoldTemplate)
            {
                this.SetHoldToClearRegion(clickedTop, elem, columnIndex);

                return;
            }
            //for target row in last layer
            string elemRowId = elem["id"].Replace("row", string.Empty);
            string[] ss = elemRowId.Split('_');
            if (ss != null && ss.Length == 2)
            {
                int row = SafeConvert.ToInt32(ss[0]);
                columnIndex = SafeConvert.ToInt32(ss[1]);
                string targetBlockId = string.Format(blockIdTemplate, row + 1, columnIndex);
                Element targetElement = this.layerActive.getElementByAttribute("id", targetBlockId);

                if (targetElement == null)
                {
                    targetElement = this.layerBehind.getElementByAttribute("id", targetBlockId);
                }

                if (targetElement != null)
                {
                    clickedInner = targetElement.innerHTML;
                    if (clickedInner == blockCharTemplate)
                    {
                        this.ShowTargetDestroyedEffect(targetElement, columnIndex - 1);

                        return;
                    }
                    else if (clickedInner == blockHoldTemplate)
                    {
                        this.SetHoldToClearRegion(clickedTop, elem, columnIndex - 1);

                        return;
                    }
 
                }
            }

            return;
        }

        DoClickPianoKey(uiEvent.target);
    }
	
	 private void DoFailedPianoKey(Element clickedElement)
    {
        //wrong
        SystemManager.AudioInstance.PlayOneShotThisSound(ToolbarRoot.LevelFailedClip);
		
		if(clickedElement != null)
		{
			// The tile flashes from white to red over TimeAnimateBackground.
			clickedElement.style.backgroundColor = "#ffffff;";
            clickedElement.animate("background-color:#ff0000;", TimeAnimateBackground);
		}
		
        //pause audiosource 
        SystemManager.MusicInstance.PauseMusicDirectly();
        
		dialogLyrics.style.display="none";
        //show gamefailed dialog
        gameFailedDlg.style.display = "block";
        // isGamePaused makes DoClickPianoKey ignore further taps until DoGameFailedContinue clears
        // it.
        this.isGamePaused = true;

        if (EnterPlayCommand == ScreenCommand.StartPianoArcade)
        {
            isArcadeGameStopped = true;
        }
    }
	private void DoClickPianoKey(Element clickedElement)
    {
        if (clickedElement == null)
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "DoClickPianoKey() IGNORED AS clickedElement == null");
            }
            return;
        }

        
        string curElementId = clickedElement["id"];

        if (isDebugging)
        {
            LogUtil.D(TAG, "DoClickPianoKey() ENTERED with curElementId={0},curTargetClipIndex={1}.", curElementId, curTargetClipIndex);
        }

        // Taps are ignored after a failure until the player revives.
        if (isGamePaused)
        {
            return;
        }
        AudioFilePlayer.PlayingSequenceNo = 1;

        Element targetElement;
        string clickedKey = clickedElement["key"];
        // Touching another column of the target row fails the run, except in SingInTap. The
        // membership test is a substring search over the concatenated ids.
        if (curWrongKeys.Contains(curElementId)&&EnterPlayCommand != ScreenCommand.StartPianoSingInTap)
        {
            this.DoFailedPianoKey(clickedElement);

            //game report
            gameReport.FailedCount++;

            return;
        }

        // curRightKeys holds the target and the cells directly above and below it in the same
        // column. Anything else that is not a wrong key is ignored without penalty.
        if (!curRightKeys.Contains(curElementId))
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "DoClickPianoKey() IGNORED AS  curRightKeys={0} DOES NOT CONTAIN curElementId={1}.", curRightKeys, curElementId);
            }
            return;
        }

        //the game starts
        if (curTargetKey == ScreenPiano.KeyOfStart)
        {
            // The start tile begins the run. Arcade resumes music 0.2 s later from the restart
            // clip and starts autoplay with isUnpausing so the sound is not restarted. Sing-in
            // modes start recording.
            this.isGameStarted = true;
            testBeginTime = Time.realtimeSinceStartup;
			
			switch(EnterPlayCommand)
			{
			case ScreenCommand.StartPianoArcade:
				  isArcadeGameStopped = false;
				  //play Music ,delay 0.2 seconds so that clips MoveUpTiles completed
				  SystemManager.MusicInstance.IsMusicPaused = true;
				  ToolbarRoot.Instance.DoActionAfterDelay(0.2f,()=>{ SystemManager.MusicInstance.UnpauseMusicDirectly(true, false, audioClipKeys[playedClipIndex].StartTime); });
                  ToolbarRoot.Instance.StartCoroutine(CoroutineAutoPlay(curTargetBlockId,true));
				break;
            case ScreenCommand.StartPianoSingInTap:
            case ScreenCommand.StartPianoSingInShow:
                this.StartToRecordKaraoke();
                break;
			}
        }
		
        //play sound
		if(EnterPlayCommand == ScreenCommand.StartPianoClassical || EnterPlayCommand == ScreenCommand.StartPianoSingInTap)
        {
			// Classical and SingInTap play the clip belonging to the tile just accepted, i.e. the
			// clip before the new target.
			if (audioClipKeys != null)
			{
				if (curTargetKey != ScreenPiano.KeyOfStart && curTargetClipIndex>=1)
				{
					// A clip starting beyond the music's length means the song is done, so the run
					// succeeds.
					currentAudioClipKey = audioClipKeys[curTargetClipIndex - 1];
					//check to see whether the real press is as fast as the audio was played,only in this Class mode
					if (currentAudioClipKey.StartTime > SystemManager.MusicInstance.TotalSeconds)
					{
						this.DoSucceededGameFinish();
						return;
					}
					currentAudioTime = SystemManager.MusicInstance.GetAudioTime();
					bool isPressTooFast = false;
					// The over-speed check applies only to a section's first clip, after a
					// previous clip and while audio is playing. Example: previous duration 0.5,
					// audio at 10.0 and clip start 11.2 give 1.2 > 1.0, so the tap counts as too
					// fast.
					if (currentAudioClipKey.IsFirstInSongSection && currentDurationTime > 0 && currentAudioTime > 0 && (currentAudioClipKey.StartTime - currentAudioTime > currentDurationTime * 2f))
					{
						if (isDebugging)
						{
							LogUtil.D(TAG, "DoClickPianoKey() IGNORED AS  currentAudioClipSection.StartTime({0}) - currentAudioTime({1}) > currentDurationTime({2}).", currentAudioClipKey.StartTime, currentAudioTime, currentDurationTime);
						}

						ToolbarRoot.Instance.ToastMessageShow(UI.Variables["TapSlower"]);
                        //add recod for overspeed
                        gameReport.OverSpeedCount++;
                        isPressTooFast = true;
                    }
					if(isDebugging)
                    {
                        LogUtil.D(TAG, "DoClickPianoKey() GOT currentAudioTime({0}),currentDurationTime({1}).", currentAudioTime, currentDurationTime);
                    }
					
					// Stored for the next tap's over-speed check.
					currentDurationTime = currentAudioClipKey.Duration;

                    SystemManager.MusicInstance.PlayStaticSoundWithOffset(currentAudioClipKey.StartTime, currentDurationTime, curTargetClipIndex, currentAudioClipKey.IsFirstInSongSection,isPressTooFast);
					if(currentAudioClipKey.IsFirstInSongSection)
					{
						// Remembers where this section starts so SetPlayedClipIndex can restart
						// here after a failure.
						lastFirstIndexInSongSection = curTargetClipIndex - 1;

					}
				}
				else if (curTargetKey == ScreenPiano.KeyOfStart && lastFirstIndexInSongSection == 0)
				{
                    // The start tile at the very beginning plays the intro, from 0 up to the first
                    // clip's start time.
                    SystemManager.MusicInstance.PlayStaticSoundWithOffset(0, audioClipKeys[0].StartTime,0, true,false);
				}
				else
				{
					// Past a section restart, the start tile only plays a tap sound.
					SystemManager.AudioInstance.PlayOneShotThisSound(ToolbarRoot.TapClip);
				}
			}
        }


        //show effect,temporarily here,shoud roll back
        bool showEffect=true;
        //for avoiding mutiple effect each left
        if (curTargetClipIndex < MaxLettersPerNote)
        {
            // Play and SingInShow show no click effect for clips below index 12; elsewhere each
            // accepted tile adds one tap.
            if (EnterPlayCommand == ScreenCommand.StartPianoPlay || EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
            {
                showEffect=false;
            }
        }

			//show effect
        if (showEffect)
        {
            // The effect and the tap count use the touched tile's column, which for neighbour hits
            // in curRightKeys is the target's column anyway.
            int columnIndex = SafeConvert.ToInt32(clickedElement.parentNode.parentNode["dataindex"]);
            ToolbarRoot.Instance.ShowClickedEffect(columnIndex, this.tapPerBarOfSong);
            clickKeyCount++;
        }

        //change passed color
        if (this.curTargetBlockId == curElementId)
        {
            // Both direct hits and hits on a neighbour mark the target tile itself as passed.
            clickedElement.style.backgroundColor = ScreenPiano.PassedBackground;
            targetElement = clickedElement;
        }
        else
        {
            targetElement = PowerUI.UI.document.getElementById(this.curTargetBlockId);
            if (targetElement == null)
            {
                LogUtil.E(TAG, "DoClickPianoKey() IGNORED AS  targetElement == null with curTargetBlockId={0}.", curTargetBlockId);
                return;
            }
            targetElement.style.backgroundColor = ScreenPiano.PassedBackground;
        }

        //active the last mode,check final game passed condition
        if (this.curTargetBlockId == finalGameKeyBlockId)
        {
            // Accepting the tile marked final by CreateRowsHtml ends the run before any advance.
            this.DoSucceededGameFinish();

            return;
        }

        //up,and change current status
        string nextBlock = targetElement["nextid"];
        // Advancing needs the next target in the document. A missing id leaves the current target
        // unchanged, so the same tile can be accepted again.
        if (!string.IsNullOrEmpty(nextBlock))
        {
            Element nextElement = PowerUI.UI.document.getElementById(nextBlock);
            if (nextElement != null)
            {
                curRightKeys = nextElement["right"];
                curWrongKeys = nextElement["wrong"];
                curTargetKey = nextElement["key"];
                curTargetBlockId = nextElement["id"]; 
                LogUtil.E(TAG, "DoClickPianoKey() GOT curTargetKey={0} WITH  nextid={1}.", curTargetKey, nextBlock);


                // The key attribute holds the clip key's Id, and the game uses it as the new clip
                // index.
                curTargetClipIndex = SafeConvert.ToInt32(curTargetKey);
            }
            else
            {
                LogUtil.E(TAG, "DoClickPianoKey() IGNORED AS GOT NULL ELEMENT OF nextid={0}.", nextBlock);
                return;
            }
        }
        else
        {
            LogUtil.E(TAG, "DoClickPianoKey() IGNORED AS GOT EMPTY nextid={0}.", nextBlock);
            return;
        }



        //only Arcade mode directly move up after play note
        if (EnterPlayCommand != ScreenCommand.StartPianoArcade)
        {
            // Arcade rows scroll through autoplay, so a tap instead lowers rowMovedCount by one
            // (outside the last layer). MoveDownToNextRow fails the run once the count reaches 4.
            this.MoveDownToNextRow(curTargetClipIndex);
        }
        else if (!isLastLayer) // the last layer's rows are not counted (MoveDownToNextRow)
        {
            //retrain automove in Arcade need not adjust rowmoving
            rowMovedCount--;
        }
        
        //finally see whether to show preludetosing
        this.ShowPreludeToSing();
    }

    /// <summary>
    /// move to next row,and change current status
    /// </summary>
    /// <param name="count">Count.</param>
    private void MoveUpRowsOfCount(int count)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "MoveUpRowsOfCount() ENTERED.");
        }

        // Only 1 to 3 rows are moved. Each row is 25% of the layer's offset, e.g. top "-150%" with
        // count 2 becomes "-200%"; hidden layers are left alone.
        if (count <= 0 || count >= 4)
        {
            return;
        }

        string parentOffsetTopString = string.Empty;
        int parentOffsetTop = 0;

        if (layerActive.style.display == "block")
        {
            parentOffsetTopString = layerActive.style.top;
            parentOffsetTop = SafeConvert.ToInt32(parentOffsetTopString.Replace("%", string.Empty));
            parentOffsetTop -= count * 25;
            layerActive.style.top = string.Format("{0}%", parentOffsetTop);

            if (isDebugging)
            {
                LogUtil.D(TAG, "MoveUpRowsOfCount() set layerActive.style.top={0}%.", parentOffsetTop);
            }
        }

        if (layerBehind.style.display == "block")
        {
            parentOffsetTopString = layerBehind.style.top;
            parentOffsetTop = SafeConvert.ToInt32(parentOffsetTopString.Replace("%", string.Empty));
            parentOffsetTop -= count * 25;
            layerBehind.style.top = string.Format("{0}%", parentOffsetTop);

            if (isDebugging)
            {
                LogUtil.D(TAG, "MoveUpRowsOfCount() set layerBehind.style.top={0}%.", parentOffsetTop);
            }
        }
    }

    private void SetLyricsLineHighlightTexts(int index)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "SetLyricsLineHighlightTexts() ENTERED WITH index={0}", index);
        }
        // Lyrics run two clips behind the progress index and are grouped in lines of 8 clips, with
        // a highlight line and a following line.
        int progress = index - 2;

        if (progress < 0)
        {
            return;
        }

        if (curSong == null) return;

        if(progress==0)
        {
            elementLyricsLineHighlight.style.display="block";
            elementLyricsLineNext.style.display="block";
        }
        // Example: index 12 gives progress 10, so mod 2 only lights word 2 of the current line.
        // Index 10 gives progress 8, which rebuilds the line from clips 8–15 and the next line
        // from 16–23, clipped to the last clip.
        int mod = (progress) % 8;
        int min = progress - mod;
        int ending = System.Math.Min(progress - mod + 7, totalClipCount - 1);
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        AudioClipKey key;
        string text = string.Empty;
        // If the line has fewer children than mod, the whole line is rebuilt instead.
        if(mod!=0 && mod < elementLyricsLineHighlight.childNodes.Count)
        {
            elementLyricsLineHighlight.childNodes[mod].className = "ui-lyrics-word-on";
            return;
        }
        //mod==0

        for (int i = min; i <= ending; i++)
        {
            key = audioClipKeys[i];
            text = key.Text;
            if (string.IsNullOrEmpty(text))
            {
                text = "-";
            }
            else
            {
                text = text.EnsureLessThan(MaxLettersPerNote);
            }

            sb.Append(NoteHelper.GetLyricsWithNotes(true, key.Note, text, (i == min), curSong.Lang == SongLanguage.Chinese, true));
        }

        elementLyricsLineHighlight.innerHTML = sb.ToString();

        if (isDebugging)
        {
            LogUtil.D(TAG, "SetLyricsLineHighlightTexts() SET elementLyricsLineHighlight.innerHTML={0}", elementLyricsLineHighlight.innerHTML);
        }
        if (elementLyricsLineNext == null)
        {
            return;
        }

        //show the next line
        if (ending + 1 < totalClipCount)
        {
             sb.Clear();
            // The next line starts right after the highlighted one and is skipped when the song
            // ends there.
            int begin = ending + 1;
            ending = System.Math.Min(ending + 8, totalClipCount - 1);
            for (int i = begin; i <= ending; i++)
            {
                key = audioClipKeys[i];
                text = key.Text;
                if (string.IsNullOrEmpty(text))
                {
                    text = "-";
                }
                else
                {
                    text = text.EnsureLessThan(MaxLettersPerNote);
                }
             
                sb.Append(NoteHelper.GetLyricsWithNotes(false, key.Note, text, false, curSong.Lang == SongLanguage.Chinese, true));
            }

            elementLyricsLineNext.innerHTML = sb.ToString();
        }
    }

     /// <summary>
    /// move to next row,and change current status
    /// </summary>
    /// <param name="progressIndex">Progress index.</param>
    private void MoveDownToNextRow(int progressIndex)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "MoveDownToNextRow() ENTERED WITH rowMovedCount={0}", rowMovedCount);
        }

        // In Arcade, rowMovedCount counts autoplay rows minus accepted taps. A negative value
        // absorbs one scroll, and 4 untapped rows fail the run.
        if (EnterPlayCommand == ScreenCommand.StartPianoArcade)
        {
            if (rowMovedCount <= -1)
            {
                rowMovedCount++;
                return;
            }

            if (rowMovedCount >= 4)
            {
                //game failed
                this.DoFailedPianoKey(null);
                return;
            }
        }

        //set power bar
        ScreenProgress.PowerBarGraphic.SetPower(progressIndex / (float)this.totalClipCount);

        // The power bar shows progress as progressIndex / totalClipCount. In SingInTap the
        // recording label shows the clip start against the song length.
        if (EnterPlayCommand == ScreenCommand.StartPianoSingInTap && SystemManager.MusicInstance.TotalSeconds>0)
        { 
            elemRecordingTime.innerHTML = string.Format("{0} / {1}", audioClipKeys[progressIndex].StartTime, SystemManager.MusicInstance.TotalSeconds);
        }

        //update visible animate to functions
        this.CheckToSwapLayer(true, true,animateTimeLayer);

        //if it is the last later,just return
        if (isLastLayer)
        {
            // On the last layer there is no Arcade row counting and no lyric update.
            return;
        }

        // Counting happens after the scroll, so the fourth unanswered scroll still moves and the
        // next call fails.
        if (EnterPlayCommand == ScreenCommand.StartPianoArcade)
        {
            rowMovedCount++;
        }
        this.SetLyricsLineHighlightTexts(progressIndex);
    }
    public IEnumerator MovePianoKeySmoothly(Element target, int start, int end)
    {
        // Steps the top in 15% increments, one frame each, then snaps to end. Example: -100 to -40
        // shows -85, -70, -55, -40 and then -40; if start+15 exceeds end, it jumps straight to
        // end.
        int i = start + 15;
        while (i <= end)
        {
            target.style.top = string.Format("{0}%", i);

            yield return null;
            
            i += 15;
        }
        //just in case
        target.style.top = string.Format("{0}%", end);
    }

    /// <summary>
    /// Sets the content of page title
    /// </summary>
    /// <param name="reset">If set to <c>true</c> reset.</param>
    public void SetPageTitle(bool reset)
    {
        Element page = PowerUI.UI.document.getElementById("PageTitle");

        if (page == null)
        {
            return;
        }

        // The title element is cleared whenever it exists.
        page.innerHTML = string.Empty;

    }

    protected override void SetLayerHtmlWithLoop(Element layer, bool isFirstLayer)
    {
        // Each call takes the next layer slot, so lastId advances by layerRowCount per layer.
        int lastId  = layerShowedCount++ * this.layerRowCount;
         
        //the progress index start at  - 1
        int retrieveCountTotal = this.totalClipCount - lastId - (playedClipIndex + 1);

        // Remaining clips counted from the restart clip. Example: 40 clips, 8 rows per layer,
        // played index 0: slot 1 gets 31 left and 8 rows, slot 4 gets 7 rows and marks the final
        // key, and slot 5 finds none and sets isLastLayer.
        int retrieveCount = layerRowCount;

        // With nothing left, the layer's old HTML is kept and the offsets below still use a full
        // layer.
        if (retrieveCountTotal > 0)
        {
            int count = Math.Min(retrieveCountTotal, layerRowCount);
            layer.innerHTML = this.CreateRowsHtml(lastId, count,  retrieveCountTotal <= layerRowCount);

            this.SetEventHandlers4PianoKey(layer);

            retrieveCount = count;
        }
        else
        {
            ////no more loop
            isLastLayer = true;
        }

        //compare game data
        int offsetTop = 0;
        // The first layer is placed so its lowest rows are on screen: one more row shows in the
        // self-scrolling modes. Example: 8 rows give -175% there and -150% otherwise. Later layers
        // wait hidden one full layer above, e.g. -200%.
        if (isFirstLayer)
        {
            layer.style.display = "block";
			
			if(EnterPlayCommand == ScreenCommand.StartPianoArcadePlus||
			EnterPlayCommand == ScreenCommand.StartPianoPlay||
			EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
			{
				offsetTop = -25 * (retrieveCount - 1);
			}
			else
			{
            offsetTop = -25 * (retrieveCount - 2);
		}
        }
        else
        {
            layer.style.display = "none";
            offsetTop = -25 * retrieveCount;
        }
        string top = string.Format("{0}%", offsetTop);

        layer.style.top = top;
        if (isDebugging)
        {
            LogUtil.D(TAG, "SetLayerHtmlWithLoop()  ENTERED WITH layerBehind[id={0}]. Active layer[id={1}].style.top  changed to {2}.", layerBehind.id, layer.id, top);
        }
    }

    public void SetUnknownWordsCommandText(string text)
    {
        Element page = PowerUI.UI.document.getElementById("UnknownWordsCommandText");

        if (page == null)
        {
            return;
        }

        // textContent puts the text in as-is, without parsing it as HTML.
        page.textContent = text;
    }

    private void SendLearnRecordAndResetGameData()
    {
        ToolbarRoot.Instance.MainActivityLogic.SaveUserLearnRecord(90, totalScore, 0);

        //restore time in case
        testBeginTime = 0;
    }

    /// <summary>
    /// Gets the current play mode string.
    /// </summary>
    /// <returns>The play mode string.</returns>
    private string GetPlayModeString()
    {
		// Unknown commands fall into the Classical label via default.
		switch(EnterPlayCommand)
		{
            case ScreenCommand.StartPianoClassical:
            default:
			return  UI.Variables["ModeClassical"];
			case ScreenCommand.StartPianoPlay:
			return  UI.Variables["ModePlay"];
			case ScreenCommand.StartPianoArcade:
			return  UI.Variables["ModeArcade"];
			case ScreenCommand.StartPianoArcadePlus:
			return  UI.Variables["ModeArcadePlus"];
			case ScreenCommand.StartPianoSingInTap:
			return  UI.Variables["ModeSingInTap"];
            case ScreenCommand.StartPianoSingInShow:
			return  UI.Variables["ModeSingInShow"];
            }
    }

    /// <summary>
    /// Pops the share to weixin dlg.
    /// </summary>
    protected override void PopShareToWeixinDlg()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "PopShareToWeixinDlg() ENTERED.");
        }

        // Share prompt with three buttons, where index 2 is Cancel. The share title carries the
        // current totalScore.
        ToolbarRoot.Instance.PopAlertDialog(
       string.Format(UI.Variables["ShareTitle"],totalScore),
       null,
       (selectedIndex) =>
       {
           if (selectedIndex != 2)
           {
               // A failing share attempt is only logged; the result hand-off below still runs.
               try
               {
                   bool isFriend = (selectedIndex == 0);
                   string songName = this.curSong.Name;
                   string title = string.Format(UI.Variables["ShareToWechatTitle"], songName);
                   string description = string.Format(UI.Variables["ShareToWechatDescription"], GetPlayModeString(), totalScore);
                   string thumbnailPath = StaticUrl.UrlOfThumbnailImg;

                   DoWeixinShare(title, StaticUrl.UrlShareSongScore, description, thumbnailPath, isFriend);

                   WeiboType type = selectedIndex == 0 ? WeiboType.ShareToWeChatGroup : WeiboType.ShareToWeChatFriend;
                   ToolbarRoot.Instance.MainActivityLogic.SendAddWeiboRequest(type, string.Format("{0}-{1}\"", title, totalScore));
               }
               catch (Exception ex)
               {
                   LogUtil.E(TAG, "PopShareToWeixinDlg() got exception message:{0},StackTrace:{1}.", ex.Message, ex.StackTrace);
               }
           }


           //above is not over,so delay to next stage
            this.SetScreenResult( dataBundle);
            // For every choice, the result is passed on at once, the learn record is sent 2
            // seconds later and the next karaoke id is chosen.
            ToolbarRoot.Instance.DoActionAfterDelay(2f, new VoidToVoidCallBack(this.SendLearnRecordAndResetGameData));

            StaticConfig.CurKaraokeID = this.GetSelectedToPlayKaraokeID(true);
        }, new string[] { UI.Variables["ShareToWechatGroup"], UI.Variables["ShareToWechatFriend"], UI.Variables["Cancel"] });
    }

 
	/// <summary>
	/// Dos the succeeded game finish.pop result dialog in 1 second
	/// </summary>
    protected override bool DoSucceededGameFinish()
    {
		// The base handler runs before the guard, so it also runs on repeated calls.
		base.DoSucceededGameFinish();
		if(isDebugging)
		{
            LogUtil.D(TAG, "DoSucceededGameFinish() ENTERED with isGameDoneSucceeded:{0}.",isGameDoneSucceeded);
		}
		
		if(isGameDoneSucceeded)
		{
			if(isDebugging)
			{
                LogUtil.D(TAG, "DoSucceededGameFinish() IGNORED AS isGameDoneSucceeded={0}",isGameDoneSucceeded);
			}	
			return false;
		}
		
        isGameDoneSucceeded = true;
		
		// Arcade only stops autoplay. The sing-in modes stop recording and return without a
		// report.
		if(EnterPlayCommand ==ScreenCommand.StartPianoArcade )
		{
			isArcadeGameStopped = true;
		}
		else if(EnterPlayCommand == ScreenCommand.StartPianoSingInShow || EnterPlayCommand == ScreenCommand.StartPianoSingInTap)
		{
            ToolbarRoot.Instance.StartCoroutine(DoStopRecording());

            dialogLyrics.style.display = "none";

			RedirectToScreenProgress();    
			
			return true;
		}

		
        //calculate the total seconds,then get the time used
        gameReport.TimeOffset = Mathf.Abs((int)SystemManager.MusicInstance.GetAudioTime() - this.gameReport.TimeUsed);
        


		// The TimeOffset above is the absolute gap between whole audio seconds and TimeUsed, e.g.
		// 95.7 s and 90 give 5 (2500 points off in scoring). The next run starts from clip 0.
		this.playedClipIndex = 0;

        // The sing-in modes have already returned, so this branch acts for Play. Without a
        // karaoke, Play stops here.
        if (EnterPlayCommand == ScreenCommand.StartPianoPlay || EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
        {
            if(EnterPlayCommand == ScreenCommand.StartPianoPlay && curKaraoke==null)
            {
                if (isDebugging)
                {
                    LogUtil.D(TAG, "DoSucceededGameFinish() IGNORED AS curKaraoke == null");
                }
                return true;
            }
             

            //restore current lyrics and other data
            this.HideGameLayers();
            dataBundle.ResultInt = 0;
            //return to class progress
            this.SetScreenResult(dataBundle);
        }
        else
        {
			// The remaining modes play the completion sound and open the single-game report.
			SystemManager.AudioInstance.PlayOneShotThisSound(ToolbarRoot.LevelCompleteClip);
			
            this.ShowSingleGameReport();

            //debug just ensure old data erased
            StaticConfig.SaveConfigDataToCookie();
        }
		
		return true;
    }

    private void ShowSingleGameReport()
    {
        this.HideGameLayers();

		ScreenBundle bundle = new ScreenBundle();
        // OnScreenResult saves the report when a StartGameReportL2 result comes back.
        bundle.Command = ScreenCommand.StartGameReportL2;
        bundle.CommandInt = (int)GameReportType.SingleGameDone;
        bundle.CommandString = string.Empty;
        //Restore current screen
		StartScreen(ScreenPage.GameReportL2, bundle);
    }

    /// <summary>
    /// Resets the state of the game.
    /// </summary>
    private void ResetGameData()
    {
        // layerShowedCount must be 0 before the board is built, because SetLayerHtmlWithLoop
        // derives row numbers from it.
        lastKeyBlockId = string.Empty;
        finalGameKeyBlockId = string.Empty;
        isGameStarted = false;
        isGamePaused = false;
        this.layerShowedCount = 0;
        this.rowMovedCount = 0;
    }
 
    /// <summary>
    /// Creates rows with specific each rowsHtml
    /// </summary>
    /// <param name="lastId">Identifier.</param>
    /// <param name="retrieveCount">Retrieve count.</param>
    protected string CreateRowsHtml(int lastId, int retrieveCount, bool setFinalKey)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "CreateRowsHtml() ENTERED WITH lastId={0},retrieveCount={1},setFinalKey={2},playedClipIndex={3},tapPerBarOfSong={4}.", lastId, retrieveCount, setFinalKey, playedClipIndex, tapPerBarOfSong);
        }

        // A request for more rows than clips, or for none, yields empty HTML.
        if (retrieveCount > this.totalClipCount || retrieveCount <= 0)
        {

            LogUtil.E(TAG, "CreateRowsHtml() IGNORED AS retrieveCount={0} > poetryPianonamecnCount={1}|| retrieveCount<=0.", retrieveCount, totalClipCount);
            return string.Empty;
        }

        int indexOfKey = 0;


        //stringbuilder to store html content,
        System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
        System.Text.StringBuilder innerIds = new System.Text.StringBuilder(50);
        //arrangement positions of keys
        string rowId = string.Empty;
        string elementId = string.Empty;
        string key = string.Empty;
        string rightKeys = string.Empty;
        string wrongKeys = string.Empty;
        string describe = string.Empty;
        AudioClipKey ss =null;
        string clipText = string.Empty;
        string nextId = string.Empty;

        bool setCurValues = false;
        int inputIndex = 0;

        // The first layer builds one extra row at i = -1, which becomes the start tile "row0_c" on
        // top of the regular rows.
        if (lastId == 0)
            inputIndex = -1;

        // The column chosen by the previous call for this layer's bottom row is kept, so the
        // previous layer's nextid points at a real target.
        int lastNextLayerBottomRowColumnIndex = nextLayerBottomRowColumnIndex;


        int currentModeSequenceCount=0;
		int clipIndex=0;
        int tmpIndexToUse = 0;
        // This computes the next layer's bottom-row column: random in Random mode, the sequence's
        // first entry otherwise, or, for ArcadePlus, from the DistinctIndex of the clip that row
        // will show.
        if (curFingeringId == (int)FingeringMode.Random)
        {
            nextLayerBottomRowColumnIndex = UnityEngine.Random.Range(0, tapPerBarOfSong);
        }
        else
        {
            currentModeSequenceCount = currentModeSequence.Length;
            if (EnterPlayCommand != ScreenCommand.StartPianoArcadePlus)
            {
                nextLayerBottomRowColumnIndex = (currentModeSequence[0]-1) % this.tapPerBarOfSong;
            }
            else
            {
				clipIndex=retrieveCount + lastId+playedClipIndex;
                indexOfKey = audioClipKeys[clipIndex].DistinctIndex % currentModeSequenceCount;
                nextLayerBottomRowColumnIndex= (currentModeSequence[indexOfKey]-1) % this.tapPerBarOfSong;
            }
        }


        // The top target of this layer links to the next layer's bottom target. Example: 8 rows
        // from lastId 8 with column index 1 give "row17_2".
        lastKeyBlockId = string.Format(blockIdTemplate, retrieveCount + 1 + lastId, nextLayerBottomRowColumnIndex + 1);

        if (setFinalKey)
        {
            finalGameKeyBlockId = string.Empty;
        }
		curPressedKeyIndex+= retrieveCount;

        // Rows are written from the highest number down, so the HTML lists the top row first.
        // lastKeyBlockId is replaced after each target so every target's nextid names the target
        // one row above, ending at the next layer.
        for (int i = retrieveCount - 1; i >= inputIndex; i--)
        {
            if (i != -1)
            {
				clipIndex=i+1+lastId+playedClipIndex;
                // Rows past the song's last clip are skipped entirely.
                if(clipIndex>totalClipCount)
                {
                    LogUtil.E(TAG, "CreateRowsHtml() IGNORED AS clipIndex={0} > totalClipCount={1}.",clipIndex,totalClipCount);
                    continue;
                }
				ss=audioClipKeys[clipIndex-1];
            }

            // The bottom row uses the column saved from the previous call.
            if (i == inputIndex)
            {
                indexOfKey = lastNextLayerBottomRowColumnIndex;
				
                if(isDebugging)
                {
                    LogUtil.D(TAG, "CreateRowsHtml() USE indexOfKey={0} FROM lastNextLayerBottomRowColumnIndex.",indexOfKey);
                }
            }
            else
            {
				//difference in ArcadePlus mode
				if(EnterPlayCommand == ScreenCommand.StartPianoArcadePlus)
				{
                    tmpIndexToUse = ss.DistinctIndex;
				}
				else
				{
					tmpIndexToUse=clipIndex-1;
				}
				
                if (curFingeringId == (int)FingeringMode.Random)
                {
                    indexOfKey = UnityEngine.Random.Range(0, tapPerBarOfSong);
				}
					else
					{
						// Example: sequence 1;3;2;4 with 4 columns and clip position 5 gives 5 % 4
						// = 1, entry 3, column index 2, so tile "rowN_3".
						indexOfKey = tmpIndexToUse % currentModeSequenceCount;
						indexOfKey = (currentModeSequence[indexOfKey] - 1) % this.tapPerBarOfSong;
					}
				
                
                if (isDebugging)
                {
                    LogUtil.D(TAG, "CreateRowsHtml() USE indexToUse={0},ss.DistinctIndex={1},ss.Text={2} AND GOT indexOfKey={3}.", tmpIndexToUse,ss.DistinctIndex,ss.Text,indexOfKey);
                }
            }


            //the id of each tile ROW,such as RowId_1,RowId_2,etc.
            rowId = string.Format(rowIdTemplate, i + 1 + lastId);
            //format with two arguments
            sb.AppendFormat(rowTemplateBegin, rowId,  indexOfKey);

            //the element is the pressed one of current row
            for (int j = 0; j < this.tapPerBarOfSong; j++)
            {
                //generate absolutely unique id for key
                elementId = string.Format(blockIdTemplate, i + 1 + lastId, j + 1);
                setCurValues = false;
          
                if (j == indexOfKey)
                {
                    // Because rows are written top-down, the first target written (the top row)
                    // becomes the final tile.
                    if (setFinalKey && string.IsNullOrEmpty(finalGameKeyBlockId))
                    {
                        if (isDebugging)
                        {
                            LogUtil.D(TAG , "CreateRowsHtml() SET finalGameKeyBlockId= {0}.", elementId);
                        }
                        finalGameKeyBlockId = elementId;
                    }

                    innerIds.Clear();
                    // The accepted ids are the target plus the cells one row below and one row
                    // above in the same column.
                    for (int t = 0; t < 3; t++)
                    {
                        innerIds.AppendFormat(blockIdTemplate, i + 1 + t - 1 + lastId, j + 1);
                    }

                    rightKeys = innerIds.ToString();
                    innerIds.Clear();

                    // The failing ids are every other column of the target's own row.
                    for (int t = 0; t < this.tapPerBarOfSong; t++)
                    {
                        if (t != j)
                        {
                            innerIds.AppendFormat(blockIdTemplate, i + 1 + lastId, t + 1);
                        }
                    }
                    wrongKeys = innerIds.ToString();

                    // The start tile sets the initial target state with clip index -1. It shows a
                    // "Start" label and the theme colour, except in ArcadePlus, where it stays
                    // blank.
                    if (i == -1)
                    {
                        if(EnterPlayCommand ==ScreenCommand.StartPianoArcadePlus)
                        {   
							describe = string.Empty;
							clipText =string.Empty;
                        }
                        else
                        {
							describe =string.Format(blockTextTwoTemplate, UI.Variables["Start"]); 
							clipText=selectedTheme;   
                        }
                        key = KeyOfStart;

                        this.curRightKeys = rightKeys;
                        this.curWrongKeys = wrongKeys;
                        this.curTargetKey = key;
                        this.curTargetBlockId = elementId;

                        this.curTargetClipIndex = -1;
                    }
                    else
                    {
                        // ArcadePlus marks notes as tap tiles and rests as empty tiles, and gives
                        // every other key type a hold tile. Notes, ties and slurs add to
                        // totalKeyCount.
                        if (EnterPlayCommand == ScreenCommand.StartPianoArcadePlus)
                        {
                            if (ss.KeyType == AudioClipKeyType.Note)
                            {
                                describe = blockCharTemplate;
								totalKeyCount ++;
                            }
                            else if (ss.KeyType == AudioClipKeyType.Rest)
                            {
                                describe = string.Empty;
                            }
                            else
                            {
                                describe = blockHoldTemplate;

                                if (ss.KeyType == AudioClipKeyType.Tie)
                                {
                                    totalKeyCount ++;
                                }
                                else if (ss.KeyType == AudioClipKeyType.Slur)
                                {
                                    totalKeyCount ++;
                                }
                            }
                            clipText=string.Empty;
                        }
                        else
                        {
                            describe = string.Empty;
                            clipText=selectedTheme;
                         }

                        key = ss.Id;
                    }
                    // nextid is the target written for the row above, or the next layer's bottom
                    // target for the top row.
                    nextId = lastKeyBlockId;
                    setCurValues = true;
                }
                else
                {
                    key = string.Empty;
                    rightKeys = string.Empty;
                    wrongKeys = string.Empty;
                    describe = string.Empty;
                    clipText = string.Empty;
                    nextId = string.Empty;
                }
               //format with eight arguments
		

			if (j == tapPerBarOfSong - 1)
			{
				// Non-target cells are written with empty attributes, so touching them can only
				// fail through the target's wrong list.
				sb.AppendFormat(blockTemplateNoRightBorder, elementId, clipText, key, rightKeys, wrongKeys, nextId, describe, cssBlockBorder);
			}
			else
			{
				sb.AppendFormat(blockTemplate, elementId, clipText, key, rightKeys, wrongKeys, nextId, describe,cssBlockBorder);
		 	}
                if (setCurValues)
                {
                    lastKeyBlockId = elementId;
                }
            }

            sb.AppendFormat(rowTemplateEnd);
        }

        // The first layer gets the base row; its fourth cell is omitted for three-column songs.
        if (lastId == 0)
        {
			sb.AppendFormat(layerBottomRow,cssBlockBorder,tapPerBarOfSong==3?string.Empty:layerBottomRowBlock4);
		
        }
        return sb.ToString();
    }


    private void InitiateGameUI()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "InitiateGameUI() ENTERED with totalClipCount={0},layerRowCount={1}.", totalClipCount,layerRowCount);
        }
        // With no clips, the board and lyrics are left as they were.
        if (this.totalClipCount <= 0)
        {
            LogUtil.E(TAG, "InitiateGameUI() IGNORED AS  totalClipCount <= 0");
            return;
        }

        curPressedKeyIndex = 0;
        // Random column for the start tile, which the first layer's bottom row reads through
        // lastNextLayerBottomRowColumnIndex.
        nextLayerBottomRowColumnIndex = UnityEngine.Random.Range(0, tapPerBarOfSong);

        this.InitSwapLayers();

        this.elementLyricsLineHighlight.innerHTML = string.Empty;
        this.elementLyricsLineNext.innerHTML = string.Empty;
        this.CheckAndShowLyricsDlg();
    }

    private void SetLayerHtmlNoLoop()
    {
        // Short songs repeat to fill one layer. Example: 8 rows and 3 clips give two full copies
        // plus a 2-row remainder written first with the final key, built from offsets 6, 3 and 0.
        if (this.totalClipCount >= this.layerRowCount)
        {
            layer1.innerHTML = this.CreateRowsHtml(layerShowedCount++ * layerRowCount, layerRowCount, false);

            layer2.innerHTML = this.CreateRowsHtml(layerShowedCount++ * layerRowCount, layerRowCount, false);

        }
        else
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder(1024);
            int count = this.layerRowCount / this.totalClipCount;
            //when the 1st row of next layer is yet to inited,we must init from this
            int intermediate = this.layerRowCount - (count * this.totalClipCount);

            if (intermediate > 0)
            {
                sb.Append(this.CreateRowsHtml((count * this.totalClipCount), intermediate, true));
            }
            for (int i = count - 1; i >= 0; i--)
            {
                sb.Append(this.CreateRowsHtml(i * this.totalClipCount, this.totalClipCount,false));
            }

            layer1.innerHTML = sb.ToString();
        }
    }

    public void Init()
    {
        // Game state is reset before the board is rebuilt, because building reads the reset
        // counters.
        this.ResetGameData();
        this.InitiateGameUI();

    }
	
	/// <summary>
	/// Inits the mode sequence.init row count of each layer ,update current mode sequence
	/// </summary>
    protected override void InitTapPerBarInfo()
    {
        // The fingering id indexes ModeSequences directly; the chosen string becomes the column
        // sequence.
        string sequenceStr = ScreenPiano.ModeSequences[curFingeringId];


        currentModeSequence = sequenceStr.SplitToIntArray(";");
        // Three-column songs trim the sequence to 3 or 6 entries and use 6 rows per layer. Values
        // may still be 4, which (4-1) % 3 maps to column 0. Example: 1;3;4;2 becomes columns 0, 2,
        // 0.
        if (tapPerBarOfSong == 3)
        {
            cssBlockBorder = "piano-blockof3-border";
			
            int[] tmp=currentModeSequence ;
            if (currentModeSequence.Length == 4)
            {
                currentModeSequence = new int[] { currentModeSequence[0], currentModeSequence[1], currentModeSequence[2]};
            }
            else if (currentModeSequence.Length == 8)
            {
                currentModeSequence = new int[] { currentModeSequence[0], currentModeSequence[1], currentModeSequence[2], currentModeSequence[5], currentModeSequence[6], currentModeSequence[7]};
            }

            System.GC.SuppressFinalize(tmp);
            tmp=null;
			
            layerRowCount =6;
        }
        else
        {
            cssBlockBorder = "piano-block-border";
            layerRowCount = 8;
        }
    }
	
	/// <summary>
	/// Hides the usage screen.
	/// </summary>
    public override void HideScreenPopups()
    {
		// The usage dialog is closed through the base switch, then the lyrics dialog is hidden.
		if(ScreenBase.isShowingDialogUsage)
		{
			//hide all possible dialog active and show next screen
            ScreenBase.SwitchShowUsageHelpDlg(false, EnterPlayCommand);
		}
		
		 dialogLyrics.style.display = "none";

    }

	/// <summary>
	/// Set current screen parameters,then call fatherfunc again
	/// </summary>
	/// <param name="bundle">Bundle.</param>
	public override void SetScreenResult(ScreenBundle bundle)
    {
        // The music is told the last clip index before the base class passes the result on.
        SystemManager.MusicInstance.CurClipIndex=this.totalClipCount - 1;
        //ensure hidden
        dialogLyrics.style.display = "none";
		
		base.SetScreenResult(bundle);
    }

    public void OnClosedUsageHelpDlg()
    {
        // This is where ArcadePlus autoplay starts when the usage dialog delayed it.
        if (EnterPlayCommand == ScreenCommand.StartPianoArcadePlus)
        {
            ToolbarRoot.Instance.StartCoroutine(CoroutineAutoPlay(curTargetBlockId, false));
        }

        this.CheckAndShowLyricsDlg();
    }
    public void CheckAndShowLyricsDlg()
    {

        // Lyrics show only outside both Arcade modes and when the song list is not the practised
        // category.
        if (EnterPlayCommand != ScreenCommand.StartPianoArcadePlus&& EnterPlayCommand != ScreenCommand.StartPianoArcade)
        {
            if (ScreenDownloadedSongs.ShowCategory != SongCategoryToShow.PractisedSongs)
                dialogLyrics.style.display = "block";
            else
            {
                dialogLyrics.style.display = "none";
            }
        }
        else
        {
            dialogLyrics.style.display = "none";
        }
    }
    public static void HideLyricsDlg(UIEvent uiEvent)
    {
        // Queued onto the main thread so the style change happens where PowerUI is updated.
        Loom.QueueOnMainThread(() =>
     {
         Instance.dialogLyrics.style.display = "none";
     });
    }
    public override void Update()
    {
        // Unity ignores targetFrameRate while vSyncCount is above 0, so vsync is turned off to
        // raise the rate to 60.
        if (Application.targetFrameRate < 60)
        {
            QualitySettings.vSyncCount = 0;
            Application.targetFrameRate = 60;
        }
    }
    public IEnumerator CoroutineAutoPlay(string startId, bool isUnpausing)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "CoroutineAutoPlay() ENTERED WITH startId={0}.", startId);
        }

        // Waits 0.2 s so the board and music can settle. Without clip data, the coroutine ends
        // immediately.
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(0.2f));
        //startup condition
        if (audioClipKeys == null || totalClipCount<=0)
        {
              
            //should see if we can restart from here
            yield break;
        }

        Element curElem = HtmlElement.getElementByAttribute("id", startId);
        Element lastElem = null;

        string curId = startId;
        
        float waitTimeInLoop = 0.1f;
		// A fresh start plays the song from its start and begins at index -1, the start tile.
		// Resuming keeps the index set by DoGameFailedContinue.
		if(!isUnpausing)
		{
			//start playing sound,but if ended must first at beginning of the loop
        	SystemManager.MusicInstance.PlayCachedSound();
        	//roll back paused index
        	curAutoPlayIndex = -1;
		}
		
        curAutoPlayEndTime = 0;

        //loop condition
        while (curAutoPlayIndex <= totalClipCount - 1)
        {
            // While the music is paused, the loop polls every 0.1 s and exits if Arcade stopped or
            // another screen became active.
            while (SystemManager.MusicInstance.IsMusicPaused)
            {
				if(isArcadeGameStopped||ScreenBase.ActiveScreen != currentScreen)
				{
					if(isDebugging)
                    {
                        LogUtil.D(TAG, "CoroutineAutoPlay() QUITTED AS isArcadeGameStopped=true||ScreenBase.ActiveScreen != currentScreen.");
                    }
					yield break;
				}
                if (isDebugging)
                {
                    LogUtil.D(TAG, "CoroutineAutoPlay() IGNORED AS SystemManager.MusicInstance.IsMusicPaused=true.");
                }
                //wait,if pasued,go into dead loop waiting,because unity allows only pause when clips is looped
                yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(waitTimeInLoop));
            }

			// From the first clip on, each step waits until the audio reaches the previous step's
			// end time. Within 0.3 s of the song's end the run succeeds, and in Play the next song
			// starts.
			if(curAutoPlayIndex>=0)
			{
				float audioTimeNow=SystemManager.MusicInstance.GetAudioTime();
				//to just wait with audio playing
				while (audioTimeNow < curAutoPlayEndTime)
				{
					if(isArcadeGameStopped || ScreenBase.ActiveScreen != currentScreen)
					{
						if(isDebugging)
                        {
                            LogUtil.D(TAG, "CoroutineAutoPlay() QUITTED AS isArcadeGameStopped=true ||ScreenBase.ActiveScreen != currentScreen.");
                        }
						yield break;
					}
					if(SystemManager.MusicInstance.TotalSeconds-audioTimeNow<0.3f)
                    {
                        if (isDebugging)
                        {
                            LogUtil.D(TAG, "CoroutineAutoPlay() reached the END of the song with SystemManager.MusicInstance.TotalSeconds={0},audioTimeNow={1}.", SystemManager.MusicInstance.TotalSeconds, audioTimeNow);
                        }

                        this.DoSucceededGameFinish();
						if(EnterPlayCommand ==ScreenCommand.StartPianoPlay)
						{
							PlayNextSong();
						}
                        yield break;
                    }
					
					// Audio time 0 during a fresh start means playback has not begun, so the sound
					// is started again.
					if(audioTimeNow == 0 && !isUnpausing)
					{
						if(isDebugging)
						{
                            LogUtil.D(TAG, "CoroutineAutoPlay() call SystemManager.MusicInstance.PlayCachedSound() AGAIN AS audioTimeNow == 0.");
						}
						SystemManager.MusicInstance.PlayCachedSound();
					}
					
					if(isDebugging)
                    {
                        LogUtil.D(TAG, "CoroutineAutoPlay() IGNORED AS audioTimeNow({0})  < curEndTime({1}),curAutoPlayIndex={2}.", audioTimeNow, curAutoPlayEndTime,curAutoPlayIndex);
                    }
					yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(waitTimeInLoop));
					audioTimeNow = SystemManager.MusicInstance.GetAudioTime();
				}
			}
		
		
        
            lastElem = curElem;
            curElem = HtmlElement.getElementByAttribute("id", curId);
            // A tile not yet written into a layer gets one 0.1 s retry before the coroutine gives
            // up.
            if (curElem == null)
            {
                if (isDebugging)
                {
                    LogUtil.D(TAG, "CoroutineAutoPlay() IGNORED AS curElem == null with curId={0},curAutoPlayIndex={1}.", curId,curAutoPlayIndex);
                }
                yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(waitTimeInLoop));
                curElem = HtmlElement.getElementByAttribute("id", curId);
            }
            if (curElem == null)
            {
                if(isDebugging)
				{
                    LogUtil.D(TAG, "CoroutineAutoPlay() RETURNED AS curElem == null with curId={0},curAutoPlayIndex={1}.", curId,curAutoPlayIndex);
				}
				
                // Running out of tiles at the last clip ends Play by moving to the next song, and
                // ArcadePlus and SingInShow by success.
                if (curAutoPlayIndex == totalClipCount - 1)
                {
					switch(EnterPlayCommand)
					{
                    case ScreenCommand.StartPianoPlay:
							this.PlayNextSong();
						break;
                    case ScreenCommand.StartPianoArcadePlus:
                    case ScreenCommand.StartPianoSingInShow:
							this.DoSucceededGameFinish();
						break;
					}
				}
				
                yield break;
            }

			

            //when player click a wrong key,may cause the tile reach the end,so jsut ignore
            if (curAutoPlayIndex >= totalClipCount - 1)
            {
                if(isDebugging)
				{
                    LogUtil.D(TAG, "CoroutineAutoPlay() RETURNED AS curIndex == totalClipCount - 1.");
				}
				
                yield break;
            }

            //NEW here we can calculate next endTime
            curAutoPlayEndTime = audioClipKeys[curAutoPlayIndex + 1].StartTime;

            // Example: the next clip starts at 4.0, so the step fires at 3.9 audio seconds. An end
            // time beyond the song length finishes the run.
            if (curAutoPlayEndTime > 0.1f)
            {
                curAutoPlayEndTime = curAutoPlayEndTime - 0.1f;
            }
            if (SystemManager.MusicInstance.TotalSeconds > 0 && curAutoPlayEndTime > SystemManager.MusicInstance.TotalSeconds)
            {
                this.DoSucceededGameFinish();
                yield break;
            }

            if (EnterPlayCommand ==ScreenCommand.StartPianoSingInShow&& SystemManager.MusicInstance.TotalSeconds>0)
            { 
                elemRecordingTime.innerHTML = string.Format("{0} / {1}", curAutoPlayEndTime, SystemManager.MusicInstance.TotalSeconds);
            }

			//fixed skiping issue in Download Album mode
			if(ScreenDownloadedSongs.ShowCategory == SongCategoryToShow.ShownSongs)
			{
			    // In the ShownSongs category, each step waits a further 0.226 s, e.g. 3.9 becomes
			    // 4.126.
			    curAutoPlayEndTime = curAutoPlayEndTime+0.226f;
			}
			
			// Arcade modes only scroll here, and taps are judged elsewhere. Other modes accept
			// each tile automatically through DoClickPianoKey.
			if(EnterPlayCommand == ScreenCommand.StartPianoArcade || EnterPlayCommand ==ScreenCommand.StartPianoArcadePlus )
			{
				//add change highlight progress here
					if (EnterPlayCommand == ScreenCommand.StartPianoArcadePlus)
				{
					
                    // A hold tile that scrolls past while still pressed is cleared and scores
                    // ScorePerPress. If the press is in another column, the pressed effect ends.
                    // Leaving any other tile also ends a running pressed effect.
                    if (lastElem.innerHTML == blockHoldTemplate)
                    {
		                if(isShowingPressedEffect)
		                {
		                    int columnIndex = SafeConvert.ToInt32(lastElem.parentNode.parentNode["dataindex"]);
                            if(pressingEffectColumnIndex !=columnIndex)
                            {
                                if(isDebugging)
                                {
                                    LogUtil.D(TAG, "CoroutineAutoPlay()  CHANGED isShowingPressedEffect=FALSE lastColumnIndexPressedEffect({0}) != columnIndex({1})!",pressingEffectColumnIndex,columnIndex);
                                }

                                isShowingPressedEffect=false;
                            }
                            lastElem.style.visibility = "hidden"; 
                            pressKeyCount++;
			                //highlight
                            ShowElemReceivedScore(ScorePerPress);
                        }
					}
			        else if(isShowingPressedEffect)
                    {
                        if(isDebugging)
                        {
                            LogUtil.D(TAG, "CoroutineAutoPlay()  CHANGED isShowingPressedEffect=FALSE WITH lastElem.innerHTML={0})",lastElem.innerHTML);
                        }
                        
                        isShowingPressedEffect=false;
                    }
				}
					// Section starts are recorded for restarts before the board moves down one
					// row.
					if (curAutoPlayIndex >= 0)
                {
                    //generate sing history
                    if(audioClipKeys[curAutoPlayIndex].IsFirstInSongSection)
                    {
                        lastFirstIndexInSongSection = curAutoPlayIndex;
                    } 

					this.MoveDownToNextRow(curAutoPlayIndex); 
                }
			}
			else
			{
						this.DoClickPianoKey(curElem);
			}
			//roll forward
            curId = curElem["nextid"];
			// The loop follows the nextid chain, one clip per iteration.
			curAutoPlayIndex++;
        }
    } 

    protected override void ShowPreludeToSing()
    {
        // The sing prelude is shown only in the two sing-in modes and in Play.
        if (EnterPlayCommand != ScreenCommand.StartPianoSingInTap
            && EnterPlayCommand != ScreenCommand.StartPianoSingInShow
            && EnterPlayCommand != ScreenCommand.StartPianoPlay)
            return;
        

        base.ShowPreludeToSing();
    }
   
	 
   
}
