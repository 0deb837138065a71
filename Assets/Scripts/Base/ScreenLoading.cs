using System.Collections;
using PowerUI;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Util;

/// <summary>
/// Loading screen between a menu and a song screen.
/// A play mode from the root, like a list command (StartDownloadedSongs, StartFullNotes, StartUploadProgress), goes on
/// to DownloadedSongs with that command; the list returns to the root itself. StartLoading with the mode in CommandInt
/// (a song tapped in that list, or the next song) loads StaticConfig.CurKaraokeID through the song screen's
/// LoadCurrentSongData, shows the progress, then opens the song screen with the mode (ScreenPiano for Classical,
/// Arcade, ArcadePlus and SingInTap; ScreenKaraoke for Play and SingInShow), or, when it was opened by that song
/// screen, returns StartLoading to it. The song screen's result goes on to the list, and its notes with the list's to the root.
/// </summary>
public class ScreenLoading : ScreenBaseProgress
{
    private const string TAG = "ScreenLoading";
    /// <summary>
    /// Sent in CommandString when the song could not be loaded; an empty string means it loaded.
    /// </summary>
    public const string FailedResult = "FAILED";

    private Element elemTitle;
    private Element elemPercent;

    private ScreenCommand playCommand;
    private ScreenPage songPage;
    private bool isListCommand;
    private ScreenBundle listBundle;

    public ScreenLoading(string elementId, ScreenPage parent) : base(elementId, parent)
    {
        currentScreen = ScreenPage.Loading;
    }

    public static ScreenLoading Instance {
        get { return (ScreenLoading)ScreenBase.Controls[ScreenPage.Loading]; }
    }

    public override void SetEventHandlers()
    {
        base.SetEventHandlers();
        elemTitle = HtmlElement.getElementByAttribute("id", "LoadingTitle");
        elemPercent = HtmlElement.getElementByAttribute("id", "LoadingPercent");
        elemMsg = HtmlElement.getElementByAttribute("id", "LoadingMsg");
    }

    public override void OnStartScreen(ScreenBundle bundle)
    {
        if (isDebugging)
            LogUtil.D(TAG, "OnStartScreen() entered with Command={0},CommandInt={1}.", bundle.Command, bundle.CommandInt);
        base.OnStartScreen(bundle);

        // A StartLoading bundle carries the mode in CommandInt; any other command is the mode or
        // list command itself.
        playCommand = bundle.Command == ScreenCommand.StartLoading ? (ScreenCommand)bundle.CommandInt : bundle.Command;
        isListCommand = bundle.Command != ScreenCommand.StartLoading;
        // At 0 this only redraws the bar and the percent; the song screen opens only at 1.
        SetLoadAudioProgress(0);

        if (isListCommand) {
            SetTitle(string.Empty);
            // Marked done so a late progress report or the song coroutine does nothing on this
            // visit.
            progressDone = true;
            // Kept so OnScreenResult can add the song screen's notes to it before the list returns
            // it.
            listBundle = new ScreenBundle() {
                Command = playCommand,
                CommandInt = 0,
                FromScreen = ScreenPage.Loading
            };
            DoStartScreenCoRoutine(ScreenPage.DownloadedSongs, listBundle, true);
            return;
        }

        songPage = GetSongPage(playCommand);
        SetTitle(UI.Variables[GetModeTitleKey(playCommand)]);
        ToolbarRoot.Instance.StartCoroutine(CoroutineLoadSong());
    }

    /// <summary>The screen that plays a mode.</summary>
    public static ScreenPage GetSongPage(ScreenCommand mode)
    {
        if (mode == ScreenCommand.StartPianoPlay || mode == ScreenCommand.StartPianoSingInShow)
            return ScreenPage.Karaoke;
        return ScreenPage.Piano;
    }

    private static string GetModeTitleKey(ScreenCommand mode)
    {
        switch (mode) {
        case ScreenCommand.StartPianoPlay:
            return "ModePlay";
        case ScreenCommand.StartPianoSingInShow:
            return "ModeSingInShow";
        case ScreenCommand.StartPianoSingInTap:
            return "ModeSingInTap";
        case ScreenCommand.StartPianoArcade:
            return "ModeArcade";
        case ScreenCommand.StartPianoArcadePlus:
            return "ModeArcadePlus";
        default:
            return "ModeClassical";
        }
    }

    private void SetTitle(string title)
    {
        if (elemTitle != null)
            elemTitle.innerHTML = title;
    }

    private IEnumerator CoroutineLoadSong()
    {
        // Let the loading screen show first.
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(0.1f));
        // During the wait the user may have left, or the visit may have ended; then nothing is
        // loaded.
        if (ScreenBase.ActiveScreen != ScreenPage.Loading || progressDone)
            yield break;

        ScreenBaseSong songScreen = (ScreenBaseSong)ScreenBase.Controls[songPage];
        Song song = null;
        using (SongDatabase db = new SongDatabase())
            song = db.SongSimpleGetByPrimaryKey(StaticConfig.CurKaraokeID);
        // A song id of 0 or less counts as not found.
        if (song == null || song.SongID <= 0) {
            OnLoadFailed(StaticConfig.CurKaraokeID);
            yield break;
        }
        // From here the progress arrives through SetLoadAudioProgress.
        songScreen.LoadCurrentSongData(StaticConfig.CurKaraokeID);
    }

    private void OnLoadFailed(int karaokeId)
    {
        progressDone = true;
        FinishProgressMsg();
        string notice = string.Format(UI.Variables["RecordDataNotExist"], UI.Variables["Piano"], UI.Variables["Familiar"], karaokeId);
        ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], notice,
            delegate(int selectedIndex) {
                // The dialog may be answered after the screen changed; the failure is only
                // returned while Loading is still active.
                if (ScreenBase.ActiveScreen != ScreenPage.Loading)
                    return;
                dataBundle.Command = ScreenCommand.StartLoading;
                dataBundle.CommandInt = (int)playCommand;
                // Tells the receiver that the load failed, so it does not expect the song.
                dataBundle.CommandString = FailedResult;
                SetScreenResult(dataBundle);
            }, new string[] { UI.Variables["Ensure"] });
    }

    /// <summary>
    /// Shows how much of the song is loaded (0..1); at 1 it opens the song screen, or returns to it.
    /// </summary>
    public void SetLoadAudioProgress(float progress)
    {
        if (isDebugging)
            LogUtil.D(TAG, "SetLoadAudioProgress() entered with progress={0}.", progress);
        // Clamped: 1.5 shows 100% and -0.2 shows 0%.
        if (progress < 0f)
            progress = 0f;
        if (progress > 1f)
            progress = 1f;
        if (ScreenProgress.PowerBarGraphic != null)
            ScreenProgress.PowerBarGraphic.SetPower(progress > InitialPower ? progress : InitialPower);
        if (elemPercent != null)
            elemPercent.innerHTML = ((int)(progress * 100)) + "%";

        if (progress < 1f || progressDone || isListCommand || ScreenBase.ActiveScreen != ScreenPage.Loading)
            return;
        // Set before switching, so a repeated report of 1 opens the song screen only once.
        progressDone = true;
        FinishProgressMsg();
        // Opened by the song screen itself for the next song: returns to it instead of opening a
        // second one.
        if (swapSourceScreen == songPage) {
            dataBundle.Command = ScreenCommand.StartLoading;
            dataBundle.CommandInt = (int)playCommand;
            dataBundle.CommandString = string.Empty;
            DoSetScreenResultCoRoutine(dataBundle);
        } else {
            DoStartScreenCoRoutine(songPage, new ScreenBundle() {
                Command = playCommand,
                CommandInt = 0,
                FromScreen = ScreenPage.Loading
            }, false);
        }
    }

    public override void OnScreenResult(ScreenBundle bundle)
    {
        if (isDebugging)
            LogUtil.D(TAG, "OnScreenResult() entered with Command={0}.", bundle == null ? ScreenCommand.Unknown : bundle.Command);
        base.OnScreenResult(bundle);
        // Back from the song screen: on to the list it was tapped in, whose result takes the notes earned to the root.
        listBundle.ResultInt += bundle.ResultInt;
        // The result goes on to DownloadedSongs, not back to the song screen that returned it.
        swapSourceScreen = ScreenPage.DownloadedSongs;
        DoSetScreenResultCoRoutine(bundle);
    }

    public override void OnClickReturn(UIEvent uiEvent)
    {
        // Marked done first, so a progress report arriving during the return does not open the
        // song screen.
        progressDone = true;
        FinishProgressMsg();
        base.OnClickReturn(uiEvent);
    }
}
