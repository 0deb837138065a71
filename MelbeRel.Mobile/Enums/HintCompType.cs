/*
 * Hint setting, where 0 gives no hint and 1 gives the piano hint.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// MelbeRelMobile.HintCompType
    /// </summary>
    public enum HintCompType {
        NoHint               = 0,
        PianoHint            = 1
    }
}
