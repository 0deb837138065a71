// Stand-in for Prime31's AudioRecorderAndroid (Android-only native recorder). The game calls it only when
// Application.platform is Android, which this desktop stand-in never is; the calls record nothing.
public static class AudioRecorderAndroid
{
    private static bool recording;

    public static void startRecording(string fileName) { recording = true; }

    public static void stopRecording()
    {
        if (!recording) return;
        recording = false;
        AudioRecorderAndroidManager.RaiseStopRecordingFailed("no Android recorder in this stand-in");
    }

    /// <summary>The loudest sample since the last call; there is no Android recorder here, so 0.</summary>
    public static int getMaxAmplitude() { return 0; }
}
