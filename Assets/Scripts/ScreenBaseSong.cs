/*
 * Shared base for the screens that play and sing a song. Loading reads the song, its sections and
 * the selected-song list from the database, then sets one cached audio clip, taken either from a
 * local karaoke WAV or from a downloaded asset bundle. The derived clip keys, lyric start index
 * and key offset stay in protected fields for subclasses. Two display layers are moved by a fixed
 * percentage step and take turns, so one can be refilled while the other shows. Game finish,
 * recording stop and app pause all leave the screen through StartScreen or SetScreenResult.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using PowerUI;
using UnityEngine;
using MelbeRel.Common;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Enums;
using Melberel.Mobile.Logic;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Util;

///<summary>Base class of the screens that play along and sing songs.</summary>
public class ScreenBaseSong : ScreenBase {
	public const string TAG = "ScreenBaseSong";
		
	/// <summary>
	/// Set by DoLoadCurrentSongData; loading stops if it is null or its SongID is not positive.
	/// </summary>
	protected Song curSong;
	protected int lastSongId = 0;
	/// <summary>
	/// Built from songSections; totalClipCount holds its count.
	/// </summary>
	protected List<AudioClipKey> audioClipKeys = null;
	protected int totalClipCount;
	protected int totalKeyCount;
	/// <summary>
	/// 3 when the song's TapPerBar is 3, otherwise 4; InitTapPerBarInfo doubles it to get the layer
	/// column count.
	/// </summary>
	protected int tapPerBarOfSong;
	
	protected Karaoke curKaraoke;
	
	protected int playedClipIndex;
	protected int lastFirstIndexInSongSection;
	/// <summary>
	/// Static, so the list outlives any one screen instance; it holds the KaraokeID values in the
	/// order the database page returns them, and GetSelectedToPlayKaraokeID cycles through it.
	/// </summary>
	protected static List<int> allSelectedSongIds;
	protected List<SongSection> songSections;
	protected string lastPlayedAudioPath;
	/// <summary>
	/// ShowPreludeToSing counts down across the 16 clip indices before this one.
	/// </summary>
	protected int lyricsStartIndex = 0;
    /// <summary>
    /// Reset to -1 in OnStartScreen.
    /// </summary>
    protected int curAutoPlayIndex = 0;
    protected float curAutoPlayEndTime = 0;
    protected bool isArcadeGameStopped = false;
    
    // UI Elements
    protected Element elemPianoPrelude;
    protected Element elemRecordingFlag;
    protected Element elemRecordingTime;
    
	/// <summary>
	/// layer1 and layer2 take turns as layerActive and layerBehind; isLayer1Active decides which is
	/// which.
	/// </summary>
	protected  Element layer1;
	protected  Element layer2;
	protected  Element layerActive;
	protected  Element layerBehind;
	protected  bool isLayer1Active;
	protected bool isLastLayer;
	/// <summary>
	/// Added to each layer's top percentage on every CheckToSwapLayer call; swapMin and swapMax
	/// bound that percentage.
	/// </summary>
	protected int swapOffset;
	protected int swapMax;
	protected int swapMin;
	protected int layerRowCount;
	protected int layerColumnCount;
	protected int layerShowedCount;
	protected  GameReport gameReport;
	/// <summary>
	/// Time.realtimeSinceStartup at the start of a test; the finish methods subtract it to get
	/// TimeUsed.
	/// </summary>
	protected float testBeginTime;
	protected Element dialogLyrics;
	protected int songKeyOffset;
	protected AssetBundleLoader loader4AssetBundle;
	protected int curTargetClipIndex = 0;

	public ScreenBaseSong(string elementId, ScreenPage parent) : base(elementId, parent) {
	}
	
	public Song CurSong{
		get {
			return this.curSong;
		}
		set {
			curSong = value;
		}
	}
	
	public static List<int> AllSelectedSongIds {
		get {
			return allSelectedSongIds;
		}
		set {
			allSelectedSongIds = value;
		}
	}
	
	public override void OnStartScreen(ScreenBundle bundle) {
		base.OnStartScreen(bundle);
		
		// Kept for later: it picks the karaoke type when saving and is passed back to the Loading
		// screen when the song changes.
		EnterPlayCommand = bundle.Command;
		
		ScreenProgress.PowerBarGraphic.SetPower(0);
	     this.isArcadeGameStopped = false;
	     
	     curAutoPlayIndex = -1;
	         
		if(elemRecordingFlag != null){
			elemRecordingFlag.style.display = "none";
		}
		if(elemRecordingTime != null){
			elemRecordingTime.style.display = "none";
		}
		
			gameReport = new GameReport();
	
		// The setting defaults to 1, so the usage help shows until the user turns it off.
		if (PlayerPrefs.GetInt(ScreenSettings.PrefNameShowUsage, 1) == 1)
		{
			ScreenBase.SwitchShowUsageHelpDlg(true, EnterPlayCommand);
			isShowingDialogUsage = true;
		}else{
			isShowingDialogUsage = false;
		}
		
		this.elemPianoPrelude.style.display = "none";
		this.elemRecordingTime.innerHTML = string.Empty;
	}
	
	public void LoadCurrentSongData(int karaId) {
		if(isDebugging){
			LogUtil.D(TAG, "LoadCurrentSongData() ENTERED whith karaId={0}", karaId);
		}
		
		// The load runs as a coroutine on the ToolbarRoot instance, so results land in the fields
		// later and nothing is returned here.
		ToolbarRoot.Instance.StartCoroutine(DoLoadCurrentSongData(karaId));
	}
	
/// <summary>
/// The only yield is the yield break on failure, so a successful load runs to the end in the
/// coroutine's first step.
/// </summary>
public IEnumerator DoLoadCurrentSongData(int karaId) {
SongDatabase db = new SongDatabase();
curSong = db.SongSimpleGetByPrimaryKey(karaId);

// The selected-song list is refreshed before the song is checked, so it is filled even when the
// song is missing.
SetSelectedSongIds(db);

// On a missing song the database is closed, an alert is shown, and the screen returns once the
// user confirms.
if(curSong != null && curSong.SongID > 0){
}else{
	db.Dispose();
	string notice = UI.Variables["RecordDataNotExist"];
	notice = string.Format(notice, UI.Variables["Piano"], UI.Variables["Familiar"], karaId);
	ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], notice,
		delegate(int selectedIndex) {
		SetScreenResult(dataBundle);
	    }, new string[]{UI.Variables["Ensure"]});
		yield break;
}

songSections = db.SongSectionGetByKaraokeId(karaId);
audioClipKeys = AudioClipKey.FromSections(songSections);
totalClipCount = audioClipKeys.Count;
// Any other value becomes 4; for example 2 or 6 both give 4.
tapPerBarOfSong = curSong.TapPerBar == 3 ? 3 : 4;
lyricsStartIndex = AudioClipKey.FirstLyricsIndex(audioClipKeys);
songKeyOffset = AudioClipKey.KeyOffsetOfSongKey(curSong.SongKey);
// A local karaoke is used only when ScreenDownloadedSongs.LocalKaraokeId is positive;
// OnLoadedAudioClipBundle then plays its WAV instead of the bundle clip.
curKaraoke = ScreenDownloadedSongs.LocalKaraokeId > 0 ? db.KaraokeGetByKaraokeId(ScreenDownloadedSongs.LocalKaraokeId, false) : null;
db.Dispose();

LoadAudioClipBundle();
} // End Function DoLoadCurrentSongData

public void SetSelectedSongIds(SongDatabase db) {
	// An existing list is cleared in place rather than replaced, so any holder of the old
	// reference sees the new contents.
	if(allSelectedSongIds != null){
		allSelectedSongIds.Clear();
	}else{
	 	allSelectedSongIds = new List<int>();
	}

	List<Song> songs = db.SongGetAllInPage(1, 0, true, true);

	// On null the list stays empty and StaticConfig.CurKaraokeID is left unchanged.
	if(songs == null){
		LogUtil.E(TAG, "SetSelectedSongIds() IGNORED AS  songs == null.");
		return;
	}

	int len = songs.Count;
	if(isDebugging){
		LogUtil.D(TAG, "SetSelectedSongIds() GOT {0} selected songs.", len);
	}

	for(int i=0; i < len; i++){
		allSelectedSongIds.Add(songs[i].KaraokeID);
	}

	// With toNext false this keeps the current id if it is in the list, falls back to the first
	// id, or gives 0 when the list is empty.
	StaticConfig.CurKaraokeID = GetSelectedToPlayKaraokeID(false);
}

protected virtual void InitPlayingSongData() {
	ScreenProgress.PowerBarGraphic.SetPower(0);
}

protected virtual void InitTapPerBarInfo() {
		layerRowCount = 4;
		
		if(tapPerBarOfSong <= 0){
			tapPerBarOfSong = 4;
		}
		// For example 3 taps give 6 columns and 4 give 8, that is, two bars per row across 4 rows.
		layerColumnCount = tapPerBarOfSong * 2;
}

/// <summary>
/// Trace with list [5,8,9]: current 8 and toNext gives 9; current 9 wraps to 5; a current id
/// missing from the list gives 5 whatever toNext is. A null or empty list gives 0.
/// </summary>
protected int GetSelectedToPlayKaraokeID(bool toNext) {
	if(allSelectedSongIds != null && allSelectedSongIds.Count > 0) {
		int len = allSelectedSongIds.Count;
		int curIndex = allSelectedSongIds.IndexOf(StaticConfig.CurKaraokeID);
		
		if(curIndex < 0){
			if(isDebugging){
				LogUtil.D(TAG, "GetSelectedToPlaySongID() RETURNED song of index=0 as curIndex < 0.");
			}
			
			return allSelectedSongIds[0];
		}
		
		if(!toNext) {
			return StaticConfig.CurKaraokeID;
		}
		
		if(curIndex <= (len - 2) && curIndex >= 0){
			if(isDebugging){
				LogUtil.D(TAG, "GetSelectedToPlaySongID() RETURNED song of index={0}.", curIndex + 1);
			}
			
			return allSelectedSongIds[curIndex + 1];
		}else{
			if(isDebugging){
				LogUtil.D(TAG, "GetSelectedToPlaySongID() RETURNED song of index=0 as curIndex={0},totalLen={1}.", curIndex, len);
			}
			
			return allSelectedSongIds[0];
		}
	}else{
		LogUtil.E(TAG, "GetSelectedToPlaySongID() GOT allSelectedSongIds == null || allSelectedSongIds.Count <= 0.");
	}
	
	return 0;
}

/** Forward Play Next Song */
protected void PlayNextSong() {
	int newSongId = GetSelectedToPlayKaraokeID(true);
	if(isDebugging){
		LogUtil.D(TAG, "PlayNextSong() GOT NEXT songId={0}.", newSongId);
	}
	
	int curSongId = StaticConfig.CurKaraokeID;
	StaticConfig.CurKaraokeID = newSongId;
	// A different id needs a full reload through the Loading screen, with EnterPlayCommand passed
	// along so the same mode resumes. The same id, as with a one-song list, only resets the play
	// data.
	if(curSongId != newSongId) {//Reload music content
		HideGameLayers();
		StartScreen(ScreenPage.Loading, new ScreenBundle() { Command = ScreenCommand.StartLoading, CommandInt = (int)EnterPlayCommand });
	}else{
		InitPlayingSongData();
	}
}

protected virtual void HideGameLayers(){
}

/// <summary>
/// layer1 starts active and is the only layer filled with isFirstLayer true.
/// </summary>
protected void InitSwapLayers() {
  	 this.layerShowedCount = 0;
	 this.isLayer1Active = true;
	 this.isLastLayer = false;
	 this.layerActive = this.layer1;
	 this.layerBehind = this.layer2;
     SetLayerHtmlWithLoop(this.layer1, true);
     SetLayerHtmlWithLoop(this.layer2, false);
}

/// <summary>
/// Moves the active layer by swapOffset, but only if that does not reach the end bound for the
/// direction (swapMax downward, swapMin upward) or on the last layer. While the step is in range it
/// shows and moves the behind layer as well. On reaching the end bound the roles flip and the old
/// active layer is refilled. Example with offset 25, min 0, max 100, downward: active top 75% gives
/// step 100, so the active layer stays put, the behind layer moves, and the layers swap.
/// </summary>
protected void CheckToSwapLayer(bool isDownward, bool isAnimating, float duration) {
  if(isDebugging){
     LogUtil.D(TAG, "CheckToSwapLayer() ENTERED WITH isDownward={0},isAnimating={1},duration={2},swapMin={3},swapMax={4}.", 
	           isDownward, isAnimating, duration, swapMin, swapMax);
  }
   	// Active and behind are rebuilt from the flag each call because the previous call may have
   	// flipped it.
   	if(this.isLayer1Active){
   	  this.layerActive = this.layer1;
   	  this.layerBehind = this.layer2;
   	}else{
   		this.layerActive = this.layer2;
   	  this.layerBehind = this.layer1;
   	}

   	string top = this.layerActive.style.top;
   	// Top is stored as a string such as "25%"; the percent sign is stripped before parsing.
   	int step = SafeConvert.ToInt32(top.Replace("%", string.Empty));
     step += this.swapOffset;
     
   	const float delay = 0;

   	if((isDownward && step != this.swapMax)
   	   || (!isDownward && step != this.swapMin)
   	   || this.isLastLayer) {//repaint
   		if(!isAnimating){
	   			this.layerActive.style.top = string.Format("{0}%", step);
	   		}else{
	   		string action = string.Format("top:{0}%;", step);
	   		this.layerActive.animate(action, duration, delay, delay);
	   		}
	   	}

	   	if(isDebugging){
	     LogUtil.D(TAG, "CheckToSwapLayer() layerActive[id={0}].style.top changed to {1}.", this.layerActive.id, this.layerActive.style.top);
	   }
	   
	   	// The behind layer is shown only when the active layer has just left its start bound, then
	   	// it follows at the same offset.
	   	if(step >= this.swapMin && step <= this.swapMax) {
	   		if((isDownward && step == this.swapMin)
	   		  || (!isDownward && step == this.swapMax)){
	   			if(isDebugging){
				  LogUtil.D(TAG, "CheckToSwapLayer() layerBehind[id={0}] DISPLAYED.", this.layerBehind.id);
				}
	   			this.layerBehind.style.display = "block";
	   		}
	   		
		  	top = this.layerBehind.style.top;
		  	int step0 = SafeConvert.ToInt32(top.Replace("%", string.Empty));
          step0 += this.swapOffset;
          
		   	if(!isAnimating){
		   			top = string.Format("{0}%", step0);
		   			this.layerBehind.style.top = top;
		   		}else{
		   		top = string.Format("top:{0}%;",step0);
		   		this.layerBehind.animate(top, duration, delay, delay);
		   		}

			if(isDebugging){
			   LogUtil.D(TAG, "CheckToSwapLayer() layerBehind[id={0}].style.top changed to {1}.", 
					     this.layerBehind.id, top);
			}

			// On the last layer there is no swap and no refill.
			if(this.isLastLayer) {
			    if(isDebugging){
				    LogUtil.D(TAG, "CheckToSwapLayer() RETURNED AS isLastLayer={0}.", isLastLayer);
				}
			  return;
			}
            
   		// The layer that was active has reached its end, so it becomes the behind layer and is
   		// refilled for later use.
   		if((isDownward && step == this.swapMax) || (!isDownward && step == this.swapMin)){
   			this.isLayer1Active = !this.isLayer1Active;
   			this.SetLayerHtmlWithLoop(this.layerActive, false);
   		}
   	}
}

/// <summary>
/// Subclass hook that fills a layer's content; isFirstLayer is true only for layer1 in
/// InitSwapLayers.
/// </summary>
protected virtual void SetLayerHtmlWithLoop(Element layer, bool isFirstLayer) {
}

protected virtual void RedirectToScreenProgress() {
  HideGameLayers();
  
  SystemManager.MusicInstance.StopCachedSound();
  // The Progress screen receives the time used, or 0 without a report, and the song name for
  // converting and saving.
  StartScreen(ScreenPage.Progress, new ScreenBundle()
               { 
                      Command = ScreenCommand.StartConvertToMp3AndSaveToDB,
                      CommandInt = gameReport == null ? 0 : gameReport.TimeUsed,
                      CommandString = curSong.Name
                      });
}

protected virtual void DoFailedGameFinish() {
	// Whole seconds, truncated; for example 12.9 s gives 12.
	this.gameReport.TimeUsed = (int)(Time.realtimeSinceStartup - this.testBeginTime);
}

/// <summary>
/// Subclasses may veto finishing; the base version always returns true.
/// </summary>
protected virtual bool DoSucceededGameFinish() {
	this.gameReport.TimeUsed = (int)(Time.realtimeSinceStartup - this.testBeginTime);
  
	return true;
}

protected void StartToRecordKaraoke() {
	elemRecordingFlag.style.display = "block";
	elemRecordingTime.style.display = "block";

	// The result is handled in OnRecordingStopped.
	SystemManager.MicrophoneInstance.StartRecording();
}

protected override void OnRecordingStopped () {
	base.OnRecordingStopped();
	
	// Without the recorded WAV nothing is saved; after the alert the screen stops sound and
	// returns.
	if (!System.IO.File.Exists(UnitySystemUtil.LocalRecordWavFile)) {
		ToolbarRoot.Instance.PopAlertDialog (UI.Variables["FriendlyHint"],
		                                     UI.Variables["ActionFailed"],
		                                     delegate(int selectedIndex) {
		  HideGameLayers();
		  SystemManager.MusicInstance.StopCachedSound();
		  SetScreenResult(dataBundle);
	    }, new string[]{UI.Variables["Ensure"]});
		return;
	}
	
	// Practise only for StartPianoSingInTap; every other entry command saves as Show, with the
	// TimeUsed set by the last finish call.
	KaraokeType type = KaraokeType.Show;
  if(EnterPlayCommand == ScreenCommand.StartPianoSingInTap){
   	type = KaraokeType.Practise;
  }
  
	ToolbarRoot.Instance.MainActivityLogic.SaveKaraokeToDB(type, this.curSong, gameReport.TimeUsed);
}

public override void OnClickReturn (UIEvent uiEvent) {
  // The usage help is closed first so it does not stay over the quit dialog, which subclasses
  // supply.
  if (isShowingDialogUsage) {
	  SwitchShowUsageHelpDlg(false, EnterPlayCommand);
  }
	PopConfirmQuitDlg();
}

protected virtual void PopConfirmQuitDlg() {
}

public void OnApplicationPause(bool pauseStatus) {
   // On pause the screen is left entirely: sound is cleared, recording is stopped, and dialogs are
   // hidden. On resume it only keeps the display from sleeping.
   if(pauseStatus){
  	SystemManager.MusicInstance.StopCachedSound();
  	SystemManager.MusicInstance.SetCachedSound(null);
  	
	if(SystemManager.MicrophoneInstance.IsRecording){
  		ToolbarRoot.Instance.StartCoroutine(DoStopRecording());
  	}
  	HideGameLayers();
  	
  	SetScreenResult(dataBundle);
  	BaseUI.HidePopAlertDialog(null);
   }else{
  	Screen.sleepTimeout = SleepTimeout.NeverSleep;
  }
  
}

/// <summary>
/// Counts down with lyricsStartIndex 20: index 4 shows "4", 8 shows "3", 12 shows "2", 16 shows
/// "1", and 20 hides the count and opens the lyrics. Indices in between leave the text as it is.
/// </summary>
protected virtual void ShowPreludeToSing() {
	if(curTargetClipIndex > lyricsStartIndex){
		return;
	}
	
	if(curTargetClipIndex == lyricsStartIndex - 16){
		this.elemPianoPrelude.style.display = "block";
		this.elemPianoPrelude.innerHTML = "4";
	}else if(curTargetClipIndex == lyricsStartIndex - 12){
		this.elemPianoPrelude.innerHTML = "3";
	}else if(curTargetClipIndex == lyricsStartIndex - 8){
		this.elemPianoPrelude.innerHTML = "2";
	}else if(curTargetClipIndex == lyricsStartIndex - 4){
		this.elemPianoPrelude.innerHTML = "1";
	}else if(curTargetClipIndex == lyricsStartIndex){
		this.elemPianoPrelude.style.display = "none";
		
		ScreenBase.SwitchShowUsageHelpDlg(false, EnterPlayCommand);
		
	  if(this.dialogLyrics != null){
		  this.dialogLyrics.style.display = "block";
	  }  
   }
}

/// <summary>
/// True means only that the loading coroutine started; the clip arrives in OnLoadedAudioClipBundle.
/// Setup exceptions are logged and give false.
/// </summary>
public bool LoadAudioClipBundle() {
		try {
			if(isDebugging){
				LogUtil.D(TAG, "LoadPictureDictBundle() ENTERED WITH Loader4AssetBundle:{0}.", this.loader4AssetBundle);
			}
			
			if(loader4AssetBundle == null){
				// Created once and reused on later loads.
				loader4AssetBundle = new AssetBundleLoader();
			}
            string name = "201510118122.58965070";
            string os = "Android";
			string url = string.Format("http://{0}/ClientBin/{1}/{2}.zip", ConstantData.GetFileServerHost(), os, name);
			int version = 1;
            string manifest = string.Empty;
            bool isNewUrl = false;
            
			ToolbarRoot.Instance.StartCoroutine(loader4AssetBundle.LoadBundle<AudioClip>(url, version, name, 
			         manifest, isNewUrl, OnLoadedAudioClipBundle));
			return true;
		} catch (System.Exception e) {
			LogUtil.E(TAG, "LoadPictureDictBundle() GOT exception message:{0},StackTrace:{1}.",
                  e.Message, e.StackTrace);
		}
		return false;
	}

protected virtual void OnLoadedAudioClipBundle() {
	if(isDebugging){
		LogUtil.D(TAG, "OnLoadedAudioClipBundle() ENTERED WITH loader4AssetBundle.Obj={0}.", 
                  this.loader4AssetBundle.Obj);
	}
	
    // A local karaoke WAV under LocalFileDir takes priority; otherwise the bundle object is used,
    // and it becomes null if it is not an AudioClip.
    SystemManager.MusicInstance.SetCachedSound(curKaraoke != null ? MelbeRel.Mobile.Utilities.WaveHelper.Load(Path.Combine(UnitySystemUtil.LocalFileDir, curKaraoke.WavPath)) : this.loader4AssetBundle.Obj as AudioClip);
    AudioFilePlayer.IsAudioDataLoadedOK = true;
    // Marks audio loading complete on the Loading screen.
    ScreenLoading.Instance.SetLoadAudioProgress(1);
}
}//End Class
