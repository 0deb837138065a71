namespace Melberel.Mobile.Logic
{
    /// <summary>State of the song audio: whether the song's clip arrived, and which part the taps reached.</summary>
    public static class AudioFilePlayer
    {
        /// <summary>
        /// Static, so one state is shared by every caller and outlives any scene.
        /// </summary>
        public static bool IsAudioDataLoadedOK { get; set; }
        public static int PlayingSequenceNo { get; set; }
    }
}
