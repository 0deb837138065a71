// Stand-in for the UniWebView plug-in's WeChat share calls (native on the phone). WeChat counts as installed,
// so sharing can be exercised; what would be shared is printed to stdout after "UniWebView share: ".
using System;

public static class UniWebViewPlugin
{
    public static bool IsWeixinInstalled() { return true; }

    public static void ShareWebPageToWeixin(bool isTimeline, string thumbnailImg, string url, string title, string desc)
    {
        Console.WriteLine("UniWebView share: to=" + (isTimeline ? "timeline" : "session") + " title=" + title
            + " url=" + url + " desc=" + desc + " thumbnail=" + thumbnailImg);
    }
}
