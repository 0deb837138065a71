/*
 * Karaoke mode, where Show is 0 and therefore the default value.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 表演-0/练习-1
    /// </summary>
    public enum KaraokeType {
        Show            = 0,
        Practise        = 1
    }
}
