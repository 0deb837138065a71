using PowerUI;

/// <summary>
/// The end of a list reached by scrolling: the view's "pull up to load more" footers name
/// ListScroll.ToEndBottom in their onclick, which tells the active screen (ScreenBase.OnScrollToEndBottom pages on).
/// </summary>
public static class ListScroll
{
    public static void ToEndBottom(UIEvent uiEvent)
    {
        // Controls is null until ScreenBase.Initiate runs, and ActiveScreenInstance throws on an
        // unregistered page.
        if (ScreenBase.Controls == null || !ScreenBase.Controls.ContainsKey(ScreenBase.ActiveScreen)) return;
        ScreenBase.ActiveScreenInstance.OnScrollToEndBottom();
    }
}
