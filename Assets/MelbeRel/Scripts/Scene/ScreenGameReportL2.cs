/*
 * Shows one report as a list of rows, each with a title and a count on the right. The report type
 * is read from the incoming bundle's CommandInt. Most types are queried from SongDatabase;
 * SingleGameDone instead takes the in-memory report for the game just played from ScreenPiano.
 * When the screen is reached from the piano screen, the header becomes a large red running score.
 * The score coroutine runs, and Update rewrites the header with the current total. Otherwise, the
 * header shows the category name passed in the bundle. The header element is captured in
 * SetEventHandlers, so that must run before OnStartScreen or Update use it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using PowerUI;
using MelbeRel.Mobile.DB;
using Melberel.Mobile.Util;

public class ScreenGameReportL2 : ScreenDataList
{
    public const string TAG = "ScreenGameReportL2";

    //Members

    private Element elementTitle = null;

    //Constructor

    public ScreenGameReportL2(string elementId, ScreenPage parent)
        : base(elementId, parent)
    {
        this.currentScreen = ScreenPage.GameReportL2;
        this.dataListId = "GameReportL2DataList";
        this.pullUpToRefreshId = "GameReportL2PullUpToRefresh";
        this.pullDownToRefreshId = "GameReportL2PullDownToRefresh";
        IsConstantContent = false;
    }

    //Overrides

    public override void OnStartScreen(ScreenBundle bundle)
    {
        if (this.isDebugging)
        {
            LogUtil.D(TAG, "OnStartScreen() entered.");
        }
        // Coming from the piano, the title becomes a large red score line fed by the score
        // coroutine and Update. From the report list, it shows the category name in normal black.
        if (swapSourceScreen == ScreenPage.Piano)
        {
            elementTitle.style.color = "#ff0000";
            elementTitle.style.fontSize = "60px";
            DoEnumerator(ScreenPiano.Instance.CoroutineCalculateScore());
        }
        else
        {
            elementTitle.style.color = "#000000";
            elementTitle.style.fontSize = "32px";
            elementTitle.innerHTML = bundle.CommandString;
        }
        base.OnStartScreen(bundle);
    }

    public override void OnClickReturn(UIEvent uiEvent)
    {
        base.OnClickReturn(uiEvent);
    }

    public override void SetEventHandlers()
    {
        Element element;
        element = HtmlElement.getElementByAttribute("id", "GameReportL2ReturnToParent");
        if (element != null)
        {
            element.OnClick += new PowerUI.EventHandler(OnClickReturn);
        }
        // Cached for OnStartScreen and Update, which use it without a null check.
        elementTitle = HtmlElement.getElementByAttribute("id", "GameReportL2HeaderTitle");
    }

    protected override string GetDataListHtml()
    {
        // CommandInt carries the GameReportType chosen on the previous screen.
        GameReportType type = (GameReportType)dataBundle.CommandInt;
        if (this.isDebugging)
        {
            LogUtil.D(TAG, "GetDataListHtml() entered type={0}.", type);
        }
        return GetReportHtml(type);
    }

    /// <summary>
    /// Joins the distinct SongIds of the reports into a comma-separated string in first-seen order.
    /// For example, ids 3, 5, 3 give "3,5", and an empty list gives an empty string.
    /// </summary>
    private string GetDistinctIdString(List<GameReport> reports)
    {
        StringBuilder sb = new StringBuilder(200);
        List<int> idList = new List<int>();
        int count = reports.Count;
        for (int i = 0; i < count; i++)
        {
            if (!idList.Contains(reports[i].SongId))
            {
                idList.Add(reports[i].SongId);
            }
        }
        int idCount = idList.Count;
        for (int j = 0; j < idCount; j++)
        {
            if (j > 0)
            {
                sb.AppendFormat(",{0}", idList[j]);
            }
            else
            {
                sb.Append(idList[j]);
            }
        }
        idList.Clear();
        GC.SuppressFinalize(idList);
        idList = null;
        return sb.ToString();
    }

    /// <summary>
    /// Fetches the rows for the given report type and renders one row per report. A null or empty
    /// result yields an empty string.
    /// </summary>
    private string GetReportHtml(GameReportType type)
    {
        if (this.isDebugging)
        {
            LogUtil.D(TAG, "GetGameTimesHtml() ENTERED.");
        }
        StringBuilder sb = new StringBuilder(200);
        string title = string.Empty;
        List<GameReport> reports = null;
        GameReport report = null;
        int rowid = 0;
        int nols = 0;
        // The database is opened only for the query. The early return inside the using still
        // disposes it.
        using (SongDatabase db = new SongDatabase())
        {
            switch (type)
            {
                case GameReportType.Times:
                    reports = db.GameReportGetCountGroupBySongId();
                    break;
                case GameReportType.Fingering:
                    reports = db.GameReportGetCountGroupByFingeringId();
                    break;
                case GameReportType.Failed:
                    reports = db.GameReportGetFailedSumGroupBySongId();
                    break;
                case GameReportType.OverSpeed:
                    reports = db.GameReportGetOverSpeedSumGroupBySongId();
                    break;
                case GameReportType.SingleGameDone:
                    // The just-finished game comes from ScreenPiano's in-memory report, not from
                    // the database.
                    reports = ScreenPiano.Instance.GetCurrentGameReport();
                    break;
                case GameReportType.TapCount:
                    reports = db.GameReportGetTapSumGroupBySongId();
                    break;
                case GameReportType.HighScoreClassical:
                    // High-score queries are filtered by the game mode, passed as the int value of
                    // the ScreenCommand that started that mode.
                    reports = db.GameReportGetHighScoreOfModeGroupBySongId((int)ScreenCommand.StartPianoClassical);
                    break;
                case GameReportType.HighScoreArcade:
                    reports = db.GameReportGetHighScoreOfModeGroupBySongId((int)ScreenCommand.StartPianoArcade);
                    break;
                case GameReportType.HighScoreArcadePlus:
                    reports = db.GameReportGetHighScoreOfModeGroupBySongId((int)ScreenCommand.StartPianoArcadePlus);
                    break;
                default:
                    break;
            }
            if (reports == null || reports.Count <= 0)
            {
                if (this.isDebugging)
                {
                    LogUtil.D(TAG, "GetGameTimesHtml() IGNORED AS reports == null || reports.Count <= 0.");
                }
                return string.Empty;
            }
        }
        nols = reports.Count;
        //Construct the html...
        for (rowid = 0; rowid < nols; rowid++)
        {
            report = reports[rowid];
            if (type != GameReportType.Fingering)
            {
                title = report.LocalSongName;
            }
            else
            {
                // Fingering reports are titled by mode with the "Mode" prefix removed, e.g.
                // "1324"; all other types use the song name.
                title = ((FingeringMode)report.FingeringId).ToString().Replace("Mode", string.Empty);
            }
            // Titles are passed through EnsureLessThan with a limit of 30 to keep rows short.
            title = StringExts.EnsureLessThan(title, 30);
            // The right-hand column shows the report's Count as text in place of a carat image.
            sb.AppendFormat(dataListRowSimpleHtmlTemplate, title, rowid, string.Format(caratRTextTemplate, report.Count));
        }
        return sb.ToString();
    }

    /// <summary>
    /// While the screen was entered from the piano, the header is rewritten on every call with the
    /// current TotalScore, formatted by the localized "Score" string.
    /// </summary>
    public override void Update()
    {
        if (swapSourceScreen == ScreenPage.Piano)
        {
            elementTitle.innerHTML = string.Format(UI.Variables["Score"], ScreenPiano.Instance.TotalScore);
        }
    }
}
