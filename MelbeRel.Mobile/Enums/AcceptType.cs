/*
 * Two-value answer code, where Refuse is 0 and Accept is 1.
 */
namespace MelbeRel.Mobile.Enums {
    /// <summary>
    /// MelbeRelMobile.AcceptType
    /// </summary>
    public enum AcceptType {
        Refuse     = 0, 
        Accept     = 1
    }
}
