/*
 * Marks the first or second user; no member is 0, the default value.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 用户类型
    /// </summary>
    public enum DisconnectType {
        FirstUser           = 1,
        SecondUser          = 2
    }
}
