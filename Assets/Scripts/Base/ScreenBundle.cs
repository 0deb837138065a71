namespace Melberel.Mobile.Util
{
    /// <summary>
    /// The data a screen is started with and the result it returns (shared by reference).
    /// </summary>
    public class ScreenBundle
    {
        public ScreenCommand Command { get; set; }
        public int CommandInt { get; set; }
        public string CommandString { get; set; }
        public ScreenPage FromScreen { get; set; }
        /// <summary>
        /// ScreenLoading adds to this, not sets it, as a song's result passes on to its list.
        /// </summary>
        public int ResultInt { get; set; }
    }
}
