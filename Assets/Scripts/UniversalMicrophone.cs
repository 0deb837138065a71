/*
 * Records microphone audio and returns it as a WAV path or MP3 bytes, by one of two routes. On
 * Android a native recorder does the work, and its events deliver the finished file path. On other
 * platforms Unity's Microphone fills a looping one-second AudioClip, FixedUpdate drains new
 * samples in power-of-two chunks, and each chunk is streamed to a WAV file. Initialize must run
 * before StartRecording on those platforms, because it caches the device, the AudioSource and the
 * chunk buffers. RecordingStoppedCallBack fires once fullFilePath is known, after which
 * GetAudioData or SaveAudioDataToWavFile read that path.
 */
using UnityEngine;
using System;
using System.IO;
using System.Diagnostics;
using MelbeRel.Mobile.Utilities;
using MelbeRel.Common;
using Melberel.Mobile.Util;

public class UniversalMicrophone : MonoBehaviour
{
    public const string TAG = "UniversalMicrophone";

    private VoidToVoidCallBack recordingStoppedCallBack;

    protected bool isDebugging = true;
    private AudioSource getAudioSource;
    private string deviceName;
    private bool isRecording;
    private bool isPaused;

    private String fullFilePath;
    private String audioFilePath;

    public VoidToVoidCallBack RecordingStoppedCallBack
    {
        get { return recordingStoppedCallBack; }
        set { recordingStoppedCallBack = value; }
    }

    public bool IsRecording
    {
        get { return isRecording; }
        set { isRecording = value; }
    }

    public bool IsPaused
    {
        get { return isPaused; }
        set { isPaused = value; }
    }

    void OnEnable ()
    {
        AudioRecorderAndroidManager.startRecordingFailedEvent += startRecordingFailedEvent;
	    AudioRecorderAndroidManager.stopRecordingFailedEvent += stopRecordingFailedEvent;
    	AudioRecorderAndroidManager.stopRecordingFinishedEvent += stopRecordingFinishedEvent;

    }

    void OnDisable ()
    {
        AudioRecorderAndroidManager.startRecordingFailedEvent -= startRecordingFailedEvent;
	    AudioRecorderAndroidManager.stopRecordingFailedEvent -= stopRecordingFailedEvent;
    	AudioRecorderAndroidManager.stopRecordingFinishedEvent -= stopRecordingFinishedEvent;
    }

    void startRecordingFailedEvent (string param)
    {
        if (isDebugging)
            LogUtil.D (TAG,  "startRecordingFailedEvent: " + param);
    }

    void stopRecordingFailedEvent (string param)
    {
        if (isDebugging)
            LogUtil.D(TAG,   "stopRecordingFailedEvent: " + param);
    }

    /// <summary>
    /// Ends an Android recording. It stores the reported path before running the callback, so a
    /// callback that calls GetAudioData or SaveAudioDataToWavFile already sees it.
    /// </summary>
    void stopRecordingFinishedEvent (string param)
    {
        fullFilePath = param;

        if (isDebugging) {
                LogUtil.D (TAG,  "AudioRecorderAndroidManager.stopRecordingFinishedEvent event come with {0}." , fullFilePath);
        }

        if (recordingStoppedCallBack != null)
            recordingStoppedCallBack();

    }

    /// <summary>
    /// On Android this only resets the flags and returns, leaving the device, AudioSource and
    /// buffers unset. Elsewhere it picks the first listed microphone, leaving deviceName null if
    /// there is none, and needs an AudioSource on the same GameObject.
    /// </summary>
    public void Initialize()
    {
        isDebugging = true;
        isRecording = false;

        if (Application.platform == RuntimePlatform.Android)
        {
            return;
        }

        if (Microphone.devices.Length > 0)
        {
            deviceName = Microphone.devices[0];

        }
        else
        {
            if (isDebugging)
                LogUtil.D(TAG,"Microphone not Connected");
        }

        if (isDebugging)
            LogUtil.D(TAG,deviceName);

        getAudioSource = GetComponent<AudioSource>();
        getAudioSource.loop = true;

        SetupBuffers();
    }

    public delegate void MicCallbackDelegate(float[] buf);
    public MicCallbackDelegate floatsInDelegate = null;

    /// <summary>
    /// Pool of eight arrays of length 2^POT, used round-robin: buf is the current array and Cycle
    /// moves to the next. An array handed to a listener is therefore refilled only after seven more
    /// chunks of that size.
    /// </summary>
    class POTBuf
    {
        public const int POT_min = 6;
        public const int POT_max = 10;

        const int redundancy = 8;
        int index;
        float[][] internalBuffers = new float[redundancy][];

        public POTBuf(int POT)
        {
            for (int i = 0; i < redundancy; ++i)
            {
                internalBuffers[i] = new float[1 << POT];
            }
        }

        public float[] buf
        {
            get
            {
                return internalBuffers[index];
            }
        }

        public void Cycle()
        {
            index = (index + 1) % redundancy;
        }
    }

    /// <summary>
    /// Indexed directly by exponent, so entries 0 to 5 stay null and only 6 to 10 hold pools.
    /// </summary>
    private POTBuf[] potBuffers;

    private int readHead = 0;

    /// <summary>
    /// Returns a peak level. On Android the native maximum amplitude is divided by 0x7FFF, e.g.
    /// 16384 gives about 0.5. Elsewhere it takes the largest absolute value among the 128 samples
    /// starting 129 before the default microphone's position.
    /// </summary>
    public float GetAudioLevel()
    {

        if (Application.platform == RuntimePlatform.Android)
        {
            int rmsAmp = AudioRecorderAndroid.getMaxAmplitude();
            if (isDebugging)
                LogUtil.D(TAG, "GetAudioLevel() GOT {0}.", rmsAmp);

            return  (float)rmsAmp / 0x7FFF;
        }
        else {
            if (getAudioSource.clip == null)
                return 0;

            int sampleQty = 128;
            float[] pFloatBuffer = new float[sampleQty];
            int startPosition = Microphone.GetPosition(null) - (sampleQty + 1);
            // Fewer than 129 samples precede the position right after the loop wraps to its start,
            // so 0 is returned instead of reading.
            if (startPosition < 0)
                return 0;

            getAudioSource.clip.GetData(pFloatBuffer, startPosition);

            float levelMax = 0;
            for (int i = 0; i < sampleQty; ++i)
            {
                float floatValue = Math.Abs(pFloatBuffer[i]);
                if (levelMax < floatValue)
                    levelMax = floatValue;
            }

            return levelMax;
        }

    }

    private FileStream wavFileStream;

    /// <summary>
    /// Does nothing while already recording. On Android it deletes the previous file, clears the
    /// path and starts the native recorder. Elsewhere it picks a rate, resets the WAV stream and
    /// read head, and starts a looping clip. An exception clears isRecording so a later call can
    /// retry.
    /// </summary>
    public void StartRecording()
    {
        try {
        if (isDebugging)
             LogUtil.D(TAG,"StartRecording() entered");

        if (isRecording)
            return;

        isRecording = true;
        isPaused = false;

        if (Application.platform == RuntimePlatform.Android)
        {
            if (isDebugging)
                LogUtil.D(TAG,"StartRecording() ENTERED.");


            audioFilePath = "melbereltemp.wav";
            if (!String.IsNullOrEmpty(fullFilePath) && File.Exists(fullFilePath)) {
                File.Delete(fullFilePath);

            }

            fullFilePath =  String.Empty;

            AudioRecorderAndroid.startRecording(audioFilePath);
            if (isDebugging)
                LogUtil.D(TAG, "Recording to filename: " + audioFilePath);
        }
        else {

            // maxFreq is in terms of cycles per second. 
            // if maxFreq parameter returns 0, then Microphone can any frequency.
            // but we should restrict only to 16khz
            int maxFreq;
            int minFreq;
        
            Microphone.GetDeviceCaps(null, out minFreq, out maxFreq);

            // Any reported minimum under 16000, including 0, becomes 16000, and a higher one is
            // kept: 8000 gives 16000, 44100 stays 44100.
            if (minFreq < 16000)
                minFreq = 16000;
            else if (minFreq == 0 && maxFreq == 0)
                minFreq = 16000;

            ConstantData.SampleRate = minFreq;

            wavFileStream = null;
            readHead = 0;

            // A one-second looping clip holds SampleRate samples per channel, and the microphone
            // overwrites it from the start every second, so samples must be drained within that
            // time.
            getAudioSource.clip = Microphone.Start(deviceName, true, 1, ConstantData.SampleRate);

            if (isDebugging)
                LogUtil.D(TAG,"StartRecording() GOT maxFreq={0},getAudioSource.clip.channels={1}",maxFreq,getAudioSource.clip.channels);
            iPhoneSpeaker.ForceToSpeaker();
        }
        }
        catch(System.Exception e) {
              LogUtil.E (TAG,"StartRecording() GOT exception message:{0},StackTrace:{1}.",e.Message,e.StackTrace);
              isRecording = false;
        }
    }

    /// <summary>
    /// Does nothing when not recording. On Android it only asks the native recorder to stop; the
    /// path and the callback arrive later through stopRecordingFinishedEvent.
    /// </summary>
    public void StopRecording()
    {
        if (isDebugging)
            LogUtil.D(TAG,"StopRecording() entered");

        if (!isRecording)
            return; 

        isRecording = false;

        if (Application.platform == RuntimePlatform.Android)
        {

            if (isDebugging)
                LogUtil.D(TAG,"StopRecording() ENTERED.");
            AudioRecorderAndroid.stopRecording();
        }
        else {

            Microphone.End(deviceName);

            if (getAudioSource.clip.length <= 0f)
            {
                if (recordingStoppedCallBack != null)
                    recordingStoppedCallBack();
                return;
            }

            // Frequency and channels are copied before the clip is destroyed, because the WAV
            // finish step needs them afterwards.
            AudioClip clipToPlay = getAudioSource.clip;
            int frequency = clipToPlay.frequency;
            int channels = clipToPlay.channels;
            WaveHelper.ConvertedPercent = 0;

            GameObject.DestroyImmediate (getAudioSource.clip);
            // With the clip null, later GetAudioData calls take the file branch and read the WAV
            // now named by fullFilePath.
            getAudioSource.clip = null;

            WaveHelper.SaveAfterTrimSilenceEnd(wavFileStream,null, frequency, channels);
            fullFilePath = UnitySystemUtil.LocalRecordWavFile;

            if (recordingStoppedCallBack != null)
                recordingStoppedCallBack();
        }
    }

  /// <summary>
  /// Returns MP3 bytes and also saves them to LocalRecordMp3File, replacing the old file. The file
  /// branch runs on Android, or once StopRecording has cleared the clip, and returns null if
  /// fullFilePath is missing. saveWaveFile matters only in the clip branch.
  /// </summary>
  public byte[] GetAudioData(bool saveWaveFile)
   {
       byte[] soundBytes=null;

       if (Application.platform == RuntimePlatform.Android || getAudioSource.clip == null)
       {
            if (File.Exists(fullFilePath)) {
                soundBytes = Mp3StreamHelper.EncodeWavFileToMP3Bytes(fullFilePath, 16);

                FileHelper.Delete(UnitySystemUtil.LocalRecordMp3File);
                FileHelper.SaveFileBinary(soundBytes, UnitySystemUtil.LocalRecordMp3File);
        
                return soundBytes;	
            }

            LogUtil.D(TAG,"GetAudioData() ENTERED with not existing file:{0}.",fullFilePath);
            return null;
      
       }

        try
        {


            if (getAudioSource.clip.length <= 0f)
                return null;

            AudioClip clipToPlay = getAudioSource.clip;

            if (saveWaveFile)
                WaveHelper.Save(UnitySystemUtil.LocalRecordWavFile, clipToPlay);

            soundBytes = WaveHelper.GetWaveFileBytes(clipToPlay);

            soundBytes = Mp3StreamHelper.EncodeWavBytesToMP3Bytes(soundBytes, 16);

            FileHelper.Delete(UnitySystemUtil.LocalRecordMp3File);
            FileHelper.SaveFileBinary(soundBytes, UnitySystemUtil.LocalRecordMp3File);

            return soundBytes;
        }
        catch (Exception ex) {
             LogUtil.E (TAG,"GetAudioData() GOT exception message:{0},StackTrace:{1}.",ex.Message,ex.StackTrace);
             return null;
        }

    }

    /// <summary>
    /// On Android this points LocalRecordWavFile at the native recording if that file exists.
    /// Elsewhere StopRecording already wrote LocalRecordWavFile, so it returns true unchecked.
    /// </summary>
    public bool SaveAudioDataToWavFile() {
        if (Application.platform == RuntimePlatform.Android)
        {
            if (File.Exists(fullFilePath)) {
                UnitySystemUtil.LocalRecordWavFile = fullFilePath;
                return true;
            }
            
            LogUtil.D(TAG,"SaveAudioDataToWavFile() ENTERED with not existing file:{0}.",fullFilePath);
            
            return false;
        }
            
        return true;    
    }
    private void SetupBuffers()
    {

        potBuffers = new POTBuf[POTBuf.POT_max + 1];
        for (int i = POTBuf.POT_min; i <= POTBuf.POT_max; ++i)
        {
            potBuffers[i] = new POTBuf(i);
        }

        floatsInDelegate = OnMicrophoneData;
    }

    private void FixedUpdate()
    {
        FlushToListeners();
    }

    /// <summary>
    /// Passes newly recorded samples to floatsInDelegate in the largest chunks that fit, biggest
    /// first. Fewer than 64 leftover samples wait for a later FixedUpdate.
    /// </summary>
    private void FlushToListeners()
    {
        if (isPaused)
            return;

        int microphonePosition = Microphone.GetPosition(deviceName);
        if (readHead == microphonePosition || potBuffers == null || !isRecording)
        {
            return;
        }

        // Distance from readHead forward to the write position around the loop: with 16000
        // samples, readHead 15900 and position 200, (16000 + 200 − 15900) % 16000 = 300.
        int remainingSamples = (getAudioSource.clip.samples + microphonePosition - readHead) % getAudioSource.clip.samples;

        int min = POTBuf.POT_min;
        int max = POTBuf.POT_max;
        // Continuing that example, 300 samples yield one 256-sample chunk, since 1024 and 512
        // don't fit, and the remaining 44 are left because 128 and 64 don't fit either.
        for (int i = max; i >= min; --i)
        {
            POTBuf potBuf = potBuffers[i];
            int size = potBuf.buf.Length;
            while (remainingSamples >= size)
            {
                getAudioSource.clip.GetData(potBuf.buf, readHead);

                // Advances and wraps modulo the clip length, e.g. 15900 + 256 gives 156.
                readHead = (readHead + size) % getAudioSource.clip.samples;

                if (floatsInDelegate != null)
                {
                    floatsInDelegate(potBuf.buf);
                }
                potBuf.Cycle();
                remainingSamples -= size;
            }
        }

    }


    /// <summary>
    /// StartRecording nulls the stream, so the first chunk of each recording opens a new WAV at
    /// LocalRecordWavFile, and later chunks are appended to it.
    /// </summary>
    private void OnMicrophoneData(float[] buf)
    {
        if (wavFileStream == null) {
            wavFileStream = WaveHelper.SaveAfterTrimSilenceBegin(UnitySystemUtil.LocalRecordWavFile, buf);
            return;
        }

        WaveHelper.SaveAfterTrimSilenceAppend(wavFileStream, buf);
    }

}
