using PowerUI;
using Melberel.Mobile.Util;

/// <summary>
/// The root menu's "My recordings" (its onclick names MyRecordings.Open): the song list in Play mode, whose shown and
/// practised tabs list the kept recordings; a tapped recording plays back (ScreenDownloadedSongs.LocalKaraokeId).
/// </summary>
public static class MyRecordings
{
    public static void Open(UIEvent uiEvent)
    {
        if (ToolbarRoot.Instance.IsActionScreened()) return;
        ScreenRoot.LastPianoCommand = ScreenCommand.StartPianoPlay;
        ScreenBase.Controls[ScreenPage.Root].StartScreen(ScreenPage.DownloadedSongs, new ScreenBundle() { Command = ScreenCommand.StartPianoPlay, FromScreen = ScreenPage.Root });
    }
}
