/*
 * Song states are numbered 0 to 2, with All set apart at 99.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 歌曲状态
    /// </summary>
    public enum SongStatus   {
        Initial         = 0,
        AudioDownloaded = 1,
        SpritesGenerated = 2,
        All         = 99
    }
}
