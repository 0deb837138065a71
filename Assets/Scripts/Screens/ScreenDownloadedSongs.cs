/*
 * Shows a list of locally stored songs or karaoke recordings from SongDatabase, and what the list
 * holds and what a row click does both depend on the command that opened the screen. OnStartScreen
 * saves the bundle command in EnterPlayCommand, sets the title and category buttons, and picks the
 * starting category in the static showCategory. GetDataListHtml then reads both values to choose a
 * database query and build the row markup, and the category buttons rebuild the list through
 * SetHtml. A row click may toggle a selection tick, open a URL, start a share, or move to the
 * loading screen, and a long press offers deletion. The element fields are only assigned in
 * SetEventHandlers, so it must run before OnStartScreen uses them.
 */
using PowerUI;
using UnityEngine;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Enums;
using MelbeRel.Mobile.Model;
using MelbeRel.Mobile.Utilities;
using Melberel.Mobile.Util;

/// <summary>
/// screen download songs.
/// </summary>
public class ScreenDownloadedSongs : ScreenDataList
{
    #region Const Variables

    /// <summary>
    /// tag for logging.
    /// </summary>
    public const string TAG = "ScreenDownloadedSongs";

    #endregion

    #region Controls

    /// <summary>
    /// Elements are looked up by id in SetEventHandlers and stay null if the page lacks that id.
    /// </summary>
    private Element elemDownloadedSongsTitle;
    private Element elemDSToDownloadDiv;
    private Element elemToDownload;
    private Element elemCategoryNavigator;
    private Element elemButtonOrderedSongs;
    private Element elemButtonShownSongs;
    private Element elemButtonPractisedSongs;

    #endregion
    #region Public Instance properties.

    /// <summary>
    /// Static, so the value is shared by all instances and survives between visits to the screen.
    /// OnStartScreen resets it for most commands, but its default branch keeps the previous value.
    /// </summary>
    private static SongCategoryToShow showCategory;
    public static SongCategoryToShow ShowCategory
    {
    	get { return showCategory; }
        set { showCategory = value; }
    }
    
    // karaoke id to share.
    public static int LocalKaraokeId;

    #endregion

    #region Construction and Overrided Functions

    /// <summary>
    /// construction.
    /// </summary>
    /// <param name="elementId">id of controls
    /// in this screen.</param>
    /// <param name="parent">parent screen.</param>
    public ScreenDownloadedSongs(string elementId, ScreenPage parent)
        : base(elementId, parent)
    {
    	this.currentScreen = ScreenPage.DownloadedSongs;

    	// These settings tell the ScreenDataList base which element ids hold the list and its
    	// pull-to-refresh areas. They also turn on long-press handling, which leads to
    	// OnLongPressListRow.
    	this.IsConstantContent = false;
        this.dataListId = "DSDataList";
        this.pullUpToRefreshId = "DSPullUpToRefresh";
        this.pullDownToRefreshId = "DSPullDownToRefresh";
        this.isWithLongPress = true;
    }

    public static ScreenDownloadedSongs Instance
    {
    	// Casts the screen registered under DownloadedSongs in ScreenBase.Controls, so that entry
    	// must be a ScreenDownloadedSongs or the cast throws.
    	get { return (ScreenDownloadedSongs)ScreenBase.Controls[ScreenPage.DownloadedSongs]; }
    }

    public override void OnStartScreen(ScreenBundle bundle)
    {
        #region validations

        if (isDebugging)
        {
            LogUtil.D(TAG, "OnStartScreen() entered.");
        }

        #endregion

        // Every later handler switches on this stored command, so it must be set before the list
        // is built by base.OnStartScreen.
        EnterPlayCommand = bundle.Command;

        // Clears the shared karaoke id so that a share from an earlier visit does not use a stale
        // row.
        LocalKaraokeId = 0;

        // Share mode uses labels for recordings that are on the server. All other modes use the
        // plain shown and practised labels.
        if (EnterPlayCommand == ScreenCommand.StartShareShows)
        {
            elemButtonShownSongs.innerHTML = UI.Variables["ShownSongsOnServer"];
            elemButtonPractisedSongs.innerHTML = UI.Variables["PractisedSongsOnServer"];
        }
        else
        {
            elemButtonShownSongs.innerHTML = UI.Variables["ShownSongs"];
            elemButtonPractisedSongs.innerHTML = UI.Variables["PractisedSongs"];
        }


        // Picks which category buttons appear and the starting category. For example,
        // StartPianoClassical shows the navigator, hides the practised button, and starts on
        // OrderedSongs with that button marked active.
        switch (EnterPlayCommand)
        {
            case ScreenCommand.StartDownloadedSongs:
            case ScreenCommand.StartPianoSingInTap:
            case ScreenCommand.StartPianoSingInShow:
            case ScreenCommand.StartFullNotes:
            case ScreenCommand.StartShareSongToCustomize:
                elemCategoryNavigator.style.display = "none";
                showCategory = SongCategoryToShow.OrderedSongs;
                break;
            case ScreenCommand.StartPianoClassical:
            case ScreenCommand.StartPianoArcade:
            case ScreenCommand.StartPianoPlay:
            case ScreenCommand.StartPianoArcadePlus:
                // Of the four piano modes, only StartPianoPlay keeps the practised button visible.
                if (EnterPlayCommand == ScreenCommand.StartPianoPlay) 
                {
                    elemButtonPractisedSongs.style.visibility = "visible";
                }
                else
                {
                    elemButtonPractisedSongs.style.visibility = "hidden";
                }
                elemCategoryNavigator.style.display = "block";
                elemButtonOrderedSongs.style.visibility = "visible";
                elemButtonShownSongs.style.visibility = "visible";
                showCategory = SongCategoryToShow.OrderedSongs;
                elemButtonOrderedSongs.className = "button-3columns-active";
                elemButtonPractisedSongs.className = "button-3columns";
                elemButtonShownSongs.className = "button-3columns";
                break;
            // Upload and share modes list only recordings, so the ordered button is hidden and the
            // list opens on ShownSongs.
            case ScreenCommand.StartUploadProgress:
            case ScreenCommand.StartShareShows:
                elemCategoryNavigator.style.display = "block";
                elemButtonOrderedSongs.style.visibility = "hidden";
                elemButtonShownSongs.style.visibility = "visible";
                elemButtonPractisedSongs.style.visibility = "visible";
                elemButtonShownSongs.className = "button-3columns-active";
                elemButtonPractisedSongs.className = "button-3columns";
                elemButtonOrderedSongs.className = "button-3columns";
                showCategory = SongCategoryToShow.ShownSongs;
                swapSourceScreen = ScreenPage.MemberCenter;
                break;
            default:
                elemCategoryNavigator.style.display = "block";
                break;
        }

        
        // Any mode other than the plain downloaded-songs list hides the "to download" area and
        // shows a prompt as the title. In download mode the title is set later, in
        // GetDataListHtml, once the song count is known.
        if (EnterPlayCommand != ScreenCommand.StartDownloadedSongs)
        {
            elemDownloadedSongsTitle.className = "header-title";
            elemDSToDownloadDiv.style.visibility = "hidden";

            if (EnterPlayCommand == ScreenCommand.StartShareSongToCustomize)
            {
                elemDownloadedSongsTitle.innerHTML = UI.Variables["RequestNewSongShareHint"];
            }
            else
            {
                elemDownloadedSongsTitle.innerHTML = UI.Variables["SelectSongToPlay"];
            }
        }
        else
        {
            // The usage help dialog appears only when the screen is not entered from Progress and
            // the usage preference is 1, which is also its default when unset.
            if (bundle.FromScreen != ScreenPage.Progress)
            {
                if (PlayerPrefs.GetInt(ScreenSettings.PrefNameShowUsage, 1) == 1)
                {
                    ScreenBase.SwitchShowUsageHelpDlg(true, EnterPlayCommand);
                }
            }
        }


        // The base start runs after the category and command are set, because the list it builds
        // depends on them.
        base.OnStartScreen(bundle);

        // This runs after every branch above, so the practised button is hidden whatever
        // visibility the switch gave it.
        this.elemButtonPractisedSongs.style.display = "none";
    }

    /// <summary>
    /// Looks up each control by id and attaches click handlers. A control that is missing is
    /// skipped, with no error raised.
    /// </summary>
    public override void SetEventHandlers()
    {
        Element elemReturnLink = HtmlElement.getElementByAttribute("id", "DownloadedSongsReturn");
        if (elemReturnLink != null)
        {
            elemReturnLink.OnClick += this.OnClickReturn;
        }

        elemToDownload = HtmlElement.getElementByAttribute("id", "DownloadedSongsToDownload");
        if (elemToDownload != null)
        {
            elemToDownload.OnClick += this.OnClickToDownload;
        }

        elemDownloadedSongsTitle = HtmlElement.getElementByAttribute("id", "DownloadedSongsTitle");
        elemDSToDownloadDiv = HtmlElement.getElementByAttribute("id", "DSToDownloadDiv");

        elemButtonOrderedSongs = HtmlElement.getElementByAttribute("id", "ButtonOrderedSongs");
        if (elemButtonOrderedSongs != null)
        {
            elemButtonOrderedSongs.OnClick += this.OnClickButtonOrderedSongs;
        }

        elemButtonShownSongs = HtmlElement.getElementByAttribute("id", "ButtonShownSongs");
        if (elemButtonShownSongs != null)
        {
            elemButtonShownSongs.OnClick += this.OnClickButtonShownSongs;
        }

        elemButtonPractisedSongs = HtmlElement.getElementByAttribute("id", "ButtonPractisedSongs");
        if (elemButtonPractisedSongs != null)
        {
            elemButtonPractisedSongs.OnClick += this.OnClickButtonPractisedSongs;
        }

        elemCategoryNavigator = HtmlElement.getElementByAttribute("id", "CategoryNavigator");
    }

    /// <summary>
    /// The practised category is ignored in the classical, arcade and arcade-plus modes. In other
    /// modes the click makes it the active button and rebuilds the list.
    /// </summary>
    private void OnClickButtonPractisedSongs(UIEvent uiEvent)
    {
        switch (EnterPlayCommand)
        {
            case ScreenCommand.StartPianoClassical:
            case ScreenCommand.StartPianoArcade:
            case ScreenCommand.StartPianoArcadePlus:
                return;
            default:
                break;
        }

        elemButtonPractisedSongs.className = "button-3columns-active";
        elemButtonShownSongs.className = "button-3columns";
        elemButtonOrderedSongs.className = "button-3columns";
        showCategory = SongCategoryToShow.PractisedSongs;
        SetHtml();
    }

    /// <summary>
    /// Switches to shown recordings in any mode and rebuilds the list through SetHtml.
    /// </summary>
    private void OnClickButtonShownSongs(UIEvent uiEvent)
    {
        elemButtonShownSongs.className = "button-3columns-active";
        elemButtonPractisedSongs.className = "button-3columns";
        elemButtonOrderedSongs.className = "button-3columns";
        showCategory = SongCategoryToShow.ShownSongs;
        SetHtml();
    }

    /// <summary>
    /// Upload and share modes have no ordered-song category, since their button is hidden, so the
    /// click is ignored there.
    /// </summary>
    private void OnClickButtonOrderedSongs(UIEvent uiEvent)
    {
        if (EnterPlayCommand == ScreenCommand.StartUploadProgress ||
            EnterPlayCommand == ScreenCommand.StartShareShows)
        {
            return;
        }

        elemButtonOrderedSongs.className = "button-3columns-active";
        elemButtonShownSongs.className = "button-3columns";
        elemButtonPractisedSongs.className = "button-3columns";
        showCategory = SongCategoryToShow.OrderedSongs;
        SetHtml();
    }

    /// <summary>
    /// Rebuilds the list before the base handling, so rows reflect changes made on the screen that
    /// returned, such as a deletion or a new selection.
    /// </summary>
    public override void OnScreenResult(ScreenBundle bundle)
    {
        #region validations

        if (isDebugging)
        {
            LogUtil.D(TAG, "OnScreenResult() entered.");
        }      
        
        #endregion

        SetHtml();

        base.OnScreenResult(bundle);
    }

    #endregion

    #region Events
    /// <summary>
    /// click to download screen.
    /// </summary>
    /// <param name="uiEvent"></param>
    private void OnClickToDownload(UIEvent uiEvent)
    {
        // The click is ignored while the toolbar reports that actions are screened off, and in
        // every mode except the downloaded-songs list.
        if (ToolbarRoot.Instance.IsActionScreened(false))
        {
            return;
        }

        if (this.EnterPlayCommand != ScreenCommand.StartDownloadedSongs)
        {
            return;
        }
        // Opens the server song list with command StartServerSongs and CommandInt 0.
        StartScreen(ScreenPage.ServerSongs, new ScreenBundle() { Command = ScreenCommand.StartServerSongs, CommandInt = 0 });
    }

    #endregion

    #region databound list

    /// <summary>
    /// row html for datalist.
    /// </summary>
    protected override string GetDataListHtml()
    {
        #region validation

        if (isDebugging)
        {
            LogUtil.D(TAG, "GetDataListHtml() ENTERED with playCommand={0},showCategory={1}.",
                EnterPlayCommand, showCategory);
        }

        #endregion

        // Supplies the row markup for the base list. The query is chosen first by command and
        // then, in piano, upload and share modes, by showCategory. A category with no matching
        // case leaves songs null.
        using (var songDb = new SongDatabase())
        {
            // Fills the shared set of selected song ids on first use. The deselect check in
            // DoClickListviewRow reads that set.
            if (ScreenBaseSong.AllSelectedSongIds == null)
            {
                ScreenPiano.Instance.SetSelectedSongIds(songDb);
            }

            System.Collections.Generic.List<Song> songs = null;
            switch (EnterPlayCommand)
            {
                case ScreenCommand.StartPianoSingInTap:
                case ScreenCommand.StartPianoSingInShow:
                    songs = songDb.SongGetAllInPageWithComp(1, 0);
                    break;
                case ScreenCommand.StartPianoClassical:
                case ScreenCommand.StartPianoArcade:
                case ScreenCommand.StartPianoPlay:
                case ScreenCommand.StartPianoArcadePlus:
                    // In piano modes, shown and practised recordings are listed with
                    // KaraokeStatus.All. Upload mode lists only Recorded ones, and share mode
                    // lists only Uploaded ones.
                    switch (showCategory)
                    {
                        case SongCategoryToShow.OrderedSongs:
                            songs = songDb.SongGetAllInPage(1, 0, true, false);
                            break;
                        case SongCategoryToShow.ShownSongs:
                            songs = songDb.KaraokeGetAllOfCategoryInPageToSong(1, 0, KaraokeType.Show, KaraokeStatus.All);
                            break;
                        case SongCategoryToShow.PractisedSongs:
                            songs = songDb.KaraokeGetAllOfCategoryInPageToSong(1, 0, KaraokeType.Practise, KaraokeStatus.All);
                            break;
                        default:
                            break;
                    }
                    break;
                case ScreenCommand.StartUploadProgress:

                    switch (showCategory)
                    {
                        case SongCategoryToShow.ShownSongs:
                            songs = songDb.KaraokeGetAllOfCategoryInPageToSong(1, 0, KaraokeType.Show, KaraokeStatus.Recorded);
                            break;
                        case SongCategoryToShow.PractisedSongs:
                            songs = songDb.KaraokeGetAllOfCategoryInPageToSong(1, 0, KaraokeType.Practise, KaraokeStatus.Recorded);
                            break;
                        default:
                            break;
                    }
                    break;
                case ScreenCommand.StartShareShows:
                    switch (showCategory)
                    {
                        case SongCategoryToShow.ShownSongs:
                            songs = songDb.KaraokeGetAllOfCategoryInPageToSong(1, 0, KaraokeType.Show, KaraokeStatus.Uploaded);
                            break;
                        case SongCategoryToShow.PractisedSongs:
                            songs = songDb.KaraokeGetAllOfCategoryInPageToSong(1, 0, KaraokeType.Practise, KaraokeStatus.Uploaded);
                            break;
                        default:
                            break;
                    }
                    break;
                case ScreenCommand.StartDownloadedSongs:
                case ScreenCommand.StartConvertToMp3AndSaveToDB:
                case ScreenCommand.StartFullNotes:
                case ScreenCommand.StartShareSongToCustomize:
                default:
                    songs = songDb.SongGetAllInPage(1, 0, true, false);
                    break;
            }

            // In download mode the title shows the song count. For example, 12 songs fills the
            // DownloadedSongs format with 12, and a null result fills it with 0.
            if (this.EnterPlayCommand == ScreenCommand.StartDownloadedSongs)
            {
                elemDownloadedSongsTitle.className = "header-title-before-button";
                elemDSToDownloadDiv.style.visibility = "visible";
                elemDownloadedSongsTitle.innerHTML = string.Format(UI.Variables["DownloadedSongs"],
                    (null == songs ? 0 : songs.Count));
            }
            // An empty or null result gives an empty string, so the list shows no rows. The title
            // above is still updated first.
            if (null == songs || songs.Count <= 0)
            {
                LogUtil.E(TAG, "GetDataListHtml() IGNORED AS songs == null || songs.Count <= 0.");

                return string.Empty;
            }

            System.Text.StringBuilder builder = new System.Text.StringBuilder(200);

            Song song = null;
            string songName = string.Empty;
            string displayUserName = string.Empty;
            string checkTickSmall = string.Empty;
            string dateTime = string.Empty;
            string fileKey = string.Empty;

            int songIdForBundle = 0;
            int karaokeId = 0;

            for (int i = 0, count = songs.Count; i < count; i++)
            {
                song = songs[i];

                // Song names are passed through EnsureLessThan with a limit of 30 before they go
                // into the row.
                songName = StringExts.EnsureLessThan(song.LocalName, 30);

                // Ordered-song rows carry the song's KaraokeID as their id and 0 as karaoke id.
                // Recording rows carry the song's ID as their id and the KaraokeID in the karaoke
                // slot. DoClickListviewRow reads these ids back as rowid and the parentid
                // attribute.
                if (SongCategoryToShow.OrderedSongs == showCategory)
                {
                    karaokeId = 0;
                    songIdForBundle = song.KaraokeID;
                    // Status 1 shows the song's user name, and status 2 shows the BackingTrack
                    // label. Any other status shows no name.
                    if (song.Status == 1) 
                    {
                        displayUserName = song.DisplayUserName;
                    }
                    else if (song.Status == 2)
                    {
                        displayUserName = UI.Variables["BackingTrack"];
                    }
                    else
                    {
                        displayUserName = string.Empty;
                    }
                    dateTime = string.Empty;
                }
                else
                {
                    karaokeId = song.KaraokeID;
                    songIdForBundle = song.ID;
                    // For recordings, a playing user sees the PlayUserName label in place of the
                    // stored user name. The date is formatted with the Mandarin flag when the
                    // system language is Mandarin.
                    if (!StaticConfig.IsPlayingUser)
                    {
                        displayUserName = song.DisplayUserName;
                    }
                    else
                    {
                        displayUserName = UI.Variables["PlayUserName"];
                    }
                    dateTime = ShowInfoHelper.GetPrettyDate(song.EnterTime,
                        UnitySystemUtil.Language == LanguageCode.Mandarin);
                }
                // An empty name is replaced by one space, so the template always receives a
                // non-empty string in that slot.
                if (string.IsNullOrEmpty(displayUserName))
                {
                    displayUserName = " ";
                }

                // Download mode shows a tick only on selected songs. Every other mode shows the
                // right carat on each row.
                if (this.EnterPlayCommand == ScreenCommand.StartDownloadedSongs)
                {
                    if (song.IsSelected)
                    {
                        checkTickSmall = tickImgTemplate;
                    }
                    else
                    {
                        checkTickSmall = string.Empty;
                    }
                }
                else
                {
                    checkTickSmall = caratRImgTemplate;
                }

                fileKey = BaseUI.GetImageUrl(song.LocalImage);

                // Template slots in order are: name, user name, row id, level (fixed at 1), date,
                // tick or carat, karaoke id, and image URL.
                builder.AppendFormat(dataListRowHtmlTemplate
                    , songName
                    , displayUserName
                    , songIdForBundle
                    , 1//level
                    , dateTime
                    , checkTickSmall
                    , karaokeId
                    , fileKey
                    );
            }

            // clear these songs for memory.
            MemoryHelper.ClearListWithFinalize(songs);
            songs = null;

            return builder.ToString();
        }
    }

    /// <summary>
    /// click for setting.
    /// </summary>
    /// <param name="target"></param>
    /// <param name="rowid"></param>
    /// <param name="isKid"></param>
    protected override void DoClickListviewRow(Element target, int rowid, bool isKid)
    {
        // What rowid means depends on the mode, following the ids written by GetDataListHtml.
        // Every branch except download mode returns before the tick-toggling code below.
        if (target == null)
        {
            return;
        }

        switch (EnterPlayCommand)
        {
            case ScreenCommand.StartFullNotes:
                using (var songDb = new SongDatabase())
                {
                    // Full-notes mode treats rowid as a karaoke id. It opens the note image URL
                    // for a free song or a paid user, and otherwise sends the user to the purchase
                    // screen.
                    Song song = songDb.SongGetByKaraokeId(true, rowid, true);
                    if (null == song)
                    {
                        LogUtil.E(TAG, "DoClickListviewRow() ScreenCommand.StartFullNotes can NOT find Karaoke with KaraokeId={0}",
                            rowid);
                        return;
                    }

                    if (StaticConfig.IsFreeSong(song.SongID) || StaticConfig.IsPaidUser)
                    {
                        Application.OpenURL(StaticUrl.GetUrlNoteImg(song.SongID));
                    }
                    else
                    {
                        this.StartScreen(ScreenPage.Purchase, new ScreenBundle { Command = ScreenCommand.StartPurchase }, false);
                    }
                }
                return;

            case ScreenCommand.StartShareSongToCustomize:
                // The share runs as a job queued on the main thread. It loads the song, shares its
                // link to WeChat with the timeline flag set, and then shows a hint dialog whose
                // only button sets the screen result with dataBundle.
                Loom.QueueOnMainThread(delegate {
                    Song song = null;
                    using (var songDb = new SongDatabase())
                    {
                        song = songDb.SongGetByKaraokeId(true, rowid, true);
                    }

                    var shareUrl = StaticUrl.GetUrlShareToWeChat(rowid, UnitySystemUtil.DeviceId, 0);
                    bool isWeChatShareTimeline = true;
                    var title = string.Format(UI.Variables["RequestNewSongShareTitle"], song.DisplayUserName, song.Name);
                    var description = string.Format(UI.Variables["RequestNewSongShareDesc"], song.DisplayUserName, song.Name);
                    var imageUrl = StaticUrl.UrlOfThumbnailImg;

                    DoWeixinShare(title, shareUrl, description, imageUrl, isWeChatShareTimeline);

                    ToolbarRoot.Instance.PopAlertDialog(
                        UI.Variables["FriendlyHint"],
                        UI.Variables["RequestNewSongResult"],
                        (selectedIndex) => { this.SetScreenResult(dataBundle); },
                        new string[] { UI.Variables["Ensure"] }
                    );
                });
                break;

            case ScreenCommand.StartUploadProgress:
                // Upload mode opens a text input for a share introduction, passing rowid as
                // CommandInt.
                StartScreen(ScreenPage.SingleTextarea, new ScreenBundle { 
                    Command = ScreenCommand.StartInputShareSongIntro,
                    CommandInt = rowid });
                return;

            case ScreenCommand.StartShareShows:
                // LocalKaraokeId is set before the check because PopShareToWeixinDlg reads it.
                // When the check returns false, the uploaded karaoke's web page is opened.
                LocalKaraokeId = rowid;
                if(!CheckAndPopShareWebPageToWeixinDlg())
                {
                    using (var karaokeDb = new SongDatabase())
                    {
                        MelbeRel.Mobile.DB.Karaoke kara = karaokeDb.KaraokeGetByKaraokeId(LocalKaraokeId, false);
                        Application.OpenURL(StaticUrl.GetUrlShareKaraoke(kara.UploadedKaraokeID));
                    }
                }
                return;

            case ScreenCommand.StartDownloadedSongs:
                // !!!Just tick or not tick, not need to set for song music.
                break;
            default:
                #region
                // An ordered song becomes the current karaoke, is marked selected, and starts
                // loading with the last piano command. A recording keeps its own id in
                // LocalKaraokeId and takes the current karaoke id from the row's parentid
                // attribute.
                if (SongCategoryToShow.OrderedSongs == ShowCategory)
                {
                    LocalKaraokeId = 0;
                    StaticConfig.CurKaraokeID = rowid;
                    this.SetStatusForSelectedSong(rowid, true);
                    this.StartScreen(ScreenPage.Loading, new ScreenBundle { Command = ScreenCommand.StartLoading, CommandInt = (int)ScreenRoot.LastPianoCommand });
                }
                else
                {
                    LocalKaraokeId = rowid;
                    StaticConfig.CurKaraokeID = SafeConvert.ToInt32(target["parentid"]);

                    this.StartScreen(ScreenPage.Loading, new ScreenBundle { Command = ScreenCommand.StartLoading, CommandInt = (int)ScreenRoot.LastPianoCommand });
                }
                #endregion

                return;
        }

        // Download mode toggles the tick in the carat column. An empty cell becomes ticked and
        // selected, and a ticked cell is cleared.
        Element elemSelected = target.getElementByAttribute("class", "listview-carat-r-column");
        if (null == elemSelected)
        {
            return;
        }
        bool isSelected = false;
        if (string.IsNullOrEmpty(elemSelected.innerHTML))
        {
            elemSelected.innerHTML = tickImgTemplate;
            isSelected = true;
        }
        else
        {
            // Unticking is refused while one or fewer songs are selected, so at least one stays
            // selected. With two selected, one can be unticked; with one, the click does nothing.
            if (ScreenBaseSong.AllSelectedSongIds.Count <= 1)
            {
                return;
            }
            elemSelected.innerHTML = string.Empty;
        }
        SetStatusForSelectedSong(rowid, isSelected);

    }

    /// <summary>
    /// Writes the selected flag and the current UTC time to the SLTD and MT fields of the song with
    /// karaoke id karaId, which is passed as the last value. It then reloads the shared selected-id
    /// set through ScreenPiano.
    /// </summary>
    private void SetStatusForSelectedSong(int karaId, bool isSelected)
    {
        using (var db = new SongDatabase())
        {
            db.SongUpdateSpecificFieldsFromKaraokeID(true,
                new string[] { "SLTD", "MT" },
                new object[] { 
                    isSelected,
                    System.DateTime.UtcNow,
                    karaId
            });

            ScreenPiano.Instance.SetSelectedSongIds(db);
        }
    }

    protected override void OnLongPressListRow(int rowId, string name)
    {
        if (isDebugging)
        {
            LogUtil.D(TAG, "OnLongPressListRow() ENTERED with rowId={0},name={1}.", rowId, name);
        }

        // The dialog buttons are Delete (index 0) and Cancel (index 1), and only Cancel leaves
        // without deleting.
        ToolbarRoot.Instance.PopAlertDialog(name, string.Empty, (selectedIndex) =>
        {
            if (1 == selectedIndex)
            {
                return;
            }

            using (var songDb = new SongDatabase())
            {
                switch (showCategory)
                {
                    // Deleting an ordered song removes its sections first and then the song, both
                    // by karaoke id.
                    case SongCategoryToShow.OrderedSongs:
                        songDb.SongSectionDeleteByKaraokeId(rowId);
                        songDb.SongDeleteByKaraokeId(true, rowId);
                        break;
                    case SongCategoryToShow.ShownSongs:
                    case SongCategoryToShow.PractisedSongs:
                        // In share mode a delete request carrying the uploaded id and the local id
                        // is also sent to the server. After that, the local karaoke row is deleted
                        // in every recording category.
                        if (EnterPlayCommand == ScreenCommand.StartShareShows)
                        {
                            MelbeRel.Mobile.DB.Karaoke kara = songDb.KaraokeGetByKaraokeId(rowId, false);
                            ToolbarRoot.Instance.MainActivityLogic.SendDownloadDataRequest(RequestType.ShowAndShareDelete, 0, kara.UploadedKaraokeID, kara.ID, string.Empty);
                            System.GC.SuppressFinalize(kara);
                            kara = null;
                        }
                        songDb.KaraokeDeleteById(rowId);
                        break;
                    default:
                        break;
                }
            }

            // The deleted row is removed from the page directly, without rebuilding the list.
            Element elem = PowerUI.UI.document.body.getElementByAttribute("rowid", rowId.ToString());
            elem.parentNode.removeChild(elem);
        }, new string[] { UI.Variables["Delete"], UI.Variables["Cancel"] });
    }

    #endregion

    /// <summary>
    /// Loads the karaoke stored in LocalKaraokeId, so a row click must set it first. If no record
    /// is found, an error is logged and no dialog appears.
    /// </summary>
    protected override void PopShareToWeixinDlg()
    {
        MelbeRel.Mobile.DB.Karaoke ko = null;
        using (var karaokeDb = new SongDatabase())
        {
            ko = karaokeDb.KaraokeGetByKaraokeId(LocalKaraokeId, false);
        }

        if (null == ko)
        {
            LogUtil.E(TAG, "PopShareToWeixinDlg() IGNORED AS ko == null WITH LocalKaraokeId={0}", LocalKaraokeId);
            return;
        }

        ToolbarRoot.Instance.PopAlertDialog(string.Format(UI.Variables["ShareShowTitle"], ko.SongName), null,
            (selectedIndex) =>
            {
                // The buttons are group (0), friend (1) and cancel (2). Index 0 shares to the
                // timeline and records a ShareToWeChatGroup post, and index 1 shares without the
                // timeline flag and records ShareToWeChatFriend.
                if (2 != selectedIndex) // Cancel
                {
                    try
                    {
                        #region prepare share content.

                        bool isWeChatShareTimeline = (0 == selectedIndex);
                        var songName = ko.SongName;
                        var title = string.Format(UI.Variables["ShareToWechatTitle"], songName);
                        var description = string.Format(UI.Variables["ShareShowToWechatDescription"], songName);
                        var imageUrl = StaticUrl.UrlOfThumbnailImg;
                        var shareUrl = StaticUrl.GetUrlShareKaraoke(ko.UploadedKaraokeID);
                        DoWeixinShare(title, shareUrl, description, imageUrl, isWeChatShareTimeline);

                        WeiboType weiboType = (0 == selectedIndex) ? WeiboType.ShareToWeChatGroup : WeiboType.ShareToWeChatFriend;
                        ToolbarRoot.Instance.MainActivityLogic.SendAddWeiboRequest(weiboType, description);
                        #endregion
                    }
                    catch (System.Exception ex)
                    {
                        // A failure while sharing is only logged, so the screen result below is
                        // still set.
                        LogUtil.E(TAG, "PopShareToWeixinDlg() got exception message:{0},StackTrace:{1}.", ex.Message, ex.StackTrace);
                    }
                }

                // The result is set for every button, cancel included.
                SetScreenResult(dataBundle);

                System.GC.SuppressFinalize(ko);
                ko = null;
            }, new string[] { UI.Variables["ShareToWechatGroup"], UI.Variables["ShareToWechatFriend"], UI.Variables["Cancel"] });

    }
}
