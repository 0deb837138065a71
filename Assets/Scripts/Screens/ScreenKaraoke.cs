/*
 * Runs the song sing-along and piano-play screen. OnStartScreen loads the song through
 * InitPlayingSongData, which sizes the lyric layers and then starts CoroutineAutoPlay on
 * ToolbarRoot.Instance. That coroutine polls the music's audio time and, shortly before each clip
 * starts, calls OnPlayToAudioClipIndex, which updates the progress bar, can play piano keys, swaps
 * and scrolls the two lyric layers filled by SetLayerHtmlWithLoop, and highlights the current
 * word. Taps and long presses on the lyrics share pressStatus, so each press ends as either
 * pause/resume or a quit prompt. SetEventHandlers must run before OnStartScreen, because only
 * SetEventHandlers assigns the toolbar slider and button that OnStartScreen uses.
 */
using System;
using System.Collections;
using System.Text;
using System.Timers;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using PowerUI;

using Melberel.Mobile;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;

using MelbeRel.Common;
using MelbeRel.Mobile.Enums;
using TelneNex;

/// <summary>
/// 显示歌曲点播页面的控件.
/// </summary>
public class ScreenKaraoke : ScreenBaseSong
{
    #region Const and Read only fields

    public new const string TAG = "ScreenKaraoke";

    /// <summary>
    /// Passed as the last argument to CheckToSwapLayer each time a clip that starts a row is
    /// reached, except clip 0.
    /// </summary>
    private const float animateTimeLyrics = 0.5f;

    /// <summary>
    /// Wraps one lyric row, and {0} receives the row's joined word HTML. Each row is 25% high, so
    /// four rows fill a layer, matching the 25%, 0%, -25% and -50% tops used for scrolling. This
    /// template is used when tapPerBarOfSong is 4.
    /// </summary>
    protected const string lyricsLineTemplate8 =
        "\r\n            <div style='height:25%;width:120%;left:10%;'>{0}</div>\r\n    ";
    /// <summary>
    /// Same row wrapper with a larger left offset; used for every tapPerBarOfSong value other than
    /// 4.
    /// </summary>
    protected const string lyricsLineTemplate6 =
        "\r\n            <div style='height:25%;width:120%;left:15%;'>{0}</div>\r\n    ";
    #endregion Const and Read only fields

    #region Private Fields and Property functions

    /// <summary>
    /// 总的分层数.
    /// </summary>
    protected int layerTotalItemCount = 0;

    /// <summary>
    /// 已经高亮显示的 PowerUI.Element 布局层对象缓存.
    /// </summary>
    private Element layerInHighlight;

    /// <summary>
    /// 歌曲页面的点击和长按状态.
    /// </summary>
    private PressStatus pressStatus;

    /// <summary>
    /// 声音滑动条.
    /// </summary>
    private Slider AudioVolumeSlider;

    /// <summary>
    /// 启动钢琴皮切换的按钮.
    /// </summary>
    private Button PianoSwapButton;

    /// <summary>
    /// 音量提示文字，volume.
    /// </summary>
    private Text VolumeText;

    /// <summary>
    /// 为了解决在K歌状态下，到单曲和门票界面，提示是否允许麦克风，而自动退出的问题，设置的临时int变量
    /// </summary>
    private int requestMicrophoneTimes;

    /// <summary>
    /// 初始化歌曲跟唱页面的控件.
    /// </summary>
    /// <param name="elementId">控件的Id</param>
    /// <param name="parent">控件的父对象</param>
	public ScreenKaraoke(string elementId, ScreenPage parent)
        : base(elementId, parent)
    {
        //指定具体控件是属于那个枚举视图
        currentScreen = ScreenPage.Karaoke;
    }

    /// <summary>
    /// Gets the instance of the karaoke screen page.
    /// 获取ScreenKaraoke的单件实例.
    /// </summary>
    public static ScreenKaraoke Instance
    {
        get
        {
            // The cast throws InvalidCastException if the Karaoke entry in ScreenBase.Controls is
            // not a ScreenKaraoke.
            return (ScreenKaraoke)ScreenBase.Controls[ScreenPage.Karaoke];
        }
    }
    #endregion

    /// <summary>
    /// 当某页面被启动后（用于初始化）.
    /// </summary>
    /// <param name="bundle">区分具体业务的数据对象 (params.Command).</param>
    public override void OnStartScreen(ScreenBundle bundle)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnStartScreen() entered.");
        }

        // pressStatus is reset before song data loads, so a press left over from a previous run
        // cannot count as a pending mouse-down.
        base.OnStartScreen(bundle);
        pressStatus = PressStatus.Idle;
        InitPlayingSongData();

        //当是KO版歌曲的时候，才显示钢琴皮切换提示控件
        if (curSong != null && curSong.HintCompType == HintCompType.PianoHint)
        {
            // Only piano-hint songs reach here. Sing-in-show starts the audio source at 0.6 and
            // every other command mutes it. The slider is set to match, and a changed slider value
            // also fires OnValueChangedAudioVolumeSlider, which writes the same volume back.
            if (EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
            {
                SystemManager.AudioInstance.AudioSource.volume = 0.6f;
                AudioVolumeSlider.value = 0.6f;
            }
            else
            {
                SystemManager.AudioInstance.AudioSource.volume = 0.0f;
                AudioVolumeSlider.value = 0.0f;
            }

            //只有不在K歌时，才显示钢琴皮切换
            if (ScreenDownloadedSongs.LocalKaraokeId <= 0)
            {
                PianoSwapButton.gameObject.SetActive(true);
            }
            else
            {
                PianoSwapButton.gameObject.SetActive(false);
            }
        }
        else
        {
            PianoSwapButton.gameObject.SetActive(false);
        }

        if (BaseUI.DialogToastMessage != null)
        {
            // Raises the toast for this screen; HideGameLayers puts it back to 10% when the game
            // ends.
            BaseUI.DialogToastMessage.style.bottom = "40%";
        }
        requestMicrophoneTimes = 0;
    }

    /// <summary>
    /// 给布局层添加事件监听.
    /// </summary>
	public override void SetEventHandlers()
    {
        // These lookups fill base-class fields. The rest of the screen depends on them: layer1 and
        // layer2 hold the lyrics, and the recording elements are shown or hidden later.
        layerActive = HtmlElement.getElementByAttribute("id", "KOLyrics");
        elemPianoPrelude = HtmlElement.getElementByAttribute("id", "KaraokePrelude");
        elemRecordingFlag = HtmlElement.getElementByAttribute("id", "KORecordingFlag");
        elemRecordingTime = HtmlElement.getElementByAttribute("id", "KORecordingTime");
        layer1 = HtmlElement.getElementByAttribute("id", "KOLyricsLayer1");
        layer2 = HtmlElement.getElementByAttribute("id", "KOLyricsLayer2");

        // The same click and mouse-down handlers go on both layers, so a press behaves the same
        // whichever layer is showing.
        if (layer1 != null)
        {
            layer1.OnClick += OnClickKOLyricsLayer;
            layer1.OnMouseDown += OnMouseDownLyricsLayer;
        }

        if (layer2 != null)
        {
            layer2.OnClick += OnClickKOLyricsLayer;
            layer2.OnMouseDown += OnMouseDownLyricsLayer;
        }

        //有关横竖版本无关的界面布局
        AudioVolumeSlider = ToolbarRoot.Instance.VolumeSliderGO.GetComponent<Slider>();
        // The slider, button and text live on the toolbar, outside the HTML layout. Each is found
        // through ToolbarRoot.Instance and placed at a fixed anchored position below.
        PianoSwapButton = ToolbarRoot.Instance.PianoButtonGO.GetComponent<Button>();
        VolumeText = ToolbarRoot.Instance.VolumeTextGO.GetComponent<Text>();

        RectTransform rect = null;

        //设置声音贴图Slider的初始值,添加事件监听.
        if (AudioVolumeSlider != null)
        {
            rect = AudioVolumeSlider.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(-60f, 250f);
            // The slider starts from the current audio source volume, so it shows the level
            // already in effect.
            AudioVolumeSlider.value = SystemManager.AudioInstance.AudioSource.volume;
            AudioVolumeSlider.onValueChanged.AddListener(OnValueChangedAudioVolumeSlider);
        }
        else
        {
            Debug.Log("AudioVolumeSlider == null");
        }

        //设置钢琴皮切换按钮的位置和事件监听.
        if (PianoSwapButton != null)
        {
            rect = PianoSwapButton.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(-60f, 60f);

            PianoSwapButton.transform.SetSiblingIndex(-1);
            PianoSwapButton.onClick.AddListener(OnClickPianoSwapButton);
        }

        //设置音量文字的标记
        if (VolumeText != null)
        {
            rect = VolumeText.GetComponent<RectTransform>();
            rect.anchoredPosition = new Vector2(-60f, 400f);
            // The label text comes from the localized UI.Variables table under the key Volume.
            VolumeText.text = UI.Variables["Volume"];
        }
    }

    /// <summary>
    /// 当点击钢琴皮切换的按钮时被调用的方法.
    /// 音量切换和音量提示文字的显示都与它相关，因为两者默认都不显示，只有点击了钢琴皮切换的按钮才会显示出来
    /// 同时点击，切换另外两者的显示或不显示状态
    /// </summary>
    void OnClickPianoSwapButton()
    {
        // The text label follows the slider's state rather than its own, so the two are always
        // toggled together.
        if (AudioVolumeSlider.IsActive())
        {
            AudioVolumeSlider.gameObject.SetActive(false);
            VolumeText.gameObject.SetActive(false);
        }
        else
        {
            AudioVolumeSlider.gameObject.SetActive(true);
            VolumeText.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 音量改变方法
    /// </summary>
    /// <param name="volume">Volume.</param>
    void OnValueChangedAudioVolumeSlider(float volume)
    {
        // Drives the shared AudioInstance source directly; HideGameLayers later resets it to 1.0.
        SystemManager.AudioInstance.AudioSource.volume = volume;
    }

    /// <summary>
    /// Raises the click KO lyrics layer event.
    /// 当鼠标点击歌词部分时，执行该回调方法.
    /// </summary>
    /// <param name="uiEvent">Ui event.</param>
    private void OnClickKOLyricsLayer(UIEvent uiEvent)
    {
        // In every mode except StartPianoPlay, any click on the lyrics asks whether to quit
        // instead of pausing.
        if (EnterPlayCommand != ScreenCommand.StartPianoPlay)
        {
            pressStatus = PressStatus.Idle;
            PopConfirmQuitDlg();
            return;
        }

        // A click only counts if OnMouseDownLyricsLayer set MouseDown and the long-press timer has
        // not fired yet. After a long press the status is LongPressDone, so the release after that
        // press is ignored here and the state goes back to Idle.
        if (pressStatus != PressStatus.MouseDown)
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "OnClickKOLyricsLayer() IGNORED AS PressStatus({0}) != PressStatus.MouseDown.", pressStatus);
            }

            pressStatus = PressStatus.Idle;
            return;
        }

        // 记下点击歌词已经处理的状态，以避免与长按的响应发生冲突.
        pressStatus = PressStatus.ClickDone;

        // Pause system to continue...
        if (!SystemManager.MusicInstance.IsMusicPaused)
        {
            // Pausing stops the microphone, the music and any playing sound together, so the
            // recording and the song stay in step. The toast tells the user to tap the lyrics
            // again to resume.
            SystemManager.MicrophoneInstance.IsPaused = true;
            SystemManager.MusicInstance.PauseMusicDirectly();

            SystemManager.AudioInstance.StopPlayingSound();

            // Show toast messages.
            ToolbarRoot.Instance.ToastMessageShow(
                UI.Variables["PressLyricsToContinue"], null, false);
        }
        else
        {
            // Continue...
            SystemManager.MicrophoneInstance.IsPaused = false;
            // Resume undoes the pause branch in reverse: microphone, toast, then music.
            ToolbarRoot.Instance.ToastMessageHide();
            SystemManager.MusicInstance.UnpauseMusicDirectly(false, false, 0f);
        }
    }

    /// <summary>
    /// Raises the mouse down lyrics layer event.
    /// 处理长按的情况.
    /// </summary>
    /// <param name="uiEvent">Ui event.</param>
    protected void OnMouseDownLyricsLayer(UIEvent uiEvent)
    {
        // Starts a 1000 ms timer for long-press detection. If a click arrives first, it sets
        // ClickDone and the timer callback then does nothing.
        pressStatus = PressStatus.MouseDown;
        ToolbarRoot.Instance.StartTimer(
            1000,
            delegate(System.Object sender, ElapsedEventArgs e)
            {
                // System.Timers callbacks run off Unity's main thread. The handling is queued onto
                // the main thread because it touches UI and Unity objects.
                Loom.QueueOnMainThread(() =>
                {
                    // The timer is stopped first so it fires at most once per press.
                    ToolbarRoot.Instance.StopTimer();

                    // 判断是否已经被处理过，以避免冲突.
                    if (pressStatus != PressStatus.MouseDown)
                    {
                        pressStatus = PressStatus.Idle;
                        return;
                    }

                    // LongPressDone makes the following click callback ignore the release of this
                    // same press.
                    pressStatus = PressStatus.LongPressDone;
                    PopConfirmQuitDlg();
                });
            });
    }

    #region Private Methods

    /// <summary>
    /// Setup the specified layer element as a HTML layer.
    /// Note : This method should be used for loop of display.
    /// 适用于循环显示的显示布局方法.
    /// </summary>
    protected override void SetLayerHtmlWithLoop(Element layer, bool isFirstLayer)
    {
        // Without a song or clip keys there is nothing to lay out, and the layer keeps its
        // previous HTML.
        if (curSong == null || audioClipKeys == null)
        {
            LogUtil.D(TAG, "SetLayerHtmlWithLoop() RETURNED AS curSong == null || audioClipKeys==null.");
            return;
        }

        // move between 0 and 1 each layer
        int startClipIndex = layerShowedCount++ * layerTotalItemCount;
        // layerShowedCount advances on each call, so each layer gets the next block of
        // layerTotalItemCount clips. Example with 12 clips per layer and 30 clips in total: the
        // calls start at 0, 12 and 24, leaving 18, 6 and -6 clips after each. Only the third call
        // sets isLastLayer.
        int numberOfRemainClips = totalClipCount - startClipIndex - layerTotalItemCount;
        if (numberOfRemainClips <= 0)
        {
            isLastLayer = true;
        }

        // Set element visible.
        if (isFirstLayer)
        {
            // The first layer is shown at the 25% starting position. Any other layer is hidden and
            // parked at 100% until a swap brings it in.
            layer.style.display = "block";
            layer.style.top = "25%";
        }
        else
        {
            layer.style.display = "none";
            layer.style.top = "100%";
        }

        //每一次循环滚动都会产生StringBuilder，需要整理GC
        StringBuilder sbLyricsLayerInnerHtml = new StringBuilder();
        StringBuilder sbLyricsLineInnerHtml = new StringBuilder();
        AudioClipKey audioClipKey;

        string innerHtmlStr = string.Empty;

        // Each outer pass builds one row of up to layerColumnCount clips, and both bounds are
        // clamped to the last clip. Example with 3 columns and the third layer from the example
        // above: rows cover clips 24 to 26 and 27 to 29, so the layer has two rows.
        for (int indexClip = startClipIndex;
            indexClip <= Math.Min(startClipIndex + layerTotalItemCount - 1, totalClipCount - 1);
            indexClip += layerColumnCount)
        {
            int indexColumn2 = Math.Min(indexClip + layerColumnCount - 1, totalClipCount - 1);
            sbLyricsLineInnerHtml.Clear();
            for (int indexColumn = indexClip; indexColumn <= indexColumn2; indexColumn++)
            {
                // 逐词输出.
                audioClipKey = audioClipKeys[indexColumn];
                innerHtmlStr = audioClipKey.Text;

                // A clip with empty text is shown as "-", so every clip still adds a word to its
                // row.
                if (string.IsNullOrEmpty(innerHtmlStr))
                {
                    innerHtmlStr = "-";
                }
                else
                {
                    innerHtmlStr = innerHtmlStr.EnsureLessThan(12);
                }

                // Each word gets note markup, with the Chinese flag taken from the song's
                // language.
                innerHtmlStr = NoteHelper.GetLyricsWithNotes(
                   true,
                   audioClipKey.Note,
                   innerHtmlStr,
                   false,
                   curSong.Lang == SongLanguage.Chinese,
                   true);
                sbLyricsLineInnerHtml.Append(innerHtmlStr);
            }

            // 添加底色，注音，颜色等格式Html.
            if (tapPerBarOfSong == 4)
            {
                // A song with 4 taps per bar uses the 10% left-offset template; any other count
                // uses the 15% one.
                sbLyricsLayerInnerHtml.AppendFormat(
                  lyricsLineTemplate8,
                  sbLyricsLineInnerHtml.ToString());
            }
            else
            {
                sbLyricsLayerInnerHtml.AppendFormat(
                  lyricsLineTemplate6,
                  sbLyricsLineInnerHtml.ToString());
            }
        }

        // Replaces the layer's whole content. Its row and word children are what
        // HighlightThePlayingWord later indexes by row and column.
        layer.innerHTML = sbLyricsLayerInnerHtml.ToString();
        //描述StringBuilder为脏值，为清楚引用做准备
        sbLyricsLayerInnerHtml.Clear();
        GC.SuppressFinalize(sbLyricsLayerInnerHtml);
        sbLyricsLayerInnerHtml = null;

        sbLyricsLineInnerHtml.Clear();
        GC.SuppressFinalize(sbLyricsLineInnerHtml);
        sbLyricsLineInnerHtml = null;


        if (isDebugging)
        {
            LogUtil.D(
                TAG,
                "SetLayerHtmlWithLoop() SET layer (id={0}).innerHTML={1},totalClipCount={2}",
                layer.id,
                layer.innerHTML,
                totalClipCount);
        }
    }

    /// <summary>
    /// 歌词跟随Demo中一行的效果.
    /// </summary>
    protected override void InitTapPerBarInfo()
    {
        base.InitTapPerBarInfo();
        // Each row is 25% high, so the swap offset and the limits are in 25% steps. Example with 4
        // rows: swapMin is -100 and swapMax is -25.
        swapOffset = -25;
        swapMin = -layerRowCount * 25;
        swapMax = -(layerRowCount - 3 ) * 25;

        // This product must be non-zero before OnPlayToAudioClipIndex runs, because it divides the
        // clip index by it. A value of 0 would throw DivideByZeroException.
        layerTotalItemCount = layerRowCount * layerColumnCount;
    }

    /// <summary>
    /// Inits and setup the playing song data base on the current song provided.
    /// </summary>
    protected override void InitPlayingSongData()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "InitPlayingSongData() ENTERED.");
        }

        // The base fills curSong, audioClipKeys and totalClipCount. The layer sizes and positions
        // are worked out from them.
        base.InitPlayingSongData();

        // 初始化当前一行的信息，快速计算速度.
        InitTapPerBarInfo();

        // 恢复层的位置.
        InitSwapLayers();

        // The loading box is closed before the data check, so it is also closed when there is
        // nothing to play.
        BaseUI.SwitchLoadingMsgBoxDialog(false);

        if (audioClipKeys == null || totalClipCount <= 0)
        {
            LogUtil.D(
                TAG,
                "InitPlayingSongData() RETURNED AS audioClipKeys == {0} || totalClipCount ={1}.",
                audioClipKeys,
                totalClipCount);
            return;
        }

        // Playback starts right away only when the usage dialog is not showing.
        if (!ScreenBase.isShowingDialogUsage)
        {
            OnClosedUsageHelpDlg();
        }
    }

    /// <summary>
    /// Raises the closed usage help dlg event.
    /// </summary>
    public void OnClosedUsageHelpDlg()
    {
        // layerInHighlight must be set before the coroutine calls HighlightThePlayingWord.
        // OnPlayStart sets it to layerActive.
        OnPlayStart();
        // The coroutine is hosted by ToolbarRoot.Instance, so it keeps running only while that
        // object does, and it exits itself if the screen changes.
        ToolbarRoot.Instance.StartCoroutine(CoroutineAutoPlay());
    }

    /// <summary>
    /// This method should be called when the song is played to end.
    /// </summary>
    private void OnPlayToEnd()
    {
        DoSucceededGameFinish();
    }

    /// <summary>
    /// 高亮显示当前的音频字词.
    /// Highlights the playing audio word element.
    /// </summary>
    /// <param name="clipIndex">Clip Index.</param>
    /// <param name="rowIndex">Row Index.</param>
    /// <param name="columnIndex">Column Index.</param>
    private void HighlightThePlayingWord(
        int clipIndex,
        int rowIndex,
        int columnIndex)
    {
        LogUtil.E(TAG, "HighlightThePlayingWord() ENTERED WITH rowIndex={0}, columnIndex={1}.", rowIndex, columnIndex);

        // 换层时对层进行循环切换.
        if (rowIndex == 0 && columnIndex == 0 && clipIndex > 0)
        {
            if (layerInHighlight == layerActive)
            {
                layerInHighlight = layerBehind;
            }
            else
            {
                layerInHighlight = layerActive;
            }
        }

        // Indexes that point past the rows or words of the layer are logged and ignored rather
        // than thrown.
        if (layerInHighlight.childNodes == null
            || layerInHighlight.childNodes.Count <= rowIndex)
        {
            LogUtil.E(TAG, "HighlightThePlayingWord() RETURNED AS elementLyrics.childNodes == null || elementLyrics.childNodes.Count <= rowIndex={0}.", rowIndex);
            return;
        }

        Element rowElement = layerInHighlight.childNodes[rowIndex];
        if (rowElement != null)
        {
            if (rowElement.childNodes == null
                || rowElement.childNodes.Count <= columnIndex)
            {
                LogUtil.E(TAG, "HighlightThePlayingWord() RETURNED AS rowElement.childNodes == null || rowElement.childNodes.Count <= columnIndex={0}.", rowIndex);
                return;
            }

            Element audioClipElement = rowElement.childNodes[columnIndex];
            if (audioClipElement != null)
            {
                // Interactive with the data: Play sound of the element.
                audioClipElement.className = "ui-lyrics-word-on";
            }
        }
    }

    /// <summary>
    /// Raise the audio clip process method when what the specified index of the audio clip value.
    /// </summary>
    /// <param name="index">Index.</param>
    private void OnPlayToAudioClipIndex(int index)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnPlayToAudioClipIndex() ENTERED with index={0}.", index);
        }

        // The target index is stored before the range check, so CoroutineAutoPlay's first call
        // with -1 still records it and still shows the prelude in sing-in-show.
        curTargetClipIndex = index;

        if (EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
        {
            ShowPreludeToSing();
        }

        if (index < 0 || totalClipCount <= 0 || index >= totalClipCount)
        {
            return;
        }

        //根据钢琴皮切换按钮的开关，来判断是否在切换歌词时响起琴键
        if (PianoSwapButton.IsActive())
        {
            // Keys play only while the piano swap button is active, each in its own coroutine so
            // the auto-play loop is not held up.
            ToolbarRoot.Instance.StartCoroutine(
                PlayPianoKeys(
                    audioClipKeys[index].Note,
                    audioClipKeys[index].Duration));
        }

        // 设置进度条上。
        ScreenProgress.PowerBarGraphic.SetPower((float)index / totalClipCount);

        // STEP 1 : 设置每行信息.
        int clipIndexInLayer = index % layerTotalItemCount;
        // Example with 3 columns and 12 clips per layer: clip 19 is item 7 of its layer, which is
        // row 2, column 1.
        int indexColumn = clipIndexInLayer % layerColumnCount;
        int indexRow = clipIndexInLayer / layerColumnCount;

        // 每行的第一个词.
        if (indexColumn == 0)
        {
            // Clip 0 is already in the active layer, so it is highlighted with no swap or scroll.
            if (index == 0)
            {
                HighlightThePlayingWord(index, indexRow, indexColumn);
                return;
            }

            //需要切换布局
            CheckToSwapLayer(false, true, animateTimeLyrics);
        }

        HighlightThePlayingWord(index, indexRow, indexColumn);

        //现在是滚动效果，所以要+25
        if (indexColumn == 2)
        {
            switch (indexRow)
            {
                case 0:
                default:
                    if (layerInHighlight.style.top != "25%")
                    {
                        layerInHighlight.style.top = "25%";
                    }
                    break;
                case 1:
                    if (layerInHighlight.style.top != "0%")
                    {
                        layerInHighlight.style.top = "0%";
                    }
                    break;
                case 2:
                    if (layerInHighlight.style.top != "-25%")
                    {
                        layerInHighlight.style.top = "-25%";
                    }
                    break;
                case 3:
                    if (layerInHighlight.style.top != "-50%")
                    {
                        layerInHighlight.style.top = "-50%";
                    }
                    break;
            }
        }
    }

    /// <summary>
    /// 点击Demo之后的开始方法.
    /// </summary>
    private void OnPlayStart()
    {
        layerInHighlight = layerActive;

        //使用Time.realtimeSinceStartup作为开始时间
        testBeginTime = Time.realtimeSinceStartup;

        // In sing-in-show, recording starts here, before the coroutine begins polling audio time.
        if (EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
        {
            StartToRecordKaraoke();
        }
    }

    /// <summary>
    /// Plays the piano keys with the time interval.
    /// </summary>
    public IEnumerator PlayPianoKeys(string notes, float duration)
    {
        if (string.IsNullOrEmpty(notes))
        {
            yield break;
        }

        // A single note plays one key at once. A longer string plays one key per character, spaced
        // evenly over the clip.
        int len = notes.Length;
        int keyNo = 0;
        if (len == 1)
        {
            keyNo = NoteHelper.GetKeyIndexOfNote(notes, songKeyOffset);
            if (keyNo < 0)
            {
                yield break;
            }

            SystemManager.AudioInstance.PlayPianoKeyOfIndex(keyNo);
            yield break;
        }

        // Else len > 1 ...
        float timeAverage = duration / len;
        // Example: a three-character note string with duration 0.9 plays three keys 0.3 s apart. A
        // character with no key index plays nothing, but its wait still happens.
        int noteCount = 0;
        while (noteCount < len)
        {
            keyNo = NoteHelper.GetKeyIndexOfNote(notes[noteCount].ToString(), songKeyOffset);
            if (keyNo >= 0)
            {
                SystemManager.AudioInstance.PlayPianoKeyOfIndex(keyNo);
            }

            noteCount++;
            yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(timeAverage));
        }
    }

    /// <summary>
    /// Coroutine to auto play the songs.
    /// </summary>
    public IEnumerator CoroutineAutoPlay()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "CoroutineAutoPlay() ENTERED.");
        }

        // The short real-time wait lets the screen finish starting before the music is checked and
        // played.
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(0.2f));

        if (audioClipKeys == null || totalClipCount <= 0)
        {
            LogUtil.D(
                TAG,
                "CoroutineAutoPlay() RETURNED AS audioClipKeys == {0} || totalClipCount ={1}.",
                audioClipKeys,
                totalClipCount);
            yield break;
        }

        float audioTimeNow = 0.0f;

        float waitTimeInLoop = 0.1f;

        // Start from the begin of the system.
        if (EnterPlayCommand == ScreenCommand.StartPianoSingInShow)
        {
            // The microphone starts paused in sing-in-show and is only un-paused once audio time
            // passes 0.
            SystemManager.MicrophoneInstance.IsPaused = true;
        }
        SystemManager.MusicInstance.PlayCachedSound();

        // 特殊情况处理，把当前时间设置为0.播放第一个声音时使用. 
        curAutoPlayIndex = -1;
        // Starting at -1 makes the first pass skip the time wait. That pass only works out when
        // clip 0 is due and calls OnPlayToAudioClipIndex with -1, which returns early.
        curAutoPlayEndTime = 0.0f;

        // The loop runs through index totalClipCount so that one extra pass waits out the last
        // clip's end before finishing.
        while (curAutoPlayIndex <= totalClipCount)
        {
            // 查看是否被暂停了，如果是则在此等待继续播放（切换页面时会暂停播放）。
            while (SystemManager.MusicInstance.IsMusicPaused)
            {
                // 如果ArcadeGame被终止了，则不再继续，马上结束.
                // 或者发现页面已经被切换了，也不再继续，但也不需要关闭后台声音.
                if (this.isArcadeGameStopped || ScreenBase.ActiveScreen != currentScreen)
                {
                    if (isDebugging)
                    {
                        LogUtil.D(TAG, "CoroutineAutoPlay() QUITTED AS isArcadeGameStopped=true||ScreenBase.ActiveScreen != currentScreen.");
                    }
                    yield break;
                }

                if (isDebugging)
                {
                    LogUtil.D(
                        TAG,
                        "CoroutineAutoPlay() IGNORED AS SystemManager.MusicInstance.IsMusicPaused=true.");
                }
                yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(waitTimeInLoop));
            }

            // 第一个数据需要做特殊处理.
            if (curAutoPlayIndex >= 0)
            {
                // 获得音频的当前时间.
                audioTimeNow = SystemManager.MusicInstance.GetAudioTime();
                // A NaN time is retried every second until the music reports a real time.
                while (float.IsNaN(audioTimeNow))
                {
                    if (isDebugging)
                    {
                        LogUtil.D(
                            TAG,
                            "CoroutineAutoPlay() IGNORED AS float.IsNaN(audioTimeNow).");
                    }
                    yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(1f));
                    audioTimeNow = SystemManager.MusicInstance.GetAudioTime();
                }
                if (SystemManager.MicrophoneInstance.IsPaused && audioTimeNow > 0f)
                {
                    // Set microphone start to recording.
                    SystemManager.MicrophoneInstance.IsPaused = false;
                }

                // 如果音频时间还没有到此词结束时间，则等待.
                while (audioTimeNow < curAutoPlayEndTime)
                {
                    if (isArcadeGameStopped || ScreenBase.ActiveScreen != currentScreen)
                    {
                        if (isDebugging)
                        {
                            LogUtil.D(TAG, "CoroutineAutoPlay() QUITTED AS isArcadeGameStopped=true ||ScreenBase.ActiveScreen != currentScreen.");
                        }
                        yield break;
                    }

                    // 如果接近总秒数，则结束.
                    if (SystemManager.MusicInstance.TotalSeconds - audioTimeNow < 0.3f)
                    {
                        if (isDebugging)
                        {
                            LogUtil.D(
                                TAG,
                                "CoroutineAutoPlay() reached the END of the song with SystemManager.MusicInstance.TotalSeconds={0},audioTimeNow={1}.",
                                SystemManager.MusicInstance.TotalSeconds,
                                audioTimeNow);
                        }

                        // 使用统一的播放完歌曲方法.
                        OnPlayToEnd();
                        yield break;
                    }

                    // A time of exactly 0 means the music has not started. The cached sound is
                    // played again and the loop waits a second.
                    if (audioTimeNow == 0.0f)
                    {
                        if (isDebugging)
                        {
                            LogUtil.D(
                                TAG,
                                "CoroutineAutoPlay() call SystemManager.MusicInstance.PlayCachedSound() AGAIN AS audioTimeNow == 0.");
                        }

                        SystemManager.MusicInstance.PlayCachedSound();
                        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(1f));
                    }

                    if (isDebugging)
                    {
                        LogUtil.D(
                            TAG,
                            "CoroutineAutoPlay() IGNORED AS audioTimeNow({0})  < curEndTime({1}),curAutoPlayIndex={2}.",
                            audioTimeNow,
                            curAutoPlayEndTime,
                            curAutoPlayIndex);
                    }

                    yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(waitTimeInLoop));

                    // 再取一次时间，防止暂停.
                    audioTimeNow = SystemManager.MusicInstance.GetAudioTime();
                }
            }

            // Finished one clip, prepare...

            // 检查是否已经播放结束.
            if (curAutoPlayIndex >= totalClipCount)
            {
                if (isDebugging)
                {
                    LogUtil.D(TAG, "CoroutineAutoPlay() RETURNED AS curIndex == totalClipCount.");
                }
                OnPlayToEnd();
                yield break;
            }

            // 获得下一音频的开始时间（最后一个音频取其结束时间），并播放当前音频.
            curAutoPlayEndTime = curAutoPlayIndex + 1 < totalClipCount ? audioClipKeys[curAutoPlayIndex + 1].StartTime
                : audioClipKeys[curAutoPlayIndex].StartTime + audioClipKeys[curAutoPlayIndex].Duration;
            // A clip's end is the next clip's start, or start plus duration for the last clip,
            // moved 0.1 s earlier when above 0.1. Example: clip 0 starts at 2.0 and clip 1 at 3.5,
            // so the -1 pass waits for 1.9 and word 0 lights at about 1.9 s, held until 3.4.
            if (curAutoPlayEndTime > 0.1f)
            {
                curAutoPlayEndTime = curAutoPlayEndTime - 0.1f;
            }

            // A clip ending after the song's known length ends the game at once. This check is
            // skipped while TotalSeconds is still 0.
            if (SystemManager.MusicInstance.TotalSeconds > 0f &&
                curAutoPlayEndTime > SystemManager.MusicInstance.TotalSeconds)
            {
                if (isDebugging)
                {
                    LogUtil.D(
                        TAG,
                        "CoroutineAutoPlay() RETURNED AS curAutoPlayEndTime({0}) > SystemManager.MusicInstance.TotalSeconds({1}).",
                        curAutoPlayEndTime,
                        SystemManager.MusicInstance.TotalSeconds);
                }

                OnPlayToEnd();
                yield break;
            }

            if (EnterPlayCommand == ScreenCommand.StartPianoSingInShow
                && SystemManager.MusicInstance.TotalSeconds > 0f)
            {

                // Shows the raw end time and total seconds as unformatted floats.
                elemRecordingTime.innerHTML =
                    string.Format("{0} / {1}", curAutoPlayEndTime, SystemManager.MusicInstance.TotalSeconds);
            }

            OnPlayToAudioClipIndex(curAutoPlayIndex);

            if (isDebugging)
            {
                LogUtil.D(
                    TAG,
                    "CoroutineAutoPlay() Finished curAutoPlayIndex={0},audioTimeNow={1},curAutoPlayEndTime={2}.",
                    curAutoPlayIndex,
                    audioTimeNow,
                    curAutoPlayEndTime);
            }

            curAutoPlayIndex++;
        }
    }

    /// <summary>
    /// 提示、确认退出歌曲播放界面，退回到上级界面.
    /// </summary>
    protected override void PopConfirmQuitDlg()
    {
        // The pause toast is hidden so it does not sit over the dialog.
        ToolbarRoot.Instance.ToastMessageHide();
        ToolbarRoot.Instance.PopAlertDialog(
            UI.Variables["ConfirmToQuit"],
            null,
            delegate(int selectedIndex)
            {
                // Buttons are Cancel at index 0 and Ensure at index 1; only Ensure ends the game
                // as a failure.
                if (selectedIndex == 1)
                {
                    DoFailedGameFinish();
                }
            },
            new string[] { UI.Variables["Cancel"], UI.Variables["Ensure"] },
            null,
            false);
    }

    /// <summary>
    /// 游戏失败之后的操作.
    /// </summary>
    protected override void DoFailedGameFinish()
    {
        SystemManager.AudioInstance.StopPlayingSound();
        base.DoFailedGameFinish();

        // A sing-in-show that is still recording stops the recording and goes to the progress
        // screen; every other case returns to the previous screen.
        if (EnterPlayCommand == ScreenCommand.StartPianoSingInShow
          && SystemManager.MicrophoneInstance.IsRecording)
        {
            ToolbarRoot.Instance.StartCoroutine(DoStopRecording());
            RedirectToScreenProgress();
        }
        else
        {
            FinishAndReturnToRoot();
        }
    }

    /// <summary>
    /// Finish the single song or ticket game, and return to the previous screen.
    /// </summary>
    private void FinishAndReturnToRoot()
    {
        // Stops the music before the layers are cleared and the result is handed back.
        SystemManager.MusicInstance.StopCachedSound();

        // Clear content...
        HideGameLayers();

        // 0 means failure.
        dataBundle.ResultInt = 0;

        // 设置返回结果，ScreenOfGames会返回到上一个界面。
        SetScreenResult(dataBundle);
    }

    /// <summary>
    /// 游戏成功之后的操作.
    /// Do succeeded game finish.
    /// </summary>
    protected override bool DoSucceededGameFinish()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "DoSucceededGameFinish() ENTREED.");
        }

        base.DoSucceededGameFinish();

        // In piano-play mode, a local karaoke run returns to the previous screen and other runs go
        // on to the next song. Every other mode stops recording and goes to the progress screen.
        // The method returns true on every path.
        if (EnterPlayCommand == ScreenCommand.StartPianoPlay)
        {
            if (ScreenDownloadedSongs.LocalKaraokeId > 0)
            {
                FinishAndReturnToRoot();
            }
            else
            {
                PlayNextSong();
            }
        }
        else
        {
            ToolbarRoot.Instance.StartCoroutine(DoStopRecording());
            RedirectToScreenProgress();
        }

        return true;
    }

    /// <summary>
    /// Stops playing all children objects of Karaoke.
    /// </summary>
    protected override void HideGameLayers()
    {
        //添加隐藏音量Slider和PianKeys
        if (layer1 != null)
        {
            // Both layers are emptied, parked at 100% and hidden, leaving them as
            // SetLayerHtmlWithLoop expects for a non-first layer.
            layer1.innerHTML = string.Empty;
            layer1.style.top = "100%";
            layer1.style.display = "none";
        }
        if (layer2 != null)
        {
            layer2.innerHTML = string.Empty;
            layer2.style.top = "100%";
            layer2.style.display = "none";
        }
        if (elemRecordingFlag != null)
        {
            elemRecordingFlag.style.display = "none";
        }
        if (elemRecordingTime != null)
        {
            elemRecordingTime.style.display = "none";
        }

        // The toolbar widgets are shared with other screens, so they are hidden on leaving this
        // one.
        AudioVolumeSlider.gameObject.SetActive(false);
        PianoSwapButton.gameObject.SetActive(false);

        VolumeText.gameObject.SetActive(false);

        //还原主音量
        SystemManager.AudioInstance.StopPlayingSound();
        // Restores full volume after the 0.6 or 0 set in OnStartScreen or by the slider.
        SystemManager.AudioInstance.AudioSource.volume = 1.0f;

        if (BaseUI.DialogToastMessage != null)
        {
            // Undoes the 40% toast position set in OnStartScreen.
            BaseUI.DialogToastMessage.style.bottom = "10%";
        }

        ToolbarRoot.Instance.ToastMessageHide();
    }
    #endregion

    /// <summary>
    /// Handles a screen's result on return. A failed StartLoading passes this screen's own bundle
    /// back after 0.5 s. Any other StartLoading result reloads the song data, which also restarts
    /// playback.
    /// </summary>
    public override void OnScreenResult(ScreenBundle bundle)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnScreenResult() entered with bundle.Command:{0},bundle.CommandString ={1}.", bundle.Command, bundle.CommandString);
        }

        base.OnScreenResult(bundle);

        if (bundle.Command == ScreenCommand.StartLoading
            && bundle.CommandString == ScreenLoading.FailedResult)
        {
            //使用StartLoading的啟動指令渡迴設計將在RequestData為FAILED情況下，將不啟動StartLoading視圖並開始執行下一物件
            ToolbarRoot.Instance.DoActionAfterDelay(
                0.5f,
                delegate()
                {
                    SetScreenResult(dataBundle);
                });
            return;
        }
        if (bundle.Command == ScreenCommand.StartLoading)
        {
            InitPlayingSongData();
        }
    }
}
