/*
 * Answer choices A to D are numbered 1 to 4, with Unknown as 0.
 */
namespace MelbeRel.Mobile.Enums {

    /// <summary>
    /// 答案选项
    /// </summary>
    public enum AnswerOption {
        Unknown = 0,
        OptionA = 1,
        OptionB = 2,
        OptionC = 3,
        OptionD = 4
    }
}
