/*
 * Talk kinds numbered 1 to 5 follow the summary's order, and Unknown at 0 is outside that list.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// 对话类型(1.语音聊天/2.文字聊天/3.一对一课堂-向家教提问/4.一对一课堂-家教回复/5.英文一对一-真人教师问)
    /// </summary>
    public enum TalkType   {
        Unknown             = 0,
        ChatTalk            = 1,
        ChatText            = 2,
        TalkOneOneAsk       = 3,
        TalkOneOneReply     = 4,
        TalkOneOneAskEn     = 5
    }
}
