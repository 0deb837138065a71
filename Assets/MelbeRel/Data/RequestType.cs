namespace Melberel.Mobile.Util
{
    /// <summary>The requests the game sends to its server (the name is sent as the request's type).</summary>
    public enum RequestType
    {
        Unknown = 0,
        Songs = 1,
        Songs_Relative = 2,
        /// <summary>A search from the song request screen: the same search as Songs_Relative, so ScreenServerSongs shows its results.</summary>
        SearchSong = Songs_Relative,
        SongRequest = 4,
        SingerSearch = 5,
        ChangePassword = 6,
        ContactCustomerService = 7,
        DownloadSongStreamsProgressInfo = 8,
        DownloadSongStreams = 9,
        ShowAndShareDelete = 10,
        SingleTextarea = 11,
        Register = 20,
        Logon = 21,
        PostAudio = 22,
        AddWeibo = 23,
        UserLearnRecord = 24,
        ScanMediaData = 25
    }
}
