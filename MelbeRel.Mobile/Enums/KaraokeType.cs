namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 表演-0/练习-1
    /// </summary>
    public enum KaraokeType {
        Show            = 0,
        Practise        = 1,
        Piano           = Show,
        Tap             = Practise,
        tape            = Practise,
        Practice        = Practise
    }
}
