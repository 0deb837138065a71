namespace OmniPianoLogic
{
    /// <summary>Shared state SystemManager sets after a working internet check.</summary>
    public static class StaticDataMaze
    {
        /// <summary>
        /// TestInternetConnection sets this true when the server answers OK, and never sets it back
        /// to false.
        /// </summary>
        public static bool LastChangeMoneyPointResult;
    }
}
