namespace MelbeRel.Mobile.Enums
{
    /// <summary>Tabs of the downloaded-songs list: downloaded songs, recordings shown (sung), recordings practised (tapped).</summary>
    public enum SongCategoryToShow
    {
        /// <summary>
        /// The numbers are set explicitly, so an int cast to this enum keeps its meaning.
        /// </summary>
        OrderedSongs = 0,
        ShownSongs = 1,
        PractisedSongs = 2
    }
}
