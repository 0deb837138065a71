/*
 * Post kinds are numbered 0 to 3, and LearnRecord at 0 is the default value.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 微博类型
    /// </summary>
    public enum WeiboType{
        LearnRecord=0,
        Recommend4MoneyPoint=1,
        ShareToWeChatFriend=2,
        ShareToWeChatGroup=3
    }
}
