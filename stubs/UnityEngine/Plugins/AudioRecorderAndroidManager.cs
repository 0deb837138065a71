// Stand-in for Prime31's AudioRecorderAndroidManager: the events the Android recorder raises.
using System;

public static class AudioRecorderAndroidManager
{
    /// <summary>
    /// Only stopRecordingFailedEvent is ever raised in this stub; the start-failed and
    /// stop-finished events never fire.
    /// </summary>
    public static event Action<string> startRecordingFailedEvent;
    public static event Action<string> stopRecordingFailedEvent;
    public static event Action<string> stopRecordingFinishedEvent;

    internal static void RaiseStopRecordingFailed(string message)
    {
        if (stopRecordingFailedEvent != null) stopRecordingFailedEvent(message);
    }
}
