namespace Melberel.Mobile.Util
{
    /// <summary>
    /// What a screen is started for (ScreenBundle.Command).
    /// The piano modes are stored as GameReport.PlayMode, so their numbers are fixed:
    /// StartPianoClassical=5, StartPianoArcade=6, StartPianoArcadePlus=8.
    /// </summary>
    public enum ScreenCommand
    {
        /// <summary>
        /// 0 is also what Command holds when a bundle never sets it.
        /// </summary>
        Unknown = 0,
        StartRoot = 1,
        StartPianoPlay = 2,
        StartPianoSingInShow = 3,
        StartPianoSingInTap = 4,
        StartPianoClassical = 5,
        StartPianoArcade = 6,
        StartLoading = 7,
        /// <summary>
        /// The play modes are not one run of numbers: they are 2..6 and 8, with 7 being
        /// StartLoading.
        /// </summary>
        StartPianoArcadePlus = 8,
        StartSettings = 9,
        StartDownloadedSongs = 10,
        StartFullNotes = 11,
        StartUploadProgress = 12,
        StartMemberCenter = 13,
        StartLogonToMemberCenter = 14,
        StartLogonToUpload = 15,
        StartFingering = 16,
        StartTheme = 17,
        StartLanguage = 18,
        StartGameReport = 19,
        StartGameReportL2 = 20,
        StartBrowserAboutUs = 21,
        StartContactToCSR = 22,
        StartInputShareSongIntro = 23,
        StartConvertToMp3AndSaveToDB = 24,
        StartDownloadSong = 25,
        StartServerSongs = 26,
        StartSongRequest = 27,
        StartPurchase = 28,
        StartShareShows = 29,
        StartShareSongToCustomize = 30
    }
}
