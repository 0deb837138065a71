/*
 * Builds and manages a scrollable HTML list inside a PowerUI screen. Subclasses override
 * GetDataListHtml to supply row markup, usually by filling the row templates below. SetHtml and
 * SetDataListHtmlWithMode write that markup into the element with id dataListId, then re-wire
 * click and mouse-down handlers on the rows. Row clicks are filtered through the shared BaseUI
 * scroll and press state, so a scroll or a finished long press suppresses the click. When
 * scrolling reaches the bottom, the next page is appended only if the current page count is
 * exactly ScrollPageSize+1.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Net.Sockets;

using Melberel.Mobile.Util;
using PowerUI;

public class ScreenDataList : ScreenBase
{
    private const string TAG = "ScreenDataList";
    /// <summary>
    /// Paging threshold: a page holding ScrollPageSize+1 (4) items shows the pull-up element and
    /// lets bottom-scrolling load another page.
    /// </summary>
    public const int ScrollPageSize = 3;

    /// <summary>
    /// Format placeholders: {0} is the rowid attribute read back by the click handlers, and {1} is
    /// the row body.
    /// </summary>
    public const string dataListRowHtmlTemplateSentence =
        @"
        <li class='listview-row-sentence' rowid='{0}'>
        {1}
        </li>
    ";

    public const string dataListRowHtmlTemplateSentenceHighlight =
    @"
        <li class='listview-row-sentence-highlight' rowid='{0}'>
        {1}
        </li>
    ";

    /// <summary>
    /// Placeholders: {0} is the title and name attribute, {1} and {4} are the left and right detail
    /// text, and {2} is the rowid. {3} is the iskid flag parsed on click, {5} is the right-hand
    /// column content (for example caratRImgTemplate), {6} is the parentid, and {7} is the avatar
    /// image source.
    /// </summary>
    public const string dataListRowHtmlTemplate =
@"
        <li class='listview-row' rowid='{2}' iskid='{3}' name='{0}' parentid='{6}'>
            <div class='listview-avatar-column'>
                <img class='listview-avatar' src='{7}'/>  
            </div>
            <div class='listview-info-column65' >
                <div class='listview-info-title-noimg'>{0}</div>
                <div class='listview-info-detail'>
                    <div class='listview-info-detail-left'>{1}</div>
                    <div class='listview-info-detail-right'>{4}</div>
                </div>
            </div> 
            <div class='listview-carat-r-column'>
            {5}
            </div>
        </li>
    ";

    /// <summary>
    /// {0} is the body, {1} is the rowid, and {2} is the right-hand column content, for example
    /// caratRTextTemplate or tickImgTemplate.
    /// </summary>
    public const string dataListRowSimpleHtmlTemplate =
@"
        <li class='listview-row-noimg' rowid='{1}'>
            <div class='listview-info-column-simple' >
                {0}
            </div> 
            <div class='listview-carat-r-column'>
            {2}
            </div>
        </li>
    ";

    public const string caratRImgTemplate =
@"
        <div class='listview-carat-r'></div>  
    ";
    
    public const string tickImgTemplate =
@"
        <div class='listview-tick-img'></div>   
    ";
    
    public const string caratRTextTemplate =
@"
        <div class='listview-carat-r-text'>{0}</div>  
    ";

    /// <summary>
    /// Uses the same {2} rowid and {3} iskid slots as dataListRowHtmlTemplate, so click handling
    /// reads them the same way.
    /// </summary>
    public const string dataListRowHtmlTemplateUnitSummary =
@"
        <li class='listview-row-unit' rowid='{2}' iskid='{3}'>
            <div class='listview-info-unit-item' >
                <div class='listview-info-title-noimg'>{0}</div>
                <div class='listview-info-detail'>
                    <div class='listview-info-unit-summary'>{1}<div class='unit-summary-size'>{4}</div></div>
                </div>
            </div> 
            <div class='listview-carat-r-column'>
                {5}  
            </div>
        </li>
    ";

    public const string dataListRowHtmlTemplateWithImg =
@"
        <li class='listview-row' rowid='{2}'>
            <div class='listview-avatar-column'>
                <img class='listview-avatar' src='{3}'/>  
            </div>
            <div class='listview-info-column' >
                <div class='listview-info-title'>{0}</div>
                <div class='listview-info-detail'>{1}</div>
            </div> 
            <div class='listview-carat-r-column'>
                <div class='listview-carat-r'></div>  
            </div>
        </li>
    ";
    
    /// <summary>
    /// When true, SetDataListHtml keeps already-rendered markup and skips re-rendering, unless the
    /// language has changed.
    /// </summary>
    private bool isConstantContent = true;
    public bool IsConstantContent
    {
        get { return isConstantContent; }
        set { isConstantContent = value; }
    }

    protected PowerUI.Element dataListElement;
    protected string dataListId;
    protected string pullUpToRefreshId;
    protected string pullDownToRefreshId;
    /// <summary>
    /// When false, mouse-down only resets the press state and no long-press timer is started.
    /// </summary>
    protected bool isWithLongPress;

    public ScreenDataList(string elementId, ScreenPage parent) : base(elementId, parent)
    {
        isWithLongPress = false;

        isConstantContent = true;
    }

    /// <summary>
    /// Handlers are first removed and then added, so rows kept across an Append or re-render end up
    /// with exactly one subscription each.
    /// </summary>
    protected virtual void SetEventHandlers4DataRow()
    {
        List<PowerUI.Element> eleList = HtmlElement.getElementsWithProperty("class", "listview-row");
        int len = 0;
        PowerUI.Element eleItem = null;
        if (eleList != null)
        {
            len = eleList.Count;
            for (int i = 0; i < len; ++i)
            {
                eleItem = eleList[i];
                eleItem.OnClick -= OnClickListviewRow;
                eleItem.OnMouseDown -= OnMouseDownListviewRow;

                eleItem.OnClick += OnClickListviewRow;
                eleItem.OnMouseDown += OnMouseDownListviewRow;
            }
        }

        eleList = HtmlElement.getElementsWithProperty("class", "listview-row-noimg");
        if (eleList != null)
        {
            len = eleList.Count;
            for (int i = 0; i < len; ++i)
            {
                eleItem = eleList[i];
                eleItem.OnClick -= OnClickListviewRow;
                eleItem.OnMouseDown -= OnMouseDownListviewRow;

                eleItem.OnClick += OnClickListviewRow;
                eleItem.OnMouseDown += OnMouseDownListviewRow;
            }
        }
    }

    public override void OnStartScreen(ScreenBundle bundle)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnStartScreen() entered.");
        }

        // Restarting the screen always begins from the first page.
        curPageNo = 1;
        SetHtml();
    }

    protected virtual void SetDataListHtmlWithMode(FillUIMode mode)
    { 
        // Unlike SetDataListHtml, this path never looks the element up, so it does nothing until
        // SetDataListHtml has cached dataListElement.
        if (string.IsNullOrEmpty(dataListId))
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "SetDataListHtmlWithMode() IGNORED AS dataListId IS EMPTY.");
            }

            return;
        }

        if (dataListElement == null) {
            if (isDebugging)
            {
                LogUtil.D(TAG, "SetDataListHtmlWithMode() IGNORED AS dataListElement == null.");
            }

            return;
        }
        
        var _dataListHtml = GetDataListHtml();
        _dataListHtml = _dataListHtml.ReplacePowerUIUnrecognizeText();

        switch (mode)
        {
            case FillUIMode.Initiate: 
                dataListElement.innerHTML = _dataListHtml;
                break;
            case FillUIMode.Prepend: 
                // Prepend rebuilds the whole inner HTML, so old rows become new elements and need
                // their handlers attached again.
                dataListElement.innerHTML = _dataListHtml + dataListElement.innerHTML;
                break;
            case FillUIMode.Append: 
                dataListElement.appendInnerHTML(_dataListHtml);
                break; 
        }

        // Runs after every mode so that newly inserted rows receive handlers.
        SetEventHandlers4DataRow();
    }

    /// <summary>
    /// In case of long-press, we detect mouse down.
    /// </summary>
    protected virtual void OnMouseDownListviewRow(UIEvent uiEvent)
    {
        // Presses made while a popup is showing are ignored entirely and leave the press state
        // untouched.
        if (BaseUI.IsPopingUp)
        {
            return;
        }

        // Resetting here lets a scroll that happens during this press cancel both the click and
        // the long press.
        BaseUI.IsScrollHappened = false;
        BaseUI.PressStatus = PressStatus.MouseDown;

        if (!isWithLongPress)
            return;
        
        PowerUI.Element ele = uiEvent.target;
        // rowid and name are read now, at mouse-down, and captured for the delayed callback.
        var rowId = SafeConvert.ToInt32(ele["rowid"]);
        var name = ele["name"];

        // After 1000 ms the callback is queued back onto the main thread, where the timer is
        // stopped before the press state is checked.
        ToolbarRoot.Instance.StartTimer(1000, (sender, e) =>
        {
            Loom.QueueOnMainThread(() =>
            {
                ToolbarRoot.Instance.StopTimer();

                if (BaseUI.IsScrollHappened)
                {
                    if (isDebugging)
                    {
                        LogUtil.D(TAG, "OnMouseDownWordListviewRow() IGNORED AS BaseUI.IsScrollHappened == true.");
                    }

                    BaseUI.PressStatus = PressStatus.Idle;
                    return;
                }

                // If the state is still MouseDown, no click or scroll came in between, so the
                // press counts as long. LongPressDone then makes the following click fail the
                // MouseDown check in OnClickListviewRow.
                if (BaseUI.PressStatus == PressStatus.MouseDown)
                {
                    BaseUI.PressStatus = PressStatus.LongPressDone;
                    OnLongPressListRow(rowId, name);
                }
                else
                {
                    BaseUI.PressStatus = PressStatus.Idle;
                }
            });
        });
    }

    /// <summary>
    /// Hook for subclasses; this base version only logs.
    /// </summary>
    protected virtual void OnLongPressListRow(int rowId, string name)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnLongPressListRow() ENTERED");
        }
    }

    protected virtual void OnClickListviewRow(UIEvent uiEvent)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnClickListviewRow() ENTERED.");
        }

        // Clicks from a row belonging to a screen that is not active are dropped.
        if (ScreenBase.ActiveScreen != this.currentScreen)
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "OnClickListviewRow() IGNORED AS " +
                    "ScreenBase.ActiveScreen({0}) != currentScreen({1}).", ScreenBase.ActiveScreen, currentScreen);
            }

            return;
        }

        if (BaseUI.IsScrollHappened)
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "OnListviewRowClicked() IGNORED AS " +
                    "BaseUI.IsScrollHappened={0}.", BaseUI.IsScrollHappened);
            }

            BaseUI.PressStatus = PressStatus.Idle;
            return;
        }

        // With long press enabled, a click counts only if the state is still MouseDown. For
        // example, if the long press already fired, the state is LongPressDone and the click is
        // discarded.
        if (isWithLongPress)
        {
            if (BaseUI.PressStatus != PressStatus.MouseDown)
            {
                if (isDebugging)
                {
                    LogUtil.D(TAG, "OnListviewRowClicked() IGNORED AS PressStatus != PressStatus.MouseDown.");
                }

                BaseUI.PressStatus = PressStatus.Idle;
                return;
            }

            BaseUI.PressStatus = PressStatus.ClickDone;
        }

        // Missing or unparsable attributes are passed through SafeConvert; rows built from the
        // simple template have no iskid attribute.
        var rowid = SafeConvert.ToInt32(uiEvent.target["rowid"]);
        var isKid =  SafeConvert.ToBoolean(uiEvent.target["iskid"]);

        DoClickListviewRow(uiEvent.target, rowid, isKid);
    }

    /// <summary>
    /// In case of short-press.
    /// </summary>
    protected virtual void DoClickListviewRow(PowerUI.Element target, int rowid, bool isKid)
    {
	}

    /// <summary>
    /// Base returns an empty string, so a screen that does not override this renders an empty list.
    /// </summary>
    protected virtual string GetDataListHtml()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "GetDataListHtml() entered.");
        }

        return string.Empty;
    }

    /// <summary>
    /// The code argument is treated as the number of downloaded items. A non-OK result returns
    /// false, and an OK result with zero items returns true without redrawing.
    /// </summary>
    public override bool OnDownloadDataResponse(RequestType type, string result, int code, string msg)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnDownloadDataResponse() entered WITH DownloadedDataCount={0}.", code);
        }

        if (result != ConstantData.ACTION_RESULT_OK)
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "OnDownloadDataResponse() IGNORED AS " +
                    "result != ConstantData.ACTION_RESULT_YES.");
            }

            return false;
        }
        
        if (code > 0)
        {
            SetDataListHtmlWithMode(FillUIMode.Initiate);
        }

        return true;
    }

    /// <summary>
    /// Resets to page 1, rebuilds the list in Initiate mode, and scrolls it back to the top.
    /// </summary>
    protected override void SetHtml()
    {
        curPageNo = 1;
        SetDataListHtml(dataListId, FillUIMode.Initiate);

        if (dataListElement != null)
        {
            if (isDebugging)
            {
                LogUtil.D(TAG, "SetHtml() SET dataListElement.scrollTop = 0.");
            }

            dataListElement.scrollTop = 0;
        }
    }

    /// <summary>
    /// Adds GetDataListHtml output after the existing rows, subject to the same constant-content
    /// skip as SetDataListHtml.
    /// </summary>
    protected void AppendHtml()
    {
        SetDataListHtml(dataListId, FillUIMode.Append);
    } 

    protected virtual void SetDataListHtml(string dataListId, FillUIMode mode)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "SetDataListHtml() ENTERED.");
        }

        // The element is looked up by id only once and then cached for later calls, including
        // SetDataListHtmlWithMode.
        if (dataListElement == null)
        {
            dataListElement = HtmlElement.getElementByAttribute("id", dataListId);
        }
        
        if (dataListElement == null) {
            LogUtil.E(TAG, "SetDataListHtml() IGNORED AS dataListElement == null.");
            return;
        }

        // A constant list that already has content is left as it is. A language change forces it
        // to be rebuilt, as does setting IsConstantContent to false.
        if (!ScreenLanguage.IsLanguageChanged && isConstantContent && !string.IsNullOrEmpty(dataListElement.innerHTML)) {
            if (isDebugging)
            {
                LogUtil.D(TAG, "SetDataListHtml() IGNORED AS !string.IsNullOrEmpty(dataListElement.innerHTML={...}).");
            }

            return;
        }

        // Unlike SetDataListHtmlWithMode, this path inserts the markup without calling
        // ReplacePowerUIUnrecognizeText.
        var _dataListHtml = GetDataListHtml();
        switch (mode)
        {
            case FillUIMode.Initiate: 
                dataListElement.innerHTML = _dataListHtml;
                break;
            case FillUIMode.Prepend: 
                dataListElement.innerHTML = _dataListHtml + dataListElement.innerHTML;
                break;
            case FillUIMode.Append: 
                dataListElement.appendInnerHTML(_dataListHtml);
                break; 
        }

        SetEventHandlers4DataRow();
    }

    protected void SwitchPullToRefresh(string id)
    {
        // Shown when at least ScrollPageSize+1 items are on the page: 4 or more shows the element,
        // and 3 or fewer hides it.
        if (curCountInPage >= ScrollPageSize+1)
        {
            BaseUI.ShowElementById(id);
            return;
        }

        BaseUI.HideElementById(id);
    }

    public override void OnScrollToEndBottom()
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnScrollToEndBottom() entered.");
        }

        // Only an exact count of 4 advances curPageNo and appends. Any other count, such as 2,
        // hides the pull-up element instead.
        if (curCountInPage == ScrollPageSize+1)
        {
            curPageNo++;
            SetDataListHtmlWithMode(FillUIMode.Append);
            return;
        }

        BaseUI.HideElementById(pullUpToRefreshId);
    } 
}
