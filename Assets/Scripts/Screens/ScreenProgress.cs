/*
 * Shows a progress bar while a song download, an audio upload or an MP3 conversion runs, then
 * moves on to another screen. OnStartScreen clears the static progress counters in RequestHelper,
 * WaveHelper and Mp3StreamHelper, picks a hint text for the command, sends the first download
 * request if needed, and starts a 300-second timeout. Update reads the counter that matches the
 * command on every frame and passes it to SetProgress, which only ever moves the bar forward. A
 * download fills the bar to 0.8 from HTTP progress; the two responses in OnDownloadDataResponse
 * then fill the rest. Return is refused until the work is done or has been pressed three times.
 */
using System;
using PowerUI;
using PowerUI.Examples;
using UnityEngine.SceneManagement;

using MelbeRel.Mobile.Model;
using MelbeRel.Mobile.DB;
using MelbeRel.Mobile.Utilities;

using MelbeRel.Common;
using Melberel.Mobile.Logic;
using Melberel.Mobile.Util;


/// <summary>
/// The shared done flag is written both through the progressDone field and through the ProgressDone
/// property; SetProgress, the timeout and the response handlers all set it, and OnClickReturn reads
/// it.
/// </summary>
public class ScreenProgress : ScreenBaseProgress {
    
    private const string TAG = "ScreenProgress";
    
    /// <summary>
    /// If the work has not finished by the time this timeout fires, the OnStartScreen timer shows
    /// the failure dialog.
    /// </summary>
    private const int MaxMillisecondsShowProgress = 300000; // 300 seconds
    
    #region UI Elements;
    private Element elemTitle;
    private Element elemProgressHint;
    /// <summary>
    /// The bar is static, so every instance shares it; Init creates it once.
    /// </summary>
    private static PowerBar powerBarGraphic;
    #endregion;
    
    
    
    public ScreenProgress(string elementId, ScreenPage parent): base(elementId, parent){
        currentScreen = ScreenPage.Progress;
    }
    
    public static PowerBar PowerBarGraphic {
        get {
            return powerBarGraphic;
        }
        set {
            powerBarGraphic = value;
        }   
    }
    
    /// <summary>
    /// This is a hard cast of the control registered under ScreenPage.Progress.
    /// </summary>
    public static ScreenProgress Instance {
        get { 
            return (ScreenProgress)ScreenBase.Controls[ScreenPage.Progress];
        }
    }
    
    /// <summary>
    /// OnStartScreen calls PowerBarGraphic.SetPower without a null check, so Init must run before
    /// the screen first starts.
    /// </summary>
    public static void Init(){
        if(powerBarGraphic == null){
            powerBarGraphic = new PowerBar();
            PowerBarGraphic.SetPower(InitialPower);
        }   
    }
    
    #region Screen Implementation;  
    /// <summary>
    /// OnStartScreen writes elemProgressHint without a null check, so the page must contain a
    /// ProgressHint element.
    /// </summary>
    public override void SetEventHandlers(){
        
        if(isDebugging)
            LogUtil.D(TAG, "SetEventHandlers() entered.");
        
        Element elemReturn = HtmlElement.getElementByAttribute("id", "ProgressReturn");
        if(elemReturn != null) elemReturn.OnClick += OnClickReturn;
        
        elemTitle = HtmlElement.getElementByAttribute("id", "ProgressTitle");
        elemProgressHint = HtmlElement.getElementByAttribute("id", "ProgressHint");
        elemMsg = HtmlElement.getElementByAttribute("id", "ProgressMsg");
        
    }
    
    /// <summary>
    /// Counts how many times Return is pressed while the work is still running; OnClickReturn uses
    /// it to let the user out on the third press.
    /// </summary>
    private int returnPressedTime = 0;
    public override void OnStartScreen(ScreenBundle bundle){
        base.OnStartScreen(bundle);
        
        returnPressedTime = 0;
        
        EnterPlayCommand = bundle.Command;
        
        ScreenBase.ActiveScreen = ScreenPage.Progress;
        // SetProgress ignores any value at or below lastProgress, and Update skips raw values
        // equal to lastHttpRequestProgress, so both start again at zero. The helper counters are
        // static and shared, so they are cleared here; otherwise a value of 1 left from an earlier
        // run would finish this run at once.
        lastProgress = lastHttpRequestProgress = 0f;
        RequestHelper.ResponseProgress = 0;
        RequestHelper.RequestProgress = 0;
        WaveHelper.ConvertedPercent = 0;
        Mp3StreamHelper.ConvertedPercent = 0;
        
        ScreenProgress.PowerBarGraphic.SetPower(InitialPower);
        if(elemTitle != null){
            elemTitle.innerHTML = bundle.CommandString;
        }
        if(EnterPlayCommand == ScreenCommand.StartConvertToMp3AndSaveToDB){
            elemProgressHint.innerHTML = UI.Variables["MergingNow"];
        }
        else if(EnterPlayCommand == ScreenCommand.StartDownloadSong) {
            // This id is kept for the later responses, which delete its song sections, request its
            // streams and make it the current karaoke id.
            downloadingKaraokeID = bundle.CommandInt;
            // This is the first of two download requests. The DownloadSongStreamsProgressInfo case
            // in OnDownloadDataResponse sends the second one.
            ToolbarRoot.Instance.MainActivityLogic.SendDownloadDataRequest(RequestType.DownloadSongStreamsProgressInfo, 1, downloadingKaraokeID);
            
            elemProgressHint.innerHTML = UI.Variables["Downloading"];
        } 
        else {
            elemProgressHint.innerHTML = UI.Variables["Uploading"];
        }
        
        // The System.Timers callback runs off the main thread, so the UI work is queued with Loom.
        // If the work already finished, nothing happens. Otherwise the failure dialog appears and
        // the screen is marked done, so Return works again.
        ToolbarRoot.Instance.StartTimer(MaxMillisecondsShowProgress, delegate(object sender, System.Timers.ElapsedEventArgs e) {
            Loom.QueueOnMainThread(delegate() {
                ToolbarRoot.Instance.StopTimer();
                if (ProgressDone){
                    return;
                }
                
                ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["ActionFailed"], null, new string[]{
                    UI.Variables["Ensure"]}, null, true);
                
                ProgressDone = true;
            });
        });
    }
    

    
    
    /// <summary>
    /// Presses 1 and 2 only show the toast. Press 3 also marks the work done but still returns.
    /// Press 4 leaves the screen.
    /// </summary>
    public override void OnClickReturn(UIEvent uiEvent){
        returnPressedTime++;
        if(!progressDone){
            ToolbarRoot.Instance.ToastMessageShow(UI.Variables["PleaseWait"]);
            
            if(returnPressedTime >= 3){
                progressDone = true;
            }
            return;
        }
        
        
        base.OnClickReturn(uiEvent);
        FinishProgressMsg();
    }
    #endregion;
    
    #region Communication Specific For Download/Upload Songs;
    protected bool TryDirectSetResult(){
        return false;   // Do Nothing;
    }
    
    /// <summary>
    /// lastProgress is the highest value drawn on the bar. lastHttpRequestProgress is the last raw
    /// helper value that Update acted on, before any scaling.
    /// </summary>
    private float lastProgress = 0;
    private float lastHttpRequestProgress = 0;
    
    private int downloadingKaraokeID = 0;
    /// <summary>
    /// Returns true only when a download step was handled. Progress-status results, failures and a
    /// null dataBundle all return false. A failure also shows a dialog and marks the screen done.
    /// </summary>
    public override bool OnDownloadDataResponse(RequestType type, string result, int code, string msg){
        if(isDebugging)
            LogUtil.D(TAG, "OnDownloadDataResponse() entered with type={0}, result={1}, int code={2}.", type, result, code);
        
        #region Validate Success;
        if(result == ConstantData.ACTION_RESULT_PROGRESS_STATUS){
            if(isDebugging)
                LogUtil.D(TAG, "OnDownloadDataResponse() IGNORED AS result == ConstantData.ACTION_RESULT_PROGRESS_STATUS.");
            return false;
        }
        
        if(result == ConstantData.ACTION_RESULT_NO){
            if(isDebugging)
                LogUtil.D(TAG, "OnDownloadDataResponse() IGNORED AS result == ConstantData.ACTION_RESULT_NO.");
            
            ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["DownloadFailed"], null, new string[]{
                UI.Variables["Ensure"]}, null, true);
            
            ProgressDone = true;
            
            return false;
        }
        
        if(dataBundle == null){
            if(isDebugging)
                LogUtil.D(TAG, "OnDownloadDataResponse() IGNORED AS dataBundle== null.");
            
            return false;
        }
        #endregion;
        
        switch(type){
            case RequestType.DownloadSongStreamsProgressInfo:
                
                // Update stops polling once lastProgress reaches 0.8. From this point only the
                // streams response can move the bar.
                SetProgress(0.8f);
                using(SongDatabase songDB = new SongDatabase()){
                    // The stored sections for this karaoke id are deleted before the streams
                    // request is sent.
                    songDB.SongSectionDeleteByKaraokeId(downloadingKaraokeID);
                    
                    if(isDebugging)
                        LogUtil.D(TAG, "OnDownloadDataResponse() CLEAR SongSections of downloadingKaraokeID={0}.", downloadingKaraokeID);
                }
                
                // The code from the progress-info response is passed as an argument to the streams
                // request.
                ToolbarRoot.Instance.MainActivityLogic.SendDownloadDataRequest(RequestType.DownloadSongStreams, 1, code, downloadingKaraokeID);
                break;
            
            case RequestType.DownloadSongStreams:
                // Setting 1 makes SetProgress mark the work done and start the move to
                // DownloadedSongs.
                SetProgress(1);
                
                StaticConfig.CurKaraokeID = downloadingKaraokeID;
                
                using(SongDatabase songDB = new SongDatabase()){
                    ScreenPiano.Instance.SetSelectedSongIds(songDB);
                }
                break;
        }
        return true;
    }
    
    /// <summary>
    /// The screen is marked done first, so Return works while any dialog is shown. On failure,
    /// confirming the dialog goes to DownloadedSongs. After an upload, confirming the success
    /// dialog goes to MemberCenter. In every other case the screen moves to DownloadedSongs at
    /// once. SetProgress leaves uploads on this screen when the bar fills, so this method does the
    /// navigation for them.
    /// </summary>
    public void OnPostAudioResponse(string result, int code){
        if(isDebugging)
            LogUtil.D(TAG, "OnPostAudioResponse() ENTERED with {0},EnterPlayCommand={1}.", result, EnterPlayCommand);
        
        ProgressDone = true;
        
        if(result == ConstantData.ACTION_RESULT_NO){
            
            ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["ActionFailed"], delegate(int selectedIndex){
                    DoStartScreenCoRoutine(ScreenPage.DownloadedSongs, new ScreenBundle(){
                        Command = ScreenCommand.StartUploadProgress,
                        FromScreen = ScreenPage.Progress
                    }, true);
                }, new string[]{
                    UI.Variables["Ensure"]
                }, null, true);
            
            ProgressDone = true;
            return;
        }
        
        if(EnterPlayCommand == ScreenCommand.StartUploadProgress){
            ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["UploadOKHint"], delegate(int selectedIndex){
                    DoStartScreenCoRoutine(ScreenPage.MemberCenter, new ScreenBundle(){
                        Command = ScreenCommand.StartMemberCenter,
                        FromScreen = ScreenPage.Progress
                    }, true);
                }, new string[]{
                    UI.Variables["Ensure"]
                }, null, true);
            
            ProgressDone = true;
            return;
        }
        
        DoStartScreenCoRoutine(ScreenPage.DownloadedSongs, new ScreenBundle(){
            Command = ScreenCommand.StartUploadProgress,
            FromScreen = ScreenPage.Progress
        }, true);
    }
    
    /// <summary>
    /// Values that do not go up, and calls made while another screen is active, are dropped. For
    /// example, 0.4 followed by 0.4 draws only once. When the bar reaches 1, the work is marked
    /// done. A conversion stays on this screen, and an upload waits for OnPostAudioResponse; every
    /// other command starts the coroutine to DownloadedSongs with a 0.5 argument.
    /// </summary>
    public void SetProgress(float progress){
        if(progress <= lastProgress){
            if(isDebugging)
                LogUtil.D(TAG, "SetProgress() IGNORED AS progress({0}) <= lastProgress({1}).", progress, lastProgress);
            return;
        }
        if(ScreenBase.ActiveScreen != ScreenPage.Progress){
            if(isDebugging)
                LogUtil.D(TAG, "SetProgress() IGNORED AS ScreenBase.ActiveScreen != ScreenPage.Progress.");
            return;
        }
        
        lastProgress = progress;
        
        if(powerBarGraphic != null){
            powerBarGraphic.SetPower(progress);
        }
        
        if(lastProgress >= 1.0f){
            progressDone = true;
            FinishProgressMsg();
            
            if(EnterPlayCommand == ScreenCommand.StartConvertToMp3AndSaveToDB){
                return;
            }
            
            ScreenCommand gotoCommand = ScreenCommand.StartDownloadedSongs;
            if(isDebugging)
                LogUtil.D(TAG, "SetProgress() DONE WITH lastProgress={0},EnterPlayCommand={1}.", lastProgress, EnterPlayCommand);
            if(EnterPlayCommand == ScreenCommand.StartUploadProgress){ // After Upload, we need to goto member center to increase balance;
                return;
            }
            
            ToolbarRoot.Instance.StartCoroutine(StartScreenCoRoutine(ScreenPage.DownloadedSongs, new ScreenBundle(){
                Command = gotoCommand,
                FromScreen = ScreenPage.Progress
            }, true, 0.5f));
        }
    }
    
    /// <summary>
    /// Runs every frame. For commands other than download, upload and conversion, progressToUse
    /// stays 0, which equals the reset lastHttpRequestProgress, so the method returns before it
    /// reaches SetProgress.
    /// </summary>
    public override void Update(){
        base.Update();
        
        float progressToUse = 0;
        if(EnterPlayCommand == ScreenCommand.StartDownloadSong) {
            if(lastProgress >= 0.8f) return;
            
            progressToUse = RequestHelper.ResponseProgress;
        }
        else if(EnterPlayCommand == ScreenCommand.StartUploadProgress){
            progressToUse = RequestHelper.RequestProgress;
        }
        else if(EnterPlayCommand == ScreenCommand.StartConvertToMp3AndSaveToDB){
            // A conversion skips the change check below, because SetProgress already drops values
            // that have not risen.
            progressToUse = Mp3StreamHelper.ConvertedPercent;
            if(isDebugging)
                LogUtil.D(TAG, "Update() GOT progressToUse={0} FOR ScreenCommand.StartConvertToMp3AndSaveToDB).", progressToUse);
            
            SetProgress(progressToUse);
            return;
        }
        
        if(isDebugging)
            LogUtil.D(TAG, "Update() GOT progressToUse={0}).", progressToUse);
        
        // The comparison uses the raw helper value, before any download scaling.
        if(lastHttpRequestProgress == progressToUse) return;
        
        lastHttpRequestProgress = progressToUse;
        
        if(EnterPlayCommand == ScreenCommand.StartDownloadSong) {
            // A download fills only the first 80% from HTTP progress. For example, a raw value of
            // 0.5 becomes 0.4 on the bar.
            progressToUse *= 0.8f;
        }
        
        SetProgress(progressToUse);
    }
    
    /// <summary>
    /// On failure, confirming the dialog hands dataBundle back through SetScreenResult, and the
    /// screen is marked done. On success, the screen goes to Root.
    /// </summary>
    public void OnSaveKaraokeResponse(string result, int code){
        if(isDebugging)
            LogUtil.D(TAG, "OnSaveKaraokeResponse() ENTERED with {0}.", result);
        FinishProgressMsg();
        
        if(result == ConstantData.ACTION_RESULT_NO){
            
            ToolbarRoot.Instance.PopAlertDialog(UI.Variables["FriendlyHint"], UI.Variables["ActionFailed"], delegate(int selectedIndex){
                    SetScreenResult(dataBundle);
                }, new string[]{
                    UI.Variables["Ensure"]
                }, null, true);
            
            ProgressDone = true;
            return;
        }
        
        DoStartScreenCoRoutine(ScreenPage.Root, new ScreenBundle(){
            Command = ScreenCommand.StartRoot,
            FromScreen = ScreenPage.Progress
        }, true);
    }
    #endregion;
}
