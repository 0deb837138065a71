/*
 * Language codes, where Mandarin is 0 and so the default, English 1 and Cantonese 2.
 */
namespace MelbeRel.Mobile.Enums {
/// <summary>
/// 语种代码
/// </summary>
    public enum LanguageCode {
        Mandarin        = 0,
        English         = 1,
        Cantonese       = 2
    }
}
