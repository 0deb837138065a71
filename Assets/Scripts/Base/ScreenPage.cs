namespace Melberel.Mobile.Util
{
    /// <summary>
    /// The screens of the game; each one is a key of ScreenBase.Controls.
    /// </summary>
    public enum ScreenPage
    {
        /// <summary>
        /// The numbers follow the order, so inserting a screen shifts every value after it.
        /// </summary>
        Root,
        Settings,
        DownloadedSongs,
        Piano,
        Karaoke,
        MemberCenter,
        Loading,
        Fingering,
        Theme,
        Language,
        GameReport,
        Logon,
        Register,
        ChangePassword,
        SingleTextarea,
        GameReportL2,
        ServerSongs,
        Progress,
        SongRequest,
        Purchase,
        Browser,
        // ScreenSingleTextarea opens the upload under this name; ScreenProgress (registered as Progress) does the upload.
        UploadProgress = Progress
    }
}
