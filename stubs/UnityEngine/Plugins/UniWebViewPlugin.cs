// Stand-in for the UniWebView plug-in's WeChat share calls (native on the phone). WeChat counts as installed,
// so sharing can be exercised (a test may make a phone without it: SetWeixinInstalledForTest); what would be shared is printed to stdout after "UniWebView share: ".
using System;

public static class UniWebViewPlugin
{
    private static bool weixinInstalled = true;

    public static bool IsWeixinInstalled() { return weixinInstalled; }

    /// <summary>Test-only: a phone with or without WeChat (nothing in the game or the Player calls it).</summary>
    public static void SetWeixinInstalledForTest(bool installed) { weixinInstalled = installed; }

    public static void ShareWebPageToWeixin(bool isTimeline, string thumbnailImg, string url, string title, string desc)
    {
        Console.WriteLine("UniWebView share: to=" + (isTimeline ? "timeline" : "session") + " title=" + title
            + " url=" + url + " desc=" + desc + " thumbnail=" + thumbnailImg);
    }
}
