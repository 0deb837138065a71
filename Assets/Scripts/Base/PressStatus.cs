namespace Melberel.Mobile.Util
{
    /// <summary>
    /// State of a press on a list row (click or long press).
    /// </summary>
    public enum PressStatus
    {
        /// <summary>
        /// ResetResources sets this back to Idle on every screen switch.
        /// </summary>
        Idle,
        MouseDown,
        LongPressDone,
        ClickDone
    }
}
