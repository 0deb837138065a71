/*
 * Lists the report categories, one row per GameReportType from Times through 8, each with a
 * right-carat image. The row title comes from the localized names in GetReportsTypes, looked up by
 * type value minus one. Clicking a row opens the GameReportL2 screen, passing the row's type as
 * CommandInt and its localized name as CommandString.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;
using PowerUI;
using MelbeRel.Mobile.DB;
using Melberel.Mobile.Util;

public class ScreenGameReport : ScreenDataList
{
    public const string TAG = "ScreenGameReport";

    //Constructor

    public ScreenGameReport(string elementId, ScreenPage parent)
        : base(elementId, parent)
    {
        this.currentScreen = ScreenPage.GameReport;
        this.dataListId = "GameReportDataList";
        this.pullUpToRefreshId = "GameReportPullUpToRefresh";
        this.pullDownToRefreshId = "GameReportPullDownToRefresh";
    }

    //Overrides

    public override void OnStartScreen(ScreenBundle bundle)
    {
        if (this.isDebugging)
        {
            LogUtil.D(TAG, "OnStartScreen() entered.");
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
        element = HtmlElement.getElementByAttribute("id", "GameReportReturnToParent");
        if (element != null)
        {
            element.OnClick += new PowerUI.EventHandler(OnClickReturn);
        }
    }

    /// <summary>
    /// Localized report names in type order. Index i holds the name for GameReportType value i+1,
    /// and both this screen and the click handler rely on that alignment.
    /// </summary>
    public static string[] GetReportsTypes()
    {
        return new string[] 
        {
            UI.Variables["GamePlayedTimes"],
            UI.Variables["GameFingeringCount"],
            UI.Variables["GameFailedCount"],
            UI.Variables["GameOverSpeedCount"],
            UI.Variables["TapCount"],
            UI.Variables["HighScoreClassical"],
            UI.Variables["HighScoreArcade"],
            UI.Variables["HighScoreArcadePlus"]
        };
    }

    protected override string GetDataListHtml()
    {
        if (this.isDebugging)
        {
            LogUtil.D(TAG, "GetDataListHtml() entered.");
        }
        string[] stringArray = GetReportsTypes();
        StringBuilder sb = new StringBuilder(200);
        string title = string.Empty;
        // Row ids are the GameReportType values themselves. For example, Times yields rowid
        // (int)Times and title stringArray[(int)Times - 1].
        for (GameReportType type = GameReportType.Times; (int)type < 9; type++)
        {
            title = stringArray[(int)type - 1];
            sb.AppendFormat(dataListRowSimpleHtmlTemplate, title, (int)type, caratRImgTemplate);
        }
        GC.SuppressFinalize(stringArray);
        stringArray = null;
        return sb.ToString();
    }


    protected override void DoClickListviewRow(Element target, int rowid, bool isKid)
    {
        if (this.isDebugging)
        {
            LogUtil.E(TAG, "DoClickListviewRow() ENTERED WITH rowid={0}.", rowid);
        }
        string[] stringArray = GetReportsTypes();
        // The second-level screen reads CommandInt as the report type and shows CommandString as
        // its header title.
        StartScreen(ScreenPage.GameReportL2, new ScreenBundle() 
        { 
            Command = ScreenCommand.StartGameReportL2, 
            CommandInt = rowid,
            CommandString = stringArray[rowid - 1]
        });
        GC.SuppressFinalize(stringArray);
        stringArray = null;
    }
}
