/*
 * Shows the server song library as a paged list with keyword search. OnStartScreen resets to page
 * 1 and sends a Songs download request. OnDownloadDataResponse hides the loading dialog and
 * redraws the list. GetDataListHtml builds the rows either from one three-song page of the local
 * SongDatabase or from StaticData.BufferSongs, depending on the static lastRequestType. Search
 * input goes from the static OnKeywordsToSearchChange into a delayed StartASearchRequest
 * coroutine, which shares lastSearchRequestIndex and lastSearchKeyword to keep only the latest
 * keystroke. SetEventHandlers must run before OnStartScreen and GetDataListHtml, which use its
 * cached elements without null checks.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PowerUI;
using Melberel.Mobile.Util;
using MelbeRel.Mobile.DB;
using Melberel.Mobile.Logic;
using MelbeRel.Mobile.Model;
using MelbeRel.Mobile.Utilities;

/// <summary>
/// 公共曲库的列表。
/// </summary>
public class ScreenServerSongs : ScreenDataList
{
    public const string TAG = "ScreenServerSongs";
    
    /// <summary>
    /// 获取当前曲库中全部歌曲个数。
    /// </summary>
    private int totalCount = 0;
    
    /// <summary>
    /// 搜索输入框。
    /// </summary>
    private static Element elemKeywordsToSearch;
    
    /// <summary>
    /// Set by SetEventHandlers. GetDataListHtml writes the song total into it in Songs mode.
    /// </summary>
    private Element elemServerSongsTitle;
    
    /// <summary>
    /// Its label depends on paid status. Clicking it leads to Purchase, SongRequest or
    /// DownloadedSongs.
    /// </summary>
    private Element elemServerSongsNotFound;
    
    /// <summary>
    /// 标记此次请求的类型，以判断返回结果是否有效。
    /// </summary>
    private static RequestType lastRequestType;
    
    /// <summary>
    /// 搜索的关键字。
    /// </summary>
    private static string lastSearchKeyword;
    
    /// <summary>
    /// 搜索请求索引。
    /// </summary>
    private static int lastSearchRequestIndex = 0;
    
    /// <summary>
    /// Initializes a new instance of the <see cref="ScreenServerSongs"/> class.
    /// </summary>
    /// <param name="elementId">Element id.</param>
    public ScreenServerSongs (string elementId, ScreenPage parent)
        : base (elementId, parent)
    {
        // These ids name the page's list container and its pull-up and pull-down hint elements.
        currentScreen= ScreenPage.ServerSongs;  
        IsConstantContent = false;              
        dataListId = "SSDataList";
        pullUpToRefreshId = "SSPullUpToRefresh";
        pullDownToRefreshId = "SSPullDownToRefresh";
    }

    /// <summary>
    /// Gets the instance.
    /// </summary>
    /// <value>The instance.</value>
    public static ScreenServerSongs Instance {
        get {
            return ScreenBase.Controls [ScreenPage.ServerSongs] as ScreenServerSongs;
        }
    }

    /// <summary>
    /// 当启动Screen时的回调，可传入参数。
    /// </summary>
    /// <param name="bundle">Bundle.</param>
    public override void OnStartScreen (ScreenBundle bundle)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnStartScreen() entered.");
        }

        // Records the command this screen was started with.
        this.EnterPlayCommand = bundle.Command;        
                    
        // Restarting at page 1 with a zero total makes each entry begin a fresh list.
        curPageNo = 1;
        totalCount = 0;
        
        SendDownloadSongsRequest (curPageNo);
        
        // Search state is cleared so the list is drawn in plain page mode. The index restarts at 0
        // for the next keystroke.
        lastRequestType = RequestType.Songs;
        lastSearchKeyword = string.Empty;
        lastSearchRequestIndex = 0;

        // This restores the hint text and hint style. OnClickKeywordsToSearch compares against the
        // same hint string to decide whether to clear the box.
        if (elemKeywordsToSearch != null) {
            elemKeywordsToSearch.value = UI.Variables ["InputSearchKeywords"];
            elemKeywordsToSearch.className = "search-text-hint";
        }
        
        // Free users see a different prompt, which matches OnClickServerSongsNotFound sending them
        // to Purchase.
        if (StaticConfig.IsPaidUser) {
            elemServerSongsNotFound.innerHTML = UI.Variables ["NotFound"];        
        } else {
            elemServerSongsNotFound.innerHTML = UI.Variables ["WholeSong"];        
        }
        
        // The pull-up hint stays hidden until GetDataListHtml receives a full page.
        BaseUI.HideElementById (this.pullUpToRefreshId);
        if (dataListElement != null) {
            // must reset blank to avoid UnityGUI calling RecyclerView.onDetachedFromWindow() 
            // to cause a crash on HuaWei Honor Note8 with Android 6.0。
            dataListElement.innerHTML = string.Empty;
        }        
    }
        
    /// <summary>
    /// Sets the event handlers for UI elements.
    /// </summary>
    /// <returns>The event handlers.</returns>
    public override void SetEventHandlers ()
    {
        //ToolbarReturn
        Element elem = HtmlElement.getElementByAttribute ("id", "ServerSongsReturn");
        if (elem != null) {
            elem.OnClick += new EventHandler (this.OnClickReturn);            
        }
        
        //Search input
        elemKeywordsToSearch = elem = HtmlElement.getElementByAttribute ("id", "KeywordsToSearch");
        // The box starts with the hint text so that the first click can recognise and clear it.
        if (elemKeywordsToSearch != null) {
            elemKeywordsToSearch.value = UI.Variables ["InputSearchKeywords"];
            elemKeywordsToSearch.OnClick += new EventHandler (this.OnClickKeywordsToSearch);            
        }

        //Not found prompt.
        elemServerSongsNotFound = elem = HtmlElement.getElementByAttribute ("id", "ServerSongsNotFound");
        if (elemServerSongsNotFound != null) {                                    
            elemServerSongsNotFound.OnClick += new EventHandler (this.OnClickServerSongsNotFound);
        }
        
        // The chained assignment also keeps elem pointing at the last element found.
        elemServerSongsTitle = elem = HtmlElement.getElementByAttribute ("id", "ServerSongsTitle");
    }
    
    private void SendDownloadSongsRequest (int pageNo)
    {
        if (isDebugging) {
            LogUtil.D (TAG, "AsynSendDownloadSongsRequest() Send Request with pageNo={0}.", pageNo);
        }
        // The loading dialog opened here is closed by OnDownloadDataResponse for every response
        // type.
        BaseUI.SwitchLoadingMsgBoxDialog (true);
        // Always requests RequestType.Songs with an empty keyword. Only the page number varies.
        ToolbarRoot.Instance.MainActivityLogic.SendDownloadDataRequest (RequestType.Songs, 1, 0, 
                                                        pageNo, string.Empty);
    }
    
    private void OnClickServerSongsNotFound (UIEvent uiEvent)
    {
        // The checks run in order. Unpaid users go to Purchase. Paid users without
        // IsWeixinInstalled() go to SongRequest. All others open DownloadedSongs with the share
        // command and the extra true argument.
        if (!StaticConfig.IsPaidUser) {
            
            this.StartScreen (ScreenPage.Purchase, new ScreenBundle () {
                        Command = ScreenCommand.StartPurchase
                    });
            return;
        }
        
        
        if (!IsWeixinInstalled()) {
            this.StartScreen (ScreenPage.SongRequest, new ScreenBundle () {
                        Command = ScreenCommand.StartSongRequest
                    });
            return;
        }

        this.StartScreen (ScreenPage.DownloadedSongs, new ScreenBundle () {
                        Command = ScreenCommand.StartShareSongToCustomize
                    }, true);         
    }
            
    /// <summary>
    /// 当其它Screen回调时。
    /// </summary>
    /// <param name="bundle">Bundle.</param>
    public override void OnScreenResult (ScreenBundle bundle)
    {
        if (isDebugging) {
            LogUtil.D (TAG, "OnScreenResult() entered.");
        }
        
        base.OnScreenResult (bundle);
        
        // Only SongRequest results are inspected. A CommandInt that casts to Songs_Relative
        // switches the list to buffered search songs and redraws it, and other values change
        // nothing.
        if (bundle.Command == ScreenCommand.StartSongRequest) {
            RequestType returnRequestType = (RequestType)bundle.CommandInt;
            if (returnRequestType == RequestType.Songs_Relative) {
                lastRequestType = returnRequestType;
                SetHtml ();            
            }
        }        
    }
    
    /// <summary>
    /// 产生列表行的HTML超体文本，也就是&lt;li&gt;..&lt;/li&gt;...&lt;li&gt;..&lt;/li&gt;。
    /// </summary>
    /// <returns>The list row html.</returns>
    protected override string GetDataListHtml ()
    {
        if (isDebugging) {
            LogUtil.D (TAG, "GetDataListHtml() ENTERED with lastRequestType={0},curPageNo={1}.", lastRequestType, curPageNo);            
        }
        
        List<Song> songs = null;
        // Resetting to 0 first means an empty result leaves curCountInPage at 0, which makes
        // OnScrollToEndBottom stop paging.
        curCountInPage = 0;
        
        if (lastRequestType == RequestType.Songs) {
            // A new database is opened per call and disposed by the using block. It fetches page
            // curPageNo with a page size of 3, so page 2 returns songs 4 to 6.
            using (SongDatabase database = new SongDatabase()) {
                songs = database.SongGetAllInPage (false, curPageNo, 3, null, null, false);
                totalCount = database.SongGetTotalCount (false);            
            }
            
            elemServerSongsTitle.innerHTML = string.Format (UI.Variables ["ServerSongs"], totalCount);
            
        } else {
            // Search mode renders whatever the last Songs_Relative response left in the shared
            // buffer.
            songs = StaticData.BufferSongs;
        }
        
        // With no songs, the list gets empty HTML and the pull-up hint stays as it was.
        if (songs == null || songs.Count <= 0) {
            LogUtil.E (TAG, "GetDataListHtml() IGNORED AS songs == null || songs.Count <= 0.");
            return string.Empty;
        }
        
        curCountInPage = songs.Count;
        
        // Only a full page in Songs mode suggests there may be more. For example, with 7 songs the
        // pages hold 3, 3 and 1, so the third page shows no hint.
        if (lastRequestType == RequestType.Songs &&
            curCountInPage == 3) {
            BaseUI.ShowElementById (this.pullUpToRefreshId);
        }
        
        StringBuilder sb = new StringBuilder (200);
        Song song = null;
        string name = string.Empty;
        string singer = string.Empty;
        string tick = string.Empty;
        string fileSize = string.Empty;
        
        string iconTag = string.Empty;
        for (int i = 0; i < curCountInPage; i++) {
            song = songs [i];    
                        
            // Names are shortened with EnsureLessThan(30) in every mode except search results,
            // which keep the full name.
            if (lastRequestType != RequestType.Songs_Relative) {
                name = song.LocalName.EnsureLessThan (30);
            } else {
                name = song.LocalName;
            }
            
            // Precedence for the singer column: the linked singer's name, then DisplayUserName for
            // Status 1, then the BackingTrack text for Status 2, otherwise empty.
            if (song.OfSinger != null) {
                singer = song.OfSinger.LocalName;
            } else if (song.Status == 1) {
                singer = song.DisplayUserName;
            } else if (song.Status == 2) {
                singer = UI.Variables ["BackingTrack"];   
            } else {
                singer = string.Empty;
            }
                              
            if (string.IsNullOrEmpty (singer)) {
                singer = " "; // To ensure the position of LocalName in ths center.
            }
            
            // The tick template marks songs already downloaded.
            if (song.IsDownloaded) {
                tick = tickImgTemplate;
            } else {
                tick = string.Empty;
            }
            
            // File size is shown only to paid users.
            if (StaticConfig.IsPaidUser) {
                fileSize = ShowInfoHelper.ToFileSize (song.Size);
            } else {
                fileSize = string.Empty;
            }
            
            iconTag = BaseUI.GetImageUrl (song.LocalImage);
                                 
            // Row template arguments in order are name, singer, KaraokeID, the constant 1, file
            // size, tick, an empty string and the icon URL.
            sb.AppendFormat (dataListRowHtmlTemplate, name, singer, songs [i].KaraokeID, 1, 
                             fileSize, tick, string.Empty, iconTag
                            );
        }

        // In search mode, songs is the same list object as StaticData.BufferSongs, so this call
        // acts on the shared buffer itself.
        MemoryHelper.ClearListWithFinalize<Song> (songs);
        songs = null;
        return sb.ToString ();                
    }
        
    /// <summary>
    /// 执行点击列表中的某行操作。
    /// </summary>
    /// <param name="target">Target.</param>
    /// <param name="rowid">Rowid.</param>
    /// <param name="isKid">If set to <c>true</c> is kid.</param>
    protected override void DoClickListviewRow (Element target, int rowid, bool isKid)
    {
        // Rows without a target element are ignored.
        if (target == null) {
            return;
        }
        
        // The row id and the element's "name" attribute are passed on, and the download runs on
        // the Progress screen.
        StartScreen (ScreenPage.Progress, new ScreenBundle () {
                        Command = ScreenCommand.StartDownloadSong,
                        CommandInt = rowid,
                        CommandString = target ["name"],
                    });                            
    }
    
    /// <summary>
    /// 当请求结果返回的回调。
    /// </summary>
    /// <param name="type">请求类型。</param>
    /// <param name="result">返回结果。</param>
    /// <param name="code">返回代码。</param>
    /// <param name="msg">提示消息。</param>
    /// <returns><c>true</c>, if the response was handled, <c>false</c> otherwise.</returns>
    public override bool OnDownloadDataResponse (RequestType type, string result, int code, string msg)
    {        
        if (isDebugging) {
            LogUtil.D (TAG, "OnDownloadDataResponse() entered with type={0}, result={1}, int code={2}.", type, result, code);            
        }
        
        // The dialog is hidden before the type check, so even ignored response types close it.
        BaseUI.SwitchLoadingMsgBoxDialog (false);
        
        // Returning false reports that this screen did not handle the response.
        if (type != RequestType.Songs &&
            type != RequestType.Songs_Relative) {
            if (isDebugging) {
                LogUtil.D (TAG, "OnDownloadDataResponse() IGNORED AS type({0}) != RequestType.Songs.", type);                
            }
            return false;
        } 
		
        // Song_Relative responses and non-positive codes never trigger the media scan.
        if (type == RequestType.Songs && code > 0) {
            // when request songs from server , start to scan media when it search
            // available songs.
            ToolbarRoot.Instance.MainActivityLogic.SendScanMediaDataRequest();
        }
			
		
        // The response type does not pick the row source. The current lastRequestType does, so a
        // late Songs reply during a search redraws from the buffer.
        SetHtml ();        
        return true;
    }
        
    /// <summary>
    /// 输入框被点击。
    /// </summary>
    /// <param name="uiEvent">UI event.</param>
    private void OnClickKeywordsToSearch (UIEvent uiEvent)
    {
        // Only the first click, while the hint is still present, clears the box and switches to
        // the input style. Later clicks on real text do nothing.
        if (elemKeywordsToSearch.value == UI.Variables ["InputSearchKeywords"]) {
            elemKeywordsToSearch.value = string.Empty;            
            elemKeywordsToSearch.className = "search-text-input";
        }
    }
    
    /// <summary>
    /// 输入框是否发生修改。
    /// </summary>
    public static void OnKeywordsToSearchChange ()
    {
        // Static and may be called before SetEventHandlers has found the input, in which case it
        // does nothing.
        if (elemKeywordsToSearch==null) {
            return;
        }
        
        string keyword = elemKeywordsToSearch.value;
        
        // The untouched hint text is never searched.
        if (keyword == UI.Variables ["InputSearchKeywords"]){
            return;
        }
        
        // Each change gets a new, higher index, which its coroutine later compares against.
        lastSearchRequestIndex++;        
        ToolbarRoot.Instance.StartCoroutine (StartASearchRequest (lastSearchRequestIndex, keyword));
    }
    
    /// <summary>
    /// 搜索请求，当相同关键字重复出现时，只保留最后一条。
    /// </summary>
    /// <returns>The request.</returns>
    /// <param name="keyword">Keyword.</param>
    private static IEnumerator StartASearchRequest (int requestIndex, string keyword)
    {
        LogUtil.D (TAG, "StartASearchRequest(requestIndex={0},keyword={1}) ENTERED.", requestIndex, keyword);
        // This waits one second of real time before acting.
        yield return ToolbarRoot.Instance.StartCoroutine (Wait.WaitForSecRealtime (1f));
        
        // A newer keystroke during the wait makes this one obsolete. For example, with "a" as
        // index 1 and "ab" as index 2, coroutine 1 sees 2 > 1 and exits, so only "ab" is searched.
        if (lastSearchRequestIndex > requestIndex) {
            yield break;
        }
        
        // Repeating the last keyword sends no request and does not redraw. It only resets the mode
        // to Songs.
        if (lastSearchKeyword == keyword) {
            lastRequestType = RequestType.Songs;
            yield break;
        }
        
        // An emptied box returns to the paged library and redraws immediately, without any
        // request.
        if (string.IsNullOrEmpty (keyword)) {
            lastRequestType = RequestType.Songs;
            lastSearchKeyword = keyword;
            Instance.SetHtml ();
            yield break;
        }
        
        BaseUI.SwitchLoadingMsgBoxDialog (true);
        BaseUI.HideElementById (Instance.pullUpToRefreshId);
        // Search results are requested with page 0 and the keyword. The reply lands in
        // StaticData.BufferSongs and is drawn because the mode becomes Songs_Relative.
        ToolbarRoot.Instance.MainActivityLogic.SendDownloadDataRequest (RequestType.Songs_Relative, 1, 0, 
                                                                        0, keyword);
        lastRequestType = RequestType.Songs_Relative;
        lastSearchKeyword = keyword;
        // After a request is sent, the index restarts at 0, so the next keystroke counts from 1.
        lastSearchRequestIndex = 0;        
    }
    
    /// <summary>
    /// 滑动到结尾的回调，准备添加新内容。
    /// </summary>
    public override void OnScrollToEndBottom ()
    {
        LogUtil.D (TAG, "OnScrollToEndBottom() ENTERED with lastRequestType={0},curPageNo={1},curCountInPage={2}.", 
                   lastRequestType, curPageNo, curCountInPage);
        
        // Search results are not paged, so scrolling to the end is ignored outside Songs mode.
        if (lastRequestType != RequestType.Songs) {
            return;
        }
        
        // A short last page means the end was reached. A full page of 3 advances curPageNo, for
        // example from 1 to 2, and appends that page.
        if (curCountInPage < 3) {
            BaseUI.HideElementById (this.pullUpToRefreshId);
            
        } else {
            
            this.curPageNo++;            
            AppendHtml ();
        }            
    }  
}
