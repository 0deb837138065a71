/*
 * Acts as the scene-wide hub. Static accessors find or create single instances of this manager and
 * of the music, audio and microphone controllers, and platform flags are recorded at start-up. It
 * also runs a throttled HTTP connectivity check and loads scenes either by replacement or
 * additively. Each accessor first searches the scene with FindObjectOfType, then creates a new
 * GameObject if nothing is found, and calls Initialize on whichever it got. The connectivity check
 * is a coroutine queued onto the main thread and started on the singleton. Its result goes into
 * static state in UnitySystemUtil, ConstantData and the download thread classes, and two flags
 * tell other code whether a check has finished or is still in flight.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

using OmniPianoLogic;
using MelbeRel.Common;
using MelbeRel.Mobile.Model;
using Melberel.Mobile.Interfaces;
using Melberel.Mobile.Util;

/// <summary>
/// Note: Awake is always called before any Start functions.
/// This allows you to order initialization of scripts
/// .
/// </summary>
public class SystemManager : MonoBehaviour, ISystemManager
{
    //tag for the class name
    private const String TAG = "SystemManager";

    /// <summary>
    /// Gates the auto-creation and level-loading log messages only; the connectivity check logs
    /// whether or not this is set.
    /// </summary>
    private static  bool isDebugging = true;

    private static float checkInternetAtThisInterval = 300;//每多少(realtimeSinceStartup)秒查看一次网络
    /// <summary>
    /// Minimum seconds between checks that are not marked isSystem; a call at realtimeSinceStartup
    /// 102 after a check started at 100 gives a delta of 2, which is below 3, so it is ignored.
    /// </summary>
    private static float checkInternetAtThisIntervalMinimum = 3;// 最少间隔

    /// <summary>
    /// When true, LoadLevelInBackground destroys the tagged level root and loads the new level
    /// additively; when false it replaces the whole scene.
    /// </summary>
    public static bool loadLevelsAdditively = false;

    //------------可被用户定制------------

    //User Interface Prefabs-------------
    //
    public Font awesomeFont;
    public GUISkin guiSkin001;
    //


    protected static GameObject currentlyLoadedLevelRoot;
    /// <summary>
    /// Set in Initialize and read only by LoadLevelInBackground, where it chooses the async
    /// additive load over the blocking one.
    /// </summary>
    protected static bool isUnityPro;

    /// <summary>
    /// Every Initialize call resets this to false, including calls made from the static accessors
    /// and from Awake.
    /// </summary>
    public bool IsLogonFinished = false;
    public bool IsWindows = false;

    private int selectedBookID;
    private int selectedUnitID;

    public int SelectedBookID
    {
        set { selectedBookID = value; }
        get { return selectedBookID; }
    }

    public int SelectedUnitID
    {
        set { selectedUnitID = value; }
        get { return selectedUnitID; }
    }
    //------------

    //to control the System Mode and Behaviour.
    private static SystemManager s_Instance;
    /// <summary>
    /// Cached component references; Unity's overloaded null comparison makes a destroyed component
    /// read as null, so the accessors search again after the cached object is gone.
    /// </summary>
    private static MusicController musicInstance;
    private static AudioController audioInstance;
    private static UniversalMicrophone microphoneInstance;

    public static SystemManager Instance
    {
        get
        {
            // A component found in the scene is initialized here even if its own Awake has already
            // run, so Initialize can execute more than once on the same object.
            if (s_Instance == null)
            {
                s_Instance = FindObjectOfType(typeof(SystemManager)) as SystemManager;

                if (s_Instance != null)
                {
                    s_Instance.Initialize();
                }
            }

            // AddComponent runs Awake immediately on an active object, and Awake already assigns
            // s_Instance and calls Initialize; the explicit call below therefore repeats it, which
            // resets IsLogonFinished again.
            if (s_Instance == null)
            {
                GameObject obj = new GameObject(TAG);
                s_Instance = obj.AddComponent(typeof(SystemManager)) as SystemManager;

                if (s_Instance != null)
                {
                    s_Instance.Initialize();
                }

                if (isDebugging)
                {
                    LogUtil.D(TAG, "Could not locate an SystemManager object. SystemManager was Generated Automaticly.");
                }
            }
            return s_Instance;
        }
    }
    //instance for the MusicController 
    public static MusicController MusicInstance
    {
        get
        {
            if (musicInstance == null)
            {
                musicInstance = FindObjectOfType(typeof(MusicController)) as MusicController;

                if (musicInstance != null)
                {
                    musicInstance.Initialize();
                }
            }
            if (musicInstance == null)
            {
                GameObject obj = new GameObject("MusicController");
                musicInstance = obj.AddComponent(typeof(MusicController)) as MusicController;

                if (musicInstance != null)
                {
                    musicInstance.Initialize();
                }

                if (isDebugging)
                {
                    LogUtil.D(TAG, "Could not locate an AudioController object. AudioController was Generated Automaticly.");
                }
            }
            return musicInstance;
        }
    }
    //instance for the AudioController 
    public static AudioController AudioInstance
    {
        get
        {
            if (audioInstance == null)
            {
                audioInstance = FindObjectOfType(typeof(AudioController)) as AudioController;
                if (audioInstance != null)
                {
                    audioInstance.Initialize();
                }
            }

            if (audioInstance == null)
            {
                GameObject obj = new GameObject("AudioController");
                audioInstance = obj.AddComponent(typeof(AudioController)) as AudioController;
                if (audioInstance != null)
                {
                    audioInstance.Initialize();
                }

                if (isDebugging)
                {
                    LogUtil.D(TAG, "Could not locate an AudioController object. AudioController was Generated Automaticly.");
                }
            }
            return audioInstance;
        }
    }

    //instance for the UniversalMicrophone
    public static UniversalMicrophone MicrophoneInstance
    {
        get
        {
            if (microphoneInstance == null)
            {
                microphoneInstance = FindObjectOfType(typeof(UniversalMicrophone)) as UniversalMicrophone;

                if (microphoneInstance != null)
                {
                    microphoneInstance.Initialize();
                }
            }
            if (microphoneInstance == null)
            {
                GameObject obj = new GameObject("UniversalMicrophone");
                // The AudioSource is added first so that it is already on the object when
                // UniversalMicrophone is attached and initialized.
                obj.AddComponent(typeof(AudioSource));
                microphoneInstance = obj.AddComponent(typeof(UniversalMicrophone)) as UniversalMicrophone;

                if (microphoneInstance != null)
                {
                    microphoneInstance.Initialize();
                }
                if (isDebugging)
                {
                    LogUtil.D(TAG, "Could not locate an UniversalMicrophone object. UniversalMicrophone was Generated Automaticly.");
                }
            }
            return microphoneInstance;
        }
    }

    #region Unity life circle

    /// <summary>
    ///  Initializes the object.
    ///  Awake is called when the script instance is being loaded.
    ///  And it will call even if the component is disabled.
    /// </summary>
    public void Awake()
    {     
       // A newly awakened manager reports that no check has finished until a fresh one completes,
       // then registers itself as the singleton, replacing any previously cached instance.
       initInternetCheckDone = false;
       s_Instance = this;    
       s_Instance.Initialize();
    }

    /// <summary>
    /// initialize all the control flag.
    /// </summary>
    public void Initialize()
    {
        IsLogonFinished = false;
        //
        if (Application.platform == RuntimePlatform.WindowsPlayer
            || Application.platform == RuntimePlatform.WindowsEditor
            || Application.platform == RuntimePlatform.WindowsWebPlayer)
        {
            // Covers the Windows player, the Windows editor and the Windows web player; every
            // other platform gets false.
            IsWindows = true;
        }
        else
        {
            IsWindows = false;
        }

        isUnityPro = SystemInfo.supportsRenderTextures;

    }

    void Start()
    {
        // Runs after all Awake calls, handing this manager to UnitySystemUtil for code that
        // reaches it through that class.
        UnitySystemUtil.HostSystemManager = this;
    }

    void OnApplicationQuit()
    {
        // Clearing the reference on quit means a later Instance call searches the scene again
        // instead of returning a destroyed object.
        s_Instance = null;
    }

    #endregion

    #region Check Internet

    /// <summary>
    /// Becomes true when a check reaches the end of TestInternetConnection, on success, timeout or
    /// a bad response. It is not set when the request throws or when the call is throttled.
    /// </summary>
    static bool initInternetCheckDone = false;
    public static bool InitInternetCheckDone
    {
        get { return initInternetCheckDone; }
        set { initInternetCheckDone = value; }
    }

    /// <summary>
    /// /// 此时检测连接前后连接情况(更多时候是出错后重试）
    /// </summary>
    static bool isWaitingInternetCheckResponse = false;
    public static bool IsWaitingInternetCheckResponse
    {
        get { return SystemManager.isWaitingInternetCheckResponse; }
        set { SystemManager.isWaitingInternetCheckResponse = value; }
    }

    /// <summary>
    /// Holds the realtimeSinceStartup at which the last check began. Starting at 0 means a
    /// non-system check at 1.5 seconds after launch gives a delta below 3 and is ignored.
    /// </summary>
    static float lastTimeInternetWereChecked = 0;

    //以一定的间隔来发送
    public void SendTestInternetConnectionRequest()
    {
        // Safe to call from a worker thread: Loom queues the StartCoroutine call onto the main
        // thread. It passes isSystem false, so the throttle applies, and it passes no callbacks.
        LogUtil.D(TAG, "SendTestInternetConnectionRequest() ENTERED.");
        Loom.QueueOnMainThread(() =>
        {
                Instance.StartCoroutine(TestInternetConnection(false, null, null));
        });
    }

    /// <summary>
    /// Succeeds only when a GET to the host's /Account/Hello endpoint finishes within 90 seconds of
    /// unscaled time, raises no exception and returns a body of exactly "OK"; isSystem true skips
    /// the throttle.
    /// </summary>
    public static IEnumerator TestInternetConnection(bool isSystem, VoidToVoidCallBack succeededCallBack, VoidToVoidCallBack failedCallBack)
    {
        if (!isSystem)
        {
            float deltaTimeLeft = Time.realtimeSinceStartup - lastTimeInternetWereChecked;
            if (deltaTimeLeft < checkInternetAtThisIntervalMinimum)
            {
                LogUtil.D(TAG, "TestInternetConnection() IGNORED as not reach {0} seconds after last check(Time.realtimeSinceStartup={1},SystemManager.lastTimeInternetWereChecked={2}).", checkInternetAtThisIntervalMinimum, Time.realtimeSinceStartup, lastTimeInternetWereChecked);
                yield break;
            }
        }
        // The timestamp is taken before the request is sent, so the throttle measures from the
        // start of a check, not from its end.
        lastTimeInternetWereChecked = Time.realtimeSinceStartup;
        isWaitingInternetCheckResponse = true;

        // Recorded from reachability before the request, so it is updated even when the check
        // later fails.
        UnitySystemUtil.IsMobileNetwork = Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork;

        // GC.GetTotalMemory(true) forces a garbage collection before reporting the figure.
        LogUtil.D(TAG, "TestInternetConnection() entered with memory usage:{0}.", GC.GetTotalMemory(true));

        float timeTaken = 0f;
        float maxTime = 90f;//时限90秒
        string url = string.Format("http://{0}/Account/Hello", ConstantData.GetHost());
        
        HTTP.Request r = null;
        // If building or sending the request throws, the status is marked false and the failure
        // callback runs, but initInternetCheckDone is left unchanged.
        try
        {
            r = new HTTP.Request("GET", url);
            r.Send();
        }
        catch (System.Exception ex)
        {
            LogUtil.W(TAG, "TestInternetConnection() GOT exception message:{0}.", ex.Message);
            UnitySystemUtil.SavedNetworkStatus = false;
            isWaitingInternetCheckResponse = false;
            if (failedCallBack != null)
            {
                failedCallBack();
            }
            yield break;
        }
        
        timeTaken = 0;
        // Polls once per frame; unscaledDeltaTime keeps the timeout running even when
        // Time.timeScale is 0, and at 60 fps the limit is reached after about 5400 frames.
        while (!r.isDone)
        {
            timeTaken += Time.unscaledDeltaTime;
            if (timeTaken > maxTime)
            {
                UnitySystemUtil.SavedNetworkStatus = false;
                LogUtil.D(TAG, "TestInternetConnection() GOT UnitySystemUtil.SavedNetworkStatus={0}.", UnitySystemUtil.SavedNetworkStatus);
                // Leaving the loop with timeTaken above maxTime makes the condition below fail, so
                // a timeout goes through the failure branch and its callback.
                break;
            }
            yield return null;
        }
        if (timeTaken <= maxTime && r.exception == null && r.response != null && r.response.Text == "OK")
        {
            LogUtil.D(TAG, "TestInternetConnection({0}) FINISHED WITH r.response.Text:{1}.", url, r.response.Text);
            
            StaticDataMaze.LastChangeMoneyPointResult = true;
            UnitySystemUtil.SavedNetworkStatus = true;

            // A LAN/Wi-Fi connection gets the larger download limits (3 initial media, 10 per
            // scan, thresholds 100 and 50). Carrier data gets the smaller ones (0, 2, 50, 10). If
            // neither matches, the limits and NetworkType keep their previous values.
            if (Application.internetReachability == NetworkReachability.ReachableViaLocalAreaNetwork)
            {
                LogUtil.D(TAG, "TestInternetConnection() found device connected with NetworkReachability.ReachableViaLocalAreaNetwork.");
                Melberel.Mobile.Concurrent.ServerWordsThread.MaxCountToDownloadInitialMedia = 3;
                Melberel.Mobile.Concurrent.MediaDataScanThread.MaxCountToDownloadOnce = 10;
                ConstantData.RELOAD_NEW_WORDS_LESS_THAN = 100;
                ConstantData.DOWNLOAD_MEDIA_LESS_THAN = 50;
                UnitySystemUtil.NetworkType = NetworkReachability.ReachableViaLocalAreaNetwork;

            }
            else if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                LogUtil.D(TAG, "TestInternetConnection() found device connected with NetworkReachability.ReachableViaCarrierDataNetwork.");
                Melberel.Mobile.Concurrent.ServerWordsThread.MaxCountToDownloadInitialMedia = 0;
                Melberel.Mobile.Concurrent.MediaDataScanThread.MaxCountToDownloadOnce = 2;
                ConstantData.RELOAD_NEW_WORDS_LESS_THAN = 50;
                ConstantData.DOWNLOAD_MEDIA_LESS_THAN = 10;
                UnitySystemUtil.NetworkType = NetworkReachability.ReachableViaCarrierDataNetwork;

            }
            LogUtil.D(TAG, "TestInternetConnection() GOT UnitySystemUtil.SavedNetworkStatus={0}.", UnitySystemUtil.SavedNetworkStatus);
            // The callback runs synchronously inside the coroutine, before initInternetCheckDone
            // and the waiting flag are updated.
            if (succeededCallBack != null)
            {
                //这里可以调用一个函数转换为异步
                succeededCallBack();
            }
        }
        else
        {
            // Reached on timeout, on a request exception, on a missing response or on any body
            // other than "OK".
            UnitySystemUtil.SavedNetworkStatus = false;
            if (failedCallBack != null)
            {
                //这里可以调用一个函数转换为异步
                failedCallBack();
            }
            String msg = null == r.exception ? "r.exception==null" : r.exception.Message;
            LogUtil.D(TAG, "TestInternetConnection() GOT UnitySystemUtil.SavedNetworkStatus={0},exception message:{1}.", UnitySystemUtil.SavedNetworkStatus, msg);
        }

        // Cleared flags are set only after the callbacks have run, so a callback that reads them
        // still sees the check as in progress.
        initInternetCheckDone = true;

        isWaitingInternetCheckResponse = false;

        yield return null;
    }

    #endregion

    #region Load Game Scene
    public static IEnumerator LoadLevelInBackground(string level)
    {
        if (loadLevelsAdditively)
        {
            if (isDebugging)
            {
                
                LogUtil.D(TAG, "Destroying old Level");
            }
            // Destroy takes effect at the end of the frame, so the loop yields until the old root
            // reads as null before it loads the new level.
            while (currentlyLoadedLevelRoot)
            {
                Destroy(currentlyLoadedLevelRoot);
                yield return null;
            }
            if (isUnityPro)
            {
                AsyncOperation async = Application.LoadLevelAdditiveAsync(level);
                if (isDebugging)
                {
                    LogUtil.D(TAG, "Loading... (Async)");
                }
                // Progress is logged every frame until the async operation completes.
                while (!async.isDone)
                {
                    if (isDebugging)
                    {
                        LogUtil.D(TAG, "Loading... " + async.progress);
                    }
                    yield return null;
                }
            }
            else
            {
                Application.LoadLevelAdditive(level);
                // The loop waits on Application.isLoadingLevel before it looks for the new root.
                while (Application.isLoadingLevel)
                {
                    if (isDebugging)
                    {
                        LogUtil.D(TAG, "Loading...");
                    }
                    yield return null;
                }
            }
            if (isDebugging)
            {
                LogUtil.D(TAG, "Looking for new Level");
            }
            // The new level's root object must carry the "Level" tag; otherwise the next additive
            // load has nothing to destroy.
            currentlyLoadedLevelRoot = GameObject.FindWithTag("Level");
            if (!currentlyLoadedLevelRoot)
            {
                Debug.LogWarning("No Level found! The root GameObject of your Level has to be tagged with 'Level' or the GUI won't know what to delete when a new level is loaded!");
            }
        }
        // If you don't want to use loadLevelAdditive
        // you can use the more simple version...
        else
        {
            // The time scale is reset to normal speed before a full scene load so that the new
            // scene does not start paused; the additive path leaves it unchanged.
            Time.timeScale = 1.0f;
            Application.LoadLevel(level);
        }
    }

    #endregion
}
