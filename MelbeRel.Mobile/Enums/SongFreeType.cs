/*
 * Only PartFree is set to 0, so AllFree follows as 1 and NotFree as 2.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 歌曲是否免费
    /// </summary>
    public enum SongFreeType {
        PartFree = 0 ,
        AllFree,
        NotFree
    }
}
