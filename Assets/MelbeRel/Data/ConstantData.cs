using System;

/// <summary>
/// Constants shared by the game's request code and screens. The server address comes from the
/// environment variable MELBEREL_SERVER (default http://127.0.0.1:5080).
/// </summary>
public static class ConstantData
{
    public const string ACTION_RESULT_OK = "OK";
    public const string ACTION_RESULT_NO = "NO";
    public const string ACTION_RESULT_PROGRESS_STATUS = "PROGRESS";

    public const string DefaultServer = "http://127.0.0.1:5080";

    /// <summary>Sample rate of the microphone, set by UniversalMicrophone.</summary>
    public static int SampleRate = 16000;

    /// <summary>Limits SystemManager sets after the internet check.</summary>
    public static int RELOAD_NEW_WORDS_LESS_THAN = 50;
    public static int DOWNLOAD_MEDIA_LESS_THAN = 10;

    /// <summary>The server's base URL, e.g. http://127.0.0.1:5080.</summary>
    public static string GetServerUrl()
    {
        string s = Environment.GetEnvironmentVariable("MELBEREL_SERVER");
        if (string.IsNullOrWhiteSpace(s)) s = DefaultServer;
        s = s.Trim().TrimEnd('/');
        if (!s.Contains("://")) s = "http://" + s;
        return s;
    }

    /// <summary>Host and port of the server, without scheme (callers write "http://{0}/...").</summary>
    public static string GetHost()
    {
        string s = GetServerUrl();
        return s.Substring(s.IndexOf("://", StringComparison.Ordinal) + 3);
    }

    /// <summary>Host and port of the file server (the same server).</summary>
    public static string GetFileServerHost()
    {
        return GetHost();
    }
}
