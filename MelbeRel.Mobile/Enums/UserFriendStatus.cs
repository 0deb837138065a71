/*
 * Friend link states, where Disconnected is 0 and so is the default value.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 家友关系状态
    /// </summary>
    public enum UserFriendStatus {
        Disconnected = 0,
        Initial = 1,
        Accepted = 2,
        Refused = 3
    }
}
