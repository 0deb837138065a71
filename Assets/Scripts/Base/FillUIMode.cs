namespace Melberel.Mobile.Util
{
    /// <summary>
    /// How a data list's html is filled: replaced, put before or put after the rows shown.
    /// </summary>
    public enum FillUIMode
    {
        /// <summary>
        /// Initiate drops the rows shown; Prepend and Append keep them.
        /// </summary>
        Initiate,
        Prepend,
        Append
    }
}
