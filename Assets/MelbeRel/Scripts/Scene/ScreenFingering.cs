/*
 * Shows a selectable list of finger-tapping modes, each row with its name and a four-block demo
 * strip, and ticks the mode saved in PlayerPrefs. Opening the screen restores the saved mode and
 * starts a coroutine on ToolbarRoot.Instance that flashes the selected row's demo blocks in that
 * mode's order from ScreenPiano.ModeSequences. Clicking another row moves the tick, saves the new
 * mode and starts a new demo. The old demo ends on its own once selectedMode no longer matches its
 * mode. Leaving by the return button clears isShowingDemo and stops the running coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using PowerUI;
using MelbeRel.Mobile.DB;
using Melberel.Mobile.Util;

public class ScreenFingering : ScreenDataList
{
    public const string TAG = "ScreenFingering";

    /// <summary>
    /// {0} is the row title, {1} is the mode number used as both rowid and demoid, and {2} is the
    /// carat column content (the tick image or empty). The four demo blocks are the divs the demo
    /// coroutine animates by position.
    /// </summary>
    public const string tapRowHtmlTemplate = @"
        <li class='listview-row-noimg' rowid='{1}'>
            <div class='listview-info-column-noimg' >
                <div class='listview-info-tap-name'>{0}</div>
                <div class='listview-info-tap-demo' demoid='{1}'>
                    <div class='listview-info-tap-demo-block'></div>                    
                    <div class='listview-info-tap-demo-block'></div>
                    <div class='listview-info-tap-demo-block'></div>                    
                    <div class='listview-info-tap-demo-block'></div>
                </div>
            </div> 
            <div class='listview-carat-r-column'>
            {2}
            </div>
        </li>
    ";

    /// <summary>
    /// PlayerPrefs key under which the selected mode is stored as its int value.
    /// </summary>
    public const string PrefName = "Fingering";

    /// <summary>
    /// Loop guard for the demo coroutine; it is cleared on return so a running demo stops
    /// repeating.
    /// </summary>
    private bool isShowingDemo = false;

    /// <summary>
    /// The mode that carries the tick. The demo coroutine compares against it on every cycle and
    /// step to know when it has been superseded.
    /// </summary>
    private FingeringMode selectedMode;

    /// <summary>
    /// Handle of the most recently started demo, kept so OnClickReturn can stop it.
    /// </summary>
    private Coroutine demoCoroutine;

    //Constructor

    public ScreenFingering(string elementId, ScreenPage parent)
        : base(elementId, parent)
    {
        this.currentScreen = ScreenPage.Fingering;
        this.dataListId = "FingeringDataList";
        this.pullUpToRefreshId = "FingeringPullUpToRefresh";
        this.pullDownToRefreshId = "FingeringPullDownToRefresh";
    }

    //Overrides

    public override void OnStartScreen(ScreenBundle bundle)
    {
        if (this.isDebugging)
        {
            LogUtil.D(TAG, "OnStartScreen() entered.");
        }
        // Restores the saved mode, falling back to Mode1234, before the base start runs and before
        // the demo is started for it.
        selectedMode = (FingeringMode) PlayerPrefs.GetInt(PrefName, (int)FingeringMode.Mode1234);      
        base.OnStartScreen(bundle);
        // The flag must be set before the coroutine starts, because its loop exits as soon as the
        // flag is false.
        isShowingDemo = true;
        demoCoroutine = ToolbarRoot.Instance.StartCoroutine(CoroutineShowDemo(selectedMode));
    }

    public override void OnClickReturn(UIEvent uiEvent)
    {
        // Clearing the flag and stopping the coroutine keeps the demo from animating elements
        // after the screen is left.
        isShowingDemo = false;
        if (demoCoroutine != null) ToolbarRoot.Instance.StopCoroutine(demoCoroutine);
        base.OnClickReturn(uiEvent);
    }

    public override void SetEventHandlers()
    {
        Element element;
        
        element = HtmlElement.getElementByAttribute("id", "FingeringReturnToParent");
        if (element != null)
        {
            element.OnClick += new PowerUI.EventHandler(OnClickReturn);
        }
    }

    protected override string GetDataListHtml()
    {
        if (this.isDebugging)
        {
            LogUtil.D(TAG, "GetDataListHtml() entered.");
        }
        StringBuilder sb = new StringBuilder(200);

        string title = string.Empty;
        string imageHtml = string.Empty;
        // Walks the modes by numeric value from Mode1234 up to 16, emitting one row per mode.
        for (FingeringMode mode = FingeringMode.Mode1234; (int)mode < 17; mode++)
        {
            // Section header rows get rowid 0, which DoClickListviewRow ignores, so headers can't
            // be selected.
            if (mode == FingeringMode.Mode1234)
            {
                sb.AppendFormat(dataListRowSimpleHtmlTemplate, UI.Variables["Basic"], 0, string.Empty);
            }
            else if (mode == FingeringMode.Mode1324)
            {
                sb.AppendFormat(dataListRowSimpleHtmlTemplate, UI.Variables["Middle"], 0, string.Empty);
            }
            else if (mode == FingeringMode.Mode12344321)
            {
                sb.AppendFormat(dataListRowSimpleHtmlTemplate, UI.Variables["Advanced"], 0, string.Empty);
            }
            if (mode == FingeringMode.Random)
            {
                title = UI.Variables["Random"];
            }
            else
            {
                // Mode names lose their "Mode" prefix, e.g. Mode1324 is shown as "1324"; only
                // Random uses a localized title.
                title = mode.ToString().Replace("Mode", string.Empty);
            }
            if (selectedMode == mode)
            {
                imageHtml = tickImgTemplate;
            }
            else
            {
                imageHtml = string.Empty;
            }
            sb.AppendFormat(tapRowHtmlTemplate, title, (int)mode, imageHtml);
        }
        return sb.ToString();
    }

    /// <summary>
    /// Builds four random block numbers in 1..4, because Range's integer upper bound is exclusive.
    /// For example, it might return {3,1,3,4}, and repeats are allowed.
    /// </summary>
    private int[] GetRandomSequences()
    {
        return new int[] 
        { 
            UnityEngine.Random.Range(1, 5), UnityEngine.Random.Range(1, 5), 
            UnityEngine.Random.Range(1, 5), UnityEngine.Random.Range(1, 5) 
        };
    }

    private IEnumerator CoroutineShowDemo(FingeringMode mode)
    {
        if (this.isDebugging)
        {
            LogUtil.E(TAG, "CoroutineShowDemo() ENTERED WITH modeIndex={0}.", mode);
        }
        // The demo row is looked up only after a one-second real-time wait; if it is not found,
        // the demo quietly ends.
        yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(1));

        Element myElement = HtmlElement.getElementByAttribute("demoid", ((int)mode).ToString());
        if (myElement == null)
        {
            if (this.isDebugging)
            {
                LogUtil.E(TAG, "CoroutineShowDemo() IGNORED AS myElement == null WITH demoid={0}.", mode);
            }
            yield break;
        }
        // Sequences are semicolon-separated block numbers indexed by mode value. Random ignores
        // the stored string and draws fresh numbers.
        string sequString = ScreenPiano.ModeSequences[(int)mode];
        int[] sequences = null;
        if (mode == FingeringMode.Random)
        {
            sequences = GetRandomSequences();
        }
        else
        {
            sequences = StringExts.SplitToIntArray(sequString, ";");
        }
        // The div children of the demo container are the animated blocks, four in the row
        // template.
        List<Element> kids = myElement.getElementsByTagName("div");
        int divLength = kids.Count;
        // A sequence is accepted only if it has one entry per block or exactly two per block. With
        // 4 blocks, "1;2;3;4" plays one pass and an 8-entry sequence plays two passes per cycle.
        // Any other length ends the demo.
        int sequenceLen = sequences.Length;
        //Validate this sequence...
        if (sequenceLen != divLength && sequenceLen != (divLength * 2))
        {
            if (this.isDebugging)
            {
                LogUtil.E(TAG, "CoroutineShowDemo() IGNORED AS sequences.Length({0}) != length({1}).", sequences.Length, divLength);
            }
            yield break;
        }
        // Repeats until the screen is left, the selection changes, or another screen becomes
        // active.
        while (this.isShowingDemo && mode == selectedMode)
        {
            if (ScreenBase.ActiveScreen != this.currentScreen)
            {
                yield break;
            }
            // Each step flashes one block: it takes the gone background, waits 0.5 s, restores the
            // button background, then pauses 1 s.
            for (int i = 0; i < divLength; i++)
            {
                // Sequence entries are 1-based block numbers, hence the -1 when indexing kids.
                kids[sequences[i] - 1].animate(ScreenPiano.GoneBackground, ScreenPiano.TimeAnimateBackground);
                yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(0.5f));
                kids[sequences[i] - 1].animate(ScreenPiano.ButtonBackground, ScreenPiano.TimeAnimateBackground);
                // Stops the pass early once a different mode has been selected; the while
                // condition then ends the coroutine.
                if (mode != selectedMode)
                {
                    break;
                }
                yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(1));
            }
            // Double-length sequences play their second half as a further pass over the same
            // blocks.
            if (sequenceLen == (divLength * 2))
            {
                for (int i = 0; i < divLength; i++)
                {
                    kids[sequences[i + divLength] - 1].animate(ScreenPiano.GoneBackground, ScreenPiano.TimeAnimateBackground);
                    yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(0.5f));
                    kids[sequences[i + divLength] - 1].animate(ScreenPiano.ButtonBackground, ScreenPiano.TimeAnimateBackground);
                    if (mode != selectedMode)
                    {
                        break;
                    }
                    yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(1));
                }
            }
            // A one-second gap separates cycles. Random mode draws a new order for each cycle.
            yield return ToolbarRoot.Instance.StartCoroutine(Wait.WaitForSecRealtime(1));
            if (mode == FingeringMode.Random)
            {
                sequences = GetRandomSequences();
            }
        }
    }

    /// <summary>
    /// Moves the tick to the clicked mode row, persists the choice and restarts the demo for it.
    /// </summary>
    protected override void DoClickListviewRow(Element target, int rowid, bool isKid)
    {
        if (this.isDebugging)
        {
            LogUtil.E(TAG, "DoClickListviewRow() ENTERED WITH rowid={0}.", rowid);
        }
        // Header rows carry rowid 0 and are not selectable.
        if (rowid <= 0)
        {
            return;
        }
        if (target == null)
        {
            return;
        }
        Element element = target.getElementByAttribute("class", "listview-carat-r-column");
        if (element == null)
        {
            return;
        }
        // A carat column that already has content belongs to the ticked row, so clicking the
        // selected mode again does nothing.
        if (!string.IsNullOrEmpty(element.innerHTML))
        {
            return;
        }
        // Finds the previously ticked row by its rowid so its tick can be cleared.
        Element myElement = HtmlElement.getElementByAttribute("rowid", ((int)selectedMode).ToString());
        if (myElement == null)
        {
            if (this.isDebugging)
            {
                LogUtil.E(TAG, "DoClickListviewRow() IGNORED AS myElement == null WITH selectedMode={0}.", selectedMode);
            }
            return;
        }
        Element element1 = myElement.getElementByAttribute("class", "listview-carat-r-column");
        if (element1 == null)
        {
            return;
        }
        element1.innerHTML = string.Empty;
        element.innerHTML = tickImgTemplate;
        // selectedMode is updated before the new demo starts. The old coroutine then sees a
        // mismatch and exits, while the new one's loop condition holds.
        selectedMode = (FingeringMode)rowid;
        demoCoroutine = ToolbarRoot.Instance.StartCoroutine(CoroutineShowDemo(selectedMode));
        // Stored last, only after the tick has moved successfully.
        PlayerPrefs.SetInt(PrefName, rowid);
    }
}
